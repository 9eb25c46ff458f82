/*
 * The interface texts, one text class a page, made like txtAbout: public string fields set from
 * literals, so a caller may replace any of them.
 */
namespace Common
{
    /// <summary>
    /// The text sets are fields that are not readonly, and each text is read at the moment of use.
    /// For example, CompoundsUC.RetRespStyle reads ItgResult.Area on every call, so replacing a
    /// text changes later displays.
    /// </summary>
    public static class Txts
    {
        public static txtCalculate Calculate = new txtCalculate();
        public static txtItgResult ItgResult = new txtItgResult();
        public static txtBackup Backup = new txtBackup();
        public static txtCommon Common = new txtCommon();
        public static txtCompounds Compounds = new txtCompounds();
        public static txtOffMain OffMain = new txtOffMain();
        public static txtOnMain OnMain = new txtOnMain();
    }

    /// <summary>
    /// China, Europe, Japan and Custom label the CalcuCriteria values of the same names. General
    /// and Tangent label WidthStyle 0 and 1, and DetectPeaks, CalibPeaks and ByCompounds label
    /// ResultStyle 0, 1 and 2.
    /// </summary>
    public class txtCalculate
    {
        public string Calculate = "计算";
        public string Criterion = "标准";
        public string China = "中国药典";
        public string Europe = "欧洲药典";
        public string Japan = "日本药典";
        public string Custom = "自定义";
        public string General = "常规";
        public string Tangent = "切线";
        public string HeightPer = "峰高%";
        public string Formula = "公式";
        public string UncalibPeak = "未校准峰";
        public string UncalStyle = "响应方式";
        public string UncalFactor = "校正因子";
        public string UseAmtScale = "含量换算";
        public string AmtScaleF = "换算系数";
        public string NewUnit = "新单位";
        public string UnretainTime = "死时间";
        public string ColumnLength = "柱长";
        public string Performance = "柱效参数";
        public string HideInternal = "隐藏内标";
        public string ResultTable = "结果表格";
        public string DetectPeaks = "检出峰";
        public string CalibPeaks = "已校准峰";
        public string ByCompounds = "按组分";
    }

    /// <summary>
    /// Area and Height are the response-style texts returned by CompoundsUC.RetRespStyle. Amount
    /// replaces the left side "y =" in FuncDis.LinkFunc's equations.
    /// </summary>
    public class txtItgResult
    {
        public string Width = "峰宽";
        public string Effciency = "柱效";
        public string Resolution = "分离度";
        public string MinHeight = "最小峰高";
        public string MinArea = "最小面积";
        public string Drift = "漂移";
        public string Negtive = "负峰阈值";
        public string Area = "面积";
        public string Height = "峰高";
        public string Amount = "含量";
        public string Total = "总计";
    }

    /// <summary>
    /// These are status texts for checking a backed-up file.
    /// </summary>
    public class txtBackup
    {
        public string NoKey = "未找到加密锁";
        public string FileIsnotMy = "非本工作站采集的文件";
        public string FileNoExists = "文件不存在";
        public string FileLoadFailed = "文件读取失败";
        public string Success = "校验一致";
        public string NoMatch = "校验不一致";
        public string Unknown = "未知结果";
        public string FileDeleted = "文件已删除";
    }

    /// <summary>
    /// These are common words for file commands and background files.
    /// </summary>
    public class txtCommon
    {
        public string File = "文件";
        public string BkgndFile = "背景文件";
        public string Load = "读取";
        public string Save = "保存";
        public string External = "外部";
    }

    /// <summary>
    /// These are labels for the compound settings and calibration-fit results. RespStyle and
    /// UncalStyle in txtCalculate share the same text.
    /// </summary>
    public class txtCompounds
    {
        public string RespStyle = "响应方式";
        public string AmtStyle = "定量方式";
        public string AmtUnit = "含量单位";
        public string CmpdName = "组分名";
        public string CurveFit = "拟合方式";
        public string OriStyle = "原点";
        public string Equation = "方程";
        public string CorrFactor = "相关系数";
        public string Residuum = "残差";
        public string CalibLevel = "校准级别";
    }

    /// <summary>
    /// UserItem and Locate carry their own trailing colon and space, so callers append the value
    /// directly.
    /// </summary>
    public class txtOffMain
    {
        public string Export = "导出";
        public string CurrentUser = "当前用户";
        public string UserItem = "用户: ";
        public string Locate = "定位: ";
    }

    /// <summary>
    /// These are refusal texts shown when a file may not be opened.
    /// </summary>
    public class txtOnMain
    {
        public string NoRight = "无权限";
        public string nrGuest = "访客仅能打开访客级文件";
        public string nrUserNom = "无权打开其他系的用户文件";
    }
}
