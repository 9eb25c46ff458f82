/*
 * The instrument configuration as Content and CusTable write it (U20.U2000_insconfig), read back
 * into its loose items and its tables, to print, picture and draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Common.Display;
using Common.MethodUC;

namespace Common.ICtrls
{
    public class IcInfo
    {
        public List<IcTable> IcTables = new List<IcTable>();

        public IcInfo(string insconfig)
        {
            throw new NotImplementedException("Run files");
        }
        public void Init(GraphOpt opt, ReportEdit rptEdit, Rectangle margin)
        {
            throw new NotImplementedException("Report preview and print");
        }
        public bool Print(Graphics g, Rectangle margin, ref float y)
        {
            throw new NotImplementedException("Report preview and print");
        }
        public Bitmap CreateIcImage(GraphOpt opt, ReportEdit rptEdit)
        {
            throw new NotImplementedException("Run files");
        }
    }

    /// <summary>一个 [lgTable.*] 表
    /// </summary>
    public class IcTable
    {
        public AuxStyle Style;
        public string[] Columns = new string[0];
        public StringAlignment[] Aligns = new StringAlignment[0];
        public List<IcRow> Rows = new List<IcRow>();

        public void Draw(FrameDis dis, Color color, AuxStyle style)
        {
            throw new NotImplementedException("Drawing a run");
        }
        public void DrawGradientLabels(FrameDis dis)
        {
            throw new NotImplementedException("Drawing a run");
        }
        public static DashStyle ds_item(int i)
        {
            throw new NotImplementedException("Drawing a run");
        }
    }
}
