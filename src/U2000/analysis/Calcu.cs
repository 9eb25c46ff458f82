/*
 * The Calculate part's quantitative settings: the pharmacopoeia criterion, peak width and formula
 * choices, uncalibrated peaks, amount scaling, column data, the result table and four custom
 * formulas. From and Identical go through Write, so every setting Write keeps is copied and compared.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using U2000.calibrate;

namespace U2000.analysis
{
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
        public List<CusCalcu> CusCalcus = new List<CusCalcu> { new CusCalcu(), new CusCalcu(), new CusCalcu(), new CusCalcu() };

        public bool Identical(Calcu calcu)
        {
            return gbl.Bytes(Write).SequenceEqual(gbl.Bytes(calcu.Write));
        }
        public void From(Calcu calcu)
        {
            gbl.Copy(calcu.Write, Read);
        }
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
    }
}
