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
            throw new NotImplementedException("Analysis engine");
        }
        public virtual void PrepareRltPeaks()
        {
            throw new NotImplementedException("Analysis engine");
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
