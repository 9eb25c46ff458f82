/*
 * The analysis engine of one run: the smoothed signal, the peaks found on it, the fraction marks,
 * and the noise and drift lines of the manual commands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace U2000.analysis
{
    public class analyse
    {
        /// <summary>采样参数
        /// </summary>
        public class Argu
        {
            /// <summary>每秒采样数
            /// </summary>
            public float freq = 10;
        }
        public Argu argu = new Argu();
        /// <summary>原始信号 (Minutes 和 Execute 用)
        /// </summary>
        public List<float> values = new List<float>();
        public float Freq60 { get { return argu.freq * 60; } }
        /// <summary>已采样的分钟数
        /// </summary>
        public float Minutes { get { return values.Count / Freq60; } }
        public float[] smooth = new float[0];
        public List<peak> mpeaks = new List<peak>();
        /// <summary>峰组名
        /// </summary>
        public List<string> groups = new List<string>();
        /// <summary>馏分收集的起止样点
        /// </summary>
        public List<int> frac_starts = new List<int>(), frac_ends = new List<int>();
        /// <summary>噪声/漂移的平行线, 每条两点(min, 信号)
        /// </summary>
        public PointF[][] parallelENs, parallelEDs;
        /// <summary>最近一次峰-峰噪声
        /// </summary>
        public float baseTest1;
        public Integral Integral = new Integral();

        public static string sigvalue(float value, string unit)
        {
            throw new NotImplementedException("Analysis engine");
        }
        public bool Execute(ManuCommand mc, string unit)
        {
            throw new NotImplementedException("Analysis engine");
        }
        /// <summary>样点的位置(min, 平滑信号)
        /// </summary>
        public PointF RetDot(int sample)
        {
            throw new NotImplementedException("Analysis engine");
        }
        /// <summary>新峰对象, 派生类可给出自己的峰类
        /// </summary>
        protected virtual peak NewPeak() { return new peak(); }
    }
}
