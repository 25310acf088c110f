// Stand-in for the host SDK's list box: a plain WPF list box with extended selection.
using System.Windows;
using System.Windows.Controls;

namespace Elnolin.Sdk.List
{
    public class ListBox : System.Windows.Controls.ListBox
    {
        public ListBox()
        {
            SelectionMode = SelectionMode.Extended;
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
