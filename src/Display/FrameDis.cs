/*
 * A drawing surface over a Graphics and a rectangle: the DisLg range (minutes, signal) is mapped onto
 * the rectangle, and runs draw their curves, marks and labels through it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Common.ICtrls;
using Common.MethodUC;
using U2000.analysis;

namespace Common.Display
{
    public class FrameDis
    {
        public Graphics g;
        public Rectangle rect;
        public GraphOpt opt;
        public DisLg disLg = new DisLg(false);
        public AuxStyle auxStyle = AuxStyle.None;
        /// <summary>单谱图显示; 打印
        /// </summary>
        public bool Single = true, IsPrint = false;
        /// <summary>所在控件, 位图或页面上为 null
        /// </summary>
        public Control ctrl;
        /// <summary>时间格式
        /// </summary>
        public string fmtX = "0.000";

        public FrameDis(Graphics g, Rectangle rect, GraphOpt opt)
        {
            this.g = g; this.rect = rect; this.opt = opt;
        }

        /// <summary>逻辑点(min, 信号)转屏幕点; bound: 限制在 rect 内, 以免过大的坐标使 GDI+ 溢出
        /// </summary>
        public PointF lgToScr(PointF lg, bool bound)
        {
            // Always the stored X1..Y2: a display cannot know the run, so with Full the caller sets them.
            float x = rect.Left + (lg.X - disLg.X1) / (disLg.X2 - disLg.X1) * rect.Width;
            float y = rect.Bottom - (lg.Y - disLg.Y1) / (disLg.Y2 - disLg.Y1) * rect.Height;
            if (bound)
            {
                x = Math.Min(Math.Max(x, rect.Left), rect.Right);
                y = Math.Min(Math.Max(y, rect.Top), rect.Bottom);
            }
            return new PointF(x, y);
        }
        /// <summary>屏幕点连线, 少于两点不画
        /// </summary>
        public void DrawLines(Color color, PointF[] ss, DashStyle style)
        {
            if (ss == null || ss.Length < 2) return;
            using (var pen = new Pen(color) { DashStyle = style })
                g.DrawLines(pen, ss);
        }
        /// <summary>逻辑点连线
        /// </summary>
        public void DrawLines2(Color color, PointF[] lgs, DashStyle style)
        {
            DrawLines(color, lgs == null ? null : Array.ConvertAll(lgs, p => lgToScr(p, true)), style);
        }
        public void DrawLine(Color color, DashStyle style, PointF lg1, PointF lg2)
        {
            DrawLines2(color, new[] { lg1, lg2 }, style);
        }
        /// <summary>峰标记: -1 起点, 1 终点(竖线), 0 峰顶(三角), 6/7 馏分起止(小旗), 正峰画在点上方, 负峰画在下方;
        /// 2 作图点(以点为心的叉). 返回标注的起点(标记之外)
        /// </summary>
        public PointF DrawMark(bool positive, PointF lg, Color color, int style)
        {
            const float m = 4;
            var p = lgToScr(lg, true);
            // Screen direction away from the peak: up for positive, down for negative.
            float d = positive ? -1 : 1, end = p.Y + d * 3 * m;
            using (var pen = new Pen(color))
                switch (style)
                {
                    case -1:
                    case 1:
                        g.DrawLine(pen, p.X, p.Y + d, p.X, p.Y + d * 2 * m);
                        end = p.Y + d * 2 * m;
                        break;
                    case 0:
                        using (var brush = new SolidBrush(color))
                            g.FillPolygon(brush, new[] { new PointF(p.X, p.Y + d), new PointF(p.X - m, p.Y + d * 2 * m), new PointF(p.X + m, p.Y + d * 2 * m) });
                        end = p.Y + d * 2 * m;
                        break;
                    case 2:
                        g.DrawLine(pen, p.X - m, p.Y - m, p.X + m, p.Y + m);
                        g.DrawLine(pen, p.X - m, p.Y + m, p.X + m, p.Y - m);
                        end = p.Y + d * m;
                        break;
                    case 6:
                    case 7:
                        // The flag points into the fraction: right at its start, left at its end.
                        float f = style == 6 ? 2 * m : -2 * m;
                        g.DrawLine(pen, p.X, p.Y, p.X, end);
                        g.DrawPolygon(pen, new[] { new PointF(p.X, end), new PointF(p.X + f, end - d * m), new PointF(p.X, end - d * 2 * m) });
                        break;
                }
            return new PointF(p.X, end + d);
        }
        /// <summary>在 point 处写标注(正峰向上, 负峰向下), 并把 point 移过标注的高度, 使标注依次叠放
        /// </summary>
        public void DrawString(string s, ref PointF point, Color color, bool positive, bool bold)
        {
            using (var bf = bold ? new Font(opt.Font, FontStyle.Bold) : null)
            using (var brush = new SolidBrush(color))
            using (var sf = new StringFormat { Alignment = StringAlignment.Center })
            {
                var font = bf ?? opt.Font;
                float h = font.GetHeight(g);
                if (positive) point.Y -= h;
                g.DrawString(s, font, brush, point, sf);
                if (!positive) point.Y += h;
            }
        }
        public void DrawStringL(string s, PointF point, Color color)
        {
            using (var brush = new SolidBrush(color))
                g.DrawString(s, opt.Font, brush, point);
        }
        /// <summary>以半透明的 color 填充屏幕点围成的区域
        /// </summary>
        public void DrawShadow(Color color, PointF[] ss)
        {
            if (ss == null || ss.Length < 3) return;
            using (var brush = new SolidBrush(Color.FromArgb(80, color)))
                g.FillPolygon(brush, ss);
        }
    }

    public class U20Dis : FrameDis
    {
        /// <summary>偏移显示: 仅画谱图线
        /// </summary>
        public bool OffsetDis;
        /// <summary>0 无, 1 选中峰填充, 2 选中峰峰宽作图
        /// </summary>
        public int pk_show;
        /// <summary>0 无, 1 噪声平行线, 其他 漂移平行线
        /// </summary>
        public int nd_show;

        public U20Dis(Graphics g, Rectangle rect, GraphOpt opt) : base(g, rect, opt) { }

        /// <summary>噪声/漂移平行线(逻辑两点), 随曲线偏移上移, 虚线
        /// </summary>
        public void DrawParallel(PointF[] line, float offset)
        {
            DrawLines2(Color.Gray, Array.ConvertAll(line, p => new PointF(p.X, p.Y + offset)), DashStyle.Dash);
        }
    }
}
