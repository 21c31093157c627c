using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Branelor.VideoControl.Settings
{
    /// <summary>
    /// Creates the names of recorded files from the <see cref="FileNameCreatorSettings"/>
    /// </summary>
    public static class FileNameCreator
    {
        #region Public Methods

        /// <summary>
        /// Creates the file name without path, camera label and extension: the automatic prefix, the file name and the automatic suffix, joined with underscores
        /// </summary>
        /// <param name="settings">The settings holding file name, prefix and suffix</param>
        public static string CreateBaseFileName(FileNameCreatorSettings settings)
        {
            // Prefix and suffix share one time, so a DateTime prefix and a Date suffix agree.
            DateTime now = DateTime.Now;
            var parts = new List<string>();
            if (settings.AutoPrefix != FileNameCreatorSettings.enPrefixSuffix.None)
            {
                parts.Add(GetDateString(settings.AutoPrefix, now));
            }
            parts.Add(settings.FileName);
            if (settings.AutoSuffix != FileNameCreatorSettings.enPrefixSuffix.None)
            {
                parts.Add(GetDateString(settings.AutoSuffix, now));
            }
            return string.Join("_", parts);
        }

        /// <summary>
        /// Creates the full file name of one camera's file: data path, base file name, underscore, camera label and extension
        /// </summary>
        /// <param name="settings">The settings holding data path and extension</param>
        /// <param name="baseFileName">A name created by <see cref="CreateBaseFileName"/></param>
        /// <param name="cameraLabel">The camera's label (e.g. "cam1")</param>
        public static string CreateFileNameFromBase(FileNameCreatorSettings settings, string baseFileName, string cameraLabel)
        {
            return Path.Combine(settings.DataFilePath, baseFileName + "_" + cameraLabel + "." + settings.FileExtension);
        }

        #endregion Public Methods

        private static string GetDateString(FileNameCreatorSettings.enPrefixSuffix prefixSuffix, DateTime time)
        {
            // No colons, so the name is valid on Windows, e.g. "2024-05-17" or "2024-05-17_13-45-09".
            string format = prefixSuffix == FileNameCreatorSettings.enPrefixSuffix.Date ? "yyyy-MM-dd" : "yyyy-MM-dd_HH-mm-ss";
            return time.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
