/*
 * Shows one list of media items bound to a FacesBrowsingViewModel and keeps its selection in step
 * with the view model. On Loaded it restores SelectedFaceItems and subscribes to RenamingPerson,
 * which scrolls to the top, and to DetailCollectionItemRemoving, which moves the selection off an
 * item about to be removed; Unloaded removes both subscriptions. Every selection change is sent to
 * SetSelectedItems, and a double-click or Enter sends the selection and then opens the edit view.
 */
using Nero.Library.Extensions;
using Nero.MediaLibrary;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk.List;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Elnolin.Plugins.FaceRecognition.Views
{
    /// <summary>
    /// Interaction logic for FacesTileView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Windows dispose object in the Unloaded event")]
    public partial class FacesTileView : UserControl
    {
        #region Construction

        /// <summary>
        /// Stays null unless DataContext is a FacesBrowsingViewModel when Loaded runs; the handlers
        /// check it before use.
        /// </summary>
        FacesBrowsingViewModel viewModel = null;

        public FacesTileView()
        {
            InitializeComponent();
            Loaded += self_Loaded;
            Unloaded += self_Unloaded;
        }

        void self_Unloaded(object sender, RoutedEventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.RenamingPerson -= viewModel_RenamingPerson;
                viewModel.DetailCollectionItemRemoving -= ViewModel_DetailCollectionItemRemoving;
            }
        }

        void self_Loaded(object sender, RoutedEventArgs e)
        {
            this.viewModel = this.DataContext as FacesBrowsingViewModel;
            if (viewModel != null)
            {
                // Runs before SelectedFaceItems is copied into the list, so the restored selection
                // comes from the validated state.
                viewModel.ValidateDetailSelection();
                // Restore Selection
                this.contentView.SetSelectedItemCollection(viewModel.SelectedFaceItems);
                viewModel.DetailCollectionItemRemoving += new EventHandler<DetailCollectionItemRemovingEventArgs>(ViewModel_DetailCollectionItemRemoving);
                viewModel.RenamingPerson += viewModel_RenamingPerson;
            }
        }

        private void viewModel_RenamingPerson(object sender, EventArgs e)
        {
            // renaming person in detail view, scroll the list to top
            this.contentView.ScrollIndexIntoView(0);
        }

        /// <summary>
        /// Acts only when the item being removed is the selected one. If it is the last item, the
        /// previous one is selected (Count - 2); otherwise the next one is (i + 1). For example,
        /// with 5 items, selected index 4 gives 3 and selected index 1 gives 2. With a single item
        /// the target is -1.
        /// </summary>
        void ViewModel_DetailCollectionItemRemoving(object sender, DetailCollectionItemRemovingEventArgs e)
        {
            int i = contentView.Items.IndexOf(contentView.SelectedItem);
            if (contentView.Items.Count > 0 && i > -1 && e.RemovingItem != null && contentView.SelectedItem == e.RemovingItem)
            {
                if (i >= (contentView.Items.Count - 1))
                {
                    i = contentView.Items.Count - 2;
                }
                else
                {
                    ++i;
                }
                // Select the item next to the item which is going to be moved/deleted.
                contentView.SelectIndex(i);
            }
        }

        #endregion

        #region Events

        private void contentView_SelectionChanged(object sender, EventArgs e)
        {
            ReportSelectionChanged();
        }

        private void contentView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dep = e.OriginalSource as System.Windows.FrameworkElement;
            if (dep == null) return;

            if (dep.TryFindAncestor<System.Windows.Controls.CheckBox>() != null) return;

            // Ignores double-clicks inside a CheckBox or outside any ListBoxItem.
            if (dep.TryFindAncestor<Elnolin.Sdk.List.ListBoxItem>()==null) return;

            SwitchToPhotoEditingView();
        }

        private void contentView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (viewModel == null)
                return;
            if (e.Key == Key.Return)
            {
                SwitchToPhotoEditingView();
                // Marks Enter as handled after switching views, so the list does not process it
                // further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reports the selection before GoToEditImageView, so the view model already holds the
        /// current items when the edit view opens.
        /// </summary>
        private void SwitchToPhotoEditingView()
        {
            ReportSelectionChanged();
            if (viewModel != null)
            {
                // Go to editing view
                viewModel.GoToEditImageView();
            }
        }
        #endregion

        #region Privates

        private void ReportSelectionChanged()
        {
            if (this.IsLoaded && this.DataContext != null && viewModel != null)
            {
                // OfType drops any selected entries that are not IUIMediaItem, and the result is
                // copied to an array before it is passed on.
                viewModel.SetSelectedItems(contentView.SelectedItems.OfType<IUIMediaItem>().ToArray());
            }
        }

        #endregion


    }
}
