/*
 * Event data for the faces view models: a person action with its person, a group action with its
 * group, and a face item about to be removed.
 */
using System;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public class PersonActionEventArgs : EventArgs
    {
        public PersonAction Action { get; set; }

        public FacesPersonViewModel Person { get; set; }

        /// <summary>
        /// RenamePersonName sets this to the name the person had before the rename, which may be
        /// null or empty.
        /// </summary>
        public string OldPersonName { get; set; }
    }

    public class FacesGroupEventArgs : EventArgs
    {
        public FacesGroupEventArgs(FacesGroupViewModel groupItem, FacesGroupAction groupAction)
        {
            GroupItem = groupItem;
            GroupAction = groupAction;
        }

        public FacesGroupViewModel GroupItem { get; private set; }

        public FacesGroupAction GroupAction { get; private set; }
    }

    public class DetailCollectionItemRemovingEventArgs : EventArgs
    {
        public FaceItemViewModel RemovingItem { get; set; }
    }
}
