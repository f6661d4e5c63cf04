using Meltalor.Core;

namespace Meltalor.Extractor.App
{
    /// <summary>
    /// Stand-in for the anonymous usage service, which can't be had here: each hit is written to the
    /// log instead of being sent.
    /// </summary>
    public static class LiUsageService
    {
        public static void send(string hit)
        {
            LiModule.logWriter.log("Usage hit: {0}", hit);
        }
    }
}
