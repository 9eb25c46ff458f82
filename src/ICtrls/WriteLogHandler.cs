/*
 * Delegate that writes one log entry with its LogItemStyle category, an operation text and two
 * notes.
 */
namespace Common.ICtrls
{
    public delegate void WriteLogHandler(LogItemStyle style, string operate, string note1, string note2);
}
