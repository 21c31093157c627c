/*
 * Contract for attaching WPF Selector controls to an implementing view and detaching them again.
 */
using System.Windows.Controls.Primitives;

namespace Branelor.VideoRecorder.Controls
{
    public interface IMultiSelectCollectionView
    {
        void AddControl(Selector selector);

        void RemoveControl(Selector selector);
    }
}
