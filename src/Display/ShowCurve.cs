/*
 * A curve shown over time: the smoothed signal, the background or an auxiliary trace (gradient,
 * flow, pressure...). A linked curve shows another's values and is never saved.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Common.ICtrls;

namespace Common.Display
{
    public class ShowCurve
    {
        /// <summary>values 属于别处, 不存盘
        /// </summary>
        private readonly bool linked;
        /// <summary>每分钟采样数
        /// </summary>
        public float freq60 = 600;
        public float[] values = new float[0];
        /// <summary>显示偏移(信号)
        /// </summary>
        public float offset;
        public AuxStyle style = AuxStyle.None;
        public string name = "", unit = "";

        public ShowCurve(bool linked) { this.linked = linked; }

        public float maxV { get { return values.Length == 0 ? 0 : values.Max(); } }
        /// <summary>可存盘: 自有且有数据
        /// </summary>
        public bool Valid { get { return !linked && values != null && values.Length > 0; } }

        /// <summary>屏幕上的曲线点
        /// </summary>
        public PointF[] AsyncWritePlay(FrameDis dis)
        {
            throw new NotImplementedException("Drawing a run");
        }
        public void Read(BinaryReader br)
        {
            style = (AuxStyle)br.ReadInt32();
            name = br.ReadString();
            unit = br.ReadString();
            values = new float[br.ReadInt32()];
            for (int i = 0; i < values.Length; i++) values[i] = br.ReadSingle();
        }
        public void Write(BinaryWriter bw)
        {
            bw.Write((int)style);
            bw.Write(name);
            bw.Write(unit);
            bw.Write(values.Length);
            foreach (var v in values) bw.Write(v);
        }
    }
}
