using System;
using System.Text.RegularExpressions;
using Meltalor.Core;

namespace Meltalor.Extractor
{
    public static class LiExtractorUtil
    {
        /// <summary>
        /// Of the streams matching a pattern, returns the one with the highest dotted version in its
        /// name (none counts as 0.0), newer than newerThan when that is given; else null.
        /// </summary>
        public static LiStorageItem findLatestVersion(LiStorage storage, string[] patterns, string newerThan)
        {
            var min = newerThan == null ? null : new Version(newerThan);
            LiStorageItem latest = null;
            Version latestVersion = null;
            foreach (var pattern in patterns)
                foreach (var name in storage.getAllStreamNames(pattern))
                {
                    var match = Regex.Match(name, @"\d+(\.\d+){1,3}");
                    var version = match.Success ? new Version(match.Value) : new Version(0, 0);
                    if ((min == null || version > min) && (latest == null || version > latestVersion))
                    {
                        latest = new LiStorageItem(storage, name);
                        latestVersion = version;
                    }
                }
            return latest;
        }
    }
}
