/*
 * The engine's global helpers: the USB-key calls, array growth, file reading and the error box.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace U2000
{
    /// <summary>
    /// Holds shared static state and helpers. General is a process-wide flag, and HasDog queries
    /// the key on every read instead of caching the answer.
    /// </summary>
    public static class gbl
    {
        /// <summary>通用模式, 默认关闭
        /// </summary>
        public static bool General = false;
        /// <summary>是否有加密锁
        /// </summary>
        public static bool HasDog { get { return UsbKey.Find(); } }
        /// <summary>将每分钟采样数写入加密锁
        /// </summary>
        public static bool ETWriteFreq60(float freq60) { return UsbKey.WriteFreq60(freq60); }
        /// <summary>由加密锁生成校验字符串, 无锁为 ""
        /// </summary>
        public static string ETRetMake(string md5) { return UsbKey.RetMake(md5); }

        /// <summary>
        /// Grows the array by one on each call and copies all of it, so filling n items costs O(n²)
        /// copies; array must not be null. For example, length 3 becomes 4, with item at index 3.
        /// </summary>
        public static void Append<T>(ref T[] array, T item)
        {
            Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = item;
        }

        /// <summary>打开文件交给 read 读取; 文件不存在返回 false, 读取异常抛给调用者
        /// </summary>
        public static bool Load(Action<BinaryReader> read, string file)
        {
            if (!File.Exists(file)) return false;
            // The using block disposes the reader and the stream even when read throws, so the
            // file is not left open.
            using (var br = new BinaryReader(new FileStream(file, FileMode.Open, FileAccess.Read)))
                read(br);
            return true;
        }

        /// <summary>通过 Write 和 Read 复制设置 (Calcu.From 等用)
        /// </summary>
        public static void Copy(Action<BinaryWriter> write, Action<BinaryReader> read)
        {
            // write and read must agree on the byte layout, and read starts at the first byte
            // written.
            var ms = new MemoryStream(Bytes(write));
            read(new BinaryReader(ms));
        }
        /// <summary>Write 写出的字节 (Calcu.Identical 等用)
        /// </summary>
        public static byte[] Bytes(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            write(new BinaryWriter(ms));
            // ToArray returns every byte written, whatever the stream position.
            return ms.ToArray();
        }

        /// <summary>错误消息框
        /// </summary>
        public static void MsgE(string title, string text)
        {
            // The box is modal, so it blocks the calling thread until the user closes it.
            MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    public static class en_try
    {
        public static class md5
        {
            /// <summary>MD5 摘要的十六进制文本, upper 为大写
            /// </summary>
            public static string Encrypt(byte[] data, bool upper)
            {
                using (var h = System.Security.Cryptography.MD5.Create())
                {
                    // BitConverter gives upper-case byte pairs joined by dashes; removing the
                    // dashes leaves 32 hex digits for the 16-byte digest.
                    string s = BitConverter.ToString(h.ComputeHash(data)).Replace("-", "");
                    return upper ? s : s.ToLower();
                }
            }
        }
    }
}

namespace U2000.txts
{
    /// <summary>
    /// Shared texts carried by analysis results and noise reports; the tests compare against these
    /// exact strings.
    /// </summary>
    public static class U2000
    {
        public static string Noise = "噪声";
        public static string Drift = "漂移";
        public static string ParaFail = "参数错误";
        public static string NotEnoughField = "数据不足";
        public static string NoConfirmFreq = "无法确定采样频率";
    }
}
