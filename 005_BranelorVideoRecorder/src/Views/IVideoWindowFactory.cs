/*
 * Factory contract whose Create method returns an IVideoWindowView for the caller to use.
 */
namespace Branelor.VideoRecorder.Views
{
    public interface IVideoWindowFactory
    {
        IVideoWindowView Create();
    }
}
