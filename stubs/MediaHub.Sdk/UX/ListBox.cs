// Stand-in for the host SDK's list box: a WPF list box with extended selection that drags its view model's
// drag-source items and hands drops to its view model's drop-target extension, as the host's list does.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Interfaces;
using Nero.Library.Extensions;

namespace Elnolin.Sdk.List
{
    public class ListBox : System.Windows.Controls.ListBox
    {
        private Point? dragStart;

        public ListBox()
        {
            SelectionMode = SelectionMode.Extended;
            AllowDrop = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            dragStart = e.GetPosition(this);
            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <summary>Starts dragging the view model's drag-source items once the mouse moved far enough.</summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            var source = DataContext as IDragSource;
            if (e.LeftButton != MouseButtonState.Pressed || dragStart == null || source == null)
            {
                return;
            }

            var moved = e.GetPosition(this) - dragStart.Value;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            dragStart = null;
            var items = source.Items;
            if (items != null && items.Count > 0)
            {
                DragDrop.DoDragDrop(this, new DataObject(typeof(DragDropHelper), items), DragDropEffects.Move | DragDropEffects.Copy);
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            var target = DataContext as IDropTargetExtension;
            if (target == null)
            {
                return;
            }

            var targetItem = ItemAt(e);
            e.Effects = target.CanDrop(e, Items.IndexOf(targetItem)) > 0 || target.CanDropToTargetItem(e, targetItem, 0)
                ? DragDropEffects.Move
                : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            var target = DataContext as IDropTargetExtension;
            if (target != null)
            {
                var targetItem = ItemAt(e);
                e.Effects = e.AllowedEffects.HasFlag(DragDropEffects.Move) ? DragDropEffects.Move : e.AllowedEffects;
                target.Drop(e, System.Math.Max(0, Items.IndexOf(targetItem)), targetItem);
                e.Handled = true;
            }
        }

        /// <summary>The item under the pointer, or null.</summary>
        private object ItemAt(DragEventArgs e)
        {
            var container = ((DependencyObject)e.OriginalSource).TryFindAncestor<System.Windows.Controls.ListBoxItem>();
            return container == null ? null : ItemContainerGenerator.ItemFromContainer(container);
        }

        /// <summary>Selects the item at the index alone, and brings it into sight.</summary>
        public void SelectIndex(int index)
        {
            SelectedIndex = index;
            ScrollIndexIntoView(index);
        }

        public void ScrollIndexIntoView(int index)
        {
            if (index >= 0 && index < Items.Count)
            {
                ScrollIntoView(Items[index]);
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }

        /// <summary>Selects exactly the given items.</summary>
        public void SetSelectedItemCollection(System.Collections.IEnumerable items)
        {
            SetSelectedItems(items);
        }
    }

    /// <summary>The container of an item of the host's list box.</summary>
    public class ListBoxItem : System.Windows.Controls.ListBoxItem
    {
    }
}
