// Stand-in for the host shell's main view model contract and the base of its main views.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;

namespace Elnolin.Sdk.ViewModels
{
    /// <summary>The host's main view model: the view shown, the thumbnail size and the host's commands.</summary>
    public interface IMainViewModel
    {
        MainViewModelBase CurrentViewModel { get; }
        string ViewMode { get; }
        MainViewModelBase CurrentContentViewModel { get; }
        int ThumbnailSize { get; set; }
        bool IsShowDemoWizard { get; }
        bool IsOpenInWindowsExplorerVisible { get; set; }
        int ShowWindowsExplorerCount { get; }
        int OpenWindowsExplorerCount { get; }
        ICommand ChangeDateAndTimeCommand { get; }
        ICommand CreateSlideshowCommand { get; }
        ICommand CreateVirtualAlbumCommand { get; }
        ICommand EditImageCommand { get; }
        ICommand OpenFileDialogCommand { get; }
        ICommand PublishCommand { get; }
        ICommand UploadCommand { get; }
        bool TrySelectOverview(string viewMode);
        bool TrySelectView(string viewMode, object itemContext);
        int CanDrop(DragEventArgs e, int insertionIndex);
        bool CanDropToTargetItem(DragEventArgs e, object targetItem, int data);
        void Drop(DragEventArgs e, int insertionIndex, object targetItem);
    }

    /// <summary>The base of the views the host shows in its main area.</summary>
    public class MainViewModelBase : ViewModelBase, IDisposable
    {
        protected static readonly IEnumerable<IUIMediaItem> EmptyItemsList = new IUIMediaItem[0];

        private object itemContext;
        private bool isActive;

        public virtual string Title
        {
            get { return string.Empty; }
        }

        public virtual bool IsSidebarVisible
        {
            get { return false; }
        }

        public virtual bool IsBrowsingView
        {
            get { return false; }
        }

        private string contentViewMode;

        /// <summary>The mode of the content view this view hosts; setting it shows that view, active.</summary>
        public string ContentViewMode
        {
            get { return contentViewMode; }
            set
            {
                contentViewMode = value;
                var view = CompositionHelper.Default.Container.GetExportedValueOrDefault<ViewModelBase>(value) as MainViewModelBase;
                if (view != ContentViewModel)
                {
                    ContentViewModel?.Deactivate();
                    ContentViewModel = view;
                    view?.Activate();
                }
            }
        }

        public MainViewModelBase ContentViewModel { get; private set; }

        public bool IsActive
        {
            get { return isActive; }
        }

        public bool IsExternalMediaLibraryChanged { get; set; }

        private int thumbnailSize;

        /// <summary>The size of the view's thumbnails.</summary>
        public int ThumbnailSize
        {
            get { return thumbnailSize; }
            set
            {
                if (thumbnailSize != value)
                {
                    thumbnailSize = value;
                    OnThumbnailSizeChanged(value);
                }
            }
        }

        /// <summary>Whether the view is loading its items.</summary>
        public bool IsLoading { get; set; }

        /// <summary>The sidebar category the user opened the view from.</summary>
        public object CurrentViewCategory { get; set; }

        private string searchQuery;

        /// <summary>The text of the host's search box.</summary>
        public string SearchQuery
        {
            get { return searchQuery; }
            set
            {
                searchQuery = value;
                ReportPropertyChanged("SearchQuery");
                OnSearchQueryChanged();
            }
        }

        /// <summary>What the view shows, as the host or the last view hands it.</summary>
        public object ItemContext
        {
            get { return itemContext; }
            set
            {
                var oldValue = itemContext;
                itemContext = value;
                OnItemContextChanged(oldValue, value);
                ReportPropertyChanged("ItemContext");
            }
        }

        public virtual ICommand OverviewCommand
        {
            get { return new GenericCommand { ExecuteCallback = parameter => MainView.TrySelectOverview(ContentType) }; }
        }

        public virtual ICommand ShowTaskbarPopupWindowCommand
        {
            get { return new GenericCommand(); }
        }

        protected virtual string ContentType
        {
            get { return string.Empty; }
        }

        protected virtual LibraryAdapter LibraryAdapter
        {
            get { return MediaLibraries.LocalLibrary; }
        }

        /// <summary>Called by the host when it shows the view.</summary>
        public void Activate(string parameter = null)
        {
            if (isActive)
            {
                return;
            }

            isActive = true;
            LibraryAdapter.FilesChanged += LibraryAdapter_FilesChanged;
            OnActivated();
        }

        /// <summary>Called by the host when it hides the view.</summary>
        public void Deactivate()
        {
            if (!isActive)
            {
                return;
            }

            isActive = false;
            LibraryAdapter.FilesChanged -= LibraryAdapter_FilesChanged;
            OnDeactivated();
        }

        /// <summary>Called by the host once the view is loaded.</summary>
        public void Load()
        {
            OnLoaded();
        }

        /// <summary>Selects the items: a view model that keeps its own selection (its own SetSelectedItems) is handed them.</summary>
        public void SetSelectedItems(IList<IUIMediaItem> items)
        {
            var own = GetType().GetMethod("SetSelectedItems", new[] { typeof(IList<IUIMediaItem>) });
            if (own != null && own.DeclaringType != typeof(MainViewModelBase))
            {
                own.Invoke(this, new object[] { items });
            }
        }

        /// <summary>Marks or unmarks the items.</summary>
        public virtual void BeginSetMarked(IEnumerable<IUIMediaItem> items, bool value)
        {
            BeginSetMarked(items, value, null);
        }

        /// <summary>Marks or unmarks the items, then calls back.</summary>
        public void BeginSetMarked(IEnumerable<IUIMediaItem> items, bool value, Action completed)
        {
            foreach (var item in items.ToList())
            {
                item.IsMarked = value;
            }

            OnCompleteMarked();
            completed?.Invoke();
        }

        /// <summary>Opens the popup of the taskbar's menu item.</summary>
        protected void ShowTaskbarPopupWindow(System.Windows.Controls.MenuItem menuItem)
        {
            if (menuItem != null)
            {
                menuItem.IsSubmenuOpen = true;
            }
        }

        /// <summary>Remembers the view as the one to reopen at the next start.</summary>
        protected void SaveAsLastView()
        {
            var support = this as Elnolin.Sdk.Features.LastView.ILastViewSupport;
            if (support != null && support.LastView != null)
            {
                Elnolin.Sdk.Features.LastView.LastViewHistory.Current = support.LastView;
            }
        }

        public void BeginInvoke(Action action)
        {
            Dispatcher.BeginInvoke(action);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected virtual void OnItemContextChanged(object oldValue, object newValue)
        {
        }

        protected virtual void OnSearchQueryChanged()
        {
        }

        /// <summary>Called by the host when a serial number is activated in its app store.</summary>
        protected virtual void OnAppStoreSerialNumberActivated(ActivationEventArgs e)
        {
        }

        protected virtual void OnAppStoreSerialNumberInactivated(ActivationEventArgs e)
        {
        }

        /// <summary>Called by the host once all plug-ins are loaded.</summary>
        protected virtual void OnPluginsLoadingCompleted()
        {
        }

        protected virtual void OnActivated()
        {
        }

        protected virtual void OnDeactivated()
        {
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnCompleteMarked()
        {
        }

        protected virtual void OnThumbnailSizeChanged(int newValue)
        {
        }

        protected virtual void OnFilesChanged(MediaLibrary sender, MediaLibraryFilesChangedEventArgs e)
        {
        }

        protected virtual void OnExternalMediaLibraryChanged(object sender, EventArgs e)
        {
        }

        private void LibraryAdapter_FilesChanged(object sender, MediaLibraryFilesChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => OnFilesChanged((MediaLibrary)sender, e)));
        }
    }
}
