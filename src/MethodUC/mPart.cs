/*
 * Base of the method's parts. A part compares itself with another through Changes, which collects
 * one audit item per differing setting with init_chg and change.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Common.UserMgr;
using U2000.calibrate;

namespace Common.MethodUC
{
    public class mPart
    {
        private List<AuditItem> chg_rlt;
        private string chg_prefix;

        public virtual List<AuditItem> Changes(mPart part) { return new List<AuditItem>(); }
        public virtual bool Identical(mPart part) { return true; }
        public virtual void From(mPart part) { }
        public virtual void Read(BinaryReader br) { }
        public virtual void Write(BinaryWriter bw) { }

        /// <summary>此后的 change 加入 rlt, 项目以 prefix 开头
        /// </summary>
        protected void init_chg(List<AuditItem> rlt, string prefix)
        {
            chg_rlt = rlt;
            chg_prefix = prefix;
        }
        /// <summary>两值不同时加入一项, 本部件的值在前
        /// </summary>
        protected void change(string item, object v1, object v2, ValueHandler handler = null)
        {
            if (Equals(v1, v2)) return;
            chg_rlt.Add(new AuditItem(chg_prefix + item, handler == null ? v1 + "" : handler(v1), handler == null ? v2 + "" : handler(v2)));
        }
        public static string BoolValue(object value) { return (bool)value ? "√" : "×"; }
        public static string RespStyleValue(object value) { return CompoundsUC.RetRespStyle((RespStyle)value); }

        /// <summary>字体的存取 (ReportEdit, GraphOpt 用)
        /// </summary>
        protected static Font ReadFont(BinaryReader br)
        {
            return new Font(br.ReadString(), br.ReadSingle(), (FontStyle)br.ReadInt32());
        }
        protected static void WriteFont(BinaryWriter bw, Font font)
        {
            bw.Write(font.FontFamily.Name);
            bw.Write(font.Size);
            bw.Write((int)font.Style);
        }
    }
}
