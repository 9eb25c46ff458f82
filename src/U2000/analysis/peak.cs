/*
 * One detected peak: its signal and baseline from sample pf1 on, its marks (minutes, signal), and
 * its results.
 */
using System.Collections.Generic;
using System.Drawing;
using U2000.calibrate;

namespace U2000.analysis
{
    public class peak
    {
        /// <summary>首个样点
        /// </summary>
        public int pf1;
        /// <summary>信号及基线, 等长
        /// </summary>
        public float[] vs = new float[0], bs = new float[0];
        /// <summary>起点, 终点, 峰顶, 基线两端
        /// </summary>
        public PointF n1v, n2v, pkv, bk1v, bk2v;
        /// <summary>峰宽作图点
        /// </summary>
        public PointF wthL, wthR, wthLb, wthRb, wthL1t, wthL1b, wthR1t, wthR1b, wthL1bb, wthL1tt, wthR1bb, wthR1tt;
        public bool Positive = true;
        /// <summary>面积(unit·s), 峰高(unit)
        /// </summary>
        public float area, height;
        /// <summary>半峰宽(min), 检峰的 MinWidth 用
        /// </summary>
        public float halfW;
        /// <summary>含量, 及面积, 峰高, 含量占结果峰的 %; 信噪比 (PrepareRltPeaks 算出, 结果表用)
        /// </summary>
        public float amount = float.NaN, areaPer, heightPer, amountPer, sn = float.NaN;
        /// <summary>自定义列的标题及值 (PrepareRltPeaks 算出, 结果表用)
        /// </summary>
        public KeyValuePair<string, float>[] customs = new KeyValuePair<string, float>[0];
        public string name = "", manu_name;
        public Cmpd cmpd;
        public string GroupName = "";
        /// <summary>结果表中的行号
        /// </summary>
        public int rindex;
    }
}
