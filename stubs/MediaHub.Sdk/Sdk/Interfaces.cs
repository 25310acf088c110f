// Stand-in for the host SDK's browsing, selection and drag-and-drop contracts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Elnolin.Sdk.Helper;

namespace Elnolin.Sdk
{
    public enum SelectionSource
    {
        Library,
        FaceRecognition,
    }

    /// <summary>A view that tells the host what is selected in it.</summary>
    public interface ISelectionProvider
    {
        IEnumerable SelectedItems { get; }
        bool IsSingleSelection { get; }
        bool IsEmptySelection { get; }
        SelectionSource SelectionSource { get; }
        IEnumerable Items { get; }
        GroupDescription Description { get; }
        SortDescription? SortDescription { get; }
        event EventHandler SelectionChanged;
    }
}

namespace Elnolin.Sdk.Interfaces
{
    public interface IDragSource
    {
        IList Items { get; }
    }

    public interface IDropTargetExtension
    {
        int CanDrop(DragEventArgs e, int insertionIndex);
        bool CanDropToTargetItem(DragEventArgs e, object targetItem, int data);
        void Drop(DragEventArgs e, int insertionIndex, object targetItem);
    }

    public interface IBrowsingViewModel
    {
        bool CanZoom { get; }
        bool IsZoomVisible { get; }
        bool CanChangeMediaItemDisplayMode { get; }
        bool IsMediaItemDisplayModesSelectorVisible { get; }
        MediaItemDisplayMode MediaItemDisplayMode { get; set; }
    }

    /// <summary>A view that offers UI to inject at the host's extension points.</summary>
    public interface IBrowsingExtension
    {
        IEnumerable<string> Positions { get; }
    }

    /// <summary>A view whose selected items the host's item info panel shows.</summary>
    public interface IItemInfoSupportingViewModel
    {
        bool IsItemInfoEnabled { get; }
        bool IsItemInfoVisible { get; set; }
    }

    /// <summary>A view that shows the host's header bar controls.</summary>
    public interface IHeaderBarControlsSupported
    {
    }
}
