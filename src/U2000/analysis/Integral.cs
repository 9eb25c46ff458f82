/*
 * Integration settings: the global thresholds, the timed rows that change them between two times,
 * and the manual commands run after detection. Times are in minutes, heights in the detector unit,
 * areas in unit·s and drift in unit/min.
 */
using System.Collections.Generic;
using System.IO;

namespace U2000.analysis
{
    public class Integral
    {
        /// <summary>扣除背景
        /// </summary>
        public bool DeductBkgnd = false;
        /// <summary>样品量
        /// </summary>
        public float SampleAmount = 1;
        public float MinWidth = 0.02f, MinHeight = 0, MinArea = 0;
        /// <summary>锁定时间: 此前不检峰
        /// </summary>
        public float LockTime = 0;
        public float AutoWidthT = 0;
        /// <summary>斜率阈值(unit/min), 低于它视为基线
        /// </summary>
        public float Drift = 5;
        /// <summary>负峰阈值: 相对基线的偏移
        /// </summary>
        public float Negtive = -10;
        /// <summary>定时积分
        /// </summary>
        public List<ProgPara> pps = new List<ProgPara>();
        /// <summary>手动积分
        /// </summary>
        public List<ManuCommand> mcs = new List<ManuCommand>();

        /// <summary>ItgResult.Read 用
        /// </summary>
        public void Read(BinaryReader br)
        {
            DeductBkgnd = br.ReadBoolean();
            SampleAmount = br.ReadSingle();
            MinWidth = br.ReadSingle(); MinHeight = br.ReadSingle(); MinArea = br.ReadSingle();
            LockTime = br.ReadSingle(); AutoWidthT = br.ReadSingle();
            Drift = br.ReadSingle(); Negtive = br.ReadSingle();
            pps.Clear();
            for (int i = br.ReadInt32(); i > 0; i--)
                pps.Add(new ProgPara
                {
                    TimeA = br.ReadSingle(), TimeB = br.ReadSingle(), MinWidth = br.ReadSingle(),
                    MinHeight = br.ReadSingle(), MinArea = br.ReadSingle(), Drift = br.ReadSingle(),
                    Negtive = br.ReadSingle(), Lock = br.ReadBoolean(), Hold = br.ReadBoolean(), Tail = br.ReadBoolean()
                });
            mcs.Clear();
            for (int i = br.ReadInt32(); i > 0; i--)
                mcs.Add(new ManuCommand((ManualStyle)br.ReadInt32(), br.ReadSingle(), br.ReadSingle()) { result = br.ReadString() });
        }
        /// <summary>ItgResult.Write 用
        /// </summary>
        public void Write(BinaryWriter bw)
        {
            bw.Write(DeductBkgnd);
            bw.Write(SampleAmount);
            bw.Write(MinWidth); bw.Write(MinHeight); bw.Write(MinArea);
            bw.Write(LockTime); bw.Write(AutoWidthT);
            bw.Write(Drift); bw.Write(Negtive);
            bw.Write(pps.Count);
            foreach (var p in pps)
            {
                bw.Write(p.TimeA); bw.Write(p.TimeB); bw.Write(p.MinWidth);
                bw.Write(p.MinHeight); bw.Write(p.MinArea); bw.Write(p.Drift);
                bw.Write(p.Negtive); bw.Write(p.Lock); bw.Write(p.Hold); bw.Write(p.Tail);
            }
            bw.Write(mcs.Count);
            foreach (var mc in mcs)
            {
                bw.Write((int)mc.style); bw.Write(mc.time1); bw.Write(mc.time2); bw.Write(mc.result);
            }
        }
    }

    /// <summary>定时积分行: TimeA 到 TimeB 之间的阈值; NaN 为沿用全局值
    /// </summary>
    public class ProgPara
    {
        public float TimeA, TimeB;
        public float MinWidth = float.NaN, MinHeight = float.NaN, MinArea = float.NaN, Drift = float.NaN, Negtive = float.NaN;
        /// <summary>锁定: 其间不检峰
        /// </summary>
        public bool Lock, Hold, Tail;
    }

    public enum ManualStyle { PkToPk, Slope }

    /// <summary>手动积分命令
    /// </summary>
    public class ManuCommand
    {
        public ManualStyle style;
        public float time1, time2;
        /// <summary>执行结果文字, 未执行时为数据不足
        /// </summary>
        public string result = txts.U2000.NotEnoughField;
        public ManuCommand(ManualStyle style, float time1, float time2)
        {
            this.style = style; this.time1 = time1; this.time2 = time2;
        }
    }
}
