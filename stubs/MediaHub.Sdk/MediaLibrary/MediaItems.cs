// Stand-in for the host's media item contracts: an item of the library, and one the UI shows.
using System;
using System.Diagnostics;
using System.IO;

namespace Nero.MediaLibrary
{
    public interface IMediaItem
    {
        long FileKey { get; }
        string FileName { get; }
        Uri Uri { get; }
        bool IsInLibrary { get; }
    }

    public interface IUIMediaItem : IMediaItem
    {
        bool IsMarked { get; set; }
        bool IsFileOffline { get; }
        int Width { get; }
        int Height { get; }
        Nero.Framework.SmmContracts.MediaLibrary.ErrorState ErrorState { get; set; }
    }

    /// <summary>What the host does with a media item for the user.</summary>
    public static class MediaItemExtensions
    {
        public static bool IsMediaItemInLibrary(this IMediaItem item)
        {
            return item.IsInLibrary;
        }

        public static void SetErrorState(this IMediaItem item, Nero.Framework.SmmContracts.MediaLibrary.ErrorState state)
        {
            var uiItem = item as IUIMediaItem;
            if (uiItem != null)
            {
                uiItem.ErrorState = state;
            }
        }

        /// <summary>Hands the item's file to the system's print command.</summary>
        public static void PrintItem(this IMediaItem item)
        {
            Process.Start(new ProcessStartInfo(item.Uri.LocalPath) { Verb = "print", UseShellExecute = true });
        }

        /// <summary>Opens the item's folder in the file manager, with the file selected.</summary>
        public static void OpenInWindowsExplorer(this IMediaItem item)
        {
            Process.Start("explorer.exe", "/select,\"" + item.Uri.LocalPath + "\"");
        }
    }
}
