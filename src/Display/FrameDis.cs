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

        public PointF lgToScr(PointF lg, bool bound) { throw new NotImplementedException("Drawing a run"); }
        public void DrawLines(Color color, PointF[] ss, DashStyle style) { throw new NotImplementedException("Drawing a run"); }
        public void DrawLines2(Color color, PointF[] lgs, DashStyle style) { throw new NotImplementedException("Drawing a run"); }
        public void DrawLine(Color color, DashStyle style, PointF lg1, PointF lg2) { throw new NotImplementedException("Drawing a run"); }
        public PointF DrawMark(bool positive, PointF lg, Color color, int style) { throw new NotImplementedException("Drawing a run"); }
        public void DrawString(string s, ref PointF point, Color color, bool positive, bool bold) { throw new NotImplementedException("Drawing a run"); }
        public void DrawStringL(string s, PointF point, Color color) { throw new NotImplementedException("Drawing a run"); }
        public void DrawShadow(Color color, PointF[] ss) { throw new NotImplementedException("Drawing a run"); }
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

        public void DrawParallel(PointF[] line, float offset) { throw new NotImplementedException("Drawing a run"); }
    }
}
