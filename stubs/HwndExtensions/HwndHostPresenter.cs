// Replacement for the outside library HwndExtensions (HwndExtensions.Host): HwndHostPresenter,
// the element that shows its HwndHost as its one child. Only the members the project calls.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace HwndExtensions.Host
{
    /// <summary>
    /// Shows at most one HwndHost as both its logical and visual child. Setting HwndHost swaps that
    /// child and remeasures. Layout passes straight through to the child, and Dispose disposes the
    /// hosted window.
    /// </summary>
    public class HwndHostPresenter : FrameworkElement, IDisposable
    {
        private HwndHost hwndHost;

        /// <summary>The hosted window; setting it makes it this element's child.</summary>
        public HwndHost HwndHost
        {
            get { return hwndHost; }
            set
            {
                if (hwndHost != null)
                {
                    RemoveVisualChild(hwndHost);
                    RemoveLogicalChild(hwndHost);
                }

                hwndHost = value;
                if (hwndHost != null)
                {
                    AddLogicalChild(hwndHost);
                    AddVisualChild(hwndHost);
                }

                InvalidateMeasure();
            }
        }

        protected override int VisualChildrenCount => hwndHost == null ? 0 : 1;

        protected override IEnumerator LogicalChildren => (hwndHost == null ? new object[0] : new object[] { hwndHost }).GetEnumerator();

        protected override Visual GetVisualChild(int index)
        {
            return hwndHost;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            hwndHost?.Measure(availableSize);
            return hwndHost?.DesiredSize ?? new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            hwndHost?.Arrange(new Rect(finalSize));
            return finalSize;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                hwndHost?.Dispose();
            }
        }
    }
}
