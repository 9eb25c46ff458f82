/*
 * The engine's view of a run: its signal, rate (analyse.argu), file names and the settings the
 * analysis reads. analysis smooths the signal, finds the peaks, runs the manual commands and ends
 * in PrepareRltPeaks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using U2000.analysis;
using U2000.calibrate;

namespace U2000.data
{
    public class u20
    {
        public analyse analyse;
        /// <summary>结果峰
        /// </summary>
        public List<peak> RltPeaks = new List<peak>();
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
            if (init)
            {
                var raw = ordinate_values.ToArray();
                // The background is resampled by time: sample i lies at i / freq seconds.
                if (analyse.Integral.DeductBkgnd && background != null && background.smooth.Length > 0)
                    for (int i = 0; i < raw.Length; i++)
                        raw[i] -= background.smooth[Math.Min((int)Math.Round(i / analyse.argu.freq * background.freq), background.smooth.Length - 1)];
                analyse.Smooth(raw);
            }
            if (detect) analyse.Detect(calcu.WidthStyle, calcu.Width0, calcu.Width1);
            if (manual)
                foreach (var mc in analyse.Integral.mcs) analyse.Execute(mc, detector_unit);
            PrepareRltPeaks();
        }
        /// <summary>结果峰: 检出的各峰
        /// </summary>
        public virtual void PrepareRltPeaks()
        {
            RltPeaks = new List<peak>(analyse.mpeaks);
        }
    }

    /// <summary>背景谱图
    /// </summary>
    public class Background
    {
        /// <summary>每秒采样数
        /// </summary>
        public float freq = 10;
        public float[] smooth = new float[0];
        public string file = "";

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
