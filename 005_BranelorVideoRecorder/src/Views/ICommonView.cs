/*
 * Minimal view contract: show the view, or report an error with a message and title.
 */
namespace Branelor.VideoRecorder.Views
{
    public interface ICommonView
    {
        void Show();

        void ShowError(string message, string title);
    }
}
