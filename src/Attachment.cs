/*
 * Holds what both ends of a WCF backup exchange share. Backup supplies the reply strings, the size
 * limits and a buffered BasicHttpBinding. QueryRlt and CmdRlt carry a byte result code with
 * message text, and QueryRlt also carries a list of file names. TransFileMessage sends a file's
 * folder, name and outcome as SOAP headers and the file's bytes as the message body stream.
 */
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace Common
{
    #region 备份传输

    /// <summary>备份交互协议的常量
    /// </summary>
    public class Backup
    {
        /// <summary>服务器消息前缀
        /// </summary>
        public const string Server = "SERVER: ";
        /// <summary>成功的回应
        /// </summary>
        public const string Success = "SUCCESS";
        /// <summary>出错的回应
        /// </summary>
        public const string Error = "ERROR";

        /// <summary>文件大小上限, 2MB
        /// </summary>
        public const int MaxFileSize = 2 * 1024 * 1024;        
        /// <summary>缓冲值, 20M
        /// </summary>
        private const int MaxBufferSize = 20 * 1024 * 1024;

        /// <summary>备份交互所用的绑定, 必定是 Buffered 模式
        /// </summary>
        public static BasicHttpBinding NewBinding()
        {
            var binding = new BasicHttpBinding();
            // Buffered mode reads the whole message, including the file stream body, into memory
            // before it is delivered, rather than streaming it.
            binding.TransferMode = TransferMode.Buffered;
            // Both limits take the same 20 MB value because buffered mode requires MaxBufferSize
            // to equal MaxReceivedMessageSize. A message larger than this is refused when
            // received, and the 2 MB MaxFileSize stays well under it.
            binding.MaxReceivedMessageSize = binding.MaxBufferSize = MaxBufferSize;
            return binding;
        }
    }

    /// <summary>
    /// 查询结果
    /// </summary>
    public class QueryRlt
    {
        public const int PageNum = 20;

        /// <summary>
        /// 结果
        /// </summary>
        public byte Result = 0;
        /// <summary>
        /// 结果信息
        /// </summary>
        public string Message = "";
        /// <summary>
        /// 文件名列表
        /// </summary>
        public List<string> Files = new List<string>();
    }

    /// <summary>
    /// 操作结果
    /// </summary>
    public class CmdRlt
    {
        /// <summary>
        /// 结果
        /// </summary>
        public byte Result = 0;
        /// <summary>
        /// 结果信息
        /// </summary>
        public string Message = "";
    }

    /// <summary>传输的文件及信息
    /// </summary>
    [MessageContract]
    public class TransFileMessage
    {
        /// <summary>文件组, 如Method
        /// </summary>
        [MessageHeader]
        public string Folder = "";
        /// <summary>文件名
        /// </summary>
        [MessageHeader]
        public string Name = "";
        /// <summary>操作结果, success/err
        /// </summary>
        [MessageHeader]
        public string RetResult = "";
        /// <summary>操作结果信息
        /// </summary>
        [MessageHeader]
        public string RetMessage = "";

        /// <summary>文件数据流
        /// </summary>
        [MessageBodyMember]
        public Stream stream = new MemoryStream(new byte[10]);
    }
    /// <summary>备份服务器接口, 服务端与 U20 共用
    /// </summary>
    [ServiceContract]
    public interface IU2000Server
    {
        /// <summary>比较备份文件的校验字符串: 1 无此文件, 2 读取失败, 3 一致, 4 不一致
        /// </summary>
        [OperationContract]
        CmdRlt Verify(string folder, string name, string make);
        /// <summary>下载: RetResult "0" 无此文件, "1" 成功, "2" 读取失败
        /// </summary>
        [OperationContract]
        TransFileMessage DownLoad(TransFileMessage request);
        /// <summary>删除: 1 无此文件, 2 已删除
        /// </summary>
        [OperationContract]
        CmdRlt DeleteFile(string folder, string name);
    }
    #endregion
}
