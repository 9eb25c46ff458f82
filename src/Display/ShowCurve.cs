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

        /// <summary>屏幕上的曲线点: 显示时间范围内的样点, 每个像素列至多一点; 无可画时为 null
        /// </summary>
        public PointF[] AsyncWritePlay(FrameDis dis)
        {
            if (values == null || values.Length == 0) return null;
            int i1 = Math.Max(0, (int)Math.Floor(dis.disLg.X1 * freq60));
            int i2 = Math.Min(values.Length - 1, (int)Math.Ceiling(dis.disLg.X2 * freq60));
            if (i2 < i1) return null;
            int step = (i2 - i1) / Math.Max(1, dis.rect.Width) + 1;
            var ss = new PointF[(i2 - i1) / step + 1];
            float last = values[i1];
            for (int n = 0; n < ss.Length; n++)
            {
                // Of a column's samples the one farthest from the previous point, so narrow peaks keep their tips.
                int a = i1 + n * step, k = a;
                for (int j = a + 1; j < a + step && j <= i2; j++)
                    if (Math.Abs(values[j] - last) > Math.Abs(values[k] - last)) k = j;
                last = values[k];
                ss[n] = dis.lgToScr(new PointF(k / freq60, values[k] + offset), true);
            }
            return ss;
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
