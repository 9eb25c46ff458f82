/*
 * The Calculate part's quantitative settings: the pharmacopoeia criterion, peak width and formula
 * choices, uncalibrated peaks, amount scaling, column data, the result table and four custom
 * formulas. From and Identical go through Write, so every setting Write keeps is copied and compared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using U2000.calibrate;

namespace U2000.analysis
{
    /// <summary>
    /// The values are stored as their int value by Write, so reordering them would change how saved
    /// settings read back.
    /// </summary>
    public enum CalcuCriteria { China, Europe, Japan, Custom }

    public class Calcu
    {
        public CalcuCriteria Criteria = CalcuCriteria.China;
        /// <summary>峰宽: 0 常规, 在 Width0 % 峰高处; 1 切线, 在 Width1 % 峰高处作切线
        /// </summary>
        public int WidthStyle = 0;
        public float Width0 = 50, Width1 = 60.7f;
        public int EfficiencyStyle = 0, ResolutionStyle = 0;
        /// <summary>未校准峰的响应方式及校正因子
        /// </summary>
        public RespStyle UncalStyle = RespStyle.Area;
        public float UncalFactor = 0;
        public bool UseAmtScale = false;
        public float AmtScaleF = 1;
        public string ScaleUnit = "";
        /// <summary>死时间(min), 柱长(mm)
        /// </summary>
        public float UnretainT = 0, ColumnL = 0;
        public bool HideInternal = false;
        /// <summary>结果表格: 0 检出峰, 1 已校准峰, 2 按组分
        /// </summary>
        public int ResultStyle = 0;
        /// <summary>
        /// There are four empty custom columns by default; Read replaces them with however many the
        /// stream holds.
        /// </summary>
        public List<CusCalcu> CusCalcus = new List<CusCalcu> { new CusCalcu(), new CusCalcu(), new CusCalcu(), new CusCalcu() };

        public bool Identical(Calcu calcu)
        {
            // Comparing the serialized bytes means floats compare bit by bit: NaN equals NaN with
            // the same bits, while 0 and -0 differ.
            return gbl.Bytes(Write).SequenceEqual(gbl.Bytes(calcu.Write));
        }
        public void From(Calcu calcu)
        {
            // Copying goes through Write and Read, so CusCalcus gets new entries and no list or
            // column object is shared with the source.
            gbl.Copy(calcu.Write, Read);
        }
        /// <summary>
        /// The read order must match Write field for field, or every later field is misread.
        /// </summary>
        public void Read(BinaryReader br)
        {
            Criteria = (CalcuCriteria)br.ReadInt32();
            WidthStyle = br.ReadInt32();
            Width0 = br.ReadSingle(); Width1 = br.ReadSingle();
            EfficiencyStyle = br.ReadInt32(); ResolutionStyle = br.ReadInt32();
            UncalStyle = (RespStyle)br.ReadInt32(); UncalFactor = br.ReadSingle();
            UseAmtScale = br.ReadBoolean(); AmtScaleF = br.ReadSingle(); ScaleUnit = br.ReadString();
            UnretainT = br.ReadSingle(); ColumnL = br.ReadSingle();
            HideInternal = br.ReadBoolean();
            ResultStyle = br.ReadInt32();
            // The list is cleared first, so the four default columns are not kept in front of the
            // stored ones.
            CusCalcus.Clear();
            for (int i = br.ReadInt32(); i > 0; i--)
                CusCalcus.Add(new CusCalcu { header = br.ReadString(), formula = br.ReadString() });
        }
        public void Write(BinaryWriter bw)
        {
            bw.Write((int)Criteria);
            bw.Write(WidthStyle);
            bw.Write(Width0); bw.Write(Width1);
            bw.Write(EfficiencyStyle); bw.Write(ResolutionStyle);
            bw.Write((int)UncalStyle); bw.Write(UncalFactor);
            bw.Write(UseAmtScale); bw.Write(AmtScaleF); bw.Write(ScaleUnit);
            bw.Write(UnretainT); bw.Write(ColumnL);
            bw.Write(HideInternal);
            bw.Write(ResultStyle);
            bw.Write(CusCalcus.Count);
            foreach (var cc in CusCalcus)
            {
                bw.Write(cc.header); bw.Write(cc.formula);
            }
        }
    }

    /// <summary>自定义列: 标题及公式
    /// </summary>
    public class CusCalcu
    {
        public string header = "", formula = "";
        /// <summary>报告中的一行, 无公式为 ""
        /// </summary>
        public string Line { get { return string.IsNullOrEmpty(formula) ? "" : header + " = " + formula; } }

        /// <summary>峰的量的名称, 长者在前
        /// </summary>
        private static readonly string[] names = { "保留时间", "半峰宽", "峰宽", "面积", "峰高", "高度", "含量" };

        /// <summary>公式对峰 pk 的值: 四则运算, 括号, √(作用于其后一项), 峰的量 (names), "组分N." 指第 N 个组分的峰
        /// (cmpdPeak 给出, 找不到为 null); 公式有误为 NaN
        /// </summary>
        public float Value(peak pk, Func<int, peak> cmpdPeak)
        {
            // Spaces are removed first. The position i is shared by all three nested functions,
            // which consume f from left to right.
            string f = formula.Replace(" ", "");
            int i = 0;
            Func<char, bool> eat = c => { if (i < f.Length && f[i] == c) { i++; return true; } return false; };
            // The functions are declared before they are assigned because term, expr and factor
            // call one another recursively.
            Func<float> expr = null, factor = null;
            // Products and quotients are grouped left to right, e.g. "8/2*2" gives 8.
            Func<float> term = () =>
            {
                float v = factor();
                while (true)
                    if (eat('*') || eat('×')) v *= factor();
                    else if (eat('/') || eat('÷')) v /= factor();
                    else return v;
            };
            // expr calls term for each operand, so * and / bind tighter than + and -, e.g. "1+2*3"
            // gives 7.
            expr = () =>
            {
                float v = term();
                while (true)
                    if (eat('+')) v += term();
                    else if (eat('-')) v -= term();
                    else return v;
            };
            factor = () =>
            {
                // Unary minus and √ take only the next factor, e.g. "-2*3" is (-2)*3 and "√4*2" is
                // 2*2 = 4.
                if (eat('-')) return -factor();
                if (eat('√')) return (float)Math.Sqrt(factor());
                if (eat('('))
                {
                    float v = expr();
                    if (!eat(')')) throw new FormatException();
                    return v;
                }
                int start = i;
                while (i < f.Length && (char.IsDigit(f[i]) || f[i] == '.')) i++;
                // A number with two dots makes float.Parse throw, which the catch turns into NaN.
                if (i > start) return float.Parse(f.Substring(start, i - start), CultureInfo.InvariantCulture);
                var p = pk;
                // "组分2.面积", for example, reads number 2, calls cmpdPeak(2) and takes that peak's
                // area. "组分" without a number makes int.Parse throw, which gives NaN.
                if (f.Substring(i).StartsWith("组分"))
                {
                    i += 2;
                    while (i < f.Length && char.IsDigit(f[i])) i++;
                    p = cmpdPeak(int.Parse(f.Substring(start + 2, i - start - 2)));
                    if (!eat('.')) throw new FormatException();
                }
                // If no quantity name matches here, First throws, so an empty or unknown formula
                // gives NaN.
                string name = names.First(n => f.Substring(i).StartsWith(n));
                i += name.Length;
                // The name is consumed before the null check, so parsing continues and the NaN
                // spreads through the arithmetic.
                if (p == null) return float.NaN;
                switch (name)
                {
                    case "保留时间": return p.pkv.X;
                    case "半峰宽": return p.halfW;
                    case "峰宽": return p.wthR.X - p.wthL.X;
                    case "面积": return p.area;
                    case "含量": return p.amount;
                    // The default case serves both height names.
                    default: return p.height;
                }
            };
            try
            {
                float v = expr();
                // Characters left over, e.g. a stray ")", give NaN. Division by zero gives an
                // infinity, not NaN.
                return i == f.Length ? v : float.NaN;
            }
            catch (Exception)
            {
                return float.NaN;
            }
        }
    }
}
