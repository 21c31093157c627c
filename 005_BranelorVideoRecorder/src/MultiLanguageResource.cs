using Branelor.VideoRecorder.Properties;

namespace Branelor.VideoRecorder
{
    /// <summary>
    /// Looks up the program's texts by name in the resources of the current UI culture.
    /// </summary>
    internal static class MultiLanguageResource
    {
        /// <summary>
        /// Returns the text stored under name, or null when there is none.
        /// </summary>
        public static string GetString(string name)
        {
            return Resources.ResourceManager.GetString(name, Resources.Culture);
        }
    }
}
