/*
 * Extends ListCollectionView with one shared SelectedItems set of T, which is mirrored into each
 * Selector registered through MultiSelect. When any registered control changes its selection, the
 * shared set is updated and then copied into the other controls. ignoreSelectionChanged blocks
 * re-entry while that copying raises further SelectionChanged events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Branelor.VideoRecorder.Controls
{
    public class MultiSelectCollectionView<T> : ListCollectionView, IMultiSelectCollectionView
    {
        public MultiSelectCollectionView(IList list)
            : base(list)
        {
            SelectedItems = new ObservableCollection<T>();
        }

        /// <summary>
        /// Copies the shared selection into the control before subscribing, so the Clear and Add
        /// events this raises do not reach OnSelectionChanged and wipe the shared set.
        /// </summary>
        void IMultiSelectCollectionView.AddControl(Selector selector)
        {
            controls.Add(selector);
            AddSelectedItems(selector);
            selector.SelectionChanged += OnSelectionChanged;
        }

        void IMultiSelectCollectionView.RemoveControl(Selector selector)
        {
            // Only a control that was registered gets unsubscribed, and its current selection is
            // left as it is.
            if (controls.Remove(selector))
            {
                selector.SelectionChanged -= OnSelectionChanged;
            }
        }

        private List<Selector> controls = new List<Selector>();
        public ObservableCollection<T> SelectedItems { get; private set; }

        /// <summary>
        /// Replaces the control's selection with the shared set. MultiSelector is tried first, then
        /// ListBox; any other Selector keeps its selection.
        /// </summary>
        private void AddSelectedItems(Selector selector)
        {
            var ms = selector as MultiSelector;
            if (ms != null)
            {
                ms.SelectedItems.Clear();
                foreach (T t in SelectedItems)
                {
                    ms.SelectedItems.Add(t);
                }
            }
            else
            {
                ListBox lb = selector as ListBox;
                if (lb != null)
                {
                    lb.SelectedItems.Clear();
                    foreach (T t in SelectedItems)
                    {
                        lb.SelectedItems.Add(t);
                    }
                }
            }
        }

        bool ignoreSelectionChanged;

        /// <summary>
        /// Example: control A selects x and deselects y. x is added to SelectedItems and y removed,
        /// so update is true, and every other control is cleared and refilled. Their own
        /// SelectionChanged events then arrive while the flag is true and are ignored.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ignoreSelectionChanged)
            {
                bool update = false;

                ignoreSelectionChanged = true;
                try
                {
                    foreach (T item in e.AddedItems)
                    {
                        if (!SelectedItems.Contains(item))
                        {
                            SelectedItems.Add(item);
                            update = true;
                        }
                    }

                    foreach (T item in e.RemovedItems)
                    {
                        if (SelectedItems.Remove(item))
                        {
                            update = true;
                        }
                    }

                    if (update)
                    {
                        // The sender is skipped because it already shows the new selection.
                        foreach (Selector control in controls)
                        {
                            if (control != sender)
                            {
                                AddSelectedItems(control);
                            }
                        }
                    }
                }
                finally
                {
                    // Reset in finally so an exception during syncing cannot leave all later
                    // selection changes ignored.
                    ignoreSelectionChanged = false;
                }
            }
        }
    }
}
