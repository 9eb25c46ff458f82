/*
 * The display texts of the compounds' settings, and the values of the result table's columns.
 */
using System;
using Common.Data;
using U2000.analysis;
using U2000.calibrate;

namespace Common.MethodUC
{
    public static class CompoundsUC
    {
        public static string RetRespStyle(RespStyle style) { return style == RespStyle.Area ? Txts.ItgResult.Area : Txts.ItgResult.Height; }
        public static string RetAmtStyle(AmtStyle style) { return style == AmtStyle.External ? "外标法" : "内标法"; }
        public static string RetCurveFit(CurveFit fit) { return fit == CurveFit.Linear ? "线性" : "二次"; }
        public static string RetOriStyle(bool original) { return original ? "过原点" : "不过原点"; }
    }

    public static class ItgResultUC
    {
        /// <summary>结果表一列的峰值: float (NaN 为空白) 或 string
        /// </summary>
        public static object pk_result(Peak pk, bool byHeader, string clm_name, string header)
        {
            throw new NotImplementedException("Calibration, amounts and the result table");
        }
        /// <summary>结果表一列的峰组值: 组名或组内各峰之和
        /// </summary>
        public static object gp_result(string group, bool byHeader, string clm_name, peak[] rps)
        {
            throw new NotImplementedException("Calibration, amounts and the result table");
        }
        public static string ManuStyleStr(ManualStyle style) { return style == ManualStyle.PkToPk ? "峰-峰噪声" : "斜率漂移"; }
    }
}
