// Stand-in for the host shell's own parts that the plug-in imports: the main view model, the core settings,
// the item info panel, the slideshow player and the mail helper. They keep their state and do no UI work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Elnolin.Sdk.Helper;
using Nero.MediaLibrary;

namespace Elnolin.Sdk.ViewModels
{
    [Export(typeof(IMainViewModel))]
    public class MainViewModel : IMainViewModel, INotifyPropertyChanged
    {
        public MainViewModel()
        {
            ThumbnailSize = 100;
            ShowWindowsExplorerCount = 10;
            OpenWindowsExplorerCount = 10;
            ChangeDateAndTimeCommand = HostCommand("Change date and time");
            CreateSlideshowCommand = HostCommand("Create slideshow");
            CreateVirtualAlbumCommand = HostCommand("Create virtual album");
            EditImageCommand = new GenericCommand { ExecuteCallback = EditImage };
            OpenFileDialogCommand = HostCommand("Open file dialog");
            PublishCommand = HostCommand("Publish");
            UploadCommand = HostCommand("Upload");
        }

        /// <summary>A command of the host's own dialogs and services: the stand-in takes what it is handed and shows nothing.</summary>
        internal static ICommand HostCommand(string name)
        {
            return new GenericCommand { ExecuteCallback = parameter => Trace.WriteLine(name + ": " + (parameter ?? "the selection")) };
        }

        /// <summary>Opens the image editor on the current item of the items the content view hands over for editing.</summary>
        private void EditImage(object imageEditMode)
        {
            var provider = CurrentContentViewModel as IEditImageItemsProvider;
            var items = provider == null ? null : provider.Items as System.ComponentModel.ICollectionView;
            if (items != null && items.CurrentItem is IUIMediaItem && TrySelectOverview("MainViewMode.ImageEdit"))
            {
                ((ImageEditViewModel)CurrentViewModel).SelectedItem = (IUIMediaItem)items.CurrentItem;
            }
        }

        private MainViewModelBase selectedView;

        public MainViewModelBase CurrentViewModel { get; private set; }

        private string viewMode;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The mode of the view shown.</summary>
        public string ViewMode
        {
            get { return viewMode; }
            private set
            {
                viewMode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ViewMode"));
            }
        }

        /// <summary>The content view of the current view, or the view last selected on its own.</summary>
        public MainViewModelBase CurrentContentViewModel
        {
            get { return CurrentViewModel != null && CurrentViewModel.ContentViewModel != null ? CurrentViewModel.ContentViewModel : selectedView; }
        }

        private int thumbnailSize;

        /// <summary>The zoom of the thumbnails; the content view shown gets it too.</summary>
        public int ThumbnailSize
        {
            get { return thumbnailSize; }
            set
            {
                thumbnailSize = value;
                if (CurrentContentViewModel != null)
                {
                    CurrentContentViewModel.ThumbnailSize = value;
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ThumbnailSize"));
            }
        }

        public bool IsShowDemoWizard { get; set; }
        public bool IsOpenInWindowsExplorerVisible { get; set; }
        public int ShowWindowsExplorerCount { get; private set; }
        public int OpenWindowsExplorerCount { get; private set; }
        public ICommand ChangeDateAndTimeCommand { get; private set; }
        public ICommand CreateSlideshowCommand { get; private set; }
        public ICommand CreateVirtualAlbumCommand { get; private set; }
        public ICommand EditImageCommand { get; private set; }
        public ICommand OpenFileDialogCommand { get; private set; }
        public ICommand PublishCommand { get; private set; }
        public ICommand UploadCommand { get; private set; }

        /// <summary>Shows the view exported for the view mode; its content view stays as it is.</summary>
        public bool TrySelectOverview(string viewMode)
        {
            var view = ViewOf(viewMode);
            if (view == null)
            {
                return false;
            }

            CurrentViewModel = view;
            ViewMode = viewMode;
            return true;
        }

        /// <summary>Shows the view exported for the view mode, active, with the given item context.</summary>
        public bool TrySelectView(string viewMode, object itemContext)
        {
            var view = ViewOf(viewMode);
            if (view == null)
            {
                return false;
            }

            if (CurrentContentViewModel != view)
            {
                CurrentContentViewModel?.Deactivate();
                selectedView = view;
                view.ThumbnailSize = ThumbnailSize;
                view.Activate();
            }

            view.ItemContext = itemContext;
            return true;
        }

        public int CanDrop(DragEventArgs e, int insertionIndex)
        {
            return 0;
        }

        public bool CanDropToTargetItem(DragEventArgs e, object targetItem, int data)
        {
            return false;
        }

        public void Drop(DragEventArgs e, int insertionIndex, object targetItem)
        {
        }

        private static MainViewModelBase ViewOf(string viewMode)
        {
            return CompositionHelper.Default.Container.GetExportedValueOrDefault<ViewModelBase>(viewMode) as MainViewModelBase;
        }
    }

    [Export(typeof(IMediaInfoViewModel))]
    public class MediaInfoViewModel : IMediaInfoViewModel
    {
        public MediaInfoViewModel()
        {
            RenameItemCommand = MainViewModel.HostCommand("Rename item");
        }

        public bool IsForceUpdate { get; set; }

        public ICommand RenameItemCommand { get; private set; }

        /// <summary>The items whose tags are being edited.</summary>
        public IList<IUIMediaItem> TaggedItems { get; private set; }

        public void StartEditingTagName(IEnumerable<IUIMediaItem> items)
        {
            TaggedItems = items.ToList();
        }
    }

    /// <summary>The host's slideshow player; the stand-in plays nothing.</summary>
    [Export(typeof(IQuickSlideshowPlayer))]
    public class QuickSlideshowPlayer : IQuickSlideshowPlayer
    {
        public QuickSlideshowPlayer()
        {
            QuickSlideshowCommand = new GenericCommand
            {
                ExecuteCallback = items => Trace.WriteLine("Slideshow of " + ((IEnumerable)items).Cast<object>().Count() + " items")
            };
        }

        public ICommand QuickSlideshowCommand { get; private set; }
    }
}

namespace Elnolin.Sdk
{
    [Export(typeof(ICoreSettings))]
    public class CoreSettings : ICoreSettings, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool HideOfflineFiles { get; private set; }

        public bool IsTimelineSortAscending { get; private set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Elnolin.Sdk.Helper
{
    /// <summary>Sends items by mail through the system's mail program.</summary>
    [Export(typeof(IMailHelper))]
    public class MailHelper : IMailHelper
    {
        public void SendMail(IEnumerable<IUIMediaItem> items)
        {
            var files = string.Join(";", items.Select(item => item.Uri.LocalPath));
            Process.Start(new ProcessStartInfo("mailto:?body=" + Uri.EscapeDataString(files)) { UseShellExecute = true });
        }
    }
}
