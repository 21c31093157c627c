/*
 * Contract that lets a connection dialog be told to refresh its shown log.
 */
namespace Branelor.VideoRecorder.Views
{
    internal interface IConnectionDialog
    {
        void UpdateLog();
    }
}
