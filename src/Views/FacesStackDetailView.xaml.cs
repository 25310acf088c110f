/*
 * Keeps two lists of face groups, one for named persons and one for unnamed persons, in step with
 * a FacesBrowsingViewModelBase taken from DataContext on load. Loaded subscribes to the
 * FaceOperations events and to the view model's two collection views through PropertyBindings, and
 * Unloaded undoes all of it. Naming a face or merging persons sets isRenaming. The next add or
 * remove in a collection view then records an index, and a 10 ms background timer later selects
 * that item through the dispatcher. Selection changes are pushed into the view model with only one
 * list holding a selection at a time, and a double click or Enter opens the detail view.
 */
namespace Elnolin.Plugins.FaceRecognition.Views
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Nero.Library;
    using Nero.Library.Extensions;
    using Elnolin.Plugins.FaceRecognition.Helpers;
    using Elnolin.Plugins.FaceRecognition.ViewModels;
    using Elnolin.Sdk.List;

    /// <summary>
    /// Interaction logic for FacesStackDetailView.xaml
    /// </summary>
    [SuppressMessage( "Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Windows dispose object in the Unloaded event" )]
    public partial class FacesStackDetailView
    {
        #region Private variables
        /// <summary>
        /// Follows the view model's NamedPersonCollectionView property, so the CollectionChanged
        /// handler can move to a new collection view when the property is replaced.
        /// </summary>
        private PropertyBinding<ICollectionView> namedPersonCollectionView;
        private PropertyBinding<ICollectionView> unnamedPersonCollectionView;
        /// <summary>
        /// Index to select when the timer fires. Both lists share it, so an Add in either list
        /// steps on from whatever index was stored last.
        /// </summary>
        private int focusIndex;
        /// <summary>
        /// Set by the FaceOperations handlers and cleared only inside the work queued by
        /// SetItemFocus; both CollectionChanged handlers do nothing while it is false.
        /// </summary>
        private bool isRenaming;
        private DispatcherTimer timer;
        private FacesBrowsingViewModelBase viewModel;
        /// <summary>
        /// Set after a named-list selection is reported and the unnamed list is cleared; the next
        /// unnamed report consumes it and returns without touching the view model.
        /// isUnnamedPersonSelectChanged mirrors this for the other direction.
        /// </summary>
        private bool isNamedPersonSelectChanged;
        private bool isUnnamedPersonSelectChanged;
        /// <summary>
        /// Tells Timer_Callback which list focusIndex refers to.
        /// </summary>
        private bool isNamedGroupPerson;
        #endregion

        public FacesStackDetailView()
        {
            InitializeComponent();
            Loaded += this.self_Loaded;
            Unloaded += this.self_Unloaded;
        }

        /// <summary>
        /// Reverses self_Loaded: stops the timer, drops the FaceOperations subscriptions, unhooks
        /// the collection handlers and disposes the bindings. Resetting focusIndex and isRenaming
        /// means a later reload starts with no pending focus.
        /// </summary>
        private void self_Unloaded( object sender, RoutedEventArgs e )
        {
            this.timer.Stop();
            this.timer = null;

            this.focusIndex = 0;
            this.isRenaming = false;
            FaceOperations.FaceChanged -= this.FaceOperations_FaceChanged;
            FaceOperations.PersonChanged -= this.FaceOperations_PersonChanged;

            // The bindings exist only if a view model was found on load, so without one there is
            // nothing to release.
            if (viewModel != null)
            {
                if (this.namedPersonCollectionView != null)
                {
                    // The current collection view is unhooked before disposal, because after
                    // disposal the binding no longer reports changes through ValueChanged.
                    if (this.namedPersonCollectionView.Value != null)
                    {
                        this.namedPersonCollectionView.Value.CollectionChanged -= this.NamedPersonCollectionView_CollectionChanged;
                    }
                    this.namedPersonCollectionView.Dispose();
                    this.namedPersonCollectionView = null;
                }

                if (this.unnamedPersonCollectionView != null)
                {
                    if (this.unnamedPersonCollectionView.Value != null)
                    {
                        this.unnamedPersonCollectionView.Value.CollectionChanged -= this.UnnamedPersonCollectionView_CollectionChanged;
                    }
                    this.unnamedPersonCollectionView.Dispose();
                    this.unnamedPersonCollectionView = null;
                }
            }
        }

        private void self_Loaded( object sender, RoutedEventArgs e )
        {
            // The timer is created disabled, so it ticks only after a CollectionChanged handler
            // calls Restart. Background priority lets higher-priority dispatcher work, such as
            // layout of the changed list, run first.
            this.timer = new DispatcherTimer( TimeSpan.FromMilliseconds( 10 ), DispatcherPriority.Background, this.Timer_Callback, Dispatcher ) { IsEnabled = false };
            FaceOperations.FaceChanged += this.FaceOperations_FaceChanged;
            FaceOperations.PersonChanged += this.FaceOperations_PersonChanged;
            // If DataContext is not a FacesBrowsingViewModelBase, no bindings are made and no
            // selection is restored.
            this.viewModel = DataContext as FacesBrowsingViewModelBase;
            if (viewModel != null)
            {
                this.namedPersonCollectionView = new PropertyBinding<ICollectionView>( this.viewModel, "NamedPersonCollectionView" );
                this.namedPersonCollectionView.ValueChanged += this.NamedPersonCollectionView_ValueChanged;
                // Value may already be set at load time, so it is hooked here; later replacements
                // are handled by the ValueChanged handler.
                if (this.namedPersonCollectionView.Value != null)
                {
                    this.namedPersonCollectionView.Value.CollectionChanged += this.NamedPersonCollectionView_CollectionChanged;
                }

                this.unnamedPersonCollectionView = new PropertyBinding<ICollectionView>( viewModel, "UnnamedPersonCollectionView" );
                this.unnamedPersonCollectionView.ValueChanged += this.UnnamedPersonCollectionView_ValueChanged;
                if (this.unnamedPersonCollectionView.Value != null)
                {
                    this.unnamedPersonCollectionView.Value.CollectionChanged += this.UnnamedPersonCollectionView_CollectionChanged;
                }
                // Restores the view model's existing selection, split by grouping kind between the
                // two lists.
                if (this.viewModel.SelectedGroups != null)
                {
                    namedPersonContentView.SetSelectedItemCollection(this.viewModel.SelectedGroups.Where(p => p.GroupingKind == FacePersonGroupingKind.NamedPerson));
                    unnamedPersonContentView.SetSelectedItemCollection(this.viewModel.SelectedGroups.Where(p => p.GroupingKind == FacePersonGroupingKind.UnnamedPerson));
                }
            }
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection view to the new one, so
        /// only the current view drives focus.
        /// </summary>
        private void NamedPersonCollectionView_ValueChanged( object sender, Nero.Library.PropertyChangedEventArgs<ICollectionView> e )
        {
            if (e.OldValue != null)
            {
                e.OldValue.CollectionChanged -= this.NamedPersonCollectionView_CollectionChanged;
            }

            if (e.NewValue != null)
            {
                e.NewValue.CollectionChanged += this.NamedPersonCollectionView_CollectionChanged;
            }
        }

        private void UnnamedPersonCollectionView_ValueChanged( object sender, Nero.Library.PropertyChangedEventArgs<ICollectionView> e )
        {
            if (e.OldValue != null)
            {
                e.OldValue.CollectionChanged -= this.UnnamedPersonCollectionView_CollectionChanged;
            }

            if (e.NewValue != null)
            {
                e.NewValue.CollectionChanged += this.UnnamedPersonCollectionView_CollectionChanged;
            }
        }

        private void FaceOperations_FaceChanged( object sender, FaceDataChangedEventArgs e )
        {
            // Only naming an unnamed face arms focus tracking; other change types leave isRenaming
            // as it is.
            if (e.ChangedType == FaceDataChangedType.UnnamedFaceNamed)
            {
                this.isRenaming = true;
            }
        }

        private void FaceOperations_PersonChanged( object sender, PersonDataChangedEventArgs e )
        {
            // Only a person merge arms focus tracking here.
            if (e.ChangedType == FaceDataChangedType.PersonMerged)
            {
                this.isRenaming = true;
            }
        }

        private void Timer_Callback( object sender, EventArgs e )
        {
            // Stopping first makes each Restart lead to a single selection of the stored index, in
            // the list chosen by isNamedGroupPerson.
            this.timer.Stop();
            this.SetItemFocus( this.focusIndex, this.isNamedGroupPerson );
        }

        /// <summary>
        /// Ignores changes unless a rename or merge is pending and the view model's selection
        /// includes a named group.
        /// </summary>
        private void NamedPersonCollectionView_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            if (!isRenaming)
            {
                return;
            }

            if (!viewModel.SelectedGroups.Any( g => g.GroupingKind == FacePersonGroupingKind.NamedPerson ))
            {
                return;
            }

            // On Remove, the removed item's old index is kept so the next item takes its place,
            // clamped to the last item. For example, removing index 2 from a list that now has 10
            // items gives 2, while removing index 5 from a list that now has 5 items gives 4.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var lastIndex = e.OldStartingIndex;
                // A negative OldStartingIndex carries no position, so no focus is scheduled.
                if (lastIndex < 0)
                {
                    return;
                }

                if (lastIndex >= namedPersonContentView.Items.Count)
                {
                    lastIndex = namedPersonContentView.Items.Count - 1;
                }

                this.focusIndex = lastIndex;
                this.isNamedGroupPerson = true;
                this.timer.Restart();
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // On Add, the stored index steps forward by one and is clamped. For example,
                // focusIndex 3 becomes 4, but with only 4 items it goes back to 3.
                this.focusIndex++;
                if (this.focusIndex >= namedPersonContentView.Items.Count)
                {
                    this.focusIndex = namedPersonContentView.Items.Count - 1;
                }

                this.isNamedGroupPerson = true;
                this.timer.Restart();
            }
        }

        /// <summary>
        /// Follows the same rules as the named handler, applied to the unnamed list and its
        /// selection. It sets isNamedGroupPerson to false so the timer selects in this list.
        /// </summary>
        private void UnnamedPersonCollectionView_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
        {
            if (!isRenaming)
            {
                return;
            }

            if (!viewModel.SelectedGroups.Any( g => g.GroupingKind == FacePersonGroupingKind.UnnamedPerson ))
            {
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var lastIndex = e.OldStartingIndex;
                if (lastIndex < 0)
                {
                    return;
                }

                if (lastIndex >= unnamedPersonContentView.Items.Count)
                {
                    lastIndex = unnamedPersonContentView.Items.Count - 1;
                }

                this.focusIndex = lastIndex;
                this.isNamedGroupPerson = false;
                this.timer.Restart();
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                this.focusIndex++;
                if (this.focusIndex >= unnamedPersonContentView.Items.Count)
                {
                    this.focusIndex = unnamedPersonContentView.Items.Count - 1;
                }

                this.isNamedGroupPerson = false;
                this.timer.Restart();
            }
        }

        /// <summary>
        /// Queues the selection on the dispatcher instead of running it inside the timer tick.
        /// Selecting in one list clears the other, so only one list ends up selected. The named
        /// path skips selecting when that list is empty. isRenaming is cleared inside the queued
        /// work, so changes that arrive before it runs still update focusIndex.
        /// </summary>
        private void SetItemFocus( int itemIndex, bool isNamedPerson )
        {
            Dispatcher.BeginInvoke( new Action( () =>
               {
                   if (isNamedPerson)
                   {
                       if (namedPersonContentView.Items.Count > 0)
                       {
                           namedPersonContentView.SelectIndex( itemIndex );
                           unnamedPersonContentView.SelectedItem = null;
                       }
                   }
                   else
                   {
                       unnamedPersonContentView.SelectIndex( itemIndex );
                       namedPersonContentView.SelectedItem = null;
                   }

                   isRenaming = false;
               } ) );
        }

        private void namedPersonContentView_SelectionChanged( object sender, EventArgs e )
        {
            ReportSelectionChanged( true );
        }

        /// <summary>
        /// Opens the detail view only when the double click lands inside a list item and not on a
        /// CheckBox within it. Clicks on check boxes or on empty space do nothing.
        /// </summary>
        private void namedPersonContentView_MouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            var ele = e.OriginalSource as FrameworkElement;
            if (ele == null)
            {
                return;
            }

            if (ele.TryFindAncestor<System.Windows.Controls.CheckBox>() != null)
            {
                return;
            }

            var listBoxItem = ele.TryFindAncestor<ListBoxItem>();
            if (listBoxItem == null)
            {
                return;
            }

            this.SwitchToDetailedView( true );
        }

        private void namedPersonContentView_KeyDown( object sender, KeyEventArgs e )
        {
            // Enter opens the detail view only when exactly one named group is selected.
            if (e.Key == Key.Return)
            {
                if (namedPersonContentView.SelectedItems.Count == 1)
                {
                    this.SwitchToDetailedView( true );
                }
            }
        }

        private void unnamedPersonContentView_SelectionChanged( object sender, EventArgs e )
        {
            ReportSelectionChanged( false );
        }

        private void unnamedPersonContentView_MouseDoubleClick( object sender, MouseButtonEventArgs e )
        {
            var ele = e.OriginalSource as FrameworkElement;
            if (ele == null)
            {
                return;
            }

            if (ele.TryFindAncestor<System.Windows.Controls.CheckBox>() != null)
            {
                return;
            }

            var listBoxItem = ele.TryFindAncestor<ListBoxItem>();
            if (listBoxItem == null)
            {
                return;
            }

            this.SwitchToDetailedView( false );
        }

        private void unnamedPersonContentView_KeyDown( object sender, KeyEventArgs e )
        {
            // Enter opens the detail view only when exactly one unnamed group is selected.
            if (e.Key == Key.Return)
            {
                if (unnamedPersonContentView.SelectedItems.Count == 1)
                {
                    this.SwitchToDetailedView( false );
                }
            }
        }

        /// <summary>
        /// Pushes the clicked list's selection into the view model first, so it holds that
        /// selection when BuildFaceDetailView is called.
        /// </summary>
        private void SwitchToDetailedView( bool isNamedPerson )
        {
            ReportSelectionChanged( isNamedPerson );
            if (viewModel != null)
            {
                this.viewModel.BuildFaceDetailView();
            }
        }

        /// <summary>
        /// Does nothing until the view is loaded and has a DataContext. For the named list, it sets
        /// the view model's groups to that list's selection, sets isNamedPersonSelectChanged and
        /// empties the unnamed list's selection. If emptying it raises the unnamed
        /// SelectionChanged, that call finds the flag, clears it and returns, so the view model
        /// keeps the named groups. The unnamed branch mirrors this.
        /// </summary>
        private void ReportSelectionChanged( bool isNamedPerson )
        {
            if (this.IsLoaded && DataContext != null)
            {
                if (isNamedPerson)
                {
                    // A set flag is treated as the echo of the unnamed branch clearing this list;
                    // the flag is consumed and nothing is reported.
                    if (this.isUnnamedPersonSelectChanged)
                    {
                        this.isUnnamedPersonSelectChanged = false;
                        return;
                    }

                    viewModel.SetSelectedGroups( this.namedPersonContentView.SelectedItems.Cast<CollectionViewGroupWrapper>() );
                    this.isNamedPersonSelectChanged = true;
                    this.unnamedPersonContentView.SetSelectedItemCollection( new List<CollectionViewGroupWrapper>() );
                }
                else
                {
                    if (this.isNamedPersonSelectChanged)
                    {
                        this.isNamedPersonSelectChanged = false;
                        return;
                    }

                    this.viewModel.SetSelectedGroups( this.unnamedPersonContentView.SelectedItems.Cast<CollectionViewGroupWrapper>() );
                    this.isUnnamedPersonSelectChanged = true;
                    this.namedPersonContentView.SetSelectedItemCollection( new List<CollectionViewGroupWrapper>() );
                }
            }
        }
    }
}
