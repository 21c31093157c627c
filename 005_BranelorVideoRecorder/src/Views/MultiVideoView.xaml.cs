using System.Windows.Controls;

namespace Branelor.VideoRecorder.Views
{
    /// <summary>
    /// Interaction logic for MultiVideoView.xaml
    /// </summary>
    public partial class MultiVideoView : ContentControl
    {
        /// <summary>
        /// Has no logic of its own beyond loading its XAML.
        /// </summary>
        public MultiVideoView()
        {
            InitializeComponent();
        }
    }
}
