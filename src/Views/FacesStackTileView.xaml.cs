/*
 * Keeps two lists, one of named-person groups and one of unnamed-person groups, in step with the
 * view model's selection, and moves focus after a rename or a merge. On Loaded it creates a
 * background DispatcherTimer, subscribes to the FaceOperations change events, wraps the view
 * model's two collection views in PropertyBinding objects and restores the saved selection;
 * Unloaded undoes these steps. A FaceChanged of UnnamedFaceNamed or a PersonChanged of
 * PersonMerged sets isRenaming. The next Add or Remove on either collection then records a focus
 * index and a target list, and the timer later hands them to SetItemFocus, which clears
 * isRenaming. Selection changes go through ReportSelectionChanged, which sends one list's
 * selection to the view model and empties the other list, using two flags to skip the echo event
 * that emptying causes.
 */
using Nero.Library;
using Nero.Library.Extensions;
using Nero.MediaLibrary;
using Elnolin.Plugins.FaceRecognition.Dialogs;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.Properties;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk.List;
using Elnolin.Sdk.Properties;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Elnolin.Plugins.FaceRecognition.Views
{
    /// <summary>
    /// Interaction logic for FacesStackTileView.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Windows dispose object in the Unloaded event")]
    public partial class FacesStackTileView : UserControl
    {
        #region Construction

        /// <summary>
        /// Follows the view model's NamedPersonCollectionView by property name; its ValueChanged
        /// handler moves the CollectionChanged subscription to whichever view is current.
        /// </summary>
        PropertyBinding<ICollectionView> namedPersonCollectionView;
        PropertyBinding<ICollectionView> unnamedPersonCollectionView;
        /// <summary>
        /// Item index that Timer_Callback selects; the Add branches also use it as a running
        /// position and increment it, and Unloaded resets it to 0.
        /// </summary>
        int focusIndex;
        /// <summary>
        /// Tells SetItemFocus which list focusIndex applies to: true for the named list, false for
        /// the unnamed list.
        /// </summary>
        bool isNamedGroupPerson;
        /// <summary>
        /// Set only by the two FaceOperations handlers; the collection handlers ignore every change
        /// while it is false, and SetItemFocus clears it once focus has been set.
        /// </summary>
        bool isRenaming;
        /// <summary>
        /// Exists only between Loaded and Unloaded; the collection handlers restart it and
        /// Timer_Callback stops it, so each restart yields one focus attempt.
        /// </summary>
        DispatcherTimer timer;
        FacesBrowsingViewModelBase viewModel;
        /// <summary>
        /// Set after the named list sends its selection and empties the unnamed list; the unnamed
        /// SelectionChanged that follows sees it, resets it and returns, so the view model keeps
        /// the named selection. isUnnamedPersonSelectChanged does the same in the other direction.
        /// </summary>
        bool isNamedPersonSelectChanged;
        bool isUnnamedPersonSelectChanged;
        public FacesStackTileView()
        {
            InitializeComponent();
            Loaded += self_Loaded;
            Unloaded += self_Unloaded;
        }

        /// <summary>
        /// Reverses self_Loaded: it stops and drops the timer, resets rename state, unsubscribes
        /// from FaceOperations, and detaches CollectionChanged from the current views before the
        /// bindings are disposed. It relies on Loaded having created the timer first.
        /// </summary>
        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
            timer = null;
            focusIndex = 0;
            isRenaming = false;
            FaceOperations.FaceChanged -= FaceOperations_FaceChanged;
            FaceOperations.PersonChanged -= FaceOperations_PersonChanged;
            if (viewModel != null)
            {
                if (namedPersonCollectionView != null)
                {
                    if (namedPersonCollectionView.Value != null)
                    {
                        namedPersonCollectionView.Value.CollectionChanged -= NamedPersonCollectionView_CollectionChanged;
                    }
                    namedPersonCollectionView.Dispose();
                    namedPersonCollectionView = null;
                }
                if (unnamedPersonCollectionView != null)
                {
                    if (unnamedPersonCollectionView.Value != null)
                    {
                        unnamedPersonCollectionView.Value.CollectionChanged -= UnnamedPersonCollectionView_CollectionChanged;
                    }
                    unnamedPersonCollectionView.Dispose();
                    unnamedPersonCollectionView = null;
                }
            }
        }

        void self_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses a 10 ms interval at Background priority and starts disabled, so it fires only
            // after a collection handler restarts it and runs after dispatcher work of higher
            // priority.
            timer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(10), System.Windows.Threading.DispatcherPriority.Background, new EventHandler(Timer_Callback), Dispatcher) { IsEnabled = false };
            FaceOperations.FaceChanged += FaceOperations_FaceChanged;
            FaceOperations.PersonChanged += FaceOperations_PersonChanged;

            // If DataContext is not a FacesBrowsingViewModelBase, no bindings are created and the
            // collection handlers are never attached.
            this.viewModel = this.DataContext as FacesBrowsingViewModelBase;
            if (viewModel != null)
            {
                namedPersonCollectionView = new PropertyBinding<ICollectionView>(viewModel, "NamedPersonCollectionView");
                namedPersonCollectionView.ValueChanged += namedPersonCollectionView_ValueChanged;
                // The ValueChanged handler only deals with views assigned later, so the view
                // present now is subscribed here directly.
                if (namedPersonCollectionView.Value != null)
                {
                    namedPersonCollectionView.Value.CollectionChanged += NamedPersonCollectionView_CollectionChanged;
                }

                unnamedPersonCollectionView = new PropertyBinding<ICollectionView>(viewModel, "UnnamedPersonCollectionView");
                unnamedPersonCollectionView.ValueChanged += unnamedPersonCollectionView_ValueChanged;
                if (unnamedPersonCollectionView.Value != null)
                {
                    unnamedPersonCollectionView.Value.CollectionChanged += UnnamedPersonCollectionView_CollectionChanged;
                }

                // Restore Selection
                if (viewModel.SelectedGroups != null)
                {
                    // Each list receives only the saved groups of its own GroupingKind.
                    this.namedPersonContentView.SetSelectedItemCollection(viewModel.SelectedGroups.Where(p => p.GroupingKind == FacePersonGroupingKind.NamedPerson));
                    this.unnamedPersonContentView.SetSelectedItemCollection(viewModel.SelectedGroups.Where(p => p.GroupingKind == FacePersonGroupingKind.UnnamedPerson));
                }
            }

            // Runs the settings upgrade once and records it in SettingsUpgraded. When
            // auto-detection is not disabled, the instruction is marked as shown, so the demo
            // dialog below is skipped.
            if (!Settings.Default.SettingsUpgraded)
            {
                Settings.Default.Upgrade();
                Settings.Default.SettingsUpgraded = true;

                if (!Settings.Default.IsDisableAutoDetection)
                {
                    CommonSettings.Instance.IsFaceInstructionDisplayed = true;
                    CommonSettings.Instance.Save();
                }
            }

            // Shows DemoDialog modally, owned by the active window, and then saves the flag so the
            // dialog does not appear on later loads.
            if (!CommonSettings.Instance.IsFaceInstructionDisplayed)
            {
                Window demoDlg = new DemoDialog();
                demoDlg.Owner = Application.Current.FindActiveWindow();
                demoDlg.ShowDialog();
                CommonSettings.Instance.IsFaceInstructionDisplayed = true;
                CommonSettings.Instance.Save();
            }
        }

        /// <summary>
        /// Moves the handler from the replaced view to the new one, so only the current view drives
        /// focus and the old view no longer holds a reference to this control.
        /// </summary>
        private void namedPersonCollectionView_ValueChanged(object sender, PropertyChangedEventArgs<ICollectionView> e)
        {
            if (e.OldValue != null)
            {
                e.OldValue.CollectionChanged -= NamedPersonCollectionView_CollectionChanged;
            }
            if (e.NewValue != null)
            {
                e.NewValue.CollectionChanged += NamedPersonCollectionView_CollectionChanged;
            }
        }

        private void unnamedPersonCollectionView_ValueChanged(object sender, PropertyChangedEventArgs<ICollectionView> e)
        {
            if (e.OldValue != null)
            {
                e.OldValue.CollectionChanged -= UnnamedPersonCollectionView_CollectionChanged;
            }
            if (e.NewValue != null)
            {
                e.NewValue.CollectionChanged += UnnamedPersonCollectionView_CollectionChanged;
            }
        }

        /// <summary>
        /// Only raises the flag; the focus itself happens in the collection handlers when the
        /// resulting Add or Remove arrives.
        /// </summary>
        void FaceOperations_FaceChanged(object sender, FaceDataChangedEventArgs e)
        {
            if (e.ChangedType == FaceDataChangedType.UnnamedFaceNamed)
            {
                // An unnamed person's faces changed to named person faces, hence
                // need to focus item in named-person or unnamed-person group
                isRenaming = true;
            }
        }

        void FaceOperations_PersonChanged(object sender, PersonDataChangedEventArgs e)
        {
            if (e.ChangedType == FaceDataChangedType.PersonMerged)
            {
                // Named person changed triggered by merging 2 persons
                isRenaming = true;
            }
        }

        /// <summary>
        /// Stops the timer first, so SetItemFocus runs once per restart using the state the
        /// collection handlers last stored.
        /// </summary>
        private void Timer_Callback(object sender, EventArgs e)
        {
            timer.Stop();
            SetItemFocus(focusIndex, isNamedGroupPerson);
        }

        /// <summary>
        /// Acts only during a rename or merge and only when the current selection includes a named
        /// group. A Remove targets the removed item's old index, clamped to the last item. For
        /// example, OldStartingIndex 5 with Items.Count 5 gives index 4. A negative
        /// OldStartingIndex, meaning the position is unknown, is ignored.
        /// </summary>
        private void NamedPersonCollectionView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!isRenaming) return;

            if (viewModel.SelectedGroups.Any(g => g.GroupingKind == FacePersonGroupingKind.NamedPerson) == false)
            {
                // nothing to focus if no selection
                return;
            }

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                int indexToFocus = e.OldStartingIndex;
                if (indexToFocus < 0) return;
                if (indexToFocus >= namedPersonContentView.Items.Count)
                {
                    indexToFocus = namedPersonContentView.Items.Count - 1;
                }

                focusIndex = indexToFocus;
                isNamedGroupPerson = true;
                timer.Restart();
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // An Add moves one position past the previous focusIndex, which may come from an
                // earlier Remove or be 0 after a load, and is clamped to the last item. For
                // example, a Remove at 2 followed by an Add gives 3. With an empty list the clamp
                // yields -1.
                isNamedGroupPerson = true;
                focusIndex++;
                if (focusIndex >= namedPersonContentView.Items.Count)
                {
                    focusIndex = namedPersonContentView.Items.Count - 1;
                }

                timer.Restart();
            }
        }

        /// <summary>
        /// Mirrors the named-list handler, except that it checks for a selected unnamed group and
        /// targets the unnamed list.
        /// </summary>
        private void UnnamedPersonCollectionView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (!isRenaming) return;

            if (viewModel.SelectedGroups.Any(g => g.GroupingKind == FacePersonGroupingKind.UnnamedPerson) == false)
            {
                // nothing to focus if no selection
                return;
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                int indexToFocus = e.OldStartingIndex;
                if (indexToFocus < 0) return;
                if (indexToFocus >= unnamedPersonContentView.Items.Count)
                {
                    indexToFocus = unnamedPersonContentView.Items.Count - 1;
                }

                focusIndex = indexToFocus;
                isNamedGroupPerson = false;
                timer.Restart();
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                isNamedGroupPerson = false;
                focusIndex++;
                if (focusIndex >= unnamedPersonContentView.Items.Count)
                {
                    focusIndex = unnamedPersonContentView.Items.Count - 1;
                }
                timer.Restart();
            }
        }

        /// <summary>
        /// Queues the selection on the dispatcher. The named branch selects only when that list has
        /// items, while the unnamed branch selects without a count check. Either branch clears the
        /// other list's SelectedItem so only one list shows a selection, and isRenaming is reset so
        /// later collection changes are ignored until the next rename or merge.
        /// </summary>
        private void SetItemFocus(int itemIndex, bool isNamedPerson)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                if (isNamedPerson)
                {
                    if (namedPersonContentView.Items.Count > 0)
                    {
                        namedPersonContentView.SelectIndex(itemIndex);
                        unnamedPersonContentView.SelectedItem = null;
                    }
                }
                else
                {
                    unnamedPersonContentView.SelectIndex(itemIndex);
                    namedPersonContentView.SelectedItem = null;
                }

                isRenaming = false;
            });
        }

        #endregion

        #region Events

        private void namedPersonContentView_SelectionChanged(object sender, EventArgs e)
        {
            ReportSelectionChanged(true);
        }

        /// <summary>
        /// Ignores double-clicks that start inside a CheckBox or outside any ListBoxItem, so only a
        /// click on an item opens the detail view.
        /// </summary>
        private void namedPersonContentView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dep = e.OriginalSource as System.Windows.FrameworkElement;
            if (dep == null) return;

            if (dep.TryFindAncestor<System.Windows.Controls.CheckBox>() != null) return;

            if (dep.TryFindAncestor<Elnolin.Sdk.List.ListBoxItem>() == null) return;

            SwitchToDetailedView(true);
        }

        /// <summary>
        /// Enter opens the detail view only when exactly one group is selected.
        /// </summary>
        private void namedPersonContentView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return && namedPersonContentView.SelectedItems.Count == 1)
            {
                SwitchToDetailedView(true);
            }
        }

        private void unnamedPersonContentView_SelectionChanged(object sender, EventArgs e)
        {
            ReportSelectionChanged(false);
        }

        private void unnamedPersonContentView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dep = e.OriginalSource as System.Windows.FrameworkElement;
            if (dep == null) return;

            if (dep.TryFindAncestor<System.Windows.Controls.CheckBox>() != null) return;

            if (dep.TryFindAncestor<Elnolin.Sdk.List.ListBoxItem>() == null) return;

            SwitchToDetailedView(false);
        }

        private void unnamedPersonContentView_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return && unnamedPersonContentView.SelectedItems.Count == 1)
            {
                SwitchToDetailedView(false);
            }
        }

        /// <summary>
        /// Builds the detail view when a view model exists, then reports the selection of the given
        /// list.
        /// </summary>
        private void SwitchToDetailedView(bool isNamedPerson)
        {
            if (viewModel != null)
            {
                // Go to detail view
                viewModel.BuildFaceDetailView();
            }

            ReportSelectionChanged(isNamedPerson);
        }
        #endregion

        #region Privates

        /// <summary>
        /// Does nothing until the control is loaded and has a DataContext. Emptying the other list
        /// raises that list's SelectionChanged, and the flag set just before makes that echo call
        /// return early instead of replacing the selection that was just sent.
        /// </summary>
        private void ReportSelectionChanged(bool isNamedPerson)
        {
            if (this.IsLoaded && this.DataContext != null)
            {
                if (isNamedPerson == true)
                {
                    // Ignore call back from another list box selection
                    if (isUnnamedPersonSelectChanged)
                    {
                        isUnnamedPersonSelectChanged = false;
                        return;
                    }

                    viewModel.SetSelectedGroups(this.namedPersonContentView.SelectedItems.Cast<CollectionViewGroupWrapper>());
                    isNamedPersonSelectChanged = true; // Stop call back from another list box selection
                    //empty another listbox
                    unnamedPersonContentView.SetSelectedItemCollection(new List<CollectionViewGroupWrapper>());
                }
                else
                {
                    // Ignore call back from another listbox selection
                    if (isNamedPersonSelectChanged)
                    {
                        isNamedPersonSelectChanged = false;
                        return;
                    }

                    viewModel.SetSelectedGroups(this.unnamedPersonContentView.SelectedItems.Cast<CollectionViewGroupWrapper>());
                    isUnnamedPersonSelectChanged = true; // Stop call back from another list box selection
                    //empty  another listbox
                    namedPersonContentView.SetSelectedItemCollection(new List<CollectionViewGroupWrapper>());
                }
            }
        }

        #endregion
    }
}
