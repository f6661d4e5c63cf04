/*
 * Writes log messages through one abstract sink method that subclasses implement, and the format
 * helpers expand their arguments before calling it. Writers combine with +, which nests them in
 * pairs, so one message reaches every writer, left side first. LiLogWriterStream sends each
 * message to a StreamWriter.
 */
using System.IO;

namespace Meltalor.Core
{
    public enum LiLogType
    {
        LOG_NORMAL,
        LOG_WARNING,
        LOG_ERROR
    }

    /// <summary>
    /// Writes log messages; writer + other gives a writer that writes to both. A message with no
    /// arguments is written as it is, so braces in it stay.
    /// </summary>
    public abstract class LiLogWriter
    {
        private class Pair : LiLogWriter
        {
            public LiLogWriter first, second;

            public override void log(LiLogType logType, bool newLine, string value)
            {
                first.log(logType, newLine, value);
                second.log(logType, newLine, value);
            }
        }

        public abstract void log(LiLogType logType, bool newLine, string value);

        public static LiLogWriter operator +(LiLogWriter writer, LiLogWriter other)
        {
            // A null left side yields other unchanged, so += works starting from a null writer.
            return writer == null ? other : new Pair { first = writer, second = other };
        }

        private void write(LiLogType logType, bool newLine, string format, object[] args)
        {
            // Example: log("{0}%", 5) writes "5%", while log("{x}") with no arguments writes "{x}"
            // as it is instead of failing in string.Format.
            log(logType, newLine, args.Length == 0 ? format : string.Format(format, args));
        }

        public void log(string format, params object[] args) { write(LiLogType.LOG_NORMAL, true, format, args); }
        public void log(LiLogType logType, string format, params object[] args) { write(logType, true, format, args); }
        public void logNoLine(string format, params object[] args) { write(LiLogType.LOG_NORMAL, false, format, args); }
    }

    public class LiLogWriterStream : LiLogWriter
    {
        private readonly StreamWriter writer;

        public LiLogWriterStream(StreamWriter writer)
        {
            this.writer = writer;
        }

        public override void log(LiLogType logType, bool newLine, string value)
        {
            // Nothing is flushed here, so output appears as the StreamWriter's own buffering and
            // AutoFlush setting allow.
            if (newLine) writer.WriteLine(value); else writer.Write(value);
        }
    }
}
