/*
 * Builds a new VideoWindow for each request made through IVideoWindowFactory.
 */
namespace Branelor.VideoRecorder.Views
{
    class VideoWindowFactory : IVideoWindowFactory
    {
        /// <summary>
        /// The returned window may already be closed if its signature check failed.
        /// </summary>
        public IVideoWindowView Create()
            => new VideoWindow();
    }
}
