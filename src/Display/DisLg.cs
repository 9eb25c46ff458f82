/*
 * The logical range a display shows: time in minutes across, signal up.
 */
using System;

namespace Common.Display
{
    public class DisLg : ICloneable
    {
        /// <summary>全逻辑: 显示整张谱图, 忽略下面的范围
        /// </summary>
        public bool Full;
        public float X1 = 0, X2 = 10, Y1 = 0, Y2 = 100;
        public DisLg(bool full) { Full = full; }
        public object Clone() { return MemberwiseClone(); }
    }
}
