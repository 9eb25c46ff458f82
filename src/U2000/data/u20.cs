/*
 * The engine's view of a run: its signal, rate (analyse.argu), file names and the settings the
 * analysis reads. analysis smooths the signal, finds the peaks, runs the manual commands and ends
 * in PrepareRltPeaks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using U2000.analysis;
using U2000.calibrate;

namespace U2000.data
{
    public class u20
    {
        /// <summary>
        /// Holds the signal, the rate, the peaks and the integration settings. It must be set
        /// before ordinate_values or analysis is used, because both read through it.
        /// </summary>
        public analyse analyse;
        /// <summary>结果峰
        /// </summary>
        public List<peak> RltPeaks = new List<peak>();
        /// <summary>
        /// A null background, or one with an empty smooth, turns deduction off whatever DeductBkgnd
        /// says.
        /// </summary>
        public Background background;
        public Cmpds cmpds = new Cmpds();
        public Calcu calcu = new Calcu();
        public string detector_unit = "mV";
        /// <summary>信号; 即 analyse 的原始数据, 采样中可增长
        /// </summary>
        public List<float> ordinate_values { get { return analyse.values; } set { analyse.values = value; } }
        public string path = "", fName = "", name = "", ext = "", fullname = "";

        public virtual void ParasFromMethod() { }
        /// <summary>init: 重新平滑; detect: 检峰; manual: 执行手动命令; 最后 PrepareRltPeaks
        /// </summary>
        public void analysis(bool init, bool detect, bool manual)
        {
            // init has to run before the first detect, because Detect works on what Smooth
            // produced. Deduction example: with a run at 10/s and a background at 5/s, run sample
            // 6 (0.6 s) maps to background sample 3. Indexes past the background's end reuse its
            // last value.
            if (init)
            {
                // ToArray copies the signal, so the deduction changes only what is smoothed.
                // ordinate_values keeps the raw run, and a later init without DeductBkgnd smooths
                // it unchanged.
                var raw = ordinate_values.ToArray();
                // The background is resampled by time: sample i lies at i / freq seconds.
                if (analyse.Integral.DeductBkgnd && background != null && background.smooth.Length > 0)
                    for (int i = 0; i < raw.Length; i++)
                        raw[i] -= background.smooth[Math.Min((int)Math.Round(i / analyse.argu.freq * background.freq), background.smooth.Length - 1)];
                analyse.Smooth(raw);
            }
            // Manual commands run after detection, so they act on the peaks just found.
            if (detect) analyse.Detect(calcu.WidthStyle, calcu.Width0, calcu.Width1);
            if (manual)
                foreach (var mc in analyse.Integral.mcs) analyse.Execute(mc, detector_unit);
            // This runs every time, so even analysis(false, false, false) recomputes the result
            // peaks and their values.
            PrepareRltPeaks();
        }
        /// <summary>结果峰: 峰属于峰顶落在其 PeakRT ± timeWidth/2 内的组分(多个则最近者), 一个组分只取其中离 PeakRT
        /// 最近的峰, 其余峰为未校准峰; 算出各峰的含量, 组,
        /// 信噪比及自定义列, 按 calcu.ResultStyle 选出结果峰, 再算各峰占结果峰的百分比
        /// </summary>
        public virtual void PrepareRltPeaks()
        {
            // There are four passes: assign compounds, keep one peak per compound, compute each
            // peak's values, then pick the results and their percentages.
            var peaks = analyse.mpeaks;
            // Each peak takes the nearest compound whose window holds its apex. On equal distances
            // the compound earlier in cmpds.List wins, because OrderBy is stable. A peak at 8.0
            // with windows C at 8 and D at 8.2, each ±0.25, goes to C.
            foreach (var pk in peaks)
                pk.cmpd = cmpds.List.Where(c => Math.Abs(pk.pkv.X - c.PeakRT) <= c.timeWidth / 2).OrderBy(c => Math.Abs(pk.pkv.X - c.PeakRT)).FirstOrDefault();
            // For each compound, every peak but the nearest loses it; ToList ends the query before
            // any cmpd is cleared. A peak cleared here stays uncalibrated even if another
            // compound's window holds it.
            foreach (var pk in peaks.Where(p => p.cmpd != null).GroupBy(p => p.cmpd).SelectMany(g => g.OrderBy(p => Math.Abs(p.pkv.X - g.Key.PeakRT)).Skip(1)).ToList())
                pk.cmpd = null;
            // After the pass above a compound has at most one peak, so the first match is its
            // peak, or null if it has none.
            Func<Cmpd, peak> find = c => peaks.Find(p => p.cmpd == c);
            Func<peak, RespStyle, float> resp = (p, style) => style == RespStyle.Area ? p.area : p.height;
            foreach (var pk in peaks)
            {
                var c = pk.cmpd;
                // An uncalibrated peak's amount is the response chosen by UncalStyle times
                // UncalFactor, for example 300 × 0.5 = 150.
                if (c == null) pk.amount = resp(pk, calcu.UncalStyle) * calcu.UncalFactor;
                else if (cmpds.AmtStyle == AmtStyle.Internal && c.istd != null)
                {
                    // With an internal standard, the response ratio goes through the compound's
                    // calibration and is scaled by istdAmount; the result is NaN when the standard
                    // has no peak. With an identity calibration, heights 40 over 80 and istdAmount
                    // 5 give 2.5.
                    var ipk = find(c.istd);
                    pk.amount = ipk == null ? float.NaN : c.func.Amount(resp(pk, cmpds.RespStyle) / resp(ipk, cmpds.RespStyle)) * c.istdAmount;
                }
                else pk.amount = c.func.Amount(resp(pk, cmpds.RespStyle));
                // The scale applies to every amount, uncalibrated ones too, after the
                // internal-standard step.
                if (calcu.UseAmtScale) pk.amount *= calcu.AmtScaleF;
                pk.GroupName = c == null ? "" : c.group;
                // S/N = 2H/h, h being the noise of the last peak-to-peak command.
                pk.sn = analyse.baseTest1 > 0 ? 2 * pk.height / analyse.baseTest1 : float.NaN;
            }
            // Custom columns follow calcu.CusCalcus order, and an empty formula gives NaN. The
            // lookup takes a 1-based compound number: 1 finds the peak of cmpds.List[0], while an
            // out-of-range number or a compound without a peak gives null.
            foreach (var pk in peaks)
                pk.customs = calcu.CusCalcus.Select(cc => new KeyValuePair<string, float>(cc.header, string.IsNullOrEmpty(cc.formula) ? float.NaN :
                    cc.Value(pk, n => n >= 1 && n <= cmpds.List.Count ? find(cmpds.List[n - 1]) : null))).ToArray();

            // ResultStyle 0 takes every peak; 1 takes calibrated peaks in mpeaks order; any other
            // value takes one peak per compound in compound-list order, skipping compounds that
            // have no peak.
            var rlt = calcu.ResultStyle == 0 ? peaks : calcu.ResultStyle == 1 ? peaks.Where(p => p.cmpd != null) : cmpds.List.Select(find).Where(p => p != null);
            // Drops the peaks of compounds that serve as some compound's internal standard.
            if (calcu.HideInternal) rlt = rlt.Where(p => !cmpds.List.Any(c => c.istd != null && c.istd == p.cmpd));
            RltPeaks = rlt.ToList();
            // Holds the distinct non-empty group names of the result peaks.
            analyse.groups = RltPeaks.Select(p => p.GroupName).Where(g => g != "").Distinct().ToList();
            // The totals come from the result peaks only, and NaN amounts are left out of the
            // amount total.
            float area = RltPeaks.Sum(p => p.area), height = RltPeaks.Sum(p => p.height), amount = RltPeaks.Where(p => !float.IsNaN(p.amount)).Sum(p => p.amount);
            // Every peak gets percentages, including peaks outside the results, all measured
            // against the result totals. For example, result areas 30 and 70 give 30 % and 70 %.
            foreach (var pk in peaks)
            {
                pk.areaPer = 100 * pk.area / area;
                pk.heightPer = 100 * pk.height / height;
                pk.amountPer = 100 * pk.amount / amount;
            }
        }
    }

    /// <summary>背景谱图
    /// </summary>
    public class Background
    {
        /// <summary>每秒采样数
        /// </summary>
        public float freq = 10;
        /// <summary>
        /// Background signal sampled freq times a second, so its length divided by freq is its
        /// duration in seconds.
        /// </summary>
        public float[] smooth = new float[0];
        public string file = "";

        /// <summary>
        /// Reads the layout that Write produces: file name, rate, count, then that many values. The
        /// two methods must change together.
        /// </summary>
        public void Read(BinaryReader br)
        {
            file = br.ReadString();
            freq = br.ReadSingle();
            smooth = new float[br.ReadInt32()];
            for (int i = 0; i < smooth.Length; i++) smooth[i] = br.ReadSingle();
        }
        public void Write(BinaryWriter bw)
        {
            bw.Write(file);
            bw.Write(freq);
            bw.Write(smooth.Length);
            foreach (var v in smooth) bw.Write(v);
        }
    }

    /// <summary>手动峰名
    /// </summary>
    public class ManuName
    {
        public string name = "";
        public float time;
    }
}
