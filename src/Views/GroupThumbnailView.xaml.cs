/*
 * Shows a group's thumbnail with a list of person names. Clicking inside a name's list item
 * removes the first selected person from the current group, using the DataContext as a
 * FacesBrowsingViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Nero.Library.Extensions;
using Elnolin.Plugins.FaceRecognition.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.Views
{
    public partial class GroupThumbnailView : UserControl
    {
        public GroupThumbnailView()
        {
            InitializeComponent();
        }

        private void personNameList_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // Clicks that do not land inside a list item, such as on empty list space, are
            // ignored.
            if (element.TryFindAncestor<ListBoxItem>() == null)
            {
                return;
            }

            // Only the first selected item is used, and an empty selection ends the click with no
            // change.
            System.Collections.IList items = personNameList.SelectedItems;
            if (items.Count == 0)
            {
                return;
            }

            // A selected item that is not a FacesPersonViewModel is skipped.
            FacesPersonViewModel personViewModel = items[0] as FacesPersonViewModel;
            if (personViewModel != null)
            {
                ((FacesBrowsingViewModel)DataContext).RemovePersonFromCurrentGroup(personViewModel.PersonKey);
            }
        }
    }
}
