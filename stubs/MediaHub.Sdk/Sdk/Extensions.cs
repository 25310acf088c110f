// Stand-in for the host SDK's extension points that the plug-in fills: item info inspectors, tag providers,
// view-mode selectors and last views. The host asks them; the stand-in keeps what they report.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows.Media;
using Elnolin.Sdk.ViewModels;
using Nero.Framework.SmmContracts.MediaLibrary;

namespace Elnolin.Sdk.ViewModels
{
    /// <summary>The names of the host's item info panels.</summary>
    public static class MediaInfoFields
    {
        public const string Faces = "Faces";
    }

    public class ItemInfoChangedEventArgs : EventArgs
    {
        public string MediaInfoField { get; set; }
    }

    public class ItemInfoChangedExEventArgs : ItemInfoChangedEventArgs
    {
        public IEnumerable<long> ModifiedItems { get; set; }
    }

    /// <summary>A panel of the host's item info that describes the selected items.</summary>
    public abstract class ItemInfoInspector
    {
        protected ItemInfoInspector()
        {
            ItemsInfo = new ObservableCollection<KeyValuePair<string, string>>();
        }

        public event EventHandler<ItemInfoChangedEventArgs> ItemInfoChanged;

        /// <summary>The lines the panel shows: a label and a value each.</summary>
        public IList<KeyValuePair<string, string>> ItemsInfo { get; private set; }

        public virtual bool IsSpecifiedInspector
        {
            get { return false; }
        }

        public virtual bool IsPreferentialInspector
        {
            get { return false; }
        }

        public virtual bool IsIgnoredInspector
        {
            get { return false; }
        }

        public virtual void Reset()
        {
        }

        /// <summary>Reads what the inspector needs from the current view model before it inspects.</summary>
        public virtual void GetExtraDataFromViewModel()
        {
            Reset();
        }

        public abstract bool Inspect(IEnumerable items);

        public virtual bool Inspect2(IEnumerable<long> fileKeys)
        {
            return false;
        }

        public virtual bool InspectItem(IEnumerable items, Action<object, IList<string>> func)
        {
            return false;
        }

        protected static void AddItemInfo(IList<KeyValuePair<string, string>> itemsInfo, string label, string value)
        {
            itemsInfo.Add(new KeyValuePair<string, string>(label, value));
        }

        protected void ReportItemInfoChanged(ItemInfoChangedEventArgs e)
        {
            ItemInfoChanged?.Invoke(this, e);
        }
    }

    /// <summary>Renames the persons an inspector shows.</summary>
    public interface INameFace
    {
        bool CanRename { get; }
        bool RenamePerson(string name);
    }

    public class PersonItemInfo
    {
        public string PersonName { get; set; }
        public ImageSource Thumbnail { get; set; }
    }

    /// <summary>The faces part of the item info: whether a group is shown, renaming, and persons by name.</summary>
    public interface IFaceInspector
    {
        bool IsFaceGroup { get; }
        INameFace NameFace { get; }
        IEnumerable<PersonItemInfo> PersonItems(string searchName);
    }

    /// <summary>An entry of a view's mode selector that acts when clicked.</summary>
    public interface IClickableViewModeSelector
    {
        string Title { get; }
        object ViewMode { get; }
        object ItemContext { get; }
        bool IsEnabled { get; }
        void HandleSelectorClicked();
    }

    /// <summary>The host's photos and videos view, which hosts the faces view as content.</summary>
    [Elnolin.Sdk.Attributes.ExportViewModel("MainViewMode.ImageVideoLibrary")]
    public class ImageVideoLibraryViewModel : MainViewModelBase
    {
    }

    /// <summary>The host's event of a serial number being activated or inactivated.</summary>
    public class ActivationEventArgs : EventArgs
    {
    }
}

namespace Elnolin.Sdk.Attributes
{
    public interface IMultipleExportItemInfoInspectorMetadata
    {
        MediaKind[] MediaKind { get; }
    }

    /// <summary>Exports an item info inspector for an info panel and the media kinds it describes.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExportItemInfoInspectorAttribute : ExportAttribute
    {
        public ExportItemInfoInspectorAttribute(string infoGroup, params MediaKind[] mediaKind)
            : base(infoGroup, typeof(ItemInfoInspector))
        {
            MediaKind = mediaKind;
        }

        public MediaKind[] MediaKind { get; private set; }
    }
}

namespace Elnolin.Sdk.Composition
{
    public enum TagKind
    {
        Keyword,
        Person,
        Place,
    }

    public enum TagItemsChangedType
    {
        Added,
        Removed,
        Renamed,
        Updated,
    }

    /// <summary>A tag the host lists, with the files it is on.</summary>
    public interface ITagItem
    {
        string Title { get; }
        long EntityKey { get; }
        TagKind Kind { get; }
        int SubKind { get; }
        int Occurrence { get; }
        IEnumerable<long> RelatedFiles { get; }
        IEnumerable<long> RetrieveRelatedFiles(bool isReset);
        bool IsRelatedFilesChanged { get; }
    }

    public class TagItemsChangedEventArgs : EventArgs
    {
        public TagItemsChangedEventArgs(TagItemsChangedType changedType, IEnumerable<ITagItem> items)
        {
            ChangedType = changedType;
            Items = new List<ITagItem>(items);
        }

        public TagItemsChangedType ChangedType { get; private set; }

        public IList<ITagItem> Items { get; private set; }
    }

    /// <summary>A source of tags for the host's tag list.</summary>
    public interface ITagItemsProvider
    {
        IList Items { get; }
        event EventHandler<TagItemsChangedEventArgs> ItemsChanged;
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExportTagItemsProviderAttribute : ExportAttribute
    {
        public ExportTagItemsProviderAttribute()
            : base(typeof(ITagItemsProvider))
        {
        }
    }

    /// <summary>Exports an entry of the mode selector of a view, at an order.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExportViewModeSelectorAttribute : ExportAttribute
    {
        public ExportViewModeSelectorAttribute(string viewMode, double order)
            : base(viewMode, typeof(IClickableViewModeSelector))
        {
            ViewMode = viewMode;
            Order = order;
        }

        public string ViewMode { get; private set; }

        public double Order { get; private set; }
    }
}
