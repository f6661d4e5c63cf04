/*
 * Forwards each core log call to the current app's agent handler, dropping it when none is set.
 */
#pragma warning disable 1591

namespace Meltalor.Extractor.App
{
    internal class LiAppLogWriter : Meltalor.Core.LiLogWriter
    {
        public override void log(Meltalor.Core.LiLogType logType, bool newLine, string value)
        {
            LiApp.current.agentHandler?.writeLog(logType, newLine, value);
        }
    }
}

#pragma warning restore 1591
