// Stand-in for the outside library Branelor.WebUpdate: the update check. The update server is a
// local file named by the setting BRANELOR_UPDATE_SOURCE, one version a line:
// "<version> [optional|mandatory] [installer file]" ('#' starts a comment); unset means no newer
// version. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Branelor.WebUpdate.Dialog;

namespace Branelor.WebUpdate
{
    public static class SoftwareName
    {
        public enum enSoftwareName
        {
            VideoRecorder,
            VideoRecorderPublic
        }
    }

    public class WebUpdateSettings
    {
        public enum enDialogStyle
        {
            AlwaysVisible,
            ShowFormOnlyIfNewVersionFound
        }

        public WebUpdateSettings(SoftwareName.enSoftwareName software)
        {
            Software = software;
        }

        public SoftwareName.enSoftwareName Software { get; }

        public enDialogStyle DialogStyle { get; set; }
    }

    public class VersionInfo
    {
        public enum enUpdateLevel
        {
            optional,
            mandatory
        }

        public VersionInfo(Version version, enUpdateLevel updateLevel, string installer)
        {
            Version = version;
            UpdateLevel = updateLevel;
            Installer = installer;
        }

        public Version Version { get; }

        public enUpdateLevel UpdateLevel { get; }

        /// <summary>The installer file the download copies, or null.</summary>
        public string Installer { get; }
    }

    public class UpdateInfo
    {
        public UpdateInfo(Version currentVersion)
        {
            CurrentVersion = currentVersion;
        }

        public Version CurrentVersion { get; }

        public List<VersionInfo> NewerVersions { get; } = new List<VersionInfo>();

        public bool HasNewerVersion()
        {
            return NewerVersions.Count > 0;
        }

        public VersionInfo.enUpdateLevel GetHighestUpdateLevel()
        {
            return NewerVersions.Max(v => v.UpdateLevel);
        }
    }

    public class WebUpdate
    {
        public const string SourceVariable = "BRANELOR_UPDATE_SOURCE";

        private readonly WebUpdateSettings settings;
        private readonly Version version;

        /// <summary>Raised by the dialog (the sender) when an installer has been downloaded.</summary>
        public event EventHandler<FileDownloadFinishedEventArgs> EvtDownloadFinished;

        /// <param name="silentMode">Kept for the callers; the stand-in runs no installer it could silence.</param>
        public WebUpdate(WebUpdateSettings settings, string version, bool silentMode)
        {
            this.settings = settings;
            this.version = new Version(version);
        }

        public Task<UpdateInfo> CheckForUpdate()
        {
            return Task.Run(() => ReadSource());
        }

        /// <summary>Checks, then shows the result unless the style asks for a newer version only.</summary>
        public void ShowDialogAndCheck(IUpdateCheckDialog owner = null)
        {
            UpdateInfo info = ReadSource();
            if (info.HasNewerVersion() || settings.DialogStyle == WebUpdateSettings.enDialogStyle.AlwaysVisible)
            {
                ShowDialogWithCheckResult(info, true, owner);
            }
        }

        /// <summary>Shows the result modally (every caller passes modal true) and returns whether the user downloaded the update.</summary>
        public bool ShowDialogWithCheckResult(UpdateInfo result, bool modal, IUpdateCheckDialog owner)
        {
            var dialog = new UpdateCheckDialog(settings.Software, result) { Owner = owner as Window };
            dialog.EvtFileDownloadFinished += EvtDownloadFinished;
            dialog.ShowDialog();
            return dialog.Downloaded;
        }

        private UpdateInfo ReadSource()
        {
            var info = new UpdateInfo(version);
            string source = Environment.GetEnvironmentVariable(SourceVariable);
            if (string.IsNullOrEmpty(source))
            {
                return info;
            }

            foreach (string line in File.ReadAllLines(source))
            {
                string[] parts = line.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                {
                    continue;
                }

                var level = parts.Length > 1 ? (VersionInfo.enUpdateLevel)Enum.Parse(typeof(VersionInfo.enUpdateLevel), parts[1], true) : VersionInfo.enUpdateLevel.optional;
                var entry = new VersionInfo(Version.Parse(parts[0]), level, parts.Length > 2 ? parts[2].Trim() : null);
                if (entry.Version > version)
                {
                    info.NewerVersions.Add(entry);
                }
            }

            return info;
        }
    }
}
