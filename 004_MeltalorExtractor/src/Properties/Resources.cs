using System.Drawing;

namespace Meltalor.Extractor.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The window's icon, a blank placeholder.
        /// </summary>
        internal static Icon logoIcon { get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("logo.ico")); } }
    }
}
