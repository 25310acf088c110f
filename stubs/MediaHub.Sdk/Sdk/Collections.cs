// Stand-in for the host SDK's collections, collection views, grouping, sorting and drag-and-drop helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Elnolin.Sdk.ViewModels;
using Nero.MediaLibrary;

namespace Elnolin.Sdk.Helper
{
    /// <summary>A collection of media items that can be filled with one notification.</summary>
    public interface IUIMediaCollection
    {
        void BeginLoadingData();
        void EndLoadingData(bool notifyEachItem);
        void Clear();
        void Add(IUIMediaItem item);
    }

    /// <summary>An observable collection that adds many items with one notification.</summary>
    public class CustomObservableCollection<T> : ObservableCollection<T>, IUIMediaCollection
    {
        private bool isLoading;

        public void BeginLoadingData()
        {
            isLoading = true;
        }

        public void EndLoadingData(bool notifyEachItem)
        {
            isLoading = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void IUIMediaCollection.Add(IUIMediaItem item)
        {
            Add((T)item);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!isLoading)
            {
                base.OnCollectionChanged(e);
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                Items.Remove(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Replaces all the items with the given ones.</summary>
        public void ReplaceCollection(IEnumerable<T> items)
        {
            Items.Clear();
            AddRange(items);
        }

        /// <summary>Tells the views that items changed in a way the collection did not see; a change of several items, or of none, shows them all again.</summary>
        public void ReportCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var isOneItemChange = (e.NewItems == null || e.NewItems.Count == 1) && (e.OldItems == null || e.OldItems.Count == 1);
            OnCollectionChanged(isOneItemChange ? e : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>The items of several collections, one after the other, as one observable collection.</summary>
    public class ObservableCompositeCollection<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        public ObservableCompositeCollection()
        {
            Content = new ObservableCollection<IEnumerable>();
            Content.CollectionChanged += Content_CollectionChanged;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public ObservableCollection<IEnumerable> Content { get; private set; }

        public IEnumerator<T> GetEnumerator()
        {
            return Content.SelectMany(part => part.OfType<T>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void Content_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var part in (e.NewItems ?? new object[0]).OfType<INotifyCollectionChanged>())
            {
                part.CollectionChanged += Part_CollectionChanged;
            }

            foreach (var part in (e.OldItems ?? new object[0]).OfType<INotifyCollectionChanged>())
            {
                part.CollectionChanged -= Part_CollectionChanged;
            }

            Part_CollectionChanged(sender, e);
        }

        private void Part_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>Tells a collection view how to group its items.</summary>
    public class DefaultCustomGroupFactory
    {
        public DefaultCustomGroupFactory(bool isGroupingEnabled, GroupDescription description)
        {
            IsGroupingEnabled = isGroupingEnabled;
            Description = description;
        }

        public bool IsGroupingEnabled { get; private set; }

        public GroupDescription Description { get; private set; }
    }

    /// <summary>Compares items by the sort descriptions, one after the other.</summary>
    public class CustomSort : IComparer
    {
        private readonly SortDescriptionCollection sortDescriptions;

        public CustomSort(SortDescriptionCollection sortDescriptions)
        {
            this.sortDescriptions = sortDescriptions;
        }

        public int Compare(object x, object y)
        {
            foreach (var description in sortDescriptions)
            {
                var result = Comparer.Default.Compare(Value(x, description.PropertyName), Value(y, description.PropertyName));
                if (result != 0)
                {
                    return description.Direction == ListSortDirection.Ascending ? result : -result;
                }
            }

            return 0;
        }

        private static object Value(object item, string propertyName)
        {
            return item == null ? null : item.GetType().GetProperty(propertyName)?.GetValue(item);
        }
    }

    /// <summary>A collection view grouped by the factory's description and sorted by the custom sort.</summary>
    public class CustomCollectionView : ListCollectionView
    {
        public CustomCollectionView(IList list, DefaultCustomGroupFactory groupFactory, CustomSort sort)
            : base(list)
        {
            if (groupFactory.IsGroupingEnabled && groupFactory.Description != null)
            {
                GroupDescriptions.Add(groupFactory.Description);
            }

            CustomSort = sort;
        }
    }

    public enum DateTimeGroupNameFormat
    {
        Day,
        Month,
        Year,
    }

    /// <summary>Groups the items by a property of theirs.</summary>
    public abstract class ItemPropertyGroupDescription : GroupDescription
    {
        protected abstract object GroupOf(LibraryItemViewModel item);

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            var libraryItem = item as LibraryItemViewModel;
            return libraryItem == null ? null : GroupOf(libraryItem);
        }
    }

    /// <summary>Groups the items by the person they show.</summary>
    public class PersonGroupDescription : GroupDescription
    {
        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            return item?.GetType().GetProperty("PersonName")?.GetValue(item);
        }
    }

    public class FolderGroupDescription : ItemPropertyGroupDescription
    {
        protected override object GroupOf(LibraryItemViewModel item)
        {
            return item.RawFolderName;
        }
    }

    public class ItemCreationTimeGroupDescription : ItemPropertyGroupDescription
    {
        public DateTimeGroupNameFormat Format { get; set; }

        protected override object GroupOf(LibraryItemViewModel item)
        {
            switch (Format)
            {
                case DateTimeGroupNameFormat.Year:
                    return item.ItemCreationTime.ToString("yyyy", CultureInfo.CurrentCulture);
                case DateTimeGroupNameFormat.Month:
                    return item.ItemCreationTime.ToString("Y", CultureInfo.CurrentCulture);
                default:
                    return item.ItemCreationTime.ToString("D", CultureInfo.CurrentCulture);
            }
        }
    }

    /// <summary>Groups the items by how long ago they were taken.</summary>
    public class RecentGroupDescription : ItemPropertyGroupDescription
    {
        protected override object GroupOf(LibraryItemViewModel item)
        {
            var age = DateTime.Today - item.ItemCreationTime.Date;
            return age.TotalDays < 1 ? "Today" : age.TotalDays < 7 ? "This week" : age.TotalDays < 31 ? "This month" : "Earlier";
        }
    }

    /// <summary>Puts all the items into one group with the given name.</summary>
    public class ImageVideoGroupDescription : GroupDescription
    {
        private readonly string name;

        public ImageVideoGroupDescription(string name)
        {
            this.name = name;
        }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            return name;
        }
    }

    /// <summary>Builds item sequences for the views.</summary>
    public class SequenceCreator
    {
        /// <summary>The items with each repeat left out, in their order.</summary>
        public IEnumerable<T> CombineDuplicateWithItems<T>(Nero.Framework.MediaLibrary.LibraryAdapter libraryAdapter, IEnumerable<T> items, bool keepOrder)
        {
            return keepOrder ? items.Distinct().ToList() : items.Distinct().OrderBy(item => item).ToList();
        }
    }

    /// <summary>The default sort mode a group of views keeps.</summary>
    public static class SortingHelper
    {
        public static ItemSortMode GetDefaultSortMode(ViewSettingCollection settings, string viewName)
        {
            return settings.GetSortMode(viewName);
        }

        public static void SaveDefaultSortMode(ItemSortMode sortMode, ViewSettingCollection settings, string viewName)
        {
            settings.SetSortMode(viewName, sortMode);
        }
    }

    /// <summary>The data format under which dragged library items travel.</summary>
    public sealed class DragDropHelper
    {
    }

    /// <summary>A quick tag being dragged.</summary>
    public interface IDragSourceTag
    {
        string TagName { get; }
    }

    public static class CommonQuickTags
    {
        /// <summary>Adds the tags to the files of the items.</summary>
        public static void ApplyQuickTagToTargetItem(IEnumerable<IDragSourceTag> tags, IEnumerable<IMediaItem> items)
        {
            var tagNames = tags.Select(tag => tag.TagName).ToList();
            var fileKeys = items.Select(item => item.FileKey).ToList();
            MediaLibraries.LocalLibrary.BeginInvoke(mediaLibrary =>
            {
                foreach (var file in mediaLibrary.Entities.File.Where(file => fileKeys.Contains(file.PKFile)))
                {
                    var fileTags = (file.TagString ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    file.TagString = string.Join(",", fileTags.Union(tagNames));
                }

                mediaLibrary.Save();
            });
        }
    }

    /// <summary>Shows the host's busy indicator while work runs; each open is closed by its atom.</summary>
    public sealed class BusyDialogHelper
    {
        private static readonly BusyDialogHelper instance = new BusyDialogHelper();
        private readonly HashSet<int> openAtoms = new HashSet<int>();
        private int nextAtom;

        public static BusyDialogHelper Instance
        {
            get { return instance; }
        }

        public bool IsBusy
        {
            get { return openAtoms.Count > 0; }
        }

        public int LazyOpen()
        {
            openAtoms.Add(++nextAtom);
            return nextAtom;
        }

        public void LazyClose(int atom)
        {
            openAtoms.Remove(atom);
        }
    }
}
