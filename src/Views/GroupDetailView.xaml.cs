/*
 * Mirrors a face-browsing view model's detail collection in its own dependency property and keeps
 * the content list's selection in step with the view model. On Loaded it reads the view model from
 * DataContext, copies DetailCollectionView, watches that property for changes, listens to the
 * list's selection and tracks IsQueryRunning. Unloaded detaches all of these. Selection flows from
 * the list to the view model through ReportSelectionChanged, and from GroupSelectedItems back to
 * the list when nothing is loading or a query stops running. Double-clicking an item or pressing
 * Enter reports the selection and then switches to photo editing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Nero.Library;
using Nero.Library.Extensions;
using Nero.MediaLibrary;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk.List;

namespace Elnolin.Plugins.FaceRecognition.Views
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "PropertyBinding.Dispose() called on Unloaded event.")]
    public partial class GroupDetailView
    {
        /// <summary>
        /// Registered without default metadata, so it reads null until Loaded copies the view
        /// model's collection.
        /// </summary>
        public static readonly DependencyProperty DetailCollectionViewProperty =
            DependencyProperty.Register("DetailCollectionView", typeof (ICollectionView), typeof (GroupDetailView));

        /// <summary>
        /// Set from DataContext on each Loaded; it stays null when the context is not a
        /// FacesBrowsingViewModelBase, and most handlers then do nothing.
        /// </summary>
        private FacesBrowsingViewModelBase viewModel;
        /// <summary>
        /// Tracks the view model's IsQueryRunning; it is created on Loaded and disposed and cleared
        /// on Unloaded.
        /// </summary>
        private PropertyBinding<bool> isQueryRunning;
        /// <summary>
        /// True only while DetailCollectionView is being replaced, so selection changes raised by
        /// that swap are not reported back to the view model.
        /// </summary>
        private bool isIgnoreSelectedItemChanged;
        private DependencyPropertyDescriptor detailCollectionViewDescriptor;

        public GroupDetailView()
        {
            InitializeComponent();

            Loaded += self_Loaded;
            Unloaded += self_Unloaded;
        }

        public ICollectionView DetailCollectionView
        {
            get { return (ICollectionView)GetValue(DetailCollectionViewProperty); }
            protected set { SetValue(DetailCollectionViewProperty, value); }
        }

        /// <summary>
        /// Built on first use and then reused, so Loaded and Unloaded add and remove the handler on
        /// the same descriptor.
        /// </summary>
        private DependencyPropertyDescriptor DetailCollectionViewDescriptor
        {
            get
            {
                return detailCollectionViewDescriptor ??
                    (detailCollectionViewDescriptor =
                        DependencyPropertyDescriptor.FromProperty(
                            FacesBrowsingViewModelBase.DetailCollectionViewProperty,
                            typeof(FacesBrowsingViewModelBase)));
            }
        }

        /// <summary>
        /// Undoes every subscription Loaded made, so loading the control again does not attach
        /// handlers twice; the viewModel field itself is kept.
        /// </summary>
        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            if (isQueryRunning != null)
            {
                isQueryRunning.ValueChanged -= QueryLoaded_ValueChanged;
                isQueryRunning.Dispose();
                isQueryRunning = null;
            }
            if (viewModel != null)
            {
                contentView.SelectionChanged -= contentView_SelectionChanged;
                DetailCollectionViewDescriptor.RemoveValueChanged(viewModel,
                viewModel_DetailCollectionViewChanged);
            }
        }

        /// <summary>
        /// A control can be loaded more than once, so each load reads DataContext again and
        /// subscribes again.
        /// </summary>
        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = DataContext as FacesBrowsingViewModelBase;
            if (viewModel != null)
            {
                DetailCollectionView = viewModel.DetailCollectionView;
                DetailCollectionViewDescriptor.AddValueChanged(viewModel,
                    viewModel_DetailCollectionViewChanged);
                contentView.SelectionChanged += contentView_SelectionChanged;
                isQueryRunning = new PropertyBinding<bool>(viewModel, "IsQueryRunning");
                isQueryRunning.ValueChanged += QueryLoaded_ValueChanged;

                // While the view model is loading, the selection is left alone here;
                // QueryLoaded_ValueChanged applies GroupSelectedItems once IsQueryRunning becomes
                // false.
                if (!viewModel.IsLoading)
                {
                    contentView.SetSelectedItemCollection(viewModel.GroupSelectedItems);
                }

            }
        }

        /// <summary>
        /// Only a change to false matters: when a query stops running, the view model's group
        /// selection is pushed into the list.
        /// </summary>
        private void QueryLoaded_ValueChanged(object sender, PropertyChangedEventArgs<bool> e)
        {
            if (viewModel != null && !e.NewValue)
            {
                contentView.SetSelectedItemCollection(viewModel.GroupSelectedItems);
            }
        }

        private void contentView_SelectionChanged(object sender, EventArgs e)
        {
            if (!isIgnoreSelectedItemChanged)
            {
                ReportSelectionChanged();
            }
        }

        /// <summary>
        /// Any selection change the list raises while its collection is swapped is ignored, and
        /// finally clears the flag even if the assignment throws.
        /// </summary>
        private void viewModel_DetailCollectionViewChanged(object sender, EventArgs e)
        {
            isIgnoreSelectedItemChanged = true;
            try
            {
                if (viewModel != null)
                {
                    DetailCollectionView = viewModel.DetailCollectionView;
                }
            }
            finally
            {
                isIgnoreSelectedItemChanged = false;
            }
        }

        /// <summary>
        /// Switches to photo editing only for a double-click inside a list item and not on a
        /// checkbox, so quickly toggling a checkbox does not leave the view.
        /// </summary>
        private void contentView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = e.OriginalSource as FrameworkElement;
            if (element == null)
            {
                return;
            }

            if (element.TryFindAncestor<CheckBox>() != null)
            {
                return;
            }

            if (element.TryFindAncestor<Elnolin.Sdk.List.ListBoxItem>() == null)
            {
                return;
            }
            SwitchToPhotoEditingView();
        }

        /// <summary>
        /// Enter acts like a double-click, and marking the event handled keeps other handlers from
        /// also acting on it.
        /// </summary>
        private void contentView_KeyDown(object sender, KeyEventArgs e)
        {
            if (viewModel == null)
            {
                return;
            }
            if (e.Key == Key.Enter)
            {
                SwitchToPhotoEditingView();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reports the selection first, so the view model holds the list's current items before
        /// editing is requested.
        /// </summary>
        void SwitchToPhotoEditingView()
        {
            ReportSelectionChanged();
            if (viewModel != null)
            {
                ((FacesBrowsingViewModel)viewModel).GoToEditImageView();
            }
        }

        /// <summary>
        /// Sends only the selected items that are IUIMediaItem to the view model and drops the
        /// rest; it does nothing before the control is loaded or without a DataContext.
        /// </summary>
        void ReportSelectionChanged()
        {
            if (IsLoaded && DataContext != null)
            {
                viewModel.SetSelectedItems((contentView.SelectedItems).OfType<IUIMediaItem>().ToArray());
            }
        }
    }
}
