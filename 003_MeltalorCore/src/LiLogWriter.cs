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
    /// Writes log messages; writers joined with + form a chain, and the format forms write to each
    /// of them. A message with no arguments is written as it is, so braces in it stay.
    /// </summary>
    public abstract class LiLogWriter
    {
        private LiLogWriter next;

        public abstract void log(LiLogType logType, bool newLine, string value);

        public static LiLogWriter operator +(LiLogWriter writer, LiLogWriter other)
        {
            if (writer == null)
                return other;
            var last = writer;
            while (last.next != null)
                last = last.next;
            last.next = other;
            return writer;
        }

        private void write(LiLogType logType, bool newLine, string format, object[] args)
        {
            var value = args.Length == 0 ? format : string.Format(format, args);
            for (var w = this; w != null; w = w.next)
                w.log(logType, newLine, value);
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
            if (newLine) writer.WriteLine(value); else writer.Write(value);
        }
    }
}
