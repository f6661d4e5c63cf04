/*
 * Writes log messages to the console, in red for errors and yellow for warnings, and restores the
 * default colour after any non-normal message.
 */
using System;
using Meltalor.Core;

namespace Meltalor.Extractor
{
    class LiLogWriterConsole : LiLogWriter
    {
        public override void log(LiLogType logType, bool newLine, string value)
        {
            if (logType == LiLogType.LOG_ERROR) Console.ForegroundColor = ConsoleColor.Red;
            if (logType == LiLogType.LOG_WARNING) Console.ForegroundColor = ConsoleColor.Yellow;
            if (newLine) Console.WriteLine(value); else Console.Write(value);
            // The colour is reset for every type except LOG_NORMAL, so a normal message never
            // changes whatever colour was already set.
            if (logType != LiLogType.LOG_NORMAL) Console.ResetColor();
        }
    }
}
