/*
 * One archived version of a run's method: who archived it, its parent version, the method, and the
 * changes it records.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Common.MethodUC;
using Common.UserMgr;

namespace Common.Data
{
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
        public void Init(ReportEdit rptEdit)
        {
            throw new NotImplementedException("Report preview and print");
        }
        public bool Print(Graphics g, Rectangle margin, ref float y)
        {
            throw new NotImplementedException("Report preview and print");
        }
    }
}
