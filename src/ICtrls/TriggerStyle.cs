/*
 * Data-acquisition trigger kinds passed to TriggerClick: start, stop, abort, or exit.
 */
namespace Common.ICtrls
{
    /// <summary>
    /// Start is the first member, so an unset TriggerStyle reads as Start.
    /// </summary>
    public enum TriggerStyle
    {
        /// <summary>
        /// 数据采集开始
        /// </summary>
        Start,
        /// <summary>
        /// 数据采集停止
        /// </summary>
        Stop,  
        /// <summary>
        /// 数据采集中止
        /// </summary>
        Abort,
        /// <summary>
        /// 退出
        /// </summary>
        Exit
    }
}
