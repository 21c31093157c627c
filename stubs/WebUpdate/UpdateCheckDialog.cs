// Stand-in for the outside library Branelor.WebUpdate.Dialog: the dialog that shows an update
// check's result; its download copies the listed installer file to the temp folder.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Branelor.WebUpdate.Dialog
{
    /// <summary>
    /// Shows the highest newer version from an update check, or says that none exists. Download
    /// copies that version's Installer file into the temp folder, overwriting any file of that
    /// name, sets Downloaded and raises EvtFileDownloadFinished with the copy's path. On an
    /// IOException it shows the error text instead.
    /// </summary>
    public class FileDownloadFinishedEventArgs : EventArgs
    {
        public FileDownloadFinishedEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    public interface IUpdateCheckDialog
    {
        event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;

        void Close();
    }

    public class UpdateCheckDialog : Window, IUpdateCheckDialog
    {
        private readonly VersionInfo newest;
        private readonly TextBlock message;

        public event EventHandler<FileDownloadFinishedEventArgs> EvtFileDownloadFinished;

        public UpdateCheckDialog(SoftwareName.enSoftwareName software, UpdateInfo result)
        {
            newest = result.NewerVersions.OrderByDescending(v => v.Version).FirstOrDefault();
            Title = software + " Update";
            SizeToContent = SizeToContent.WidthAndHeight;
            message = new TextBlock
            {
                Margin = new Thickness(10),
                Text = newest == null
                    ? "No newer version than " + result.CurrentVersion + " is available."
                    : "Version " + newest.Version + " (" + newest.UpdateLevel + ") is available; installed: " + result.CurrentVersion + "."
            };
            var download = new Button { Content = "Download", Margin = new Thickness(10), IsEnabled = newest?.Installer != null };
            download.Click += (s, e) => Download();
            var close = new Button { Content = "Close", Margin = new Thickness(10), IsCancel = true };
            close.Click += (s, e) => Close();
            Content = new StackPanel
            {
                Children = { message, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { download, close } } }
            };
        }

        public bool Downloaded { get; private set; }

        private void Download()
        {
            try
            {
                string fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(newest.Installer));
                File.Copy(newest.Installer, fileName, true);
                Downloaded = true;
                EvtFileDownloadFinished?.Invoke(this, new FileDownloadFinishedEventArgs(fileName));
            }
            catch (IOException exc)
            {
                message.Text = exc.Message;
            }
        }
    }
}
