// Replacement for the outside library Branelor.Tools: StringTools.ShortenPathname, which the video
// window uses to fit a file name into its status line.
using System.IO;

namespace Branelor.Tools
{
    public static class StringTools
    {
        /// <summary>
        /// Returns the path unchanged when it fits in maxLength characters, else its root, "...",
        /// and as many trailing characters of the path as still fit.
        /// </summary>
        public static string ShortenPathname(string pathname, int maxLength)
        {
            if (pathname == null || pathname.Length <= maxLength)
                return pathname;

            const string ellipsis = "...";
            string root = Path.GetPathRoot(pathname) ?? string.Empty;
            int tailLength = maxLength - root.Length - ellipsis.Length;
            if (tailLength <= 0)
                return ellipsis + pathname.Substring(pathname.Length - System.Math.Max(0, maxLength - ellipsis.Length));

            return root + ellipsis + pathname.Substring(pathname.Length - tailLength);
        }
    }
}
