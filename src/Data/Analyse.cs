/*
 * The engine as U20 uses it: its peaks are Peak objects, which can be selected, shown and clicked.
 */
using System;
using System.Drawing;
using Common.Display;
using U2000.analysis;

namespace Common.Data
{
    public class Analyse : analyse
    {
        protected override peak NewPeak() { return new Peak(); }
    }

    public class Peak : peak
    {
        public bool selected;

        /// <summary>峰在显示范围内
        /// </summary>
        public bool InDisplay(DisLg lg)
        {
            return lg.Full || (n2v.X >= lg.X1 && n1v.X <= lg.X2);
        }
        /// <summary>点(min, 信号)落在峰上
        /// </summary>
        public bool Contain(PointF point)
        {
            if (point.X < n1v.X || point.X > n2v.X || vs.Length < 2) return false;
            int i = (int)Math.Round((point.X - n1v.X) / (n2v.X - n1v.X) * (vs.Length - 1));
            return Math.Min(vs[i], bs[i]) <= point.Y && point.Y <= Math.Max(vs[i], bs[i]);
        }
    }
}
