/*
 * One archived version of a run's method: who archived it, its parent version, the method, and the
 * changes it records.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Common.MethodUC;
using Common.UserMgr;

namespace Common.Data
{
    /// <summary>
    /// Read and Write keep one layout: the three strings, the method, then the item count and three
    /// strings per item; Init must run before Print, which needs the page it sets.
    /// </summary>
    public class Archive
    {
        /// <summary>档名, 上一档名, 归档用户的 Text
        /// </summary>
        public string name = "", pname = "", text = "";
        public Method method = new Method();
        public List<AuditItem> items = new List<AuditItem>();

        public void Read(BinaryReader br)
        {
            name = br.ReadString();
            pname = br.ReadString();
            text = br.ReadString();
            method.Read(br);
            items.Clear();
            // The count comes first; zero or a negative count leaves the list empty.
            for (int i = br.ReadInt32(); i > 0; i--)
                items.Add(new AuditItem(br.ReadString(), br.ReadString(), br.ReadString()));
        }
        public void Write(BinaryWriter bw)
        {
            bw.Write(name);
            bw.Write(pname);
            bw.Write(text);
            method.Write(bw);
            bw.Write(items.Count);
            foreach (var it in items)
            {
                bw.Write(it.item); bw.Write(it.value1); bw.Write(it.value2);
            }
        }
        private RptPage page;
        /// <summary>下一打印项, -1 为标题
        /// </summary>
        private int cursor;

        public void Init(ReportEdit rptEdit)
        {
            page = rptEdit.Page;
            // Starting at -1 makes the first Print write the title line before any item.
            cursor = -1;
        }
        /// <summary>标题(档名, 用户, 上一档), 然后各修改项; 页满返回 false, 下次从未打的一项续打
        /// </summary>
        public bool Print(Graphics g, Rectangle margin, ref float y)
        {
            // cursor moves on only after a line fits: if String returns false the loop returns at
            // once, so with three items and a page that fills at item 1, the next call starts
            // again at item 1 and the title is not repeated.
            for (; cursor < items.Count; cursor++)
                if (!(cursor < 0 ? MyPrinter.String(g, page, margin, ref y, name, text + (pname == "" ? "" : "  ← " + pname))
                    : MyPrinter.String(g, page, margin, ref y, "    " + items[cursor].item, items[cursor].value1 + " / " + items[cursor].value2))) return false;
            return true;
        }
    }
}
