// Stand-in for the host shell's dialogs, services, managers and item commands, plain.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.MediaLibrary;

namespace Nero.Library.Extensions
{
    public static class UIExtensions
    {
        /// <summary>The nearest element of the type above this one in the visual tree, or null.</summary>
        public static T TryFindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.TryFindAncestor<T>(ancestor => true);
        }

        /// <summary>The nearest element of the type above this one that matches, or null.</summary>
        public static T TryFindAncestor<T>(this DependencyObject element, Func<T, bool> match) where T : DependencyObject
        {
            for (var parent = Parent(element); parent != null; parent = Parent(parent))
            {
                var ancestor = parent as T;
                if (ancestor != null && match(ancestor))
                {
                    return ancestor;
                }
            }

            return null;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            return element is System.Windows.Media.Visual || element is System.Windows.Media.Media3D.Visual3D
                ? System.Windows.Media.VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
        }

        /// <summary>The window the user works in: the active one, else the main window.</summary>
        public static Window FindActiveWindow(this Application application)
        {
            return application.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive) ?? application.MainWindow;
        }
    }
}

namespace Elnolin.Sdk.Filter
{
    public enum FilterType
    {
        None,
        Include,
        Exclude,
    }

    /// <summary>Where a person tag of a face comes from.</summary>
    public enum TagSourceType
    {
        None,
        ConfirmedTag,
        FacebookTag,
    }
}

namespace Elnolin.Sdk.Dialogs
{
    /// <summary>The host's message box.</summary>
    public static class UXMessageBox
    {
        public static MessageBoxResult Show(string message)
        {
            return MessageBox.Show(message);
        }

        public static MessageBoxResult Show(string message, string caption, MessageBoxButton buttons)
        {
            return MessageBox.Show(message, caption, buttons);
        }
    }
}

namespace Elnolin.Sdk.Helper
{
    public class CloseToolWindowEventArgs : EventArgs
    {
        /// <summary>Set by a handler that keeps its tool window open.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>Closes the image editor's open tool window (a sidebar or dialog) before another opens.</summary>
    public static class ToolWindowHelper
    {
        public static event EventHandler<CloseToolWindowEventArgs> CloseToolWindow;

        /// <summary>Asks the open tool window to close; tells whether it did.</summary>
        public static bool TryCloseToolWindow()
        {
            var e = new CloseToolWindowEventArgs();
            CloseToolWindow?.Invoke(null, e);
            return !e.Cancel;
        }
    }

    /// <summary>Deletes library items: into the recycle bin, or for good.</summary>
    public sealed class DeleteHelperBase
    {
        private static readonly DeleteHelperBase instance = new DeleteHelperBase();

        public static DeleteHelperBase Instance
        {
            get { return instance; }
        }

        public void DeleteItems(IEnumerable<IUIMediaItem> items, bool toRecycleBin)
        {
            var fileKeys = items.Select(item => item.FileKey).ToList();
            MediaLibraries.LocalLibrary.BeginInvoke(mediaLibrary =>
            {
                foreach (var file in mediaLibrary.Entities.File.Where(file => fileKeys.Contains(file.PKFile)).ToList())
                {
                    if (toRecycleBin)
                    {
                        file.StateInternal = (file.StateInternal ?? 0) | (int)FileState.Removed;
                    }
                    else
                    {
                        System.IO.File.Delete(file.Uri.LocalPath);
                        mediaLibrary.Entities.DeleteObject(file);
                    }
                }

                mediaLibrary.Save();
            });
        }
    }

    /// <summary>Sends items by mail.</summary>
    public interface IMailHelper
    {
        void SendMail(IEnumerable<IUIMediaItem> items);
    }
}

namespace Nero.MediaItems
{
    public static class RecycleBin
    {
        /// <summary>Whether the recycle bin is being emptied or restored.</summary>
        public static bool IsRecycling { get; set; }
    }
}

namespace Elnolin.Sdk.Services
{
    /// <summary>The map services; their licence check always refuses.</summary>
    public sealed class OSMServices
    {
        private static readonly OSMServices instance = new OSMServices();

        public static OSMServices Instance
        {
            get { return instance; }
        }

        public bool IsLicenced
        {
            get { return false; }
        }
    }
}

namespace Elnolin.Sdk.ViewModels.Interfaces
{
    public enum TabType
    {
        ItemInfo,
        PlaceInfo,
    }

    /// <summary>The host's right sidebar.</summary>
    public interface IRightSidebarViewModel
    {
        void OpenSelectedTab(TabType tab);
    }
}

namespace Nero.License
{
    public enum WebLinkId
    {
        BuyNow,
    }

    /// <summary>The host's app store.</summary>
    public interface IAppStore
    {
        void NavigateTo(WebLinkId link, bool inApplication);
    }
}

namespace Nero.Framework.Dynamite.Managers
{
    /// <summary>Runs work on person groups against the library.</summary>
    public sealed class PersonGroupManager : IDisposable
    {
        public void Operate(Action<Nero.Framework.MediaLibrary.MediaLibrary> action)
        {
            MediaLibraries.LocalLibrary.Invoke(action);
        }

        public void Dispose()
        {
        }
    }
}

namespace Nero.Framework.MediaLibrary
{
    /// <summary>A scope in which the entities are read together; the library thread already gives that.</summary>
    public sealed class MediaLibraryScope : IDisposable
    {
        public static MediaLibraryScope Create(Entities entities)
        {
            return new MediaLibraryScope();
        }

        public void Dispose()
        {
        }
    }
}

namespace Elnolin.Sdk.Features.LastView
{
    /// <summary>A last view that reopens one item, known by its key.</summary>
    public interface IKeyedLastView : ILastView
    {
        long Key { get; set; }
    }
}
