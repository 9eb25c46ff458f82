/*
 * Report printing: the page, its header and footer, and the report's parts (lines, tables, graphs),
 * each returning false when the page is full so the next page resumes it. Units are 1/100 inch,
 * which a preview bitmap takes as pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Common.Data;
using Common.Display;
using Common.ICtrls;
using Common.MethodUC;
using Common.UserMgr;
using U2000;
using U2000.calibrate;

namespace Common
{
    /// <summary>
    /// Each drawing method advances y past what it drew. A false return comes before anything is
    /// drawn, so the caller can start a new page and call again with the same arguments.
    /// </summary>
    public static class MyPrinter
    {
        /// <summary>校准函数的文字
        /// </summary>
        public static FuncDis funcdis = new FuncDis();

        /// <summary>整页矩形, 及 margin 中页边距内的矩形
        /// </summary>
        public static Rectangle GetPageRect(RptPage page, ref Rectangle margin)
        {
            var m = page.Margins;
            // For example, an 827×1169 page with all margins 50 gives a margin rectangle of (50,
            // 50, 727, 1069).
            margin = new Rectangle(m.Left, m.Top, page.Size.Width - m.Left - m.Right, page.Size.Height - m.Top - m.Bottom);
            return new Rectangle(Point.Empty, page.Size);
        }
        /// <summary>页眉: 登录用户及报告昵称; 页脚: 页码
        /// </summary>
        public static void HeaderFooter(Graphics g, RptPage page, Rectangle margin, int pgno, User login, User assist)
        {
            var font = page.ValueFont;
            float h = font.GetHeight(g);
            g.Clear(Color.White);
            // The two names sit one text line plus 2 units above the gray rule that marks the top
            // margin.
            g.DrawString(login == null ? "" : login.name, font, Brushes.Black, margin.Left, margin.Top - h - 2);
            var right = new StringFormat { Alignment = StringAlignment.Far };
            g.DrawString(assist == null ? "" : assist.name, font, Brushes.Black, margin.Right, margin.Top - h - 2, right);
            g.DrawLine(Pens.Gray, margin.Left, margin.Top - 1, margin.Right, margin.Top - 1);
            var center = new StringFormat { Alignment = StringAlignment.Center };
            // pgno counts from 0, so the first page prints "- 1 -", centred just below the bottom
            // margin.
            g.DrawString("- " + (pgno + 1) + " -", font, Brushes.Black, margin.Left + margin.Width / 2, margin.Bottom + 2, center);
        }
        public static void Title(Graphics g, RptPage page, Rectangle margin, string title, ref float y)
        {
            // The title is measured at the margin width so that long titles wrap. No space check
            // is made, so callers draw titles only where room is known.
            var size = g.MeasureString(title, page.TitleFont, margin.Width);
            g.DrawString(title, page.TitleFont, Brushes.Black, new RectangleF(margin.Left, y, margin.Width, size.Height), new StringFormat { Alignment = StringAlignment.Center });
            y += size.Height + 5;
        }
        /// <summary>一行 "项目: 值", 值过长则折行
        /// </summary>
        public static bool String(Graphics g, RptPage page, Rectangle margin, ref float y, string item, string value)
        {
            string text = item + ": " + value;
            var size = g.MeasureString(text, page.ValueFont, margin.Width);
            // The wrapped text is drawn whole or not at all; it is never split across pages.
            if (y + size.Height > margin.Bottom) return false;
            g.DrawString(text, page.ValueFont, Brushes.Black, new RectangleF(margin.Left, y, margin.Width, size.Height));
            y += size.Height;
            return true;
        }
        /// <summary>本机及程序的信息, 整块打印
        /// </summary>
        public static bool SysInfo(Graphics g, RptPage page, Rectangle margin, ref float y)
        {
            var lines = new[] { "计算机: " + Environment.MachineName, "系统: " + Environment.OSVersion, "程序: " + typeof(MyPrinter).Assembly.GetName().Name + " " + typeof(MyPrinter).Assembly.GetName().Version };
            // The three lines go on one page together, or the method returns false.
            if (y + lines.Length * page.ValueFont.GetHeight(g) > margin.Bottom) return false;
            foreach (var l in lines)
            {
                g.DrawString(l, page.ValueFont, Brushes.Black, margin.Left, y);
                y += page.ValueFont.GetHeight(g);
            }
            return true;
        }
        /// <summary>图像大小: 正值为页面(页边距内)的 %, 负值为绝对值; 过小(小于 20)为空; 不超过一页
        /// </summary>
        private static Size imageSize(SizeF size, Rectangle margin)
        {
            // For example, with a margin width of 700, a size width of 50 gives 350 (percent), and
            // -300 gives 300 (absolute).
            int w = (int)(size.Width >= 0 ? margin.Width * size.Width / 100 : -size.Width);
            int h = (int)(size.Height >= 0 ? margin.Height * size.Height / 100 : -size.Height);
            // The height is capped 10 below the margin height, so a full-page image still fits
            // below a starting y at the top.
            return w < 20 || h < 20 ? Size.Empty : new Size(Math.Min(w, margin.Width), Math.Min(h, margin.Height - 10));
        }
        /// <summary>谱图: runs[0] 为当前谱图; lg 为全逻辑时显示各谱图的全部
        /// </summary>
        public static bool ChmGraph(Graphics g, GraphOpt opt, SizeF size, Rectangle margin, ref float y, Control ctrl, AuxStyle style, DisLg lg, U20[] runs)
        {
            var s = imageSize(size, margin);
            // An empty size returns true, so the graph is skipped rather than retried on every
            // following page.
            if (s.IsEmpty) return true;
            if (y + s.Height > margin.Bottom) return false;
            var rect = new Rectangle(margin.Left, (int)y, s.Width, s.Height);
            var dis = new U20Dis(g, rect, opt) { IsPrint = true, Single = runs.Length == 1, ctrl = ctrl, auxStyle = style, disLg = (DisLg)lg.Clone() };
            if (lg.Full)
            {
                // DefaultIfEmpty adds a single 0 when there are no samples, so Min and Max do not
                // throw on an empty sequence.
                var all = runs.SelectMany(r => r.analyse.smooth).DefaultIfEmpty().ToArray();
                // The pad is 5% of the range plus a tiny constant, so a flat signal still gets Y1
                // < Y2. For example, lo 0 and hi 100 give Y from -5.001 to 105.001.
                float lo = all.Min(), hi = all.Max(), pad = (hi - lo) * 0.05f + 1e-3f;
                dis.disLg.X1 = 0;
                // X2 is the longest run's sample count divided by its Freq60, and at least 1e-3 so
                // the axis never has zero width.
                dis.disLg.X2 = Math.Max(1e-3f, runs.Max(r => r.analyse.smooth.Length / r.analyse.Freq60));
                dis.disLg.Y1 = lo - pad;
                dis.disLg.Y2 = hi + pad;
            }
            g.SetClip(rect);
            // Shadows for all runs are drawn first so that every curve lies above them. Curves are
            // drawn in reverse order, so runs[0] is drawn last, on top, and is the only one
            // flagged as current.
            for (int i = 0; i < runs.Length; i++) runs[i].DrawShadow(dis);
            for (int i = runs.Length - 1; i >= 0; i--) runs[i].Draw(dis, i == 0);
            runs[0].CurDrawFinish(dis);
            g.ResetClip();
            g.DrawRectangle(Pens.Black, rect);
            var fmt = new StringFormat { Alignment = StringAlignment.Far };
            g.DrawString(dis.disLg.X2.ToString(dis.fmtX) + " min", opt.Font, Brushes.Black, rect.Right, rect.Bottom - opt.Font.GetHeight(g), fmt);
            y += s.Height + 5;
            return true;
        }
        /// <summary>打印各部分表格, 从第 ppi 部分第 ri 行续打(-1 为表头); 续页时重印表头
        /// </summary>
        public static bool Table(int style, Graphics g, RptPage page, Rectangle margin, List<PrintPart> pps, ref int ppi, ref int ri, ref float y)
        {
            var font = page.ValueFont;
            float h = font.GetHeight(g);
            // An ri of 0 or more on entry means a part was cut off mid-table on the previous page,
            // so its header is printed again before the remaining rows.
            bool resumed = ri >= 0;
            for (; ppi < pps.Count; ppi++, ri = -1)
            {
                var pp = pps[ppi];
                // Columns may have different numbers of values; the longest one sets the row
                // count, and shorter columns print blanks.
                int rows = pp.clms.Max(c => c.values.Length);
                float hh = h * pp.clms.Max(c => c.header.Split('\n').Length);
                if (ri < 0 || resumed)
                {
                    // The check needs room for the header plus one row, so a header is never left
                    // alone at the bottom of a page.
                    if (y + hh + h > margin.Bottom) return false;
                    row(g, font, margin.Left, y, hh, pp, c => c.header, true);
                    y += hh;
                    if (ri < 0) ri = 0;
                    resumed = false;
                }
                for (; ri < rows; ri++)
                {
                    // On false, ppi and ri still point at the unprinted row, so the next call
                    // resumes there.
                    if (y + h > margin.Bottom) return false;
                    // Lambdas cannot capture a ref parameter, so the row index is copied first.
                    int r = ri;
                    row(g, font, margin.Left, y, h, pp, c => r < c.values.Length ? c.values[r] : "", false);
                    y += h;
                }
                // Parts are separated by half a line. The loop step then sets ri to -1, so the
                // next part starts with its header.
                y += h / 2;
            }
            return true;
        }
        private static void row(Graphics g, Font font, float x, float y, float h, PrintPart pp, Func<PartClm, string> text, bool header)
        {
            foreach (var c in pp.clms)
            {
                var rect = new RectangleF(x, y, c.width, h);
                // Header cells are always centred; value cells use each column's own alignment.
                // Both are centred vertically.
                g.DrawString(text(c), font, Brushes.Black, rect, new StringFormat { Alignment = header ? StringAlignment.Center : c.align, LineAlignment = StringAlignment.Center });
                g.DrawRectangle(Pens.Gray, x, y, c.width, h);
                x += c.width;
            }
        }
        /// <summary>组分的校准级别(点)及拟合函数(线), 上方写出函数
        /// </summary>
        public static bool FuncGraph(Graphics g, GraphOpt opt, SizeF size, Rectangle margin, ref float y, Compounds part, Cmpd cmpd)
        {
            var s = imageSize(size, margin);
            if (s.IsEmpty) return true;
            float th = opt.Font.GetHeight(g) + 2;
            if (y + th + s.Height > margin.Bottom) return false;
            g.DrawString(cmpd.name + ": " + funcdis.LinkFunc(part, cmpd), opt.Font, Brushes.Black, margin.Left, y);
            var rect = new RectangleF(margin.Left, y + th, s.Width, s.Height);
            g.DrawRectangle(Pens.Black, rect.X, rect.Y, rect.Width, rect.Height);
            // The X axis is response and the Y axis is amount, each scaled to 110% of the largest
            // level. The 1e-6 floor avoids dividing by zero when there are no levels or all are
            // zero.
            float mx = Math.Max(1e-6f, cmpd.levels.Select(l => l.Response).DefaultIfEmpty().Max() * 1.1f);
            float my = Math.Max(1e-6f, cmpd.levels.Select(l => l.Amount).DefaultIfEmpty().Max() * 1.1f);
            // Y is clamped between -10% and 110% of the range, so curve points outside it stay
            // just beyond the box instead of running off the page.
            Func<float, float, PointF> scr = (x, v) => new PointF(rect.Left + rect.Width * x / mx, rect.Bottom - rect.Height * Math.Min(Math.Max(v / my, -0.1f), 1.1f));
            // The curve is sampled at 51 evenly spaced responses from 0 to mx, e.g. steps of 0.022
            // when mx is 1.1.
            var curve = Enumerable.Range(0, 51).Select(i => scr(mx * i / 50, cmpd.func.Amount(mx * i / 50))).ToArray();
            // If any sampled amount is NaN, the whole curve is skipped; the level points are still
            // drawn.
            if (curve.All(p => !float.IsNaN(p.Y))) g.DrawLines(Pens.Blue, curve);
            foreach (var l in cmpd.levels)
            {
                var p = scr(l.Response, l.Amount);
                // Levels used in the fit are red and unused ones are gray.
                g.FillEllipse(l.used ? Brushes.Red : Brushes.Gray, p.X - 3, p.Y - 3, 6, 6);
            }
            y += th + s.Height + 5;
            return true;
        }
        public static string[] RetHeaders(List<gvColumnItem> items)
        {
            return items.Select(i => i.header).ToArray();
        }
    }

    public class FuncDis
    {
        /// <summary>组分的校准函数, 以含量及其响应方式的名称写出, 如 "含量 = 2x + 0 (x: 面积)"
        /// </summary>
        public string LinkFunc(Compounds part, Cmpd cmpd)
        {
            // Only the literal "y =" is replaced, so an equation string without it keeps its own
            // left side.
            return cmpd.func.GetEquationStr().Replace("y =", Txts.ItgResult.Amount + " =") + " (x: " + CompoundsUC.RetRespStyle(part.D.RespStyle) + ")";
        }
    }

    /// <summary>表格的一部分(一页宽)
    /// </summary>
    public class PrintPart
    {
        public PartClm[] clms = new PartClm[0];
        public float Width { get { return clms.Sum(c => c.width); } }
        /// <summary>
        /// The column is appended as given; g and font are not used here.
        /// </summary>
        public void Append(Graphics g, Font font, PartClm clm) { gbl.Append(ref clms, clm); }
    }

    /// <summary>表格的一列: 宽度取表头及各值中最宽者
    /// </summary>
    public class PartClm
    {
        public string header;
        public StringAlignment align;
        public string[] values;
        public float width;
        public PartClm(Graphics g, Font font, string header, StringAlignment align, string value) : this(g, font, header, align, new[] { value }) { }
        public PartClm(Graphics g, Font font, string header, StringAlignment align, string[] values)
        {
            this.header = header ?? "";
            this.align = align;
            this.values = values;
            // The width is the widest of the header's lines and the values, plus 6. Null values
            // measure as empty text.
            width = this.header.Split('\n').Concat(values).Max(v => g.MeasureString(v ?? "", font).Width) + 6;
        }
    }

    /// <summary>在默认打印机上打印报告, 并记一条 RptPrint 日志
    /// </summary>
    public class MyPrintDoc
    {
        /// <summary>打印日志
        /// </summary>
        public static WriteLogHandler WriteLog;
        public void Print(RptPage page, PrintEventHandler beginPrint, PrintPageEventHandler printPage, string operate, string note1, string note2)
        {
            using (var doc = new PrintDocument())
            {
                // The paper size is taken from the report page, in the same 1/100-inch units.
                doc.DefaultPageSettings.PaperSize = new PaperSize("Report", page.Size.Width, page.Size.Height);
                doc.DefaultPageSettings.Margins = page.Margins;
                doc.BeginPrint += beginPrint;
                // Mono's printer Graphics misplaces and drops text, but draws images right: each page is
                // drawn into a page image at 300 dpi, which then fills the printer's page.
                doc.PrintPage += (sender, e) =>
                {
                    // The bitmap is three times the page size at 300 dpi: 100 page units become
                    // 300 pixels, which is one inch. ScaleTransform(3, 3) lets printPage keep
                    // drawing in page units.
                    using (var image = new Bitmap(page.Size.Width * 3, page.Size.Height * 3))
                    {
                        image.SetResolution(300, 300);
                        using (var g = Graphics.FromImage(image))
                        {
                            g.ScaleTransform(3, 3);
                            var pe = new PrintPageEventArgs(g, e.MarginBounds, e.PageBounds, e.PageSettings);
                            printPage(sender, pe);
                            // HasMorePages is copied back from the inner arguments, otherwise the
                            // document would stop after the first page.
                            e.HasMorePages = pe.HasMorePages;
                        }
                        // The image is drawn into the page size in page units, so the 3× bitmap
                        // fills exactly one page.
                        e.Graphics.DrawImage(image, new Rectangle(Point.Empty, page.Size));
                    }
                };
                doc.Print();
            }
            // The log entry is written only after Print returns without throwing.
            if (WriteLog != null) WriteLog(LogItemStyle.RptPrint, operate, note1, note2);
        }
    }
}
