/*
 * Contract for a view that signals available updates, asks about an update, and can be closed or
 * forcibly shut down.
 */
using System.Windows;
using Branelor.WebUpdate;

namespace Branelor.VideoRecorder.Views
{
    public interface IUpdateView
    {
        Visibility Visibility { get; set; }

        void ShowUpdateAvailable();

        bool ShowUpdateDialog(WebUpdate.WebUpdate update, UpdateInfo result);

        void ForceShutdown();

        void Close();
    }
}
