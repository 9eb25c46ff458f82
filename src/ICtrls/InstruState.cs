/*
 * Lists the instrument's active sub-screen: baseline test, sampling or wave scan.
 */
namespace Common.ICtrls
{
    /// <summary>
    /// None comes first, so it is the enum's default value.
    /// </summary>
    public enum InstruState { None, 
        /// <summary>
        /// 测试基线子界面
        /// </summary>
        ViewBase,
        /// <summary>
        /// 采样子界面
        /// </summary>
        Sample,
        /// <summary>
        /// 波形扫描子界面
        /// </summary>
        WaveScan
    }
}
