using System.Globalization;

namespace Branelor.VideoRecorder
{
    /// <summary>
    /// Stands for the strings the code hides from a reader: every id gives its own digits.
    /// </summary>
    internal static class StringTable
    {
        public static string LookupString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
