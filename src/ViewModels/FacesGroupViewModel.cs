using System;
using System.Collections.Generic;
using System.Linq;
using Elnolin.Sdk.ViewModels;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>A group of persons.</summary>
    public class FacesGroupViewModel : ObservableObject
    {
        private string groupName;
        private string oldName;
        private bool isEditingName;
        private int facesCount;

        public FacesGroupViewModel()
        {
            // -1 means no group yet; PersonKey -1 means no person's stack is shown in detail.
            GroupKey = -1;
            PersonKey = -1;
            PersonKeys = new long[0];
            PersonItems = new List<GroupPersonItem>();
            GroupingMode = FaceItemGroupingMode.Person;
        }

        public FacesGroupViewModel(long groupKey, string groupName, FaceGroupSortingMode sortingMode)
            : this()
        {
            GroupKey = groupKey;
            this.groupName = groupName;
            SortingMode = sortingMode;
        }

        /// <summary>Raised when the user renames the group.</summary>
        public static event EventHandler<FacesGroupEventArgs> GroupChanged;

        public long GroupKey { get; set; }

        public FaceGroupSortingMode SortingMode { get; set; }

        public FaceItemGroupingMode GroupingMode { get; set; }

        public long[] PersonKeys { get; private set; }

        public IList<IUIMediaItem> SelectedItems { get; private set; }

        /// <summary>The group's persons with their face counts.</summary>
        public IList<GroupPersonItem> PersonItems { get; private set; }

        /// <summary>The group itself, as the commands that look into its persons read it.</summary>
        public FacesGroupViewModel FaceGroup
        {
            get { return this; }
        }

        /// <summary>The person whose stack the group shows in detail; -1 where it shows none.</summary>
        public long PersonKey { get; set; }

        /// <summary>Whether the group shows one person's stack in detail.</summary>
        public bool IsDetailView { get; set; }

        /// <summary>The stacks the group shows, one a person.</summary>
        public System.Windows.Data.CollectionView StackCollection { get; set; }

        /// <summary>The name; set while the name is edited, it renames the group.</summary>
        public string GroupName
        {
            get { return groupName; }
            set
            {
                // An unchanged name returns here, so no event fires, oldName keeps its value and
                // editing mode stays on.
                if (groupName == value)
                {
                    return;
                }

                // oldName is kept on every change, edited or not, so SetOldName always goes back
                // one step.
                oldName = groupName;
                groupName = value;
                ReportPropertyChanged("GroupName");
                // Only a change made while editing raises GroupChanged; other sets just notify.
                // Editing is switched off first, so a handler that sets GroupName again does not
                // raise a second event.
                if (IsEditingName)
                {
                    IsEditingName = false;
                    GroupChanged?.Invoke(this, new FacesGroupEventArgs(this, FacesGroupAction.Rename));
                }
            }
        }

        public bool IsEditingName
        {
            get { return isEditingName; }
            set
            {
                isEditingName = value;
                ReportPropertyChanged("IsEditingName");
            }
        }

        public int FacesCount
        {
            get { return facesCount; }
            set
            {
                facesCount = value;
                ReportPropertyChanged("FacesCount");
            }
        }

        public int PersonCount
        {
            get { return PersonKeys.Length; }
        }

        public void SetSelectedItems(IEnumerable<IUIMediaItem> items)
        {
            // A copy is kept, so later changes to the source do not reach SelectedItems; null
            // stays null.
            SelectedItems = items == null ? null : items.ToList();
        }

        public void UpdatePersonCount(long[] personKeys)
        {
            PersonKeys = personKeys;
            // Existing items are reused by key so their counts survive; new keys get zero counts
            // and dropped keys lose their items. E.g. items for 1 and 2 with keys {2, 3} give
            // [existing 2, new 3].
            PersonItems = personKeys.Select(key => PersonItems.FirstOrDefault(item => item.PersonKey == key) ?? new GroupPersonItem(key)).ToList();
            ReportPropertyChanged("PersonKeys", "PersonCount");
        }

        /// <summary>Takes back the name the group had before the last rename.</summary>
        public void SetOldName()
        {
            // The field is set directly, so GroupChanged is not raised. A second call gives the
            // same name, because oldName is not moved.
            groupName = oldName;
            ReportPropertyChanged("GroupName");
        }

        /// <summary>Keeps the group's sorting mode in the library.</summary>
        public void SaveCurrentSortingMode()
        {
            // Copied before queuing so the library thread writes the values from the time of the
            // call.
            var groupKey = GroupKey;
            var sortingMode = SortingMode;
            MediaLibraries.LocalLibrary.BeginInvoke(mediaLibrary =>
            {
                var group = Nero.Framework.MediaLibrary.FaceGroup.GetFaceGroup(mediaLibrary.Entities, groupKey);
                // A missing group is ignored, and the library is saved only when the mode actually
                // differs.
                if (group != null && group.FaceGroupSortingMode != sortingMode)
                {
                    group.FaceGroupSortingMode = sortingMode;
                    mediaLibrary.Save();
                }
            });
        }
    }

    /// <summary>A person of a group, with the counts of its faces.</summary>
    public class GroupPersonItem : ObservableObject
    {
        private int itemCount;
        private int confirmed;
        private int suggested;

        public GroupPersonItem(long personKey)
        {
            PersonKey = personKey;
        }

        public long PersonKey { get; private set; }

        public int ItemCount
        {
            get { return itemCount; }
            set
            {
                itemCount = value;
                ReportPropertyChanged("ItemCount");
            }
        }

        public int Confirmed
        {
            get { return confirmed; }
            set
            {
                confirmed = value;
                ReportPropertyChanged("Confirmed");
            }
        }

        public int Suggested
        {
            get { return suggested; }
            set
            {
                suggested = value;
                ReportPropertyChanged("Suggested");
            }
        }
    }

    /// <summary>One person's faces as a group shows them in a stack.</summary>
    public class StackItem
    {
        public StackItem(System.Collections.IEnumerable collection)
        {
            Collection = collection;
        }

        public System.Collections.IEnumerable Collection { get; private set; }
    }
}
