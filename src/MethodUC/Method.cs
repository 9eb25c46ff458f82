/*
 * A run's method: integration and results, calculation, compounds, report and graph settings.
 * From copies every part in place, so references into the parts stay valid.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using Common.Display;
using U2000;
using U2000.analysis;
using U2000.calibrate;
using U2000.data;

namespace Common.MethodUC
{
    /// <summary>
    /// The five parts are listed once in parts, and From, Read and Write all walk that list, so a
    /// stored method holds ItgResult, Calculate, Compounds, ReportEdit and GraphOpt in that order
    /// and reordering the list breaks every stored method.
    /// </summary>
    public class Method
    {
        public ItgResult ItgResult = new ItgResult();
        public Calculate Calculate = new Calculate();
        public Compounds Compounds = new Compounds();
        public ReportEdit ReportEdit = new ReportEdit();
        public GraphOpt GraphOpt = new GraphOpt();

        /// <summary>
        /// Each access builds a new array over the current fields; From pairs this.parts[i] with
        /// method.parts[i], so both sides line up by type.
        /// </summary>
        private mPart[] parts { get { return new mPart[] { ItgResult, Calculate, Compounds, ReportEdit, GraphOpt }; } }

        public void From(Method method)
        {
            // Each part copies into itself rather than being replaced, so objects already handed
            // out, such as the GraphOpt a display holds, see the new settings.
            for (int i = 0; i < parts.Length; i++) parts[i].From(method.parts[i]);
        }
        public void Read(BinaryReader br)
        {
            foreach (var p in parts) p.Read(br);
        }
        public void Write(BinaryWriter bw)
        {
            foreach (var p in parts) p.Write(bw);
        }
    }

    /// <summary>积分及结果
    /// </summary>
    public class ItgResult : mPart
    {
        public Integral Integral = new Integral();
        public List<ManuName> ManuNames = new List<ManuName>();
        /// <summary>结果表的列
        /// </summary>
        public List<gvColumnItem> Result = new List<gvColumnItem>();

        public ItgResult()
        {
            // Fifteen default result columns; the four clmCustom columns start hidden.
            foreach (var c in new[] { "clmCmpdName", "clmRetainTime", "clmArea", "clmAreaPer", "clmHeight", "clmHeightPer", "clmAmount", "clmAmountPer", "clmWidth", "clmHalfW", "clmS_N", "clmCustom1", "clmCustom2", "clmCustom3", "clmCustom4" })
                Result.Add(new gvColumnItem { clm_name = c, visible = !c.StartsWith("clmCustom") });
        }
        /// <summary>
        /// Copies through the stored form: part's Write and this Read go to gbl.Copy, so only what
        /// Read restores is copied.
        /// </summary>
        public override void From(mPart part) { gbl.Copy(part.Write, Read); }
        public override void Read(BinaryReader br)
        {
            Integral.Read(br);
            // Cleared first, so reading into a part already in use replaces its lists instead of
            // appending to them.
            ManuNames.Clear();
            // Count-prefixed pairs of name then time, the order Write uses.
            for (int i = br.ReadInt32(); i > 0; i--)
                ManuNames.Add(new ManuName { name = br.ReadString(), time = br.ReadSingle() });
            Result.Clear();
            // Only name, format, visibility and width are stored; header, align and clm come back
            // as defaults, so a column must be linked again with LinkColumn before use.
            for (int i = br.ReadInt32(); i > 0; i--)
                Result.Add(new gvColumnItem { clm_name = br.ReadString(), format = br.ReadString(), visible = br.ReadBoolean(), width = br.ReadInt32() });
        }
        public override void Write(BinaryWriter bw)
        {
            Integral.Write(bw);
            bw.Write(ManuNames.Count);
            foreach (var mn in ManuNames)
            {
                bw.Write(mn.name); bw.Write(mn.time);
            }
            bw.Write(Result.Count);
            foreach (var c in Result)
            {
                bw.Write(c.clm_name); bw.Write(c.format); bw.Write(c.visible); bw.Write(c.width);
            }
        }
    }

    /// <summary>组分
    /// </summary>
    public class Compounds : mPart
    {
        public Cmpds D = new Cmpds();
        /// <summary>
        /// Copies the compound data in place; part must be a Compounds or the cast throws
        /// InvalidCastException.
        /// </summary>
        public override void From(mPart part) { D.From(((Compounds)part).D); }
        public override void Read(BinaryReader br) { D.Read(br); }
        public override void Write(BinaryWriter bw) { D.Write(bw); }
    }

    /// <summary>报告编辑: 报告含哪些部分
    /// </summary>
    public class ReportEdit : mPart
    {
        /// <summary>
        /// Page holds the paper size, margins and the two report fonts; Read builds new Size and
        /// Margins objects rather than changing the old ones.
        /// </summary>
        public RptPage Page = new RptPage();
        public bool ExpInfo = true, InsConfig = true, ShowChmImage = true, Integral = true, Compounds = true, ShowCalImage = true,
            CalibLevel = true, CalFucAttrib = true, Calculate = true, Result = true, Audit = true;
        /// <summary>图像宽, 高: 正值为页面的 %, 负值为绝对值(像素)
        /// </summary>
        public SizeF ChmImageSize = new SizeF(100, 40), CalImageSize = new SizeF(50, 30);
        /// <summary>
        /// Full by default, so the report's chromatogram shows the whole run unless a range is
        /// stored.
        /// </summary>
        public DisLg ChmImageDisLg = new DisLg(true);

        public override void From(mPart part) { gbl.Copy(part.Write, Read); }
        public override void Read(BinaryReader br)
        {
            Page.SysInfo = br.ReadBoolean();
            Page.Size = new Size(br.ReadInt32(), br.ReadInt32());
            // Margins takes left, right, top, bottom, the same order Write stores them in.
            Page.Margins = new System.Drawing.Printing.Margins(br.ReadInt32(), br.ReadInt32(), br.ReadInt32(), br.ReadInt32());
            Page.TitleFont = ReadFont(br);
            Page.ValueFont = ReadFont(br);
            // Eleven flags in a fixed order that must match the list Write walks; a flag added on
            // one side and not the other shifts every field read after it.
            var bs = new bool[11];
            for (int i = 0; i < bs.Length; i++) bs[i] = br.ReadBoolean();
            ExpInfo = bs[0]; InsConfig = bs[1]; ShowChmImage = bs[2]; Integral = bs[3]; Compounds = bs[4]; ShowCalImage = bs[5];
            CalibLevel = bs[6]; CalFucAttrib = bs[7]; Calculate = bs[8]; Result = bs[9]; Audit = bs[10];
            ChmImageSize = new SizeF(br.ReadSingle(), br.ReadSingle());
            CalImageSize = new SizeF(br.ReadSingle(), br.ReadSingle());
            // Full is read first because constructor arguments are evaluated before the
            // initialiser, whose members are then read in written order X1, X2, Y1, Y2.
            ChmImageDisLg = new DisLg(br.ReadBoolean()) { X1 = br.ReadSingle(), X2 = br.ReadSingle(), Y1 = br.ReadSingle(), Y2 = br.ReadSingle() };
        }
        public override void Write(BinaryWriter bw)
        {
            // The field order here is the layout Read expects; Size is written width first.
            bw.Write(Page.SysInfo);
            bw.Write(Page.Size.Width); bw.Write(Page.Size.Height);
            var m = Page.Margins;
            bw.Write(m.Left); bw.Write(m.Right); bw.Write(m.Top); bw.Write(m.Bottom);
            WriteFont(bw, Page.TitleFont);
            WriteFont(bw, Page.ValueFont);
            foreach (var b in new[] { ExpInfo, InsConfig, ShowChmImage, Integral, Compounds, ShowCalImage, CalibLevel, CalFucAttrib, Calculate, Result, Audit })
                bw.Write(b);
            bw.Write(ChmImageSize.Width); bw.Write(ChmImageSize.Height);
            bw.Write(CalImageSize.Width); bw.Write(CalImageSize.Height);
            var lg = ChmImageDisLg;
            bw.Write(lg.Full); bw.Write(lg.X1); bw.Write(lg.X2); bw.Write(lg.Y1); bw.Write(lg.Y2);
        }
    }

    /// <summary>报告页面
    /// </summary>
    public class RptPage
    {
        /// <summary>打印系统信息
        /// </summary>
        public bool SysInfo = true;
        /// <summary>纸张大小及页边距, 单位 1/100 英寸 (默认 A4)
        /// </summary>
        public Size Size = new Size(827, 1169);
        /// <summary>
        /// 60 hundredths of an inch, 0.6 inch, on each side.
        /// </summary>
        public System.Drawing.Printing.Margins Margins = new System.Drawing.Printing.Margins(60, 60, 60, 60);
        public Font TitleFont = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold);
        public Font ValueFont = new Font(FontFamily.GenericSansSerif, 9);
    }

    /// <summary>谱图显示选项
    /// </summary>
    public class GraphOpt : mPart
    {
        public Font Font = new Font(FontFamily.GenericSansSerif, 8);
        /// <summary>仅当前谱图显示辅助曲线
        /// </summary>
        public bool AuxiCurrent = false;
        /// <summary>峰标记; 基线及其线型
        /// </summary>
        public bool BlMark = true, BlShow = true;
        public DashStyle BlStyle = DashStyle.Dash;
        /// <summary>峰标注: 序号, 保留时间, 名称, 组名, 面积, 峰高
        /// </summary>
        public bool PkNo = false, PkRetainT = true, PkName = true, PkGroup = false, PkArea = false, PkHeight = false;

        public override void From(mPart part) { gbl.Copy(part.Write, Read); }
        public override void Read(BinaryReader br)
        {
            Font = ReadFont(br);
            AuxiCurrent = br.ReadBoolean(); BlMark = br.ReadBoolean(); BlShow = br.ReadBoolean();
            // The dash style is stored as its enum value in an int.
            BlStyle = (DashStyle)br.ReadInt32();
            PkNo = br.ReadBoolean(); PkRetainT = br.ReadBoolean(); PkName = br.ReadBoolean();
            PkGroup = br.ReadBoolean(); PkArea = br.ReadBoolean(); PkHeight = br.ReadBoolean();
        }
        /// <summary>
        /// Must keep the field order of Read above.
        /// </summary>
        public override void Write(BinaryWriter bw)
        {
            WriteFont(bw, Font);
            bw.Write(AuxiCurrent); bw.Write(BlMark); bw.Write(BlShow);
            bw.Write((int)BlStyle);
            bw.Write(PkNo); bw.Write(PkRetainT); bw.Write(PkName);
            bw.Write(PkGroup); bw.Write(PkArea); bw.Write(PkHeight);
        }
    }
}
