/*
 * The analysis engine of one run: the smoothed signal, the peaks found on it, the fraction marks,
 * and the noise and drift lines of the manual commands.
 *
 * Detection runs on the smoothed curve's slope (unit/min). A cluster starts where the slope passes
 * the drift threshold for a few samples running and ends where, after both a rise and a fall, it
 * stays under it as long. The cluster's baseline joins its two ends. Where the signal lies below
 * baseline + Negtive the cluster is in the negative domain; each domain's stretch is split into
 * peaks at its valleys, and the peaks that pass the thresholds are kept.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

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

        /// <summary>数值及单位的文字
        /// </summary>
        public static string sigvalue(float value, string unit)
        {
            return value.ToString("G4") + " " + unit;
        }
        /// <summary>样点的位置(min, 平滑信号)
        /// </summary>
        public PointF RetDot(int sample)
        {
            return new PointF(sample / Freq60, smooth[sample]);
        }
        /// <summary>新峰对象, 派生类可给出自己的峰类
        /// </summary>
        protected virtual peak NewPeak() { return new peak(); }

        /// <summary>手动命令: 在 time1 到 time2 的原始信号上拟合直线, 两条平行线包住信号;
        /// PkToPk 给出其间距(噪声), Slope 给出斜率(漂移, unit/min)
        /// </summary>
        public bool Execute(ManuCommand mc, string unit)
        {
            int i1 = (int)Math.Round(mc.time1 * Freq60), i2 = (int)Math.Round(mc.time2 * Freq60);
            if (mc.time1 < 0 || i2 <= i1)
            {
                mc.result = txts.U2000.ParaFail;
                return false;
            }
            if (i2 > values.Count || i2 - i1 < 3)
            {
                mc.result = txts.U2000.NotEnoughField;
                return false;
            }
            double n = i2 - i1, sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int i = i1; i < i2; i++)
            {
                double x = i / Freq60, y = values[i];
                sx += x; sy += y; sxx += x * x; sxy += x * y;
            }
            float k = (float)((n * sxy - sx * sy) / (n * sxx - sx * sx)), b = (float)((sy - k * sx) / n);
            float lo = float.MaxValue, hi = float.MinValue;
            for (int i = i1; i < i2; i++)
            {
                float r = values[i] - (k * i / Freq60 + b);
                lo = Math.Min(lo, r); hi = Math.Max(hi, r);
            }
            float t1 = i1 / Freq60, t2 = (i2 - 1) / Freq60;
            var lines = new[] { lo, hi }.Select(o => new[] { new PointF(t1, k * t1 + b + o), new PointF(t2, k * t2 + b + o) }).ToArray();
            if (mc.style == ManualStyle.PkToPk)
            {
                baseTest1 = hi - lo;
                parallelENs = lines;
                mc.result = sigvalue(baseTest1, unit);
            }
            else
            {
                parallelEDs = lines;
                mc.result = sigvalue(k, unit + "/min");
            }
            return true;
        }

        /// <summary>5 点滑动平均
        /// </summary>
        internal void Smooth(float[] raw)
        {
            smooth = new float[raw.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                int a = Math.Max(0, i - 2), b = Math.Min(raw.Length - 1, i + 2);
                float sum = 0;
                for (int j = a; j <= b; j++) sum += raw[j];
                smooth[i] = sum / (b - a + 1);
            }
        }

        /// <summary>定时积分行在 time 处的值, 无则为全局值
        /// </summary>
        private float para(float time, Func<ProgPara, float> value, float global)
        {
            foreach (var p in Integral.pps)
                if (p.TimeA <= time && time < p.TimeB && !float.IsNaN(value(p))) return value(p);
            return global;
        }

        /// <summary>检峰, 峰宽按 widthStyle (0: 在 width0 % 峰高处; 1: 在 width1 % 处作切线)
        /// </summary>
        internal void Detect(int widthStyle, float width0, float width1)
        {
            mpeaks.Clear();
            var s = smooth;
            int n = s.Length, k = Math.Max(3, (int)(Integral.MinWidth * Freq60 / 5));
            if (n < 2 * k + 2) return;
            var d = new float[n];
            for (int i = 1; i < n - 1; i++) d[i] = slope(i);
            // state: 0 on the baseline; otherwise in a cluster, with run counting steep or flat samples.
            int start = 0, run = 0, state = 0;
            bool rise = false, fall = false;
            for (int i = 1; i < n - 1; i++)
            {
                float thr = para(i / Freq60, p => p.Drift, Integral.Drift);
                bool steep = Math.Abs(d[i]) > thr;
                if (state == 0)
                {
                    run = !steep ? 0 : run > 0 && Math.Sign(d[i]) == Math.Sign(d[i - 1]) ? run + 1 : 1;
                    if (run < k) continue;
                    state = 1; start = i - k; rise = fall = false; run = 0;
                }
                if (d[i] > thr) rise = true;
                if (d[i] < -thr) fall = true;
                run = steep ? 0 : run + 1;
                if ((run >= k && rise && fall) || i == n - 2)
                {
                    cluster(start, i - run + 1, widthStyle, width0, width1);
                    state = 0; run = 0;
                }
            }
        }

        /// <summary>一簇: 基线连接两端, 按正负域及谷点分峰
        /// </summary>
        private void cluster(int c1, int c2, int widthStyle, float width0, float width1)
        {
            var s = smooth;
            float b1 = s[c1], step = (s[c2] - s[c1]) / (c2 - c1);
            Func<int, float> bl = i => b1 + step * (i - c1);
            Func<int, float> r = i => s[i] - bl(i);
            int a = c1;
            for (int i = c1 + 1; i <= c2 + 1; i++)
            {
                Func<int, int> sign = j => r(j) < para(j / Freq60, p => p.Negtive, Integral.Negtive) ? -1 : 1;
                if (i <= c2 && sign(i) == sign(a)) continue;
                int sg = sign(a), end = Math.Min(i, c2);
                // Valleys: a fall past the threshold followed by a rise past it.
                int from = a, lowest = -1;
                bool falling = false;
                for (int j = a + 1; j < end; j++)
                {
                    float dj = sg * slope(j), thr = para(j / Freq60, p => p.Drift, Integral.Drift);
                    if (dj < -thr) falling = true;
                    if (falling && (lowest < 0 || sg * r(j) < sg * r(lowest))) lowest = j;
                    if (falling && dj > thr)
                    {
                        add(from, lowest, sg, bl, widthStyle, width0, width1);
                        from = lowest; lowest = -1; falling = false;
                    }
                }
                add(from, end, sg, bl, widthStyle, width0, width1);
                a = i;
            }
        }

        /// <summary>s[p1..p2] 上的一峰, 通过各阈值则加入 mpeaks
        /// </summary>
        private void add(int p1, int p2, int sg, Func<int, float> bl, int widthStyle, float width0, float width1)
        {
            if (p2 - p1 < 2) return;
            var s = smooth;
            int top = p1;
            for (int i = p1; i <= p2; i++) if (sg * (s[i] - bl(i)) > sg * (s[top] - bl(top))) top = i;
            float h = sg * (s[top] - bl(top)), t = top / Freq60, area = 0;
            if (h <= 0) return;
            for (int i = p1; i <= p2; i++) area += sg * (s[i] - bl(i)) / argu.freq;
            if (t < Integral.LockTime || Integral.pps.Any(p => p.Lock && p.TimeA <= t && t <= p.TimeB)) return;
            float halfL = cross(p1, top, sg, bl, 0.5f, -1).X, halfR = cross(top, p2, sg, bl, 0.5f, 1).X;
            if (h < para(t, p => p.MinHeight, Integral.MinHeight) || area < para(t, p => p.MinArea, Integral.MinArea)
                || halfR - halfL < para(t, p => p.MinWidth, Integral.MinWidth)) return;

            var pk = NewPeak();
            pk.pf1 = p1;
            pk.vs = s.Skip(p1).Take(p2 - p1 + 1).ToArray();
            pk.bs = Enumerable.Range(p1, p2 - p1 + 1).Select(bl).ToArray();
            pk.Positive = sg > 0;
            pk.height = h;
            pk.area = area;
            pk.halfW = halfR - halfL;
            pk.n1v = new PointF(p1 / Freq60, s[p1]);
            pk.n2v = new PointF(p2 / Freq60, s[p2]);
            pk.pkv = new PointF(t, s[top]);
            pk.bk1v = new PointF(p1 / Freq60, bl(p1));
            pk.bk2v = new PointF(p2 / Freq60, bl(p2));
            Func<float, float> blt = x => bl(0) + (bl(1) - bl(0)) * x * Freq60;
            if (widthStyle == 0)
            {
                pk.wthL = cross(p1, top, sg, bl, width0 / 100, -1);
                pk.wthR = cross(top, p2, sg, bl, width0 / 100, 1);
                pk.wthLb = new PointF(pk.wthL.X, blt(pk.wthL.X));
                pk.wthRb = new PointF(pk.wthR.X, blt(pk.wthR.X));
            }
            else
            {
                // Tangent at the flank point at width1 %: t on the curve, b where it meets the
                // baseline, tt at the apex level, bb a tenth of the height beyond the baseline.
                foreach (int side in new[] { -1, 1 })
                {
                    var tp = side < 0 ? cross(p1, top, sg, bl, width1 / 100, -1) : cross(top, p2, sg, bl, width1 / 100, 1);
                    int i = Math.Min(Math.Max((int)Math.Round(tp.X * Freq60), 1), s.Length - 2);
                    float ks = slope(i) - (bl(1) - bl(0)) * Freq60;
                    Func<float, PointF> at = y => { float x = tp.X + (y - (tp.Y - blt(tp.X))) / ks; return new PointF(x, blt(x) + y); };
                    var pb = at(0);
                    var pts = new[] { tp, pb, at(sg * h), at(-sg * h / 10), new PointF(tp.X, blt(tp.X)) };
                    if (side < 0) { pk.wthL1t = pts[0]; pk.wthL1b = pk.wthL = pts[1]; pk.wthL1tt = pts[2]; pk.wthL1bb = pts[3]; pk.wthLb = pts[4]; }
                    else { pk.wthR1t = pts[0]; pk.wthR1b = pk.wthR = pts[1]; pk.wthR1tt = pts[2]; pk.wthR1bb = pts[3]; pk.wthRb = pts[4]; }
                }
            }
            mpeaks.Add(pk);
        }

        /// <summary>平滑信号在样点 i 的斜率(unit/min)
        /// </summary>
        private float slope(int i) { return (smooth[i + 1] - smooth[i - 1]) / 2 * Freq60; }

        /// <summary>从 i1 到 i2 间信号穿过 frac 峰高的点(min, 信号); dir -1 为左侧(从峰顶向左找)
        /// </summary>
        private PointF cross(int i1, int i2, int sg, Func<int, float> bl, float frac, int dir)
        {
            var s = smooth;
            int top = dir < 0 ? i2 : i1, i = top;
            float level = frac * sg * (s[top] - bl(top));
            Func<int, float> y = j => sg * (s[j] - bl(j));
            while (i + dir >= i1 && i + dir <= i2 && y(i + dir) > level) i += dir;
            int j2 = Math.Min(Math.Max(i + dir, i1), i2);
            float f = y(i) == y(j2) ? 0 : (y(i) - level) / (y(i) - y(j2));
            float x = i + f * (j2 - i);
            return new PointF(x / Freq60, s[i] + f * (s[j2] - s[i]));
        }
    }
}
