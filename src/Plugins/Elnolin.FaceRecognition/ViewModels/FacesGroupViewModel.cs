using System;
using System.Collections.Generic;
using System.Linq;
using Elnolin.Sdk.ViewModels;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>A group of persons.</summary>
    public class FacesGroupViewModel : ViewModelBase
    {
        private string groupName;
        private string oldName;
        private bool isEditingName;
        private int facesCount;

        public FacesGroupViewModel()
        {
            GroupKey = -1;
            PersonKeys = new long[0];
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

        /// <summary>The name; set while the name is edited, it renames the group.</summary>
        public string GroupName
        {
            get { return groupName; }
            set
            {
                if (groupName == value)
                {
                    return;
                }

                oldName = groupName;
                groupName = value;
                ReportPropertyChanged("GroupName");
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

        public void SetSelectedItems(IList<IUIMediaItem> items)
        {
            SelectedItems = items;
        }

        public void UpdatePersonCount(long[] personKeys)
        {
            PersonKeys = personKeys;
            ReportPropertyChanged("PersonKeys", "PersonCount");
        }

        /// <summary>Takes back the name the group had before the last rename.</summary>
        public void SetOldName()
        {
            groupName = oldName;
            ReportPropertyChanged("GroupName");
        }

        /// <summary>Keeps the group's sorting mode in the library.</summary>
        public void SaveCurrentSortingMode()
        {
            var groupKey = GroupKey;
            var sortingMode = SortingMode;
            MediaLibraries.LocalLibrary.BeginInvoke(mediaLibrary =>
            {
                var group = FaceGroup.GetFaceGroup(mediaLibrary.Entities, groupKey);
                if (group != null && group.FaceGroupSortingMode != sortingMode)
                {
                    group.FaceGroupSortingMode = sortingMode;
                    mediaLibrary.Save();
                }
            });
        }
    }
}
