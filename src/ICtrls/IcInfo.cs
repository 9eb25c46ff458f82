/*
 * The instrument configuration as Content and CusTable write it (U20.U2000_insconfig), read back
 * into its loose items and its tables. Items print as lines and tables as grids, a line at a time,
 * so a page break resumes at the line that did not fit; CreateIcImage draws the same into a picture.
 * A program table (gradient, flow...) also draws itself over a run's time axis.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Common.Display;
using Common.MethodUC;

namespace Common.ICtrls
{
    public class IcInfo
    {
        public List<IcTable> IcTables = new List<IcTable>();
        /// <summary>打印行: 松散项目(表为 null)或表的表头及各行
        /// </summary>
        private List<KeyValuePair<IcTable, string[]>> lines = new List<KeyValuePair<IcTable, string[]>>();
        private Font font;
        /// <summary>下一打印行
        /// </summary>
        private int cursor;

        public IcInfo(string insconfig)
        {
            IcTable table = null;
            foreach (var record in insconfig.Split(new[] { "|&+" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string tag = record.StartsWith("[lgTable.") ? record.Substring(0, record.IndexOf(']') + 1) : null;
                string[] fields = (tag == null ? record : record.Substring(tag.Length)).Split('|');
                switch (tag)
                {
                    case null:
                        lines.Add(new KeyValuePair<IcTable, string[]>(null, fields));
                        break;
                    case CusTable.style:
                        IcTables.Add(table = new IcTable());
                        Enum.TryParse(fields[0], out table.Style);
                        break;
                    case CusTable.column:
                        table.Columns = fields;
                        lines.Add(new KeyValuePair<IcTable, string[]>(table, fields));
                        break;
                    case CusTable.align:
                        table.Aligns = fields.Select(f => (StringAlignment)Enum.Parse(typeof(StringAlignment), f)).ToArray();
                        break;
                    case CusTable.row:
                        table.Rows.Add(new IcRow(fields.Select(f => float.TryParse(f, out float v) ? v : float.NaN).ToArray()));
                        lines.Add(new KeyValuePair<IcTable, string[]>(table, fields));
                        break;
                }
            }
        }
        public void Init(GraphOpt opt, ReportEdit rptEdit, Rectangle margin)
        {
            font = rptEdit.Page.ValueFont;
            cursor = 0;
        }
        /// <summary>从上次停下的行续打; 页满返回 false
        /// </summary>
        public bool Print(Graphics g, Rectangle margin, ref float y)
        {
            return draw(g, margin.Left, margin.Bottom, ref y);
        }
        /// <summary>同样内容的图片, 无内容为 1x1
        /// </summary>
        public Bitmap CreateIcImage(GraphOpt opt, ReportEdit rptEdit)
        {
            font = rptEdit.Page.ValueFont;
            SizeF size;
            using (var b = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(b))
                size = new SizeF(lines.Count == 0 ? 1 : lines.Max(l => widths(g, l).Sum()) + 1, lines.Count * font.GetHeight(g) + 1);
            var image = new Bitmap((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
            using (var g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                float y = 0;
                cursor = 0;
                draw(g, 0, image.Height + 1, ref y);
            }
            return image;
        }

        /// <summary>从 cursor 起逐行画到 bottom 为止; 画完返回 true
        /// </summary>
        private bool draw(Graphics g, float left, float bottom, ref float y)
        {
            float h = font.GetHeight(g);
            for (; cursor < lines.Count; cursor++)
            {
                if (y + h > bottom) return false;
                var line = lines[cursor];
                var ws = widths(g, line);
                float x = left;
                for (int i = 0; i < line.Value.Length; i++)
                {
                    var rect = new RectangleF(x, y, ws[i], h);
                    var sf = new StringFormat { Alignment = line.Key != null && i < line.Key.Aligns.Length ? line.Key.Aligns[i] : StringAlignment.Near };
                    g.DrawString(line.Value[i], font, Brushes.Black, rect, sf);
                    if (line.Key != null) g.DrawRectangle(Pens.Gray, x, y, ws[i], h);
                    x += ws[i];
                }
                y += h;
            }
            return true;
        }
        /// <summary>各格宽度: 表按全表各列最宽, 松散项目按自身
        /// </summary>
        private float[] widths(Graphics g, KeyValuePair<IcTable, string[]> line)
        {
            var cells = line.Key == null ? new[] { line.Value } : lines.Where(l => l.Key == line.Key).Select(l => l.Value).ToArray();
            return line.Value.Select((v, i) => cells.Max(c => i < c.Length ? g.MeasureString(c[i], font).Width : 0) + 4).ToArray();
        }
    }

    /// <summary>一个 [lgTable.*] 表: 样式, 列, 对齐, 以及各行(时间在前)
    /// </summary>
    public class IcTable
    {
        public AuxStyle Style;
        public string[] Columns = new string[0];
        public StringAlignment[] Aligns = new StringAlignment[0];
        public List<IcRow> Rows = new List<IcRow>();

        /// <summary>程序随时间画出: 每个数值列一条折线(时间, 值), 线型依次取 ds_item
        /// </summary>
        public void Draw(FrameDis dis, Color color, AuxStyle style)
        {
            int n = Rows.Count == 0 ? 0 : Rows.Max(r => r.abcd.Length);
            for (int c = 0; c < n; c++)
            {
                // Rows read back as text may leave a cell empty (NaN); it gets no point.
                var lgs = Rows.Where(r => c < r.abcd.Length && !float.IsNaN(r.abcd[c])).Select(r => new PointF(r.time, r.abcd[c])).ToArray();
                dis.DrawLines2(color, lgs, ds_item(c));
            }
        }
        /// <summary>在梯度的各时间点写出其值
        /// </summary>
        public void DrawGradientLabels(FrameDis dis)
        {
            foreach (var r in Rows)
                foreach (var v in r.abcd)
                    if (!float.IsNaN(v)) dis.DrawStringL(v.ToString(), dis.lgToScr(new PointF(r.time, v), true), Color.Black);
        }
        private static readonly DashStyle[] dashes = { DashStyle.Solid, DashStyle.Dash, DashStyle.Dot, DashStyle.DashDot, DashStyle.DashDotDot };
        /// <summary>第 i 种线型, 循环使用
        /// </summary>
        public static DashStyle ds_item(int i)
        {
            return dashes[i % dashes.Length];
        }
    }
}
