namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    #region Using Directives

    using System;
    using System.Linq;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Data;
    using System.Windows.Threading;
    using System.ComponentModel;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Threading;

    using Nero.Library;
    using Nero.MediaLibrary;
    using Nero.Library.Extensions;
    using Nero.Framework.MediaLibrary;
    using Nero.Framework.SmmContracts.MediaLibrary;

    using Elnolin.Sdk;
    using Elnolin.Sdk.Helper;
    using Elnolin.Sdk.Interfaces;
    using Elnolin.Sdk.Converters;
    using Elnolin.Sdk.ViewModels;
    using Elnolin.Sdk.Resources;

    using Elnolin.Plugins.FaceRecognition.Converters;
    using Elnolin.Plugins.FaceRecognition.Helpers;

    #endregion Using Directives

    /// <summary>
    /// Provides functionality for browsing for faces.
    /// </summary>
    public partial class FacesBrowsingViewModelBase : MainViewModelBase,
                                              IBrowsingViewModel,
                                              ISelectionProvider,
                                              IItemInfoSupportingViewModel,
                                              IDropTargetExtension,
                                              IBrowsingExtension,
                                              IDragSource,
                                              IHeaderBarControlsSupported
    {
        #region Private fields

        /// <summary>
        /// This remembers the view and mode last applied, so UpdateFilter can skip repeats.
        /// </summary>
        private struct FilterState
        {
            public ICollectionView target;
            public FaceItemFilterMode filterMode;
        }

        private ICollectionView faceItemFilterModes;
        private ICollectionView faceItemViewModes;
        private ICollectionView facePersonFilterModes;
        private Stack<FaceItemViewMode> faceItemViewModeHistory = new Stack<FaceItemViewMode>();

        private ObservableCollection<CollectionViewGroupWrapper> personCollection;
        private ObservableCollection<CollectionViewGroupWrapper> namedPersonCollection; // Collection used when there are unNamedPersons, it will exclude unnamed persons.
        private ObservableCollection<CollectionViewGroupWrapper> unnamedPersonCollection;
        private IList<CollectionViewGroupWrapper> selectedGroups;

        /// <summary>
        /// This is changed only through Interlocked and stays above 0 while any query runs.
        /// </summary>
        private int numberOfRunningQueries;
        private Boolean isSortStartup;
        private ICollectionView itemsSortingModes;
        private Boolean isGroupStartup;
        private ICollectionView groupItemsSortingModes;
        /// <summary>
        /// This is raised once per new stack view and lowered when its query ends; above 0 means
        /// the stack is still being built.
        /// </summary>
        private long buildFaceStackViewReference;
        private bool hideOfflineFiles;
        private int firstVisibleGroupIndex;
        private bool isFullPhotoView;
        private long faceThumbnailPersonKey;
        /// <summary>
        /// -1 means no group.
        /// </summary>
        private long currentGroupKey = -1;
        private IList<FaceItemViewModel> selectedPersonItems;

        /// <summary>
        /// These hold the parameters of the last query, compared to skip repeats. currentQueryId is
        /// the newest id handed out, and lastFinishedQueryId the highest one that has finished.
        /// </summary>
        private object currentQueryParameters;
        private int currentQueryId;
        private int lastFinishedQueryId;

        private FilterState filterState;
        /// <summary>
        /// This is the person filter mode last applied; Undefined forces it to be reapplied.
        /// </summary>
        private FacePersonFilterMode prePersonFilterMode;

        private readonly Lazy<ICoreSettings> lazyCoreSettings =
            CompositionHelper.Default.Container.GetExport<ICoreSettings>();

        // cache for the callback integration
        private INotifyCollectionChanged selectedItemCollectionChanged;
        /// <summary>
        /// This is set while a refresh is queued, so further changes queue nothing more.
        /// </summary>
        private bool isInternalSelectedItemsInvalid;

        // cache for the SelectedItems property
        private IEnumerable<IUIMediaItem> selectedItems = EmptyItemsList;
        /// <summary>
        /// The cache starts dirty, so the first read fills it.
        /// </summary>
        private bool isSelectedItemsCacheDirty = true;
        private List<IUIMediaItem> cachedSelectedItems = new List<IUIMediaItem>();

        private FaceItemGroupingMode faceItemGroupingMode = FaceItemGroupingMode.FaceKind;

        /// <summary>
        /// -1 means none.
        /// </summary>
        private long internalSelectedPersonFromStartPage = -1;

        /// <summary>
        /// MainViewModel
        /// </summary>
        private IMainViewModel mainViewModel = CompositionHelper.Default.Container.GetExportedValue<IMainViewModel>();

        private readonly ZoomSizeToSizeConverter zoomSizeToSizeConverter = new ZoomSizeToSizeConverter();
        private readonly AutoSizeThumbnailToScaleConverter autoSizeThumbnailToScaleConverter = new AutoSizeThumbnailToScaleConverter();
        #endregion Private fields

        #region DependencyProperties

        /// <summary>
        /// Gets or sets a value indicating whether a filter is visible.
        /// </summary>
        /// <value>A value indicating whether a filter is visible.</value>
        public bool IsFilterVisible
        {
            get { return (bool)GetValue(IsFilterVisibleProperty); }
            set { SetValue(IsFilterVisibleProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsFilterVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsFilterVisibleProperty =
            DependencyProperty.Register("IsFilterVisible", typeof(bool), typeof(FacesBrowsingViewModelBase),
                new FrameworkPropertyMetadata(/*defaultValue:*/false));


        /// <summary>
        /// Gets or sets a value indicating whether a person filter is visible.
        /// </summary>
        /// <value>A value indicating whether a person filter is visible.</value>
        public bool IsPersonFilterVisible
        {
            get { return (bool)GetValue(IsPersonFilterVisibleProperty); }
            set { SetValue(IsPersonFilterVisibleProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsPersonFilterVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPersonFilterVisibleProperty =
            DependencyProperty.Register("IsPersonFilterVisible", typeof(bool), typeof(FacesBrowsingViewModelBase),
            new FrameworkPropertyMetadata(/*defaultValue:*/false));


        /// <summary>
        /// Gets or sets a value indicating whether a grouping is visible.
        /// </summary>
        /// <value>A value indicating whether a grouping is visible.</value>
        public bool IsGroupingVisible
        {
            get { return (bool)GetValue(IsGroupingVisibleProperty); }
            set { SetValue(IsGroupingVisibleProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="IsGroupingVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsGroupingVisibleProperty =
            DependencyProperty.Register("IsGroupingVisible", typeof(bool), typeof(FacesBrowsingViewModelBase),
             new FrameworkPropertyMetadata(/*defaultValue:*/false));


        /// <summary>
        /// Gets or sets the collection view for face stack.
        /// </summary>
        /// <value>The collection view for face stack.</value>
        public ICollectionView StackCollectionView
        {
            get { return (ICollectionView)GetValue(StackCollectionViewProperty); }
            protected set { SetValue(StackCollectionViewProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="StackCollectionView"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StackCollectionViewProperty =
            DependencyProperty.Register("StackCollectionView", typeof(ICollectionView), typeof(FacesBrowsingViewModelBase));


        /// <summary>
        /// Gets or sets the collection view for named persons.
        /// </summary>
        /// <value>The collection view for named persons.</value>
        public ICollectionView NamedPersonCollectionView
        {
            get { return (ICollectionView)GetValue(NamedPersonCollectionViewProperty); }
            protected set { SetValue(NamedPersonCollectionViewProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="NamedPersonCollectionView"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NamedPersonCollectionViewProperty =
            DependencyProperty.Register("NamedPersonCollectionView", typeof(ICollectionView), typeof(FacesBrowsingViewModelBase));


        /// <summary>
        /// Gets or sets the collection view for unnamed person.
        /// </summary>
        /// <value>The collection view for unnamed person.</value>
        public ICollectionView UnnamedPersonCollectionView
        {
            get { return (ICollectionView)GetValue(UnnamedPersonCollectionViewProperty); }
            protected set { SetValue(UnnamedPersonCollectionViewProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="UnnamedPersonCollectionView"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UnnamedPersonCollectionViewProperty =
            DependencyProperty.Register("UnnamedPersonCollectionView", typeof(ICollectionView), typeof(FacesBrowsingViewModelBase));


        /// <summary>
        /// Gets or sets the collection view for detail.
        /// </summary>
        /// <value>The collection view for detail.</value>
        public ICollectionView DetailCollectionView
        {
            get { return (ICollectionView)GetValue(DetailCollectionViewProperty); }
            protected set { SetValue(DetailCollectionViewProperty, value); }
        }
        /// <summary>
        /// Identifies the <see cref="DetailCollectionView"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DetailCollectionViewProperty =
            DependencyProperty.Register("DetailCollectionView", typeof(ICollectionView), typeof(FacesBrowsingViewModelBase));


        /// <summary>
        /// Gets or sets the value indicating if is  Item info visible.
        /// </summary>
        /// <value>The value indicating if is Item info visible.</value>
        public bool IsItemInfoVisible
        {
            get { return (bool)GetValue(IsItemInfoVisibleProperty); }
            set { SetValue(IsItemInfoVisibleProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="IsItemInfoVisible"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsItemInfoVisibleProperty =
            DependencyProperty.Register("IsItemInfoVisible", typeof(bool), typeof(FacesBrowsingViewModelBase));

        #endregion DependencyProperties

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the FaceBrowsingViewModelBase class.
        /// </summary>
        protected FacesBrowsingViewModelBase()
        {
            isFullPhotoView = Properties.Settings.Default.IsFullPhotoView;

            faceItemFilterModes = CollectionViewSource.GetDefaultView(RawFaceItemFilterModes);
            // Each view is moved to its first entry before its handler is attached, so the initial
            // position raises nothing. The first entries are All, All and Description.
            faceItemFilterModes.MoveCurrentToFirst();
            faceItemFilterModes.CurrentChanged += faceItemFilterModes_CurrentChanged;

            facePersonFilterModes = CollectionViewSource.GetDefaultView(RawFacePersonFilterModes);
            facePersonFilterModes.MoveCurrentToFirst();
            facePersonFilterModes.CurrentChanged += facePersonFilterModes_CurrentChanged;

            faceItemViewModes = CollectionViewSource.GetDefaultView(RawFaceItemViewModes);
            faceItemViewModes.MoveCurrentToFirst();
            // The initial mode is pushed before the handler is attached, so the history starts
            // with one entry.
            faceItemViewModeHistory.Push(FaceItemViewMode);
            faceItemViewModes.CurrentChanged += faceItemViewModes_CurrentChanged;

            // The value is cached so the change handler can tell a real change from a repeated
            // notification.
            hideOfflineFiles = this.lazyCoreSettings.Value.HideOfflineFiles;
            ((INotifyPropertyChanged)this.lazyCoreSettings.Value).PropertyChanged += CoreSettingsValue_PropertyChanged;

            // If there is no main window at construction time, the closing handler is never
            // attached.
            Window mainWindow = Application.Current.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.Closing += new CancelEventHandler(mainWindow_Closing);
            }
        }

        /// <summary>
        /// Occurs when a core setting property changes.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void CoreSettingsValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only an actual change of HideOfflineFiles starts a new query. IsForceUpdated then
            // makes the next stack build force its query as well.
            if (e.PropertyName == "HideOfflineFiles")
            {
                if (hideOfflineFiles != lazyCoreSettings.Value.HideOfflineFiles)
                {
                    hideOfflineFiles = lazyCoreSettings.Value.HideOfflineFiles;
                    BeginUpdateQuery(UpdateQueryMode.Default);
                    IsForceUpdated = true;
                }
            }
            // Every change, including HideOfflineFiles, is passed on to derived classes.
            OnCoreSettingsValueChanged(e);
        }

        /// <summary>
        /// Occurs when a core setting property changes.
        /// </summary>
        /// <remarks>Derived classes should override and handle this event if they need to react to changes in any core setting properties.</remarks>
        protected virtual void OnCoreSettingsValueChanged(PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (e.PropertyName == "IsTimelineSortAscending")
            {
                // An inactive view ignores the change, and nothing here rebuilds it when it
                // becomes active.
                if (!IsActive)
                {
                    return;
                }
                if (IsFaceDetailView && CurrentSortMode == ItemSortMode.TimelineSort)
                {
                    // The selection is first rebuilt from the selected groups, because the detail
                    // view is built from selectedItems, which may have been narrowed to one face.
                    this.InternalSetSelectedItems(FlattenGroups(this.SelectedGroups));
                    this.InternalBuildFaceDetailView();
                }
                if (IsGroupDetailView && CurrentGroupSortMode == ItemSortMode.TimelineSort)
                {
                    // Force is needed because the sort direction is not part of the query
                    // parameters.
                    BeginUpdateQuery(UpdateQueryMode.Force);
                }
            }
        }
        #endregion Initialization

        #region Event handler

        /// <summary>
        /// Handles the CurrentChanged event of the faceItemFilterModes control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the event data.</param>
        private void faceItemFilterModes_CurrentChanged(object sender, EventArgs e)
        {
            ReportPropertyChanged("FaceItemFilterMode");
            UpdateFilter();
        }

        /// <summary>
        /// Handles the CurrentChanged event of the facePersonFilterModes control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the event data.</param>
        private void facePersonFilterModes_CurrentChanged(object sender, EventArgs e)
        {
            ReportPropertyChanged("FacePersonFilterMode");
            UpdatePersonFilter();
        }

        /// <summary>
        /// Handles the CurrentChanged event of the faceItemViewModes control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs">EventArgs</see> instance containing the event data.</param>
        private void faceItemViewModes_CurrentChanged(object sender, EventArgs e)
        {
            // This keeps a history of view modes. Switching to a mode already in the stack pops
            // back to it, and any other mode is pushed. With Description, FaceStack and
            // FaceThumbnail on the stack, returning to FaceStack pops FaceThumbnail. The loop ends
            // because Contains has proved the mode is there.
            if ((faceItemViewModeHistory.Count == 0) ||
                (faceItemViewModeHistory.Peek() != FaceItemViewMode))
            {
                if (faceItemViewModeHistory.Contains(FaceItemViewMode))
                {
                    while (faceItemViewModeHistory.Peek() != FaceItemViewMode)
                    {
                        faceItemViewModeHistory.Pop();
                    }
                }
                else
                {
                    faceItemViewModeHistory.Push(FaceItemViewMode);
                }
            }
            // Entering the stack forgets the start page person and clears the selection, which is
            // deferred.
            if (FaceItemViewMode == FaceItemViewMode.FaceStack)
            {
                InternalSelectedPersonFromStartPage = -1;
                SetSelectedItems(new IUIMediaItem[0]);
            }

            ReportPropertyChanged("FaceItemViewMode");
            ReportPropertyChanged("IsFaceDetailView");
            ReportPropertyChanged("IsFaceStackView");
            ReportPropertyChanged("IsGroupDetailView");
        }

        /// <summary>
        /// Application.MainWindow.Closing callback
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs">CancelEventArgs</see> instance containing the event data.</param>
        private void mainWindow_Closing(object sender, CancelEventArgs e)
        {
            FaceItemViewModel.CloseFaceThumbnailThread();
        }
        #endregion Event handler

        #region Browsing properties

        /// <summary>
        /// Gets the ContentType
        /// </summary>
        protected override string ContentType
        {
            get { return "ContentType.ImageVideo"; }
        }

        /// <summary>
        /// Gets the title of the view.
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, Strings.IDS_BROWSING_TITLE, Strings.IDS_PHOTOS_AND_VIDEOS);
            }
        }

        /// <summary>
        /// Title of detail view (which is person name and must be update once person is changed)
        /// </summary>
        [PropertyDependency("FaceItemViewMode")]
        public String GroupName
        {
            get
            {
                if (FaceItemViewMode == FaceItemViewMode.FacesGroupPhoto ||
                    FaceItemViewMode == FaceItemViewMode.FacesGroupThumbnail)
                {
                    var group = ItemContext as FacesGroupViewModel;
                    if (group != null)
                    {
                        return group.GroupName;
                    }
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Gets the local library.
        /// </summary>
        protected override LibraryAdapter LibraryAdapter
        {
            get { return MediaLibraries.LocalLibrary; }
        }

        /// <summary>
        /// Gets a value indicating whether the sidebar should be shown.
        /// </summary>
        public override bool IsSidebarVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether browsing is taking currently place.
        /// </summary>
        /// <value><c>true</c> if browsing view is showing.</value>
        public override bool IsBrowsingView
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the visibility of ItemsSorting
        /// </summary>
        [PropertyDependency("IsFaceDetailView")]
        public bool IsItemsSortingVisible
        {
            get
            {
                return this.IsFaceDetailView;
            }
        }

        /// <summary>
        /// Gets a list of raw item sorting modes.
        /// </summary>
        /// <value>The list of raw item sorting modes.</value>
        private static IEnumerable<ItemSortMode> RawItemSortingModes
        {
            get
            {
                yield return ItemSortMode.TimelineSort;
                yield return ItemSortMode.AlphabeticalSort;
            }
        }

        /// <summary>
        /// Gets a collection view for item sorting.
        /// </summary>
        /// <value>The collection view for item sorting.</value>
        public ICollectionView ItemsSortingModes
        {
            get
            {
                if (itemsSortingModes == null)
                {
                    // The flag is set before the view exists, and the handler clears it on the
                    // first change. So restoring the saved mode neither rebuilds the view nor
                    // saves the mode back. The flag is cleared again afterwards in case the move
                    // raised no change.
                    isSortStartup = true;
                    itemsSortingModes = CollectionViewSource.GetDefaultView(RawItemSortingModes);

                    itemsSortingModes.CurrentChanged += ItemSortingModes_CurrentChanged;
                    itemsSortingModes.MoveCurrentTo(SortingHelper.GetDefaultSortMode(FaceViewHelper.Instance.Settings, "Plugin.ImageVideoFaceView"));
                    isSortStartup = false;
                }
                return itemsSortingModes;
            }
        }

        /// <summary>
        /// Handle the CurrentChanged associated with the ItemSortingModes
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">argument</param>
        private void ItemSortingModes_CurrentChanged(object sender, EventArgs e)
        {
            if (isSortStartup)
            {
                isSortStartup = false;
                return;
            }
            // The detail view is rebuilt from the selected groups, and afterwards the new mode is
            // saved whatever the view.
            if (IsFaceDetailView)
            {
                this.InternalSetSelectedItems(FlattenGroups(this.SelectedGroups));
                this.InternalBuildFaceDetailView();
            }
            // For all sorting mode, not only Timeline
            SortingHelper.SaveDefaultSortMode(CurrentSortMode, FaceViewHelper.Instance.Settings, "Plugin.ImageVideoFaceView");
        }

        /// <summary>
        /// Gets/Sets the current sort mode
        /// </summary>
        public ItemSortMode CurrentSortMode
        {
            get
            {
                // The first read creates the view through ItemsSortingModes, which also restores
                // the saved mode.
                if (itemsSortingModes == null)
                {
                    return (ItemSortMode)this.ItemsSortingModes.CurrentItem;
                }
                else
                {
                    return (ItemSortMode)itemsSortingModes.CurrentItem;
                }
            }
            set
            {
                // Values not in the list are logged and ignored.
                if (itemsSortingModes.Contains(value))
                {
                    itemsSortingModes.MoveCurrentTo(value);
                    return;
                }
                Trace.TraceWarning("Try to set sort mode to an undefined value : " + value);
            }
        }

        /// <summary>
        /// Define the sorting sequence of a detail view by the sort mode
        /// </summary>        
        /// <param name="isUnnamedPersonSelected">indicate whether need to sort by UnnamedPersonFaceState(false by FaceKind)</param>
        /// <returns>sortDescription</returns>
        private SortDescriptionCollection FaceDetailSortDescriptions(bool isUnnamedPersonSelected)
        {
            SortDescriptionCollection sortDescriptions = new SortDescriptionCollection();

            // The primary key is the face state, descending: UnnamedFaceState for an unnamed
            // person, FaceKind otherwise.
            SortDescription desc = isUnnamedPersonSelected
                                 ? new SortDescription("UnnamedFaceState", ListSortDirection.Descending)
                                 : new SortDescription("FaceKind", ListSortDirection.Descending);
            sortDescriptions.Add(desc);

            if (CurrentSortMode == ItemSortMode.TimelineSort)
            {
                // Set the sorting direction through the core setting.
                ListSortDirection sortDirection = lazyCoreSettings.Value.IsTimelineSortAscending
                    ? ListSortDirection.Ascending
                    : ListSortDirection.Descending;

                sortDescriptions.Add(new SortDescription("ItemCreationTime", sortDirection));
            }
            else if (CurrentSortMode == ItemSortMode.AlphabeticalSort)
            {
                sortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            }
            else
            {
                Trace.TraceWarning("Not supported sort mode:" + CurrentSortMode);
            }
            // FaceKey as the last key gives faces with an equal creation time or name a fixed
            // order.
            sortDescriptions.Add(new SortDescription("FaceKey", ListSortDirection.Ascending));
            return sortDescriptions;
        }


        /// <summary>
        /// Gets a list of raw group item sorting modes.
        /// </summary>
        /// <value>The list of raw group item sorting modes.</value>
        private static IEnumerable<ItemSortMode> GroupRawItemSortingModes
        {
            get
            {
                yield return ItemSortMode.TimelineSort;
                yield return ItemSortMode.AlphabeticalSort;
            }
        }

        /// <summary>
        /// Gets the group item sorting modes.
        /// </summary>
        /// <value>The group item sorting modes.</value>
        public ICollectionView GroupItemsSortingModes
        {
            get
            {
                if (groupItemsSortingModes == null)
                {
                    isGroupStartup = true;
                    groupItemsSortingModes = CollectionViewSource.GetDefaultView(GroupRawItemSortingModes);
                    groupItemsSortingModes.CurrentChanged += groupItemsSortingModes_CurrentChanged;
                    groupItemsSortingModes.MoveCurrentTo(SortingHelper.GetDefaultSortMode(FaceViewHelper.Instance.Settings, "Plugin.ImageVideoFaceGroupView"));
                    isGroupStartup = false;
                }
                return groupItemsSortingModes;
            }
        }

        /// <summary>
        /// Handle the group item sort mode changing events, and save the sort mode set by user.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event data</param>
        private void groupItemsSortingModes_CurrentChanged(object sender, EventArgs e)
        {
            if (isGroupStartup)
            {
                isGroupStartup = false;
                return;
            }
            // Only a group detail view runs a new query. Force is needed because the sort mode is
            // not part of the query parameters.
            if (IsGroupDetailView)
            {
                BeginUpdateQuery(UpdateQueryMode.Force);
            }
            SortingHelper.SaveDefaultSortMode(CurrentGroupSortMode, FaceViewHelper.Instance.Settings, "Plugin.ImageVideoFaceGroupView");
        }

        /// <summary>
        /// Gets/Sets the current group sort mode
        /// </summary>
        public ItemSortMode CurrentGroupSortMode
        {
            get
            {
                if (groupItemsSortingModes == null)
                {
                    return (ItemSortMode)this.GroupItemsSortingModes.CurrentItem;
                }
                else
                {
                    return (ItemSortMode)groupItemsSortingModes.CurrentItem;
                }
            }
            set
            {
                if (groupItemsSortingModes.Contains(value))
                {
                    groupItemsSortingModes.MoveCurrentTo(value);
                    return;
                }
                Trace.TraceWarning("Try to set sort mode to an undefined value : " + value);
            }
        }

        /// <summary>
        /// Define the sorting sequence of a group detail view
        /// </summary>        
        /// <returns>sortDescriptions</returns>
        private SortDescriptionCollection PersonGroupSortDescriptions()
        {
            SortDescriptionCollection sortDescriptions = new SortDescriptionCollection();

            // Unlike the detail view, there is no state key and no FaceKey tie-break, only one
            // key.
            if (CurrentGroupSortMode == ItemSortMode.TimelineSort)
            {
                // Set the sorting direction through the core setting.
                ListSortDirection sortDirection = lazyCoreSettings.Value.IsTimelineSortAscending
                    ? ListSortDirection.Ascending
                    : ListSortDirection.Descending;

                sortDescriptions.Add(new SortDescription("ItemCreationTime", sortDirection));
            }
            else if (CurrentGroupSortMode == ItemSortMode.AlphabeticalSort)
            {
                sortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
            }
            else
            {
                Trace.TraceWarning("Not supported sort mode:" + CurrentGroupSortMode);
            }
            return sortDescriptions;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is building face Stack view.
        /// </summary>
        /// <value>Indicate whether timeView is building FaceStack.</value>
        protected bool IsBuildingFaceStackView
        {
            get { return buildFaceStackViewReference > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether offline files are hidden.
        /// </summary>
        protected bool HideOfflineFiles
        {
            get { return hideOfflineFiles; }
        }

        /// <summary>
        /// Gets or sets a value that force to update queryParameters
        /// </summary>
        public bool IsForceUpdated { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether a query is running.
        /// </summary>
        public bool IsQueryRunning
        {
            get { return numberOfRunningQueries > 0; }
        }
        #endregion Browsing properties

        #region Theme

        #region FaceItemFilterMods

        /// <summary>
        /// Gets a list of raw face item filter modes.
        /// </summary>
        /// <value>The list of raw face item filter modes.</value>
        private static IEnumerable<FaceItemFilterMode> RawFaceItemFilterModes
        {
            get
            {
                // The first entry is the default the constructor selects.
                yield return FaceItemFilterMode.All;
                yield return FaceItemFilterMode.Confirmed;
                yield return FaceItemFilterMode.Suggested;
            }
        }

        #endregion FaceItemFilterMods

        #region FacePersonFilterMods

        /// <summary>
        /// Gets a list of raw face person filter modes.
        /// </summary>
        /// <value>The list of raw face person filter modes.</value>
        private static IEnumerable<FacePersonFilterMode> RawFacePersonFilterModes
        {
            get
            {
                yield return FacePersonFilterMode.All;
                yield return FacePersonFilterMode.NamedPersons;
                yield return FacePersonFilterMode.UnnamedPersons;
            }
        }

        #endregion FacePersonFilterMods

        #region FaceItemViewMods

        /// <summary>
        /// Gets a list of raw face item view modes.
        /// </summary>
        /// <value>The list of raw face item view modes.</value>
        private static IEnumerable<FaceItemViewMode> RawFaceItemViewModes
        {
            get
            {
                // Description comes first because it is the initial view mode.
                yield return FaceItemViewMode.Description;
                yield return FaceItemViewMode.FaceStack;
                yield return FaceItemViewMode.FaceThumbnail;
                yield return FaceItemViewMode.FacePhotos;
                yield return FaceItemViewMode.FacesGroupThumbnail;
                yield return FaceItemViewMode.FacesGroupPhoto;
                yield return FaceItemViewMode.FaceLicenseMessage;
                yield return FaceItemViewMode.FaceUpgrading;
            }
        }
        #endregion FaceItemViewMods
        #endregion Theme

        #region View management

        /// <summary>
        /// Gets a collection view of face item filter modes.
        /// </summary>
        /// <value>A collection view of face item filter modes.</value>
        public IEnumerable FaceItemFilterModes
        {
            get { return faceItemFilterModes; }
        }

        /// <summary>
        /// Gets a collection view of face person filter modes.
        /// </summary>
        /// <value>A collection view of face person filter modes.</value>
        public IEnumerable FacePersonFilterModes
        {
            get { return facePersonFilterModes; }
        }

        /// <summary>
        /// Gets or sets the face item filter mode.
        /// </summary>
        /// <value>The face item filter mode.</value>
        public FaceItemFilterMode FaceItemFilterMode
        {
            get { return (FaceItemFilterMode)faceItemFilterModes.CurrentItem; }
        }

        /// <summary>
        /// Gets or sets the face Person filter mode.
        /// </summary>
        /// <value>The face person filter mode.</value>
        public FacePersonFilterMode FacePersonFilterMode
        {
            get { return (FacePersonFilterMode)facePersonFilterModes.CurrentItem; }
        }

        /// <summary>
        /// Gets or sets the face item view mode.
        /// </summary>
        /// <value>The face item view mode.</value>
        public FaceItemViewMode FaceItemViewMode
        {
            get { return (FaceItemViewMode)faceItemViewModes.CurrentItem; }
            set
            {
                // Setting the current mode again does nothing and raises no change.
                if (faceItemViewModes.CurrentItem.Equals(value))
                {
                    return;
                }
                if (faceItemViewModes.Contains(value))
                {
                    faceItemViewModes.MoveCurrentTo(value);
                    ReportPropertyChanged("IsDetailViewWithItem");
                    return;
                }
                // Modes outside the list fail a trace assertion and are not applied.
                Trace.Fail("Invalid view mode!");
            }
        }

        /// <summary>
        /// Gets or sets the index of the first visible group.
        /// </summary>
        /// <value>The index of the first visible group.</value>
        /// <remarks>
        /// Contrary to the name, this property contains the index of the first group <b>partially</b> in the viewport.
        /// </remarks>
        public int FirstVisibleGroupIndex
        {
            get { return firstVisibleGroupIndex; }
            set
            {
                if (firstVisibleGroupIndex != value)
                {
                    firstVisibleGroupIndex = value;
                    ReportPropertyChanged("FirstVisibleGroupIndex");
                }
            }
        }

        /// <summary>
        /// Is Full Photo view flag.
        /// </summary>
        public bool IsFullPhotoView
        {
            get { return isFullPhotoView; }
            set
            {
                // The view mode switches before the setting is stored and the change is reported.
                if (value != isFullPhotoView)
                {
                    isFullPhotoView = value;
                    ToggleFacePhotoView();
                    Properties.Settings.Default.IsFullPhotoView = isFullPhotoView;
                    ReportPropertyChanged("IsFullPhotoView");
                }
            }
        }

        /// <summary>
        /// PersonKey is selected on Starting Page
        /// </summary>
        protected long InternalSelectedPersonFromStartPage
        {
            get { return this.internalSelectedPersonFromStartPage; }
            set { this.internalSelectedPersonFromStartPage = value; }
        }

        /// <summary>
        /// PersonKey that FaceThumbnail is browing on
        /// </summary>
        public long FaceThumbnailPersonKey
        {
            get { return faceThumbnailPersonKey; }
            set
            {
                if (value != faceThumbnailPersonKey)
                {
                    faceThumbnailPersonKey = value;
                }
            }
        }

        /// <summary>
        /// Gets the selected groups.
        /// </summary>
        public IList<CollectionViewGroupWrapper> SelectedGroups
        {
            get { return this.selectedGroups; }
        }

        #region DetailView
        /// <summary>
        /// Gets a collection view of face group.
        /// </summary>
        /// <value>A collection view of face group.</value>
        protected IList<CollectionViewGroupWrapper> PersonCollection
        {
            get { return this.personCollection; }
        }

        /// <summary>
        /// Get the one of the DetailView and the StackView collections
        /// </summary>
        protected virtual ICollectionView ActiveCollectionView
        {
            get
            {
                // The stack view takes precedence. Other modes such as Description have no active
                // view, which makes filtering do nothing.
                if (IsFaceStackView) return StackCollectionView;
                if (IsFaceDetailView || IsGroupDetailView) return DetailCollectionView;

                return null;
            }
        }

        /// <summary>
        /// Get Persons collection if in DetailView mode
        /// </summary>
        public IEnumerable<FacesPersonViewModel> GroupPersonsCollection
        {
            get
            {
                if (DetailCollection == null)
                {
                    return null;
                }
                // Only faces with a person count. Each person appears once, ordered by kind and
                // then by name.
                return DetailCollection.Where(item => (item.PersonKey > 0))
                             .Select(item => item.Person)
                             .Distinct() // remove duplicate FacePersonViewModels (Bug 549791)
                             .OrderBy(item => item.PersonKind)
                             .ThenBy(item => item.PersonName);
            }
        }

        /// <summary>
        /// Gets the number of persons found in the current detail collection.
        /// </summary>
        public int GroupPersonsCount
        {
            get
            {
                if (DetailCollection == null)
                {
                    return 0;
                }
                // Only persons with a non-empty name are counted.
                return DetailCollection.Where(item => item.PersonKey > 0 && !string.IsNullOrEmpty(item.PersonName))
                                       .Select(item => item.Person)
                                       .Distinct() // remove duplicate FacePersonViewModels (Bug 549791)
                                       .Count();
            }
        }

        /// <summary>
        /// Gets a value indicating whether current browsing starting page has unnamed Person groups.
        /// </summary>
        /// <value><c>true</c> if browsing starting page has unnamed Person groups otherwise, <c>false</c>.</value>
        public bool HasUnnamedPerson
        {
            get
            {
                if (PersonCollection != null)
                {
                    return PersonCollection.Any(group => group.GroupingKind == FacePersonGroupingKind.UnnamedPerson);
                }
                return false;
            }
        }
        #endregion DetailView

        /// <summary>
        /// Gets face item collection.
        /// </summary>
        protected IList<FaceItemViewModel> StackCollection
        {
            get
            {
                if (StackCollectionView == null)
                {
                    return null;
                }
                // The cast throws if the stack view was built over another collection type.
                return (ObservableCollection<FaceItemViewModel>)StackCollectionView.SourceCollection;
            }
        }

        /// <summary>
        /// Gets face people collection.
        /// </summary>
        protected CustomObservableCollection<FaceItemViewModel> DetailCollection
        {
            get
            {
                if (DetailCollectionView == null)
                {
                    return null;
                }
                return (CustomObservableCollection<FaceItemViewModel>)DetailCollectionView.SourceCollection;
            }
        }

        /// <summary>
        /// Is face stack view.
        /// </summary>
        public bool IsFaceStackView
        {
            get
            {
                return FaceItemViewMode == FaceItemViewMode.FaceStack;
            }
        }

        /// <summary>
        /// Is face detail view.
        /// </summary>
        public bool IsFaceDetailView
        {
            get
            {
                return FaceItemViewMode == FaceItemViewMode.FaceThumbnail ||
                        FaceItemViewMode == FaceItemViewMode.FacePhotos;
            }
        }

        /// <summary>
        /// Is group detail view.
        /// </summary>
        public bool IsGroupDetailView
        {
            get
            {
                return FaceItemViewMode == FaceItemViewMode.FacesGroupPhoto ||
                        FaceItemViewMode == FaceItemViewMode.FacesGroupThumbnail;
            }
        }

        /// <summary>
        /// Get the selected listx in KeyViewDetail of Starting Page
        /// </summary>
        public IList<FaceItemViewModel> SelectedPersonItems
        {
            get { return this.selectedPersonItems; }
        }

        /// <summary>
        /// Gets current group key
        /// </summary>
        protected long CurrentGroupKey
        {
            get
            {
                // Outside group detail views this is -1, whatever key was last stored.
                if (this.IsGroupDetailView)
                {
                    return this.currentGroupKey;
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Gets the Face items that are selected in the current face detail view.
        /// </summary>
        [PropertyDependency("InternalSelectedItems")]
        public IEnumerable<IUIMediaItem> SelectedFaceItems
        {
            get
            {
                if (this.IsGroupDetailView)
                {
                    return GroupSelectedItems;
                }
                else
                {
                    return selectedItems;
                }
            }
        }

        /// <summary>
        /// Gets the named FaceItems that are selected in current face stack view.
        /// </summary>
        protected IEnumerable<FaceItemViewModel> SelectedNamedPersonItems
        {
            get
            {
                return this.selectedItems.OfType<FaceItemViewModel>()
                    .Where(item => item.FaceKind == FaceState.Named);
            }
        }

        /// <summary>
        /// Gets the selected face items in the it view.
        /// </summary>
        protected IEnumerable<FaceItemViewModel> FaceStackSelectedItems
        {
            get
            {
                // the priority FaceItem.FaceKind == named
                var items = selectedItems.OfType<FaceItemViewModel>();
                // When any named face is selected, only named faces and confirmed unnamed faces
                // remain, since && binds before ||. Without a named face the selection is returned
                // whole.
                if (items.Any(item => item.FaceKind == FaceState.Named))
                {
                    return items.Where(
                        item => item.FaceKind == FaceState.Named ||
                                item.FaceKind == FaceState.Unnamed && item.UnnamedFaceState == UnnamedFaceState.Confirmed
                    );
                }
                else return items;
            }
        }

        /// <summary>
        /// The text info displayed on Create New Person Button
        /// </summary>
        public string CreateNewPersonInfo
        {
            get
            {
                if (IsGroupDetailView)
                    return Strings.IDS_EMPTY;

                // Detail views count named persons in the shown faces, while the stack counts
                // distinct persons among selected named faces. 0 gives the empty string and 1 the
                // singular text.
                int personCounter = IsFaceDetailView ?
                                    GroupPersonsCount :
                                    selectedItems.OfType<FaceItemViewModel>().Where(item => item.FaceKind == FaceState.Named).Select(item => item.PersonKey).Distinct().Count();

                if (personCounter == 0)
                {
                    return Strings.IDS_EMPTY;
                }
                if (personCounter == 1)
                {
                    return string.Format(CultureInfo.CurrentCulture, Resources.Strings.IDS_PLUGIN_FACES_ONE_PERSON,
                                                                     personCounter);
                }

                return string.Format(CultureInfo.CurrentCulture, Resources.Strings.IDS_PLUGIN_FACES_PERSONS_COUNT,
                                                                 personCounter);
            }
        }

        /// <summary>
        /// The text info displayed on add to person Button
        /// </summary>
        public string AddToPersonInfo
        {
            get
            {
                if (IsGroupDetailView)
                    return Strings.IDS_EMPTY;

                // The count is taken as in CreateNewPersonInfo.
                int personCounter = IsFaceDetailView ?
                                    GroupPersonsCount :
                                    selectedItems.OfType<FaceItemViewModel>().Where(item => item.FaceKind == FaceState.Named).Select(item => item.PersonKey).Distinct().Count();

                if (personCounter == 0)
                {
                    return Strings.IDS_EMPTY;
                }
                if (personCounter == 1)
                {
                    return string.Format(CultureInfo.CurrentCulture, Resources.Strings.IDS_PLUGIN_FACES_ADD_ONE_PERSON,
                                                                     personCounter);
                }

                return string.Format(CultureInfo.CurrentCulture, Resources.Strings.IDS_PLUGIN_FACES_PERSONS_ADD_COUNT,
                                                                 personCounter);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current isDetail is in detail view and has contents.
        /// </summary>
        public bool IsDetailViewWithItem
        {
            // A face detail view counts as having items even when empty, a group view only when
            // its collection is non-empty.
            get { return IsFaceDetailView || (IsGroupDetailView && !DetailCollection.IsNullOrEmpty()); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether faces are being upgraded.
        /// </summary>
        public bool IsFaceUpgrading
        {
            get;
            set;
        }
        #endregion View management

        #region Selection Handling

        /// <summary>
        /// Gets the selected item. This method requires the IsSingleSelection is true, otherwise it returns null
        /// </summary>
        [PropertyDependency("SelectedItems")]
        public IUIMediaItem SelectedItem
        {
            // This is null when nothing is selected.
            get { return SelectedItems.FirstOrDefault(); }
        }

        /// <summary>
        /// Gets or sets the internal selection. This does NOT reset the multi-selection state!
        /// </summary>
        [PropertyDependency("SelectedGroups")]
        public IList<IUIMediaItem> InternalSelectedItems
        {
            get
            {
                // The cache is rebuilt only when marked dirty. In the stack the named-face
                // priority applies, and then faces are made distinct by file, so two faces in one
                // photo leave only the first.
                if (isSelectedItemsCacheDirty == true)
                {
                    var FaceItems = selectedItems.OfType<FaceItemViewModel>();

                    if ((this.IsFaceStackView == true) && (FaceItems.Any(item => item.FaceKind == FaceState.Named)))
                    {
                        // the priority FaceItem.FaceKind == named
                        FaceItems = FaceItems.Where(
                                         item => item.FaceKind == FaceState.Named ||
                                                 item.FaceKind == FaceState.Unnamed && item.UnnamedFaceState == UnnamedFaceState.Confirmed
                                         );
                    }

                    this.cachedSelectedItems = FaceItems.Distinct(new FaceItemComparer())
                                                        .OfType<IUIMediaItem>()
                                                        .ToList();
                    this.isSelectedItemsCacheDirty = false;
                }

                return this.cachedSelectedItems;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has exactly one selected item.
        /// </summary>
        /// <value><b>true</b> if this instance has exactly one selected item; otherwise, <b>false</b>.</value>
        [PropertyDependency("SelectedItems")]
        public bool IsSingleSelection
        {
            get { return SelectedItems.Count() == 1; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has no selected item.
        /// </summary>
        /// <value><b>true</b> if this instance has no selected item otherwise, <b>false</b>.</value>
        [PropertyDependency("SelectedItems")]
        public bool IsEmptySelection
        {
            get { return SelectedItems.Count() == 0; }
        }

        /// <summary>
        /// Confirm face items to the selected person
        /// </summary>
        /// <param name="faceItems">faces need to be confirmed</param>
        /// <param name="personKey">the person key that confirmed faces are correspongding to</param>
        public void ConfirmFaces(IEnumerable<FaceItemViewModel> faceItems, long personKey)
        {
            if (faceItems.IsNullOrEmpty())
            {
                return;
            }
            // Every face must already belong to personKey. A single mismatch throws before
            // anything is written.
            if (faceItems.Any(item => item.PersonKey != personKey))
            {
                throw new InvalidOperationException("Do not try to confirm a face to a person which is not the face's current person");
            }
            // The busy dialog opens at once and is closed on the UI thread after the library work.
            // The analytics event is sent right away, before that work completes.
            int atom = BusyDialogHelper.Instance.LazyOpen();
            this.LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                FaceOperations.ConfirmFaces(mediaLibrary, faceItems.Select(item => item.FaceKey).ToList(), personKey);

                this.Dispatcher.BeginInvoke(
                   new Action(() =>
                   {
                       BusyDialogHelper.Instance.LazyClose(atom);
                   })
                );
            });
            GAnalyticsHelper.TrackLevelThreeEvent("Face View", "Manage Photo", "Update Person info for Photos");
        }
        #endregion Selection Handling

        #region Filtering
        /// <summary>
        /// Updates the filtering.
        /// </summary>
        private void UpdateFilter()
        {
            ICollectionView collectionView = ActiveCollectionView;

            if (collectionView != null)
            {
                // With the same view and mode, the filter already in place is still right.
                if ((filterState.target == collectionView) && (filterState.filterMode == FaceItemFilterMode))
                {
                    // nothing changed (well, probably a new collection view was created with the same item source, but
                    // this does not have to be taken into account)
                    return;
                }
                InternalUpdateFilter();
            }
        }
        /// <summary>
        /// Internals the update filter.
        /// </summary>
        private void InternalUpdateFilter()
        {
            ICollectionView collectionView = ActiveCollectionView;

            if (collectionView != null)
            {
                // The state is recorded before the filter changes, so UpdateFilter can skip
                // repeats.
                filterState.target = collectionView;
                filterState.filterMode = FaceItemFilterMode;
                if (IsViewFiltered)
                {
                    // Assigning Filter makes the view re-evaluate every item.
                    collectionView.Filter = IsItemVisible;
                }
                else
                {
                    // Filter is cleared only when it is set, which avoids a needless refresh.
                    if (collectionView.Filter != null)
                    {
                        collectionView.Filter = null;
                    }
                }
                // Commands that depend on the visible items are re-evaluated.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Updates the Person filter.
        /// </summary>
        private void UpdatePersonFilter()
        {
            // Undefined in prePersonFilterMode forces the next call through.
            if (prePersonFilterMode == FacePersonFilterMode)
            {
                return;
            }

            if (NamedPersonCollectionView != null)
            {
                prePersonFilterMode = FacePersonFilterMode;
                // Named persons are filtered only when there is a search or a mode other than All.
                // Unnamed persons always get the filter.
                if (!String.IsNullOrEmpty(SearchQuery) ||
                    FacePersonFilterMode != FacePersonFilterMode.All)
                {
                    NamedPersonCollectionView.Filter = IsPersonVisible;
                }
                else
                {
                    if (NamedPersonCollectionView.Filter != null)
                    {
                        NamedPersonCollectionView.Filter = null;
                    }
                }
            }

            if (UnnamedPersonCollectionView != null)
            {
                prePersonFilterMode = FacePersonFilterMode;
                UnnamedPersonCollectionView.Filter = IsPersonVisible;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is view filtered.
        /// </summary>
        /// <value><c>true</c> if this instance is view filtered; otherwise, <c>false</c>.</value>
        protected bool IsViewFiltered
        {
            get
            {
                return !String.IsNullOrEmpty(SearchQuery) ||
                    FaceItemFilterMode != FaceItemFilterMode.All;
            }
        }

        /// <summary>
        /// Determines whether [is item visible] [the specified obj].
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns><c>true</c> if [is item visible] [the specified obj]; otherwise, <c>false</c>.</returns>
        private bool IsItemVisible(object obj)
        {
            if (obj == null)
            {
                Trace.Fail("Unexpected: null items in collection");
                return false;
            }
            FaceItemViewModel item = (FaceItemViewModel)obj;
            // The mode is checked before the search, so a face that fails the mode is hidden
            // whatever the search.
            if (FaceItemFilterMode == FaceItemFilterMode.All)
            {
                return IsSearchVisible(item);
            }
            if (FaceItemFilterMode == FaceItemFilterMode.Confirmed && item.IsConfirmed)
            {
                return IsSearchVisible(item);
            }
            if (FaceItemFilterMode == FaceItemFilterMode.Suggested && item.IsSuggested)
            {
                return IsSearchVisible(item);
            }
            return false;
        }

        /// <summary>
        /// Determines whether [is search visible] [the specified media item].
        /// </summary>
        /// <param name="faceItem">The media item.</param>
        /// <returns><c>true</c> if [is search visible] [the specified media item]; otherwise, <c>false</c>.</returns>
        protected virtual bool IsSearchVisible(FaceItemViewModel faceItem)
        {
            if (faceItem == null)
            {
                throw new ArgumentNullException("faceItem");
            }
            bool searchResults = true;

            // The stack searches person names, and detail and group views search titles and file
            // names. Other views show everything.
            if (this.IsFaceStackView)
            {
                searchResults = String.IsNullOrEmpty(SearchQuery) || IsMatchingStringFilter(faceItem.PersonName);
            }
            else if (this.IsFaceDetailView || this.IsGroupDetailView)
            {
                searchResults = String.IsNullOrEmpty(SearchQuery) || IsMatchingStringFilter(faceItem.Title) || IsMatchingStringFilter(faceItem.FileName);
            }

            return searchResults;
        }

        /// <summary>
        /// Determines whether the specified source is matching string filter.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns><c>true</c> if [is matching string filter] [the specified source]; otherwise, <c>false</c>.</returns>
        protected bool IsMatchingStringFilter(string source)
        {
            // A null text never matches. Matching is a culture-aware, case-insensitive substring
            // test, and callers handle an empty search first.
            if (source == null)
            {
                return false;
            }
            return (source.IndexOf(SearchQuery, StringComparison.CurrentCultureIgnoreCase) != -1);
        }

        /// <summary>
        /// Determines whether [is PersonGroupInfo visible] [the specified obj].
        /// </summary>
        /// <param name="obj">The  name of object.</param>
        /// <returns><c>true</c> if [is Person visible] [the specified obj]; otherwise, <c>false</c>.</returns>
        private bool IsPersonVisible(object obj)
        {
            if (obj == null)
            {
                Trace.Fail("Unexpected: null items in collection");
                return false;
            }
            var group = (CollectionViewGroupWrapper)obj;

            if (FacePersonFilterMode == FacePersonFilterMode.All)
            {
                return IsPersonSearchVisible(group);
            }
            if (FacePersonFilterMode == FacePersonFilterMode.NamedPersons && group.GroupingKind == FacePersonGroupingKind.NamedPerson)
            {
                return IsPersonSearchVisible(group);
            }
            if (FacePersonFilterMode == FacePersonFilterMode.UnnamedPersons && group.GroupingKind == FacePersonGroupingKind.UnnamedPerson)
            {
                return IsPersonSearchVisible(group);
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified group is matching a search filter.
        /// </summary>
        /// <param name="group">the visibility of the PersonGroupInfo</param>
        /// <returns><c>true</c> if parameter group matches a search filter; otherwise, <c>false</c>.</returns>
        private bool IsPersonSearchVisible(CollectionViewGroupWrapper group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            return String.IsNullOrEmpty(SearchQuery) || IsMatchingStringFilter(group.PersonName);
        }
        #endregion Filtering
        #region Selection
        /// <summary>
        /// Sets the selected group
        /// </summary>
        /// <param name="value">value</param>
        public void SetSelectedGroups(IEnumerable<CollectionViewGroupWrapper> value)
        {
            // The groups are copied, so later changes to the caller's sequence do not affect the
            // selection.
            this.selectedGroups = value.ToList();
            InternalSetSelectedItems(FlattenGroups(this.SelectedGroups));
            ReportPropertyChanged("SelectedGroups");
        }

        /// <summary>
        /// Resolves the given groups to items
        /// </summary>
        private static ObservableCompositeCollection<IUIMediaItem> FlattenGroups(IEnumerable groups)
        {
            var items = new ObservableCompositeCollection<IUIMediaItem>();
            // Each entry must be a CollectionViewGroup, or the cast throws.
            foreach (CollectionViewGroup group in groups)
            {
                AddGroupItems(items, group.Items);
            }
            return items;
        }

        /// <summary>
        /// Resolves the given groups to items
        /// </summary>
        private static ObservableCompositeCollection<IUIMediaItem> FlattenGroups(IEnumerable<CollectionViewGroupWrapper> groups)
        {
            var items = new ObservableCompositeCollection<IUIMediaItem>();
            foreach (CollectionViewGroupWrapper group in groups)
            {
                AddGroupItems(items, group.Items);
            }
            return items;
        }

        /// <summary>
        /// Adds the group items.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="groupItems">The group items.</param>
        private static void AddGroupItems(ObservableCompositeCollection<IUIMediaItem> items, ReadOnlyObservableCollection<object> groupItems)
        {
            if (groupItems != null && groupItems.Count > 0)
            {
                // The first entry decides the whole level. A level of subgroups is flattened
                // recursively, and a level of items is added as one part. Null or empty levels add
                // nothing.
                if (groupItems[0] is CollectionViewGroup)
                {
                    items.Content.Add(FlattenGroups(groupItems));
                }
                else
                {
                    items.Content.Add(groupItems);
                }
            }
        }

        /// <summary>
        /// Sets the selected items.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <remarks>Important: This method also resets the multi-selection, too!</remarks>
        public void SetSelectedItems(IList<IUIMediaItem> value)
        {
            // The media info view is forced to update at once, but the selection itself changes
            // later on the dispatcher. So it is still unchanged when this method returns.
            CompositionHelper.Default.Container.GetExport<IMediaInfoViewModel>().Value.IsForceUpdate = true;
            this.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        this.InternalSetSelectedItems(value);
                    })
                );
        }

        /// <summary>
        /// Changes the current selection.
        /// </summary>
        /// <param name="value">The collection of new selected items (may be <c>null</c>)</param>
        /// <remarks>This method does <b>not</b> update the multi selection state. This method subscribes to the <see cref="INotifyCollectionChanged"/>
        /// event of <b>value</b> if it exists. And if is about to unsubscribe.</remarks>
        private void InternalSetSelectedItems(IEnumerable<IUIMediaItem> value)
        {
            // The cache is marked dirty first, so the next InternalSelectedItems read rebuilds it.
            isSelectedItemsCacheDirty = true;

            // Unsubscribing from the previous collection stops its later changes from reaching
            // this view.
            if (selectedItemCollectionChanged != null)
            {
                selectedItemCollectionChanged.CollectionChanged -= ClonedItems_CollectionChanged;
                selectedItemCollectionChanged = null;
            }
            if (value != null)
            {
                // cache B too, because other controls may change B!
                selectedItemCollectionChanged = value as INotifyCollectionChanged;
                if (selectedItemCollectionChanged != null) // is B providing a change notification?
                {
                    // An observable source is copied and watched, and the copy is refreshed
                    // whenever the source changes.
                    selectedItems = value.ToList(); // clone items in B, too!
                    selectedItemCollectionChanged.CollectionChanged += ClonedItems_CollectionChanged;
                }
                else
                {
                    // Any other source is kept by reference and read again on each use.
                    selectedItems = value;
                }
            }
            else
            {
                selectedItems = EmptyItemsList;
            }
            // something changed - report that
            this.OnSelectedItemsChanged();
        }

        /// <summary>
        /// Handles the CollectionChanged event of the ClonedItems control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void ClonedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Many changes in one dispatcher turn lead to a single refresh. The sender is compared
            // when the refresh runs, so a collection replaced in the meantime is ignored.
            if (!isInternalSelectedItemsInvalid) // don't send invalidation messages while we are updating
            {
                isInternalSelectedItemsInvalid = true;
                // Note: This will invalidate the internal collection (B) when some external collection (C)
                // has changed its items (.e. C realizes INotifyCollectionChanged and A is a reference of C)
                // We will update B only the next time someone is asking us about B, but at least all other
                // controls will know someone changed A (while actually only C did change)
                BeginInvoke(new Action(
                    () =>
                    {
                        isInternalSelectedItemsInvalid = false;
                        if (selectedItemCollectionChanged != null && selectedItemCollectionChanged == sender)
                        {
                            isSelectedItemsCacheDirty = true;
                            selectedItems = (sender as IEnumerable<IUIMediaItem>).ToList();
                            OnSelectedItemsChanged();
                        }
                    }
                 ));
            }
        }

        /// <summary>
        /// Called when the value of <see cref="ISelectionProvider.SelectedItems"/> changes.
        /// </summary>
        protected virtual void OnSelectedItemsChanged()
        {
            ReportPropertyChanged("InternalSelectedItems");
        }

        /// <summary>
        /// Gets the items that are actually selected in the current detail view (only in detail mode)
        /// </summary>
        /// <value>The multi selected items.</value>
        public virtual IEnumerable<IUIMediaItem> GroupSelectedItems
        {
            get { return EmptyItemsList; }
        }
        #endregion Selection
        #region Grouping
        /// <summary>
        /// Gets the group description.
        /// </summary>
        /// <param name="groupingMode">The grouping mode.</param>
        /// <returns></returns>
        private static GroupDescription GetGroupDescription(FaceItemGroupingMode groupingMode)
        {
            switch (groupingMode)
            {
                case FaceItemGroupingMode.Person:
                    return new PersonGroupDescription();
                case FaceItemGroupingMode.Folder:
                    return new FolderGroupDescription();
                case FaceItemGroupingMode.Year:
                    return new ItemCreationTimeGroupDescription { Format = DateTimeGroupNameFormat.Year };
                case FaceItemGroupingMode.Month:
                    return new ItemCreationTimeGroupDescription { Format = DateTimeGroupNameFormat.Month };
                case FaceItemGroupingMode.Day:
                    return new ItemCreationTimeGroupDescription();
                case FaceItemGroupingMode.Recent:
                    return new RecentGroupDescription();    
                case FaceItemGroupingMode.FaceKind:
                    return new FaceKindDescription();
                case FaceItemGroupingMode.FaceKey:
                    return new FaceKeyDescription();
                case FaceItemGroupingMode.PersonKey:
                    return new PersonKeyDescription();
                case FaceItemGroupingMode.UnnamedFaceState:
                    return new UnnamedFaceStateDescription();
                default:
                    throw new ArgumentException("Unsupported grouping mode");
            }
        }

        /// <summary>
        /// Gets the faceItem grouping mode.
        /// </summary>
        /// <returns></returns>
        private FaceItemGroupingMode GetFaceGroupingMode()
        {
            // No selected groups gives Undefined, and the caller builds nothing.
            if (selectedGroups == null)
            {
                // "Move on to the Face Detail description mode"
                return FaceItemGroupingMode.Undefined;
            }

            if (selectedGroups.Count == 1)
            {
                // For one group, the first selected face decides, or the group's first face if
                // nothing is selected. An unnamed face groups by UnnamedFaceState, anything else
                // by FaceKind.
                FaceItemViewModel theFace = selectedItems.FirstOrDefault() as FaceItemViewModel;
                if (theFace == null)
                {
                    theFace = selectedGroups.First().Items.FirstOrDefault() as FaceItemViewModel;
                }
                if ((theFace == null) || (theFace.FaceKind != FaceState.Unnamed))
                {
                    return FaceItemGroupingMode.FaceKind;
                }
                else
                {
                    return FaceItemGroupingMode.UnnamedFaceState;
                }
            }
            // For several groups, the selection is narrowed to named faces (deferred) and faces
            // group by person.
            if (selectedGroups.Count > 1)
            {
                var items = from item in selectedItems
                            where ((FaceItemViewModel)item).FaceKind == FaceState.Named
                            select item;
                SetSelectedItems(items.ToArray());
                return FaceItemGroupingMode.Person;
            }
            // An empty group list also gives Undefined.
            return FaceItemGroupingMode.Undefined;
        }

        /// <summary>
        /// Updates the thumbnail mode.
        /// </summary>
        /// <param name="faceItems">the faceitems</param>
        /// <param name="isFullPhoto">the mode of thumbnail</param>
        private static void UpdateThumbnailMode(IEnumerable<FaceItemViewModel> faceItems, bool isFullPhoto)
        {
            if (faceItems.IsNullOrEmpty())
            {
                return;
            }
            faceItems.ToList().ForEach(item => item.IsPhotoView = isFullPhoto);
        }
        #endregion Grouping

        #region State Management
        /// <summary>
        /// Resets the face Stack view mode.
        /// </summary>
        protected void ResetFaceStackView()
        {
            // The stack shows only the person filter and shows cropped faces. It also resets the
            // face filter to All, which reapplies filtering through CurrentChanged.
            IsFilterVisible = false;
            IsGroupingVisible = false;
            IsPersonFilterVisible = true;

            UpdateThumbnailMode(StackCollection, /*isFullPhoto*/false);
            faceItemFilterModes.MoveCurrentToFirst();
            ReportPropertyChanged("Title");
        }

        /// <summary>
        /// Resets the face group view mode.
        /// </summary>
        private void ResetFaceGroupView()
        {
            IsFilterVisible = false;
            // Grouping controls are shown only when the group has faces.
            IsGroupingVisible = (DetailCollection != null) && DetailCollection.Any();
            IsPersonFilterVisible = false;

            UpdateThumbnailMode(DetailCollection, IsFullPhotoView);
            ReportPropertyChanged("Title");
        }

        /// <summary>
        /// Resets the controls.
        /// </summary>
        private void ResetControls()
        {
            if (IsFaceStackView)
            {
                ResetFaceStackView();
                return;
            }
            // Outside the stack the person filter is hidden; face detail views change nothing else
            // here.
            IsPersonFilterVisible = false;
            if (IsGroupDetailView)
            {
                ResetFaceGroupView();
            }
        }

        /// <summary>
        /// Presents face detail view and face Photo view
        /// </summary>
        private void ToggleFacePhotoView()
        {
            if (IsGroupDetailView)
            {
                // Setting FaceItemViewMode also updates the mode history and the mode change
                // reports.
                FaceItemViewMode = isFullPhotoView ? FaceItemViewMode.FacesGroupPhoto : FaceItemViewMode.FacesGroupThumbnail;
                UpdateThumbnailMode(DetailCollection, isFullPhotoView);
                return;
            }
            if (IsFaceDetailView)
            {
                FaceItemViewMode = isFullPhotoView ? FaceItemViewMode.FacePhotos : FaceItemViewMode.FaceThumbnail;
                UpdateThumbnailMode(DetailCollection, isFullPhotoView);
            }
        }

        /// <summary>
        /// Gets the size of the item.
        /// </summary>
        /// <value>The size of the item.</value>
        [PropertyDependency("IsFullPhotoView")]
        public Size? FaceItemSize
        {
            get
            {
                // Full photo view uses a square of the thumbnail size. The exception is a face
                // detail view whose first face is unnamed, which goes through the scale converter.
                // Cropped view goes through the zoom converter.
                if (IsFullPhotoView)
                {
                    if (IsFaceDetailView)
                    {
                        FaceItemViewModel faceItem = DetailCollection.FirstOrDefault();
                        if (faceItem != null && faceItem.FaceKind == FaceState.Unnamed)
                        {
                            return autoSizeThumbnailToScaleConverter.Convert(mainViewModel.ThumbnailSize, typeof(FacesBrowsingViewModelBase), ScaleThumbnailConverterType.FaceMainBrowsing, CultureInfo.CurrentCulture) as Size?;
                        }
                    }
                    return new Size(mainViewModel.ThumbnailSize, mainViewModel.ThumbnailSize);
                }
                return zoomSizeToSizeConverter.Convert(mainViewModel.ThumbnailSize, typeof(FacesBrowsingViewModelBase), ZoomConverterType.FaceMainBrowsing, CultureInfo.CurrentCulture) as Size?;
            }
        }
        #endregion State Management

        #region ViewState


        /// <summary>
        /// Start faceStack page
        /// </summary>
        public void BuildFaceStackCollectionView()
        {
            // check if face item changed
            if (FaceItemViewMode != FaceItemViewMode.FaceStack)
            {
                // The mode switches first, so ResetControls and the query see the stack mode.
                FaceItemViewMode = FaceItemViewMode.FaceStack;
            }
            ResetControls();
            // A pending IsForceUpdated forces this one query and is then cleared.
            BeginUpdateQuery(IsForceUpdated ? UpdateQueryMode.Force : UpdateQueryMode.Default);
            IsForceUpdated = false;
        }

        /// <summary>
        /// Starts the face detail view.
        /// </summary>
        public void BuildFaceDetailView()
        {
            // This runs only from the stack view; the sort handlers call
            // InternalBuildFaceDetailView directly.
            if (FaceItemViewMode != FaceItemViewMode.FaceStack)
            {
                return;
            }
            InternalBuildFaceDetailView(); // Needs to be internal, for sort-mode switches.
        }

        /// <summary>
        /// Starts the face detail view.
        /// </summary>
        protected void InternalBuildFaceDetailView()
        {
            if (SelectedGroups.IsNullOrEmpty())
            {
                return;
            }

            bool isUnnamedPersonSelected = false;
            IList<CollectionViewGroupWrapper> namedGroups = null;
            // Named groups take precedence, so a mixed selection keeps only its named groups. An
            // unnamed group is shown only when it is the single selected group; several unnamed
            // groups show nothing.
            if (SelectedGroups.Any(group => group.GroupingKind == FacePersonGroupingKind.NamedPerson))
            {
                namedGroups = SelectedGroups.Where(group => group.GroupingKind == FacePersonGroupingKind.NamedPerson).ToList();
            }
            else if (SelectedGroups.Count() == 1)
            {
                namedGroups = this.SelectedGroups;
                isUnnamedPersonSelected = true;
            }
            else
            {
                return;
            }

            // For example, two named groups and one unnamed group become the two named ones. The
            // selection is then rebuilt from them before the grouping mode is chosen.
            if (namedGroups.Count() != SelectedGroups.Count())
            {
                selectedGroups = namedGroups;
                this.InternalSetSelectedItems(FlattenGroups(this.SelectedGroups));
                ReportPropertyChanged("SelectedGroups");
            }

            // "Get GroupingMode"
            FaceItemGroupingMode faceGroupingMode = GetFaceGroupingMode();
            // Undefined means no groups are selected. GetFaceGroupingMode may itself queue a
            // narrowed selection, but selectedItems still holds the old one here because that
            // change is deferred.
            if (faceGroupingMode == FaceItemGroupingMode.Undefined)
            {
                return;
            }

            List<FaceItemViewModel> list;
            ICollectionView collectionView;
            if (!selectedItems.IsNullOrEmpty()) // "Build Current selected CollectionView"
            {
                // A single person clears IsFilterPerson on its faces, while several persons set
                // it.
                if (selectedGroups.Count == 1)
                {
                    IsFilterVisible = true;

                    var itemList = selectedItems.OfType<FaceItemViewModel>().ToList();
                    itemList.ForEach(face => face.Person.IsFilterPerson = false); // false remove filter

                    if (isUnnamedPersonSelected)
                    {
                        // The group's key face must be in the selection, because it is the root of
                        // the unnamed face state walk. Without it the method returns before the
                        // view mode changes.
                        FaceItemViewModel theFirstFace = selectedGroups.First().KeyItem;

                        if (theFirstFace != null && itemList.Contains(theFirstFace))
                        {
                            theFirstFace.CalculateUnnamedFaceState(true, null);
                            itemList.Remove(theFirstFace);

                            CalculateStateForUnnamedFaces(theFirstFace, itemList);
                        }
                        else
                        {
                            // fixed bug 548154 and returns, as we don't select ExpanderView First item
                            return;
                        }
                    }
                }
                // In group mode, there is no need to remove KeyViewItem as do in single person mode
                else if (selectedGroups.Count > 1)
                {
                    IsFilterVisible = false;

                    var itemList = selectedItems.OfType<FaceItemViewModel>().ToList();
                    itemList.ForEach(face => face.Person.IsFilterPerson = true); // group mode just set IsFilterPerson
                }
                // The mode switches before ResetControls, so the controls are reset for the detail
                // view.
                FaceItemViewMode = IsFullPhotoView ? FaceItemViewMode.FacePhotos : FaceItemViewMode.FaceThumbnail;
                ResetControls();
            }
            else
            {
                return;
            }

            // The list is taken from selectedItems after any narrowing above.
            list = selectedItems.OfType<FaceItemViewModel>().ToList();
            collectionView = BuildFaceCollectView(list, faceGroupingMode, isUnnamedPersonSelected);
            // Reset Detail view
            ResetDetailCollectionView(collectionView);
            selectedPersonItems = list;

            // After the title is reported, the first face alone becomes the selection, applied
            // later through the dispatcher.
            ReportPropertyChanged("Title");

            // For the updating the media info view when selection(Usually the 1st image) changes, 
            // need to set the current select photo as the 1st item.
            SetSelectedItems(new[] { selectedItems.First() });

            // For update panel button info, such as xxx faces on xxx persons
            ReportPropertyChanged("CanChangeMediaItemDisplayMode");

        }

        /// <summary>
        /// Build the Face collect view and return the build collect view
        /// </summary>
        /// <param name="list">result list</param>
        /// <param name="groupingMode">FaceItemGroupingMode</param>
        /// <param name="isUnnamedPersonSelected">indicate whether an unnamed person is selected</param>
        /// <returns>group description collection view</returns>
        private ICollectionView BuildFaceCollectView(IEnumerable<FaceItemViewModel> list, FaceItemGroupingMode groupingMode, bool isUnnamedPersonSelected)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            GroupDescription groupDescription = GetGroupDescription(groupingMode);
            SortDescriptionCollection sortDescriptions = this.FaceDetailSortDescriptions(isUnnamedPersonSelected);

            var collection = new CustomObservableCollection<FaceItemViewModel>();
            // The sort is passed to the view's sorter and also copied into SortDescriptions, which
            // ISelectionProvider.SortDescription reads.
            var collectionView = new CustomCollectionView(collection, new DefaultCustomGroupFactory(false, groupDescription), new CustomSort(sortDescriptions));
            foreach (SortDescription sortDescription in sortDescriptions)
            {
                collectionView.SortDescriptions.Add(sortDescription);
            }
            foreach (FaceItemViewModel faceItem in list)
            {
                // Items get their photo mode before they are added, so none is shown in the other
                // mode first.
                faceItem.IsPhotoView = IsFullPhotoView;
            }
            collection.AddRange(list);

            return collectionView;
        }

        #region  For KeyView Detail View

        /// <summary>
        /// Builds the face detail view for a person, querying its faces when they are not loaded yet
        /// </summary>
        /// <param name="key">unnamed: keyOfPerson | named: keyOfFaceGroup</param>
        protected void InternalBuildFaceDetailView(long key)
        {
            // Zero means no person. A negative key carries an unnamed person as the bitwise
            // complement of its key: person 5 arrives as -6, and ~(-6) gives 5 back. Positive keys
            // are used as they are, and both kinds are looked up as person keys.
            if (key == 0)
            {
                return;
            }

            var isUnnamedPersonSelected = key < 0;
            var personKey = isUnnamedPersonSelected ? ~key : key;
            CollectionViewGroupWrapper target = null;
            ObservableCollection<CollectionViewGroupWrapper> tempCollection = this.personCollection;

            if (tempCollection != null)
            {
                // Faces already loaded for the stack are reused; only a person missing from it
                // starts a library query.
                target = tempCollection.Where(person => person.PersonKey == personKey).FirstOrDefault();
            }

            IsFilterVisible = true;
            if (target != null)
            {
                InternalBuildFaceDetailView(target.Items.OfType<FaceItemViewModel>(), isUnnamedPersonSelected);
            }
            else
            {
                // The old detail view is dropped before loading, so stale faces are not shown in
                // the meantime.
                ResetDetailCollectionView(null);

                var tempCollectionForAll = new CustomObservableCollection<FaceItemViewModel>();
                Trace.TraceInformation("ExecuteQuery for FaceItem");

                // A new id makes every running query abort at its next check. QueryStarted is
                // balanced either below, when the person is gone, or by the finally block in
                // AddItemsInChunks.
                var queryId = GenerateNextQueryId();
                QueryStarted();
                ReportPropertyChanged("CanChangeMediaItemDisplayMode");

                LibraryAdapter.BeginInvoke
                    (
                        mediaLibrary =>
                        {
                            // This runs on the library thread, so any UI work from here goes
                            // through the dispatcher.
                            Person thePerson = Person.GetPerson(mediaLibrary.Entities, personKey);
                            if (thePerson == null)
                            {
                                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.QueryFinished));
                                return;
                            }
                            var facesPerson = new FacesPersonViewModel { PersonKey = thePerson.PKPerson, PersonName = thePerson.PersonName, PersonKeyFaceKey = thePerson.FKKeyFace };
                            var faceQuery = OnePersonQuery(mediaLibrary.Entities, thePerson);

                            AddItemsInChunks(
                                queryId,
                                tempCollectionForAll,
                                faceQuery.GetEnumerator(),
                                (chunkItems, isLastChunk) =>
                                {
                                    // All chunks share one person view model, so it ends up
                                    // holding every face of the person, and each face points back
                                    // to it.
                                    facesPerson.AddFaces(chunkItems);
                                    foreach (FaceItemViewModel faceItem in chunkItems)
                                    {
                                        faceItem.Person = facesPerson;
                                    }
                                    this.UpdateCollection(chunkItems);
                                    if (isLastChunk)
                                    {
                                        // The detail view is built once, from the whole
                                        // accumulated collection. An aborted query never reaches
                                        // this point.
                                        InternalBuildFaceDetailView(tempCollectionForAll, isUnnamedPersonSelected);
                                    }
                                }
                                );
                        }
                    );
            }
        }
        /// <summary>
        /// Show Detail View of the FaceItem
        /// </summary>
        /// <param name="list">list of FaceItemViewModels should be shown on DetailView</param>
        /// <param name="isUnnamedPersonSelected">Deteminte wheter current person is unamed one</param>
        private void InternalBuildFaceDetailView(IEnumerable<FaceItemViewModel> list, bool isUnnamedPersonSelected)
        {
            // "Get GroupingMode"
            var firstFace = isUnnamedPersonSelected ?
                                            list.FirstOrDefault() :
                                            list.FirstOrDefault(item => item.FaceKey == item.Person.PersonKeyFaceKey);

            // firstFace is the first face for an unnamed person and the key face for a named one.
            // It is null when the list is empty or the key face is not in it. Face states are
            // computed only for an unnamed person, with firstFace as the root.
            if (isUnnamedPersonSelected && (firstFace != null))
            {
                // calculate the face state for unamed faces
                firstFace.Person.IsFilterPerson = false; // false remove filter
                // Propagation works on a copy without the root; the view still gets the whole
                // list.
                var itemList = list.ToList();
                firstFace.CalculateUnnamedFaceState(true, null);
                itemList.Remove(firstFace);

                CalculateStateForUnnamedFaces(firstFace, itemList);
            }
            FaceItemGroupingMode faceGroupingMode = isUnnamedPersonSelected ? FaceItemGroupingMode.UnnamedFaceState : FaceItemGroupingMode.FaceKind;

            ICollectionView collectionView = BuildFaceCollectView(list, faceGroupingMode, isUnnamedPersonSelected);
            // Reset Detail view
            ResetDetailCollectionView(collectionView);
            selectedPersonItems = list.ToList();
            if (firstFace != null)
            {
                // This calls the base class method, not the deferred SetSelectedItems of this
                // class.
                base.SetSelectedItems(new IUIMediaItem[] { firstFace });
            }

            ReportPropertyChanged("Title");

            ReportPropertyChanged("CanChangeMediaItemDisplayMode");
        }

        /// <summary>
        /// Calculate face state for the unnamed faces with the same face key
        /// </summary>
        /// <param name="faceItem">the face item that is the clustercenter</param>
        /// <param name="items">list of unnamed faceitem with the same facekey</param>
        private static void CalculateStateForUnnamedFaces(FaceItemViewModel faceItem, IList<FaceItemViewModel> items)
        {
            if (faceItem == null)
            {
                return;
            }

            var itemList = new List<FaceItemViewModel>() { faceItem };

            // itemList grows while the loop runs, which makes the walk breadth first. With root A,
            // faces B and C matching A, and D matching B, the order is A, B, C, D, and each face
            // is computed against the face it matches. Faces with no match chain back to the root
            // keep their state.
            for (int i = 0; i < itemList.Count(); i++)
            {
                var currentItem = itemList[i];
                var propagateList = items.Where(item => item.MatchedFaceKey == currentItem.FaceKey).ToList();
                if (propagateList.Any()) // match the children
                {
                    propagateList.ForEach(item => item.CalculateUnnamedFaceState(false, currentItem));
                    itemList.AddRange(propagateList);
                }
            }
        }

        #endregion For KeyView Detail View

        #region For keyview group
        /// <summary>
        /// Group detailing a facestack view group
        /// </summary>
        /// <param name="groupKey">the key of the clicked group</param>
        /// <param name="groupingMode">groupingmodeFaceItemGroupingMode.Person  or... and use </param>
        public void BuildGroupDetailCollectionView(long groupKey, FaceItemGroupingMode groupingMode)
        {
            if (this.FaceItemViewMode != FaceItemViewMode.FacesGroupThumbnail &&
                this.FaceItemViewMode != FaceItemViewMode.FacesGroupPhoto)
            {
                FaceItemViewMode = FaceItemViewMode.FacesGroupThumbnail;
            }
            // The mode is stored for GetEffectiveQueryParameters, though UpdateQuery still
            // overrides it in the detail and stack views.
            this.faceItemGroupingMode = groupingMode;
            ResetControls();
            currentGroupKey = groupKey;

            // Reset Detail view
            BeginUpdateQuery(UpdateQueryMode.Force);
            // If no stack has been loaded yet, the next stack build forces its query.
            if (StackCollection.IsNullOrEmpty())
            {
                IsForceUpdated = true;
            }
        }

        #endregion For keyview group


        #endregion View States

        #region Data Operation

        /// <summary>
        /// Set the stackCollectionView
        /// <param name="collectionView">collectionView</param>
        /// </summary>
        private void SetCurrentCollectionView(ICollectionView collectionView)
        {
            if (IsFaceStackView)
            {
                // There is one reference per new stack view, which AddItemsInChunks releases on
                // the last chunk or on abort. Fresh person lists replace the old ones, and
                // Undefined forces the person filter onto the new views.
                buildFaceStackViewReference++;
                StackCollectionView = collectionView;
                personCollection = new ObservableCollection<CollectionViewGroupWrapper>();
                namedPersonCollection = new ObservableCollection<CollectionViewGroupWrapper>();
                NamedPersonCollectionView = CollectionViewSource.GetDefaultView(namedPersonCollection);
                this.NamedPersonCollectionView.GroupDescriptions.Add(new FaceStackGroupDescription());
                unnamedPersonCollection = new ObservableCollection<CollectionViewGroupWrapper>();
                UnnamedPersonCollectionView = CollectionViewSource.GetDefaultView(unnamedPersonCollection);
                this.UnnamedPersonCollectionView.GroupDescriptions.Add(new FaceStackGroupDescription());
                this.prePersonFilterMode = FacePersonFilterMode.Undefined;

                UpdatePersonFilter();
                ReportPropertyChanged("HasUnnamedPerson");
            }
            else if (IsFaceDetailView || IsGroupDetailView)
            {
                ResetDetailCollectionView(collectionView);
            }

            ReportPropertyChanged("CanChangeMediaItemDisplayMode");
        }

        /// <summary>
        /// Event Handler for CollectionChanged of the minicollection
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void PersonCollectionView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        ReportPropertyChanged("CanChangeMediaItemDisplayMode");
                    })
                );
        }

        /// <summary>
        /// Under our old implementation there is only a single collection view and a single collection, thus we can
        /// do it all in here. Now that we have multiple views, we have to provide a new view for each collection too.
        /// We also re-assign DataContext to update the view!
        /// </summary>
        /// <param name="collectionView">The collection view.</param>
        private void ResetDetailCollectionView(ICollectionView collectionView)
        {
            // The handler is removed from the replaced view, so that view no longer triggers
            // updates here.
            if (DetailCollectionView != null)
            {
                DetailCollectionView.CollectionChanged -= DetailCollectionView_CollectionChanged;
            }
            DetailCollectionView = collectionView;

            if (DetailCollectionView != null)
            {
                DetailCollectionView.CollectionChanged += DetailCollectionView_CollectionChanged;
            }
            // A new view differs from filterState.target, so the filter is applied to it.
            UpdateFilter();
        }

        /// <summary>
        /// Event Handler for the CollectionChanged of the detailCollection
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">the event</param>
        private void DetailCollectionView_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        // These changes are reported later on the dispatcher, not inside the
                        // change notification.
                        ReportPropertyChanged(new string[] { "GroupPersonsCollection", "InternalSelectedItems", "IsDetailViewWithItem", "CanChangeMediaItemDisplayMode", "FaceItemSize" });
                    })
                );
        }

        /// <summary>
        /// Checks the main face browsing mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <returns></returns>
        protected static bool CheckIsMainFaceBrowsingMode(FaceItemViewMode mode)
        {
            return (mode == FaceItemViewMode.FaceMainBrowsing) ||
                    (mode == FaceItemViewMode.FaceStack) ||
                    (mode == FaceItemViewMode.FaceThumbnail) ||
                    (mode == FaceItemViewMode.FacePhotos);
        }

        /// <summary>
        /// Returns a LINQ query to retrieve all faceGroups available in the database.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <returns></returns>
        protected static IQueryable<FacesGroupViewModel> GroupQuery(Entities entities)
        {
            // Null entities give null. Groups whose SortingMode is at or above RecentlyUsed are
            // left out, which relies on the numeric order of the enum.
            if (entities == null)
            {
                return null;
            }

            // Recently used groups are left out.
            return entities.FaceGroup.Where(faceGroup => faceGroup.SortingMode < (int)FaceGroupSortingMode.RecentlyUsed)
                            .Select(faceGroup => new FacesGroupViewModel // as type of FacesGroupViewModel
                                                    {
                                                        GroupKey = faceGroup.PKGroup,
                                                        GroupName = faceGroup.GroupName,
                                                        SortingMode = (FaceGroupSortingMode)faceGroup.SortingMode
                                                    });
        }


        /// <summary>
        /// Returns a LINQ query to retrieve all faces.
        /// </summary>
        /// <param name="entities">The entities.</param>
        /// <param name="groupingMode">The grouping mode.</param>
        /// <param name="groupKey">The groupKey.</param>
        /// <returns></returns>
        private IOrderedQueryable<FaceItemViewModel> BuildQuery(Entities entities, FaceItemGroupingMode groupingMode, long groupKey)
        {
            IQueryable<FaceItemViewModel> queryTemplate = null;

            // The faces come from one of three sources. A group detail view with a group key uses
            // that group's confirmed faces. A face detail view uses the persons of
            // SelectedPersonItems. Every other case, including a group view whose key is -1, uses
            // all person faces.
            if ((groupKey != -1) && (this.IsGroupDetailView))
            {
                queryTemplate = GroupFacesQuery(entities, groupKey);
            }
            else if (this.IsFaceDetailView)
            {
                IEnumerable<long> Keys = this.SelectedPersonItems == null ? null : this.SelectedPersonItems.Select(item => item.PersonKey).Distinct();
                if (!Keys.IsNullOrEmpty())
                {
                    queryTemplate = DetailFacesQuery(entities, Keys);
                }
            }
            else
            {
                queryTemplate = BaseQuery(entities);
            }

            // This is reached when a face detail view has no selected persons.
            if (queryTemplate == null)
            {
                throw new ArgumentException("query is null");
            }

            IOrderedQueryable<FaceItemViewModel> orderedQuery;
            // The database order matches the grouping. PersonKey mode sorts by person kind, name
            // and key, the same order RefreshPersonCollection uses for the stack. FaceKey and
            // UnnamedFaceState have no order here and throw.
            switch (groupingMode)
            {
                case FaceItemGroupingMode.Person:
                    orderedQuery = queryTemplate.OrderBy(item => item.PersonName);
                    break;
                case FaceItemGroupingMode.Folder:
                    orderedQuery = queryTemplate.OrderBy(item => item.EventName).ThenBy(item => item.RawFileName);
                    break;
                case FaceItemGroupingMode.Year:
                case FaceItemGroupingMode.Month:
                case FaceItemGroupingMode.Day:
                    orderedQuery = queryTemplate.OrderBy(item => item.ItemCreationTime);
                    break;
                case FaceItemGroupingMode.Recent:
                    orderedQuery = queryTemplate.OrderByDescending(item => item.ItemCreationTime);
                    break;
                case FaceItemGroupingMode.FaceKind:
                    // Within one name, higher face state numbers come first.
                    orderedQuery = queryTemplate.OrderBy(item => item.PersonName).ThenByDescending(item => item.FaceKindAsNumber);
                    break;
                case FaceItemGroupingMode.PersonKey:
                    orderedQuery = queryTemplate.OrderBy(item => item.PersonKindAsNumber).ThenBy(item => item.PersonName).ThenBy(item => item.PersonKey);
                    break;
                default:
                    throw new ArgumentException("Unsupported grouping mode");
            }

            return orderedQuery;
        }


        /// <summary>
        /// Updates the faceItem query.
        /// </summary>
        /// <param name="queryId">The ID that identifies the query this method is to be carried out for. With each request for a new query
        /// ID, the be returned is bigger.</param>
        /// <param name="groupingMode">The Face GroupingMode.</param>
        private void ExecuteQuery(int queryId, FaceItemGroupingMode groupingMode)
        {
            GroupDescription groupDescription = null;
            SortDescriptionCollection sortDescriptions = new SortDescriptionCollection();
            // Group detail views ignore groupingMode. Their items sort by the group sort mode and
            // fall into one group with an empty name.
            if (IsGroupDetailView)
            {
                // WW#552073: This is a PersonGroup Detail View, need to change its sort to group PersonGroups mMediaItems.
                sortDescriptions = this.PersonGroupSortDescriptions();
                groupDescription = new ImageVideoGroupDescription(string.Empty);
            }
            else
            {
                groupDescription = GetGroupDescription(groupingMode);
            }

            var collection = new CustomObservableCollection<FaceItemViewModel>();
            var collectionView = new CustomCollectionView(collection, new DefaultCustomGroupFactory(!IsGroupDetailView, groupDescription), new CustomSort(sortDescriptions));
            // The new, empty view replaces the old one before any result arrives, so the screen
            // clears at once and fills chunk by chunk.
            SetCurrentCollectionView(collectionView);

            UpdateFilter();

            Trace.TraceInformation("ExecuteQuery for FaceItem");
            LibraryAdapter.BeginInvoke
            (
                mediaLibrary =>
                {
                    // BuildQuery runs on the library thread. It reads currentGroupKey and the view
                    // mode as they are at that moment, not as they were when ExecuteQuery was
                    // called.
                    IOrderedQueryable<FaceItemViewModel> query = BuildQuery(mediaLibrary.Entities, groupingMode, currentGroupKey);

                    AddItemsInChunks(
                        queryId,
                        collection,
                        query.GetEnumerator(),
                        (chunkItems, isLastChuck) =>
                        {
                            UpdateCollection(chunkItems);
                        });
                }
            );
        }

        /// <summary>
        /// Adds items grouped within chunks(400 in one chunk). The partition size of 400 was chosen to obtain a good balance
        /// between the overall performance (few backgronud jobs) and the UI responsiveness (many updates to the UI thread
        /// by background jobs)
        /// </summary>
        /// <param name="queryId">The query id for this query.</param>
        /// <param name="collection">The collection.</param>
        /// <param name="enumerator">The enumerator.</param>
        /// <param name="chunkCallback">The chunk callback.</param>
        private void AddItemsInChunks(int queryId, CustomObservableCollection<FaceItemViewModel> collection, IEnumerator<FaceItemViewModel> enumerator, Action<IEnumerable<FaceItemViewModel>, bool> chunkCallback)
        {
            try
            {
                // Chunks hold 400 items. 1000 results post 400, 400 and 200 items, and the last of
                // these is marked final. 800 results post two full chunks and then an empty final
                // one. No results post one empty chunk that is both first and last, and that chunk
                // still clears the collection.
                const int chunkSize = 400;

                bool isFirstChunk = true;
                bool isLastChunk = false;
                // All chunk actions of this call share this flag. An aborted query therefore gives
                // back the stack-view reference at most once, however many of its chunks are still
                // queued.
                bool isReferenceReleased = false;

                do
                {
                    var cachedItems = new List<FaceItemViewModel>(chunkSize);
                    for (int chunkIndex = 0; chunkIndex < chunkSize; ++chunkIndex)
                    {
                        // This check runs before every item on the library thread. Once a newer id
                        // has been handed out, this query stops reading and posts nothing more.
                        // The finally block below still disposes the enumerator and releases the
                        // running-query count.
                        if (queryId < currentQueryId)
                        {
                            // queries overlap, we can abort this one
                            return;
                        }
                        if (enumerator.MoveNext() == false)
                        {
                            isLastChunk = true; // break the d/w loop
                            break; // break the for loop
                        }
                        cachedItems.Add(enumerator.Current);
                    }
                    // Background priority keeps the UI responsive between chunks. The flags and
                    // the list are passed as arguments, so each queued action sees the values of
                    // its own chunk. The loop variables change before the action runs.
                    Dispatcher.BeginInvoke
                        (
                            DispatcherPriority.Background,
                            new Action<bool, bool, List<FaceItemViewModel>>(
                                (isFirstChunk2, isLastChunk2, cachedItems2) =>
                                {
                                    // occasional check if we can abort the query
                                    if (queryId < currentQueryId)
                                    {
                                        // queries overlap, we can abort this one
                                        // but still the item should not added to the collection, but buildFaceStackViewReference should decrease once
                                        if (!isReferenceReleased && this.buildFaceStackViewReference > 0)
                                        {
                                            this.buildFaceStackViewReference--;
                                        }
                                        isReferenceReleased = true;
                                        return;
                                    }

                                    if (isFirstChunk2)
                                    {
                                        // The first chunk clears the collection on the UI thread,
                                        // before any item of this query is added.
                                        collection.Clear();
                                    }

                                    foreach (var item in cachedItems2)
                                    {
                                        // occasional check if we can abort the query
                                        if (queryId < currentQueryId)
                                        {
                                            // queries overlap, we can abort this one
                                            // but still the item should not added to the collection, but buildFaceStackViewReference should decrease once
                                            if (!isReferenceReleased && this.buildFaceStackViewReference > 0)
                                            {
                                                this.buildFaceStackViewReference--;
                                            }

                                            isReferenceReleased = true;
                                            return;
                                        }



                                        // Detail and group views show photos or thumbnails
                                        // according to IsFullPhotoView. Stack items keep their
                                        // mode.
                                        if (this.IsFaceDetailView || this.IsGroupDetailView)
                                        {
                                            item.IsPhotoView = IsFullPhotoView;
                                        }
                                    }

                                    // There is one AddRange per chunk, so the view receives one
                                    // batch of up to 400 items rather than one change per face.
                                    collection.AddRange(cachedItems2);

                                    // execute the chunk callback if there is one
                                    if (chunkCallback != null)
                                    {
                                        // The callback sees the chunk only after it is in the
                                        // collection. ResetControls then runs for every chunk, so
                                        // the filter, grouping and person filter controls follow
                                        // the items as they arrive.
                                        chunkCallback(cachedItems2, isLastChunk2);
                                    }

                                    // report UI change
                                    ResetControls();

                                    // Only the final chunk does these steps. It releases the
                                    // reference taken in SetCurrentCollectionView, rebuilds the
                                    // person lists from the finished groups, and raises
                                    // lastFinishedQueryId, which never goes down.
                                    if (isLastChunk2)
                                    {
                                        if (this.buildFaceStackViewReference > 0)
                                        {
                                            this.buildFaceStackViewReference--;
                                        }

                                        RefreshPersonCollection();

                                        if (lastFinishedQueryId < queryId) // otherwise, another older query is still running
                                        {
                                            lastFinishedQueryId = queryId;
                                        }
                                    }
                                }
                            ),
                            isFirstChunk, isLastChunk, cachedItems
                        );
                    isFirstChunk = false;
                } while (!isLastChunk);
            }
            finally
            {
                // This runs on completion, abort and exception alike. QueryFinished is queued at
                // the same Background priority after the chunk actions, and the dispatcher runs
                // items of equal priority in order. So the running count drops only after the
                // chunks queued here have been applied.
                enumerator.Dispose();
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.QueryFinished));
            }
        }

        /// <summary>
        /// Queries the started.
        /// </summary>
        protected void QueryStarted()
        {
            // Starts and finishes come from more than one thread, hence Interlocked. Only the step
            // from 0 to 1 reports IsQueryRunning and sets IsLoading; nested starts only count.
            if (Interlocked.Increment(ref numberOfRunningQueries) == 1)
            {
                ReportPropertyChanged("IsQueryRunning");

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsLoading = true;
                    OnQueryStarted();
                }));
            }
        }

        /// <summary>
        /// Marks the currently running query as finished.
        /// </summary>
        protected void QueryFinished()
        {
            // Only the step back to 0 reports the change, so with two overlapping queries loading
            // ends when the second finishes. Each QueryStarted needs exactly one QueryFinished, or
            // the view stays loading.
            if (Interlocked.Decrement(ref numberOfRunningQueries) == 0)
            {
                ReportPropertyChanged("IsQueryRunning");

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    IsLoading = false;
                    OnQueryFinished();
                }));
            }
        }

        /// <summary>
        /// Called when query is started.
        /// </summary>
        protected virtual void OnQueryStarted()
        {
        }

        /// <summary>
        /// Called when query is finished.
        /// </summary>
        protected virtual void OnQueryFinished()
        {
        }

        /// <summary>
        /// Starting the query with ApplicationIdle priority.
        /// </summary>
        /// <param name="updateQueryMode">The update query mode.</param>
        protected void BeginUpdateQuery(UpdateQueryMode updateQueryMode)
        {
            // This count covers the hop to the library thread at ApplicationIdle and back to the
            // UI thread. UpdateQuery may start its own query before this count is released, so the
            // count never touches zero in between and IsLoading does not flicker.
            QueryStarted();
            LibraryAdapter.BeginInvoke(
                DispatcherPriority.ApplicationIdle,
                mediaLibrary => this.Dispatcher.BeginInvoke(
                    () =>
                    {
                        UpdateQuery(updateQueryMode);
                        QueryFinished();
                    }
                )
            );
        }

        /// <summary>
        /// Updates the query.
        /// </summary>
        /// <param name="updateQueryMode">The update query mode.</param>
        private void UpdateQuery(UpdateQueryMode updateQueryMode)
        {
            // With no library available nothing is queried; the caller still balances its own
            // QueryStarted.
            if (!LibraryAdapter.IsLibraryAvailable)
            {
                return;
            }

            QueryParameters parameters = GetEffectiveQueryParameters();

            // As client doesnt manage the detail view, we'll redirect face detail mode to FaceViewItem.FaceKind
            // No need to redirect if the group is also view
            if (IsFaceDetailView && (!selectedGroups.IsNullOrEmpty() && selectedGroups.Count == 1))
            {
                parameters.GroupingMode = FaceItemGroupingMode.FaceKind;
            }
            else if (IsFaceStackView)
            {
                parameters.GroupingMode = FaceItemGroupingMode.PersonKey;
            }

            // Equal parameters skip the query unless Force is given. Sort mode and sort direction
            // are not part of the parameters, so a change to either must pass Force.
            if (parameters.Equals(currentQueryParameters) && updateQueryMode != UpdateQueryMode.Force)
            {
                // same as before, nothing to do
                return;
            }

            // The parameters are stored before the query runs, so an identical request arriving
            // meanwhile is skipped.
            currentQueryParameters = parameters;
            int queryId = GenerateNextQueryId();

            // This is balanced by the QueryFinished that AddItemsInChunks queues in its finally
            // block.
            QueryStarted();
            ExecuteQuery(queryId, parameters.GroupingMode);
        }

        /// <summary>
        /// Gets the effective query parameters.
        /// </summary>
        /// <returns></returns>
        private QueryParameters GetEffectiveQueryParameters()
        {
            return new QueryParameters
            {
                IsActiveQuery = true,
                GroupingMode = faceItemGroupingMode,
                HideOfflineFiles = hideOfflineFiles,
                GroupKey = this.currentGroupKey
            };
        }

        /// <summary>
        /// Generates the next query ID.
        /// </summary>
        /// <returns></returns>
        private int GenerateNextQueryId()
        {
            // Increment returns the new value, so ids start at 1 and every caller gets a distinct
            // one, even across threads. A query whose id is below currentQueryId counts as
            // superseded.
            return Interlocked.Increment(ref currentQueryId);
        }

        /// <summary>
        /// A default implemeation is provided, but it is an overridable method for all its derivatives.
        /// </summary>
        /// <param name="collection">The collection.</param>
        protected virtual void UpdateCollection(IEnumerable<FaceItemViewModel> collection)
        {
        }

        /// <summary>
        /// Refreshes the person collection.
        /// </summary>
        private void RefreshPersonCollection()
        {
            if (IsFaceStackView)
            {
                if (personCollection != null)
                {
                    // The lists are cleared and refilled from the stack groups in person kind,
                    // name and key order, read from each group's first face. Unnamed groups with a
                    // key face get their face states propagated from it over the group's remaining
                    // faces.
                    personCollection.Clear();
                    namedPersonCollection.Clear();
                    unnamedPersonCollection.Clear();
                    // After adding/removing Detected Person to or from Starting Page
                    foreach (CollectionViewGroup group in StackCollectionView.Groups.OfType<CollectionViewGroup>().OrderBy(group => ((FaceItemViewModel)group.Items[0]).PersonKindAsNumber).ThenBy(group => ((FaceItemViewModel)group.Items[0]).PersonName).ThenBy(group => ((FaceItemViewModel)group.Items[0]).PersonKey))
                    {
                        var groupViewModel = new CollectionViewGroupWrapper(group);
                        personCollection.Add(groupViewModel);
                        if (groupViewModel.GroupingKind == FacePersonGroupingKind.NamedPerson)
                        {
                            namedPersonCollection.Add(groupViewModel);
                        }
                        else
                        {
                            unnamedPersonCollection.Add(groupViewModel);
                            if (groupViewModel.KeyItem != FaceItemViewModel.Empty)
                            {
                                // add group's keyItem in propagate algorithm
                                groupViewModel.KeyItem.CalculateUnnamedFaceState(true, null);
                                CalculateStateForUnnamedFaces(groupViewModel.KeyItem, groupViewModel.Items.OfType<FaceItemViewModel>().ToList().Skip(1).ToList());
                            }
                        }
                    }
                    // the unnamed person which have a keyitem that has a person name
                    foreach (var groupViewModel in personCollection.Where(p => p.GroupingKind == FacePersonGroupingKind.UnnamedPerson && p.KeyItem != FaceItemViewModel.Empty))
                    {
                        groupViewModel.KeyItem.CalculateUnnamedFaceState(true, null);
                        CalculateStateForUnnamedFaces(groupViewModel.KeyItem, groupViewModel.Items.OfType<FaceItemViewModel>().ToList().Skip(1).ToList());
                    }
                }

                ReportPropertyChanged("HasUnnamedPerson");
                ReportPropertyChanged("CanChangeMediaItemDisplayMode");
            }
        }

        /// <summary>
        /// Directly Upadate PersonCollection by add/removing Detect Person to or from Start page
        /// </summary>
        protected void DirectUpdatePersonCollection()
        {
            if (this.personCollection == null)
            {
                return;
            }

            // Wrappers are matched to groups by reference. Wrappers of groups that have vanished
            // are removed from all three lists, and each group without a wrapper gets a new one.
            List<CollectionViewGroup> existGroups = personCollection.Select(item => item.Group).ToList();

            // Groups that are not wrapped yet
            var toRemoveGroupsInvalidate = from @group in this.StackCollectionView.Groups
                                           where existGroups.Where(existGroup => existGroup == @group).Count() == 0
                                           select @group;
            object[] invalidGroups = toRemoveGroupsInvalidate.ToArray();

            //Only remove the group Not exist
            var toRemoveGroups = from @group in this.personCollection
                                 where this.StackCollectionView.Groups.Where(existGroup => existGroup == @group.Group).Count() == 0
                                 select @group;
            CollectionViewGroupWrapper[] wrappedGroups = toRemoveGroups.ToArray();

            foreach (var wrappedGroup in wrappedGroups)
            {
                this.personCollection.Remove(wrappedGroup);
                this.namedPersonCollection.Remove(wrappedGroup);
                this.unnamedPersonCollection.Remove(wrappedGroup);
            }

            foreach (var collectionViewGroup in invalidGroups)
            {
                if (collectionViewGroup != null)
                {
                    var groupWrapper = new CollectionViewGroupWrapper((CollectionViewGroup)collectionViewGroup);

                    if (groupWrapper.GroupingKind == FacePersonGroupingKind.NamedPerson)
                    {
                        // A named group goes in at its alphabetical place: the index is the number
                        // of named wrappers whose name sorts before it, ignoring case. With Ann
                        // and Carl present, Bob goes in at 1. Unnamed groups are appended at the
                        // end.
                        int index = personCollection.Count(group => !string.IsNullOrEmpty(group.PersonName) && string.Compare(group.PersonName, groupWrapper.PersonName, StringComparison.CurrentCultureIgnoreCase) < 0);
                        personCollection.Insert(index, groupWrapper);

                        int namedIndex = namedPersonCollection.Count(group => !string.IsNullOrEmpty(group.PersonName) && string.Compare(group.PersonName, groupWrapper.PersonName, StringComparison.CurrentCultureIgnoreCase) < 0);
                        namedPersonCollection.Insert(namedIndex, groupWrapper);
                    }
                    else
                    {
                        if (groupWrapper.KeyItem != FaceItemViewModel.Empty)
                        {
                            groupWrapper.KeyItem.CalculateUnnamedFaceState(true, null);
                            // Here the key face stays in the list passed for propagation.
                            CalculateStateForUnnamedFaces(groupWrapper.KeyItem, groupWrapper.Items.OfType<FaceItemViewModel>().ToList());
                        }
                        personCollection.Add(groupWrapper);
                        unnamedPersonCollection.Add(groupWrapper);
                    }
                }
            }

            ReportPropertyChanged("HasUnnamedPerson");
            ReportPropertyChanged("CanChangeMediaItemDisplayMode");
        }

        /// <summary>
        /// Remove the faceItem from the StackCollection
        /// 
        /// Set Event Handler for RemoveFromStackCollection event
        /// </summary>
        /// <param name="faceItem">faceItem need to be removed<see cref="FaceItemViewModel">FaceItemViewModel</see></param>
        protected void RemoveFromStackCollection(FaceItemViewModel faceItem)
        {
            if (faceItem != null)
            {
                StackCollection.Remove(faceItem);
                // for update binding properties, such as namedGroups,IsDeNameMode etc 
                faceItem.OnRemoved();
            }
        }
        #endregion Data Operation


        /// <summary>
        /// Gets a value indicating whether the item info button should be visible
        /// Rule: true if don't belongs to FaceViewMode.Description, otherwise, false
        /// </summary>
        /// <value><b>true</b> if [is item info enabled]; otherwise, <b>false</b>.</value>
        [PropertyDependency("FaceItemViewMode")]
        public bool IsItemInfoEnabled
        {
            get
            {
                return (this.FaceItemViewMode != FaceItemViewMode.FaceLicenseMessage) &&
                    (this.FaceItemViewMode != FaceItemViewMode.Description);
            }
        }
        #region IDropTargetExtension Members

        /// <summary>
        /// Determines whether this instance accepts drop for specific data.
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"></see> instance containing the event data.</param>
        /// <param name="insertionIndex">Index of the insertion.</param>
        /// <returns></returns>
        public virtual int CanDrop(DragEventArgs e, int insertionIndex)
        {
            // This returns 1 to accept and 0 to refuse. Tags are accepted in every view, faces in
            // the stack, only suggested faces in a face detail view, and nothing internal in a
            // group view. Other data goes to the main view.
            if (e == null || e.Data == null)
            {
                return 0;
            }
            var dropItems = e.Data.GetData(typeof(DragDropHelper)) as IList;
            if (dropItems != null)
            {
                // Assign quick tags to the currently selected items via context menu
                if (!dropItems.OfType<IDragSourceTag>().IsNullOrEmpty())
                {
                    return 1;
                }
                if (IsFaceStackView)
                {
                    if (!dropItems.OfType<FaceItemViewModel>().Any())
                    {
                        return 0;
                    }
                    return 1;
                }
                else if (IsFaceDetailView)
                {
                    if (!dropItems.OfType<FaceItemViewModel>().Any(face => face.FaceKind == FaceState.Suggested))
                    {
                        return 0;
                    }
                    return 1;
                }
                else
                {
                    //IsDetailViewInGroupFace, mouse cannot over any drop target
                    return 0;
                }
            }
            //Process the external item drag and drop operation.
            return base.MainView.CanDrop(e, -1);
        }

        /// <summary>
        /// Determines whether this instance can drop to specified target item
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"></see> instance containing the event data.</param>
        /// <param name="targetItem">The target item.</param>
        /// <param name="data">Information from;
        /// 0: Suggested;
        /// 10000: Named;
        /// 100000: UnnamedConfirmed;
        /// 1000000: unconfirmed;
        /// </param>
        /// <returns>
        ///   <c>true</c> if this instance can drop to specified target item; otherwise, <c>false</c>.
        /// </returns>
        public bool CanDropToTargetItem(DragEventArgs e, object targetItem, int data)
        {
            if (e == null || e.Data == null)
            {
                return false;
            }
            if (IsFaceStackView)
            {
                var dropItems = e.Data.GetData(typeof(DragDropHelper)) as IList;
                if (dropItems != null)
                {
                    // drag the items with QuickTags
                    if (!dropItems.OfType<IDragSourceTag>().IsNullOrEmpty())
                    {
                        return true;
                    }

                    // This2Person: Process the single internal item drag and drop operation for the face.
                    if (dropItems.OfType<FaceItemViewModel>().ToList().IsNullOrEmpty())
                    {
                        return base.MainView.CanDropToTargetItem(e, targetItem, data);
                    }
                }

                // X2Person: Process the single internal item drag and drop operation for the external items (e.g file, filter item.etc.)
                CollectionViewGroupWrapper groups = targetItem as CollectionViewGroupWrapper;

                // Faces dropped on a named person are accepted when data is below 10000; the main
                // view decides everything else.
                if (groups == null)
                {
                    //Process the external item drag and drop operation.
                    return base.MainView.CanDropToTargetItem(e, targetItem, data);
                }
                else if (groups.GroupingKind == FacePersonGroupingKind.NamedPerson && data < 10000)
                {
                    return true;
                }

                return base.MainView.CanDropToTargetItem(e, targetItem, data);
            }
            return base.MainView.CanDropToTargetItem(e, targetItem, data);
        }

        /// <summary>
        /// Drops the specified <see cref="System.Windows.DragEventArgs"></see> instance containing the event data.
        /// </summary>
        /// <param name="e">The event data.</param>
        /// <param name="insertionIndex">Index of the insertion.</param>
        /// <param name="targetItem">The target item.</param>
        public virtual void Drop(DragEventArgs e, int insertionIndex, object targetItem)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (e.Data != null)
            {
                var dropItems = e.Data.GetData(typeof(DragDropHelper)) as IList;
                // Internal drops need items and a non-negative insertion index; otherwise the main
                // view handles the drop.
                if ((dropItems != null) && (dropItems.Count > 0) && (insertionIndex >= 0))
                {
                    // For dragging a face(s) to its target person item
                    CollectionViewGroupWrapper grouping = targetItem as CollectionViewGroupWrapper;
                    // Dropping tags.
                    IEnumerable<IDragSourceTag> Tags = dropItems.OfType<IDragSourceTag>();
                    // With Copy, tags go to a library item, or to every face of a person cover
                    // with one face per photo. The drop then ends here.
                    if (!Tags.IsNullOrEmpty() && e.Effects == DragDropEffects.Copy)
                    {
                        LibraryItemViewModel item = targetItem as LibraryItemViewModel;
                        if (item != null)
                        {
                            // This is DropTarget: Assign quick tags: 1: Drag tags from quicktag pane onto selected faces(in Any View), 2: Drag tags onto person cover(in face stack view)
                            CommonQuickTags.ApplyQuickTagToTargetItem(Tags, new List<IMediaItem>() { item });
                        }
                        // Process to drop tag onto person cover
                        else if (grouping != null)
                        {
                            List<FaceItemViewModel> facesInGroup = grouping.Items
                                                                    .OfType<FaceItemViewModel>()
                                                                    .Distinct(new FaceItemComparer())
                                                                    .ToList();
                            // This is DropTarget: Assign quick tags.  1: Drag tags from quicktag pane onto selected faces(in Any View), 2: Drag tags onto person cover(in face stack view)
                            CommonQuickTags.ApplyQuickTagToTargetItem(Tags, facesInGroup);
                        }
                        return;
                    }

                    // Faces are handled for Move, or for Copy when faces are among the data.
                    if (e.Effects == DragDropEffects.Move || (e.Effects == DragDropEffects.Copy && !dropItems.OfType<FaceItemViewModel>().IsNullOrEmpty()))
                    {
                        // For dragging a face(s) to its target person item
                        List<FaceItemViewModel> faceItems = dropItems.OfType<FaceItemViewModel>().ToList();

                        // This is the drop target of a person item, dropped with faceitems
                        if (faceItems.IsNullOrEmpty())
                        {
                            return;
                        }
                        if (IsFaceStackView)
                        {
                            if (grouping == null)
                            {
                                return;
                            }
                            // Faces that already belong to the target person are skipped, and
                            // nothing happens when none remain.
                            List<long> sourcePersonKeys = faceItems.Select(face => face.PersonKey).Distinct().Where(personKey => personKey != grouping.PersonKey).ToList();
                            if (sourcePersonKeys.IsNullOrEmpty())
                            {
                                return;
                            }
                            // Only a named target renames the source persons into itself; an
                            // unnamed target takes no action.
                            if (grouping.GroupingKind == FacePersonGroupingKind.NamedPerson)
                            {
                                FaceOperations.RenamePersons(sourcePersonKeys, grouping.PersonName, grouping.PersonKey);
                                GAnalyticsHelper.TrackLevelThreeEvent("Face View", "Manage Photo", "Drag Photo to Person");
                            }
                        }
                        else if (IsFaceDetailView && FaceDetailViewHelper.Instance.IsConfirmGroupPanelHover)
                        {                            
                            // The first face sets the target person, and only that person's
                            // suggested faces are confirmed, so ConfirmFaces never sees a face of
                            // another person.
                            long targetPersonKey = faceItems.First().PersonKey;
                            ConfirmFaces(
                                            faceItems.Where(face => face.FaceKind == FaceState.Suggested && face.PersonKey == targetPersonKey).Select(item => item).ToList(),
                                            targetPersonKey);
                        }
                    }//Move-operation
                }
                // for normal drag and drop operation.
                else
                {
                    base.MainView.Drop(e, -1, targetItem);
                }
            }
        }

        #endregion IDropTargetExtension Members

        #region IDragSource Members

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>The items.</value>
        IList IDragSource.Items
        {
            get
            {
                // Dragging uses the raw selection, without the named-face priority or the per-file
                // distinct step of InternalSelectedItems.
                return selectedItems.OfType<FaceItemViewModel>().ToList();
            }
        }

        #endregion IDragSource Members

        #region ISelectionProvider Members

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        [PropertyDependency("InternalSelectedItems")]
        public IEnumerable<IUIMediaItem> SelectedItems
        {
            get
            {
                // Group views use GroupSelectedItems, which is empty here unless a derived class
                // overrides it.
                if (IsGroupDetailView)
                {
                    return GroupSelectedItems;
                }
                else
                {
                    return InternalSelectedItems;
                }
            }
        }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <value>The selected items.</value>
        [PropertyDependency("SelectedItems")]
        IEnumerable ISelectionProvider.SelectedItems
        {
            get { return SelectedItems; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has exactly one selected item.
        /// </summary>
        /// <value><b>true</b> if this instance has exactly one selected item; otherwise, <b>false</b>.</value>
        [PropertyDependency("SelectedItems")]
        bool ISelectionProvider.IsSingleSelection
        {
            get { return SelectedItems.Count() == 1; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has no selected item.
        /// </summary>
        /// <value><b>true</b> if this instance has no selected item otherwise, <b>false</b>.</value>
        [PropertyDependency("SelectedItems")]
        bool ISelectionProvider.IsEmptySelection
        {
            get { return SelectedItems.Count() == 0; }
        }

        /// <summary>
        /// Gets the selection source.
        /// </summary>
        /// <value>The selection source.</value>
        SelectionSource ISelectionProvider.SelectionSource
        {
            get { return SelectionSource.FaceRecognition; }
        }

        /// <summary>
        /// Gets the items that compose the current source collection.
        /// </summary>
        /// <value>The items from which the current selection is made.</value>
        IEnumerable ISelectionProvider.Items
        {
            get
            {
                if (ActiveCollectionView != null)
                {
                    return ActiveCollectionView.SourceCollection;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the group description.
        /// </summary>
        /// <value>The description.</value>
        GroupDescription ISelectionProvider.Description
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the sort description.
        /// </summary>
        /// <value>The sort description.</value>
        SortDescription? ISelectionProvider.SortDescription
        {
            get
            {
                if ((ActiveCollectionView != null) && ActiveCollectionView.SortDescriptions.Any())
                {
                    // Only the first sort description is exposed; in a detail view that is the
                    // face state key.
                    return ActiveCollectionView.SortDescriptions.First();
                }
                return null;
            }
        }

        /// <summary>
        /// The <see cref="SelectionChanged"/> event is generated by a browsing logic to inform any listener to
        /// update their displayed data, caused by a new current selection in the macro.
        /// </summary>
        private event EventHandler selectionChanged = (s, a) => { return; };

        /// <summary>
        /// Occurs when the selection changed.
        /// </summary>
        event EventHandler ISelectionProvider.SelectionChanged
        {
            add
            {
                selectionChanged += value;
            }
            remove
            {
                selectionChanged -= value;
            }
        }

        #endregion ISelectionProvider Members

        #region IBrowsingViewModel Members

        /// <summary>
        /// Gets a value indicating whether this instance can zoom.
        /// </summary>
        /// <value><c>true</c> if this instance can zoom; otherwise, <c>false</c>.</value>
        [PropertyDependency("FaceItemViewMode")]
        public virtual bool CanZoom
        {
            get { return !(FaceItemViewMode == FaceItemViewMode.Description); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is zoom visible.
        /// </summary>
        /// <value><c>true</c> if this instance is zoom visible; otherwise, <c>false</c>.</value>
        [PropertyDependency("FaceItemViewMode")]
        public virtual bool IsZoomVisible
        {
            get
            {
                switch (FaceItemViewMode)
                {
                    case FaceItemViewMode.FaceStack:
                    case FaceItemViewMode.FaceThumbnail:
                    case FaceItemViewMode.FacePhotos:
                    case FaceItemViewMode.FacesGroupThumbnail:
                    case FaceItemViewMode.FacesGroupPhoto:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can change media item display mode.
        /// </summary>
        /// <value><c>true</c> if this instance can change media item display mode; otherwise, <c>false</c>.</value>
        public virtual bool CanChangeMediaItemDisplayMode
        {
            // This is true when the stack has persons or the detail view has items.
            get { return (!personCollection.IsNullOrEmpty() || !DetailCollectionView.IsNullOrEmpty()); }
        }

        /// <summary>
        /// Gets a value indicating whether the visibility of MediaItemDisplayModesSelector
        /// </summary>
        [PropertyDependency("FaceItemViewMode")]
        public virtual bool IsMediaItemDisplayModesSelectorVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the media item display mode.
        /// </summary>
        /// <value>The media item display mode.</value>
        [PropertyDependency("FaceItemViewMode")]
        public virtual MediaItemDisplayMode MediaItemDisplayMode
        {
            // The mode is always Thumbnail, and the setter ignores the value.
            get { return MediaItemDisplayMode.Thumbnail; }
            set 
            {
            }
        }      

        #endregion IBrowsingViewModel Members

        #region IBrowsingExtension Members

        /// <summary>
        /// Gets a list of extension points where the browsing extension may want to suggest its UI to be injected.
        /// </summary>
        /// <value>A list of well-known extension points that you may want to integer into.
        /// This value must not be <c>null</c>.</value>
        public IEnumerable<string> Positions
        {
            get
            {
                return new List<string>()
                {
                    //Add Quick Tag In Detail View
                    "PositionRight4",
                };
            }
        }
        #endregion IBrowsingExtension Members

        /// <summary>
        /// Compares face items by the file they belong to.
        /// </summary>
        protected class FaceItemComparer : IEqualityComparer<FaceItemViewModel>
        {
            /// <summary>
            /// Determines whether both face items belong to the same file.
            /// </summary>
            public bool Equals(FaceItemViewModel x, FaceItemViewModel y)
            {
                // A null face equals nothing, not even another null. Faces in the same file
                // compare equal, so Distinct keeps one face per photo.
                if (x == null || y == null)
                {
                    return false;
                }
                return x.FileKey == y.FileKey;
            }

            /// <summary>
            /// Returns the hash code of the face item's file key.
            /// </summary>
            public int GetHashCode(FaceItemViewModel obj)
            {
                if (obj == null)
                {
                    return -1;
                }
                return obj.FileKey.GetHashCode();
            }
        }
    }
}
