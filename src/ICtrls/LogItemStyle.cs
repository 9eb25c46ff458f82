/*
 * Categories of operation log entries, passed as the first argument of WriteLogHandler to mark
 * what kind of action is logged.
 */
namespace Common.ICtrls
{
    public enum LogItemStyle
    {
        None,
        /// <summary>
        /// 测试
        /// </summary>
        Sample,
        /// <summary>
        /// 打印/保存/通入
        /// </summary>
        RptPrint,
        /// <summary>
        /// 下位机设置
        /// </summary>
        InsConfig,
        InsConfig1,
        InsConfig2
    }
}
