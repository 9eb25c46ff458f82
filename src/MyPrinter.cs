/*
 * Report printing: the page, its header and footer, and the report's parts (lines, tables, graphs),
 * each returning false when the page is full so the next page resumes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using Common.Data;
using Common.Display;
using Common.ICtrls;
using Common.MethodUC;
using Common.UserMgr;
using U2000.calibrate;

namespace Common
{
    public static class MyPrinter
    {
        /// <summary>校准函数的文字
        /// </summary>
        public static FuncDis funcdis = new FuncDis();

        public static Rectangle GetPageRect(RptPage page, ref Rectangle margin) { throw new NotImplementedException("Report preview and print"); }
        public static void HeaderFooter(Graphics g, RptPage page, Rectangle margin, int pgno, User login, User assist) { throw new NotImplementedException("Report preview and print"); }
        public static void Title(Graphics g, RptPage page, Rectangle margin, string title, ref float y) { throw new NotImplementedException("Report preview and print"); }
        public static bool String(Graphics g, RptPage page, Rectangle margin, ref float y, string item, string value) { throw new NotImplementedException("Report preview and print"); }
        public static bool SysInfo(Graphics g, RptPage page, Rectangle margin, ref float y) { throw new NotImplementedException("Report preview and print"); }
        public static bool ChmGraph(Graphics g, GraphOpt opt, SizeF size, Rectangle margin, ref float y, System.Windows.Forms.Control ctrl, AuxStyle style, DisLg lg, U20[] runs) { throw new NotImplementedException("Report preview and print"); }
        public static bool Table(int style, Graphics g, RptPage page, Rectangle margin, List<PrintPart> pps, ref int ppi, ref int ri, ref float y) { throw new NotImplementedException("Report preview and print"); }
        public static bool FuncGraph(Graphics g, GraphOpt opt, SizeF size, Rectangle margin, ref float y, Compounds part, Cmpd cmpd) { throw new NotImplementedException("Report preview and print"); }
        public static string[] RetHeaders(List<gvColumnItem> items) { throw new NotImplementedException("Report preview and print"); }
    }

    public class FuncDis
    {
        /// <summary>组分的校准函数, 以含量及其响应方式的名称写出, 如 "含量 = 2x + 0 (x: 面积)"
        /// </summary>
        public string LinkFunc(Compounds part, Cmpd cmpd)
        {
            return cmpd.func.GetEquationStr().Replace("y =", Txts.ItgResult.Amount + " =") + " (x: " + CompoundsUC.RetRespStyle(part.D.RespStyle) + ")";
        }
    }

    /// <summary>表格的一部分(一页宽)
    /// </summary>
    public class PrintPart
    {
        public PartClm[] clms = new PartClm[0];
        public float Width { get { throw new NotImplementedException("Report preview and print"); } }
        public void Append(Graphics g, Font font, PartClm clm) { throw new NotImplementedException("Report preview and print"); }
    }

    /// <summary>表格的一列
    /// </summary>
    public class PartClm
    {
        public float width;
        public PartClm(Graphics g, Font font, string header, StringAlignment align, string value) : this(g, font, header, align, new[] { value }) { }
        public PartClm(Graphics g, Font font, string header, StringAlignment align, string[] values) { throw new NotImplementedException("Report preview and print"); }
    }

    public class MyPrintDoc
    {
        /// <summary>打印日志
        /// </summary>
        public static WriteLogHandler WriteLog;
        public void Print(RptPage page, PrintEventHandler beginPrint, PrintPageEventHandler printPage, string operate, string note1, string note2)
        {
            throw new NotImplementedException("Report preview and print");
        }
    }
}
