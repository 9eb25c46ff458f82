/*
 * Instrument plug-in interfaces: a sub-device (ICtrl) and a detector channel (IChannel). The
 * workstation loads plug-ins that implement them; this library only passes them on.
 */
namespace Common.ICtrls
{
    /// <summary>子件
    /// </summary>
    public interface ICtrl { }

    /// <summary>检测通道子件
    /// </summary>
    public interface IChannel : ICtrl { }
}
