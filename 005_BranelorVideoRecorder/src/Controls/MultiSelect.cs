/*
 * Adds an attachable on/off flag for WPF Selector controls that ties each flagged control to its
 * ItemsSource when that source implements IMultiSelectCollectionView. Setting the flag registers
 * or unregisters the control with its current view. A static constructor hooks ItemsSource changes
 * for every Selector, so a flagged control moves from its old view to its new one when rebound. If
 * the flag is set before a multi-select view is assigned, nothing registers until ItemsSource
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Branelor.VideoRecorder.Controls;

namespace Branelor.VideoRecorder.Controls
{
    public static class MultiSelect
    {
        /// <summary>
        /// Each change of the flag runs OnAttachedPropertyChanged, which compares nothing and
        /// simply acts on the new value.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(MultiSelect),
            new UIPropertyMetadata(new PropertyChangedCallback(OnAttachedPropertyChanged)));

        /// <summary>
        /// Runs once, before the class is first used, so the ItemsSource hook is in place by the
        /// time any control reads or sets IsEnabledProperty.
        /// </summary>
        static MultiSelect()
        {
            // if the ItemsSource is changed for a control that is managed through
            // a MultiSelect instance, then we need to update that instance. This
            // might be the case if the ItemsSource is retargeted using a binding
            ItemsControl.ItemsSourceProperty.OverrideMetadata(
                typeof(Selector),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnItemsSourceChanged)));
        }

        public static bool GetIsEnabled(Selector target)
        {
            return (bool)target.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(Selector target, bool value)
        {
            target.SetValue(IsEnabledProperty, value);
        }

        private static void OnAttachedPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var selector = sender as Selector;
            if (selector != null)
            {
                // A source that is not a multi-select view is ignored here, and the flag only
                // takes effect on a later ItemsSource change.
                var view = selector.ItemsSource as IMultiSelectCollectionView;
                if (view != null)
                {
                    if ((bool)e.NewValue)
                    {
                        view.AddControl(selector);
                    }
                    else
                    {
                        view.RemoveControl(selector);
                    }
                }
            }
        }

        private static void OnItemsSourceChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var selector = sender as Selector;
            if (selector != null)
            {
                // Controls without the flag are skipped, so rebinding an ordinary Selector never
                // touches any view.
                if (GetIsEnabled(selector))
                {
                    var oldView = e.OldValue as IMultiSelectCollectionView;
                    if (oldView != null)
                    {
                        oldView.RemoveControl(selector);
                    }
                    var newView = e.NewValue as IMultiSelectCollectionView;
                    if (newView != null)
                    {
                        newView.AddControl(selector);
                    }
                }
            }
        }
    }
}
