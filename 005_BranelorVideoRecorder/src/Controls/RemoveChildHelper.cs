/*
 * Extension method that detaches a UIElement from its parent, choosing by the parent's type:
 * Panel, Decorator, ContentPresenter, ContentControl, then ItemsControl. The first matching type
 * handles it and returns. Any other parent type is left unchanged.
 */
using System.Windows;
using System.Windows.Controls;

namespace Branelor.VideoRecorder.Controls
{
    public static class RemoveChildHelper
    {
        public static void RemoveChild(this DependencyObject parent, UIElement child)
        {
            var panel = parent as Panel;
            if (panel != null)
            {
                panel.Children.Remove(child);
                return;
            }

            var decorator = parent as Decorator;
            if (decorator != null)
            {
                // The slot is cleared only when it still holds this child, so a different child is
                // never removed.
                if (decorator.Child == child)
                {
                    decorator.Child = null;
                }
                return;
            }

            var contentPresenter = parent as ContentPresenter;
            if (contentPresenter != null)
            {
                if (contentPresenter.Content == child)
                {
                    contentPresenter.Content = null;
                }
                return;
            }

            var contentControl = parent as ContentControl;
            if (contentControl != null)
            {
                if (contentControl.Content == child)
                {
                    contentControl.Content = null;
                }
                return;
            }

            var itemsControl = parent as ItemsControl;
            if (itemsControl != null)
            {
                // Works only when the element was added directly to Items, not generated from an
                // ItemsSource.
                itemsControl.Items.Remove(child);
                return;
            }
        }
    }
}
