/*
 * The display texts of the compounds' settings, and the values of the result table's columns.
 */
using System;
using System.Linq;
using Common.Data;
using U2000.analysis;
using U2000.calibrate;

namespace Common.MethodUC
{
    /// <summary>
    /// Each method maps its first named value to its own text and every other value to the second
    /// text, so a value added to the enum later shows the second text.
    /// </summary>
    public static class CompoundsUC
    {
        public static string RetRespStyle(RespStyle style) { return style == RespStyle.Area ? Txts.ItgResult.Area : Txts.ItgResult.Height; }
        public static string RetAmtStyle(AmtStyle style) { return style == AmtStyle.External ? "外标法" : "内标法"; }
        public static string RetCurveFit(CurveFit fit) { return fit == CurveFit.Linear ? "线性" : "二次"; }
        public static string RetOriStyle(bool original) { return original ? "过原点" : "不过原点"; }
    }

    public static class ItgResultUC
    {
        /// <summary>结果表一列的峰值: float (NaN 为空白) 或 string. other: 峰不属当前谱图, 自定义列只按标题 header 找值
        /// </summary>
        public static object pk_result(Peak pk, bool other, string clm_name, string header)
        {
            if (clm_name.StartsWith("clmCustom"))
            {
                // For a peak from another chromatogram, the custom value is found by the column
                // header as key. Otherwise the index is the 1-based number after the 9-letter
                // prefix, e.g. "clmCustom3" gives index 2; a suffix that is not a number makes
                // int.Parse throw.
                int i = other ? Array.FindIndex(pk.customs, c => c.Key == header) : int.Parse(clm_name.Substring(9)) - 1;
                // Both a failed header lookup (-1) and an index past the peak's customs give NaN,
                // which shows as a blank cell.
                return i >= 0 && i < pk.customs.Length ? pk.customs[i].Value : float.NaN;
            }
            switch (clm_name)
            {
                case "clmCmpdName": return pk.name;
                case "clmRetainTime": return pk.pkv.X;
                case "clmArea": return pk.area;
                case "clmAreaPer": return pk.areaPer;
                case "clmHeight": return pk.height;
                case "clmHeightPer": return pk.heightPer;
                case "clmAmount": return pk.amount;
                case "clmAmountPer": return pk.amountPer;
                // The width is the X distance between the right and left width points, in the same
                // unit as the retention time.
                case "clmWidth": return pk.wthR.X - pk.wthL.X;
                case "clmHalfW": return pk.halfW;
                case "clmS_N": return pk.sn;
                default: return float.NaN;
            }
        }
        /// <summary>结果表一列的峰组值: 组名或组内各结果峰之和
        /// </summary>
        public static object gp_result(string group, bool other, string clm_name, peak[] rps)
        {
            if (clm_name == "clmCmpdName") return group;
            // Only peaks in the group are summed. A group with no peaks gives 0, and any NaN
            // member makes the sum NaN. The name column returns earlier, because its string value
            // would fail the float cast.
            return rps.Where(p => p.GroupName == group).Sum(p => (float)pk_result((Peak)p, other, clm_name, null));
        }
        public static string ManuStyleStr(ManualStyle style) { return style == ManualStyle.PkToPk ? "峰-峰噪声" : "斜率漂移"; }
    }
}
