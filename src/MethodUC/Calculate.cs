/*
 * Keeps a method part's quantitative calculation settings in D and reports how they differ from
 * another part's as audit items. Changes, Identical and From each run the mPart version first and
 * then handle D. Read and Write also go base first, then a version number of 0, then D, so the two
 * must stay in step. In Changes, this part's value is passed before the other part's value. The
 * helper functions turn enum settings into display text.
 */
using System.Collections.Generic;
using System.IO;
using U2000.analysis;
using U2000.calibrate;
using System.Windows.Forms;

namespace Common.MethodUC
{
    #region 计算方法
    public class Calculate : mPart
    {
        /// <summary>当前化学物质名称
        /// </summary>
        public List<string> CurNames = new List<string>();
        /// <summary>定量计算
        /// </summary>
        public Calcu D = new Calcu();

        /// <summary>获取所有修改变量之差异
        /// </summary>
        public override List<Common.UserMgr.AuditItem> Changes(mPart part)
        {
            // The base differences come first, and this class's entries are added to the same
            // list.
            List<Common.UserMgr.AuditItem> rlt = base.Changes(part);
            // The cast throws InvalidCastException unless part is a Calculate.
            Calcu d = ((Calculate)part).D;
            init_chg(rlt, Txts.Calculate.Calculate + ": ");

            change(Txts.Calculate.Criterion, D.Criteria, d.Criteria, CriteriaValue);
            // The custom-only settings are compared only when the other part's Criteria is Custom.
            // Switching from Custom to a preset therefore logs only the criterion.
            if (d.Criteria == CalcuCriteria.Custom)
            {
                change(Txts.ItgResult.Width, D.WidthStyle, d.WidthStyle, WidthStyleValue);
                // The other part's WidthStyle chooses the compared value: 0 compares Width0 under
                // General, and any other value compares Width1 under Tangent.
                if (d.WidthStyle == 0)
                    change(Txts.Calculate.General + Txts.Calculate.HeightPer, D.Width0, d.Width0);
                else
                    change(Txts.Calculate.Tangent + Txts.Calculate.HeightPer, D.Width1, d.Width1);
                change(Txts.ItgResult.Effciency, D.EfficiencyStyle, d.EfficiencyStyle, FormulaNo);
                change(Txts.ItgResult.Resolution, D.ResolutionStyle, d.ResolutionStyle, FormulaNo);
            }
            change(Txts.Calculate.UncalibPeak + ", " + Txts.Calculate.UncalStyle, D.UncalStyle, d.UncalStyle, RespStyleValue);
            change(Txts.Calculate.UncalibPeak + ", " + Txts.Calculate.UncalFactor, D.UncalFactor, d.UncalFactor);

            change(Txts.Calculate.UseAmtScale, D.UseAmtScale, d.UseAmtScale, BoolValue);
            // The scale factor is logged under the same label as the on/off flag.
            change(Txts.Calculate.UseAmtScale, D.AmtScaleF, d.AmtScaleF);
            change(Txts.Calculate.UseAmtScale + ", " + Txts.Calculate.NewUnit, D.ScaleUnit, d.ScaleUnit);

            change(Txts.Calculate.UnretainTime, D.UnretainT, d.UnretainT);
            change(Txts.Calculate.ColumnLength, D.ColumnL, d.ColumnL);

            change(Txts.Calculate.HideInternal, D.HideInternal, d.HideInternal, BoolValue);

            change(Txts.Calculate.ResultTable, D.ResultStyle, d.ResultStyle, ResultStyleValue);

            // First pass: a custom formula whose header is not in the other part's list is logged
            // with "×" as the other value. It is numbered by its position in this list.
            for (int i = 0; i < D.CusCalcus.Count; i++)
            {
                CusCalcu cc = D.CusCalcus[i];
                bool eq = false;
                // Matching uses the header text only, and any one match counts.
                for (int j = 0; j < d.CusCalcus.Count; j++) if (d.CusCalcus[j].header == cc.header) eq = true;
                if (!eq) change(Txts.Calculate.Custom + (i + 1) + ", " + cc.header, cc.formula, "×");
            }

            // Second pass: every custom formula of the other part is logged against this part's
            // formula with the same header, or against "" when none exists. With duplicate headers
            // the last match wins, and the numbering follows the other part's list.
            for (int i = 0; i < d.CusCalcus.Count; i++)
            {
                CusCalcu cc = d.CusCalcus[i];
                string cf = "";
                for (int j = 0; j < D.CusCalcus.Count; j++) if (D.CusCalcus[j].header == cc.header) cf = D.CusCalcus[j].formula;
                change(Txts.Calculate.Custom + (i + 1) + ", " + cc.header, cf, cc.formula);
            }

            return rlt;
        }

        /// <summary>获取方法中各项的指标-值
        /// </summary>
        /// <param name="value">指标对应的枚举</param>
        public static string CriteriaValue(object value)
        {
            switch ((CalcuCriteria)value)
            {
                case CalcuCriteria.China: return Txts.Calculate.China;
                case CalcuCriteria.Europe: return Txts.Calculate.Europe;
                case CalcuCriteria.Japan: return Txts.Calculate.Japan;
                // Every value other than China, Europe and Japan, including Custom, is shown as
                // Custom.
                default: return Txts.Calculate.Custom;
            }
        }
        /// <summary>获取方法中各项的方法-值
        /// </summary>
        /// <param name="value">方法对应的枚举</param>
        string WidthStyleValue(object value)
        {
            // 0 shows General and any other number shows Tangent, matching the Width0/Width1
            // choice in Changes.
            return (int)value == 0 ? Txts.Calculate.General : Txts.Calculate.Tangent;
        }
        /// <summary>获取方法中各项的选项-值
        /// </summary>
        /// <param name="value">选项对应的枚举</param>
        string FormulaNo(object value)
        {
            // Turns a zero-based option into a one-based label, so 0 becomes Formula followed by
            // "1".
            return Txts.Calculate.Formula + ((int)value + 1).ToString();
        }

        /// <summary>获取方法中各项的类型-值
        /// </summary>
        /// <param name="value">类型对应的枚举</param>
        string ResultStyleValue(object value)
        {
            // 0 shows detected peaks, 1 shows calibrated peaks, and any other value shows by
            // compounds.
            return (int)value == 0 ? Txts.Calculate.DetectPeaks : ((int)value == 1 ? Txts.Calculate.CalibPeaks : Txts.Calculate.ByCompounds);
        }

        /// <summary>
        /// 当前定量定性方法部件，与另一个部件是否相同
        /// </summary>
        /// <param name="part">要比较的定量定性方法部件</param>
        /// <returns>返回比较结果</returns>
        public override bool Identical(mPart part)
        {
            // If the base parts differ, the check returns false before D is compared.
            if (!base.Identical(part)) return false;
            // For a non-Calculate part, as yields null, and reading cal.D then throws
            // NullReferenceException.
            Calculate cal = part as Calculate;
            return D.Identical(cal.D);
        }

        /// <summary>
        /// 方法整理
        /// </summary>
        public override void From(mPart part)
        {
            // Copies the base settings first and then D's settings; part must be a Calculate.
            base.From(part);
            Calculate cal = part as Calculate;
            D.From(cal.D);
        }

        /// <summary>
        /// 读取定量定性方法信息
        /// </summary>
        /// <param name="br">读文件</param>
        public override void Read(BinaryReader br)
        {
            base.Read(br);
            int ver = br.ReadInt32();
            // Only version 0 is read. Any other version returns after the base data, leaving D
            // unchanged and its bytes unread.
            if (ver != 0) return;
            D.Read(br);
        }

        /// <summary>
        /// 定量定性方法信息写入
        /// </summary>
        /// <param name="bw">写文件</param>
        public override void Write(BinaryWriter bw)
        {
            base.Write(bw);
            // Writes the version number that Read checks before D, so the written order must match
            // the read order.
            bw.Write(0);
            D.Write(bw);
        }
    }
    #endregion
}
