using System;
using System.Collections.Generic;
using System.Linq;
using Elnolin.Sdk.ViewModels;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>A person group as the sidebar lists it, with the key faces of its persons as previews.</summary>
    public class FacesGroupCategory : ObservableObject, IDisposable
    {
        private bool isSelected;

        public FacesGroupCategory(string name, FacesGroupViewModel group)
        {
            Name = name;
            Group = group;
            // Starts empty so the view has a list to bind to before the asynchronous library query
            // below fills it.
            FacePreviews = new long[0];
            UpdateFacePreviews();
        }

        public string Name { get; private set; }

        public FacesGroupViewModel Group { get; private set; }

        public long GroupKey
        {
            get { return Group.GroupKey; }
        }

        /// <summary>What the view shows when the category is opened: the group.</summary>
        public object ItemContext
        {
            get { return Group; }
        }

        public IEnumerable<FacesGroupViewModel> FacesGroupCollection
        {
            get { return new[] { Group }; }
        }

        /// <summary>The keys of the key faces of the group's persons.</summary>
        public IList<long> FacePreviews { get; private set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                ReportPropertyChanged("IsSelected");
            }
        }

        public void UpdateFacePreviews()
        {
            // The keys are read before queuing. UpdatePersonCount replaces the array rather than
            // changing it, so the query uses the persons as they were at this call.
            var personKeys = Group.PersonKeys;
            MediaLibraries.LocalLibrary.BeginInvoke(mediaLibrary =>
            {
                // The list is replaced as a whole and then reported. Keys with no person record
                // are dropped, and the order follows the library, not PersonKeys.
                FacePreviews = mediaLibrary.Entities.Person.Where(person => personKeys.Contains(person.PKPerson))
                    .Select(person => person.FKKeyFace).ToList();
                ReportPropertyChanged("FacePreviews");
            });
        }

        public void Dispose()
        {
            FacePreviews = new long[0];
        }
    }

    /// <summary>A named person as the menus that move faces to a person list it.</summary>
    public class FacesPersonItem : IDisposable
    {
        private FacesPersonViewModel person;

        public FacesPersonItem(FacesPersonViewModel person)
        {
            this.person = person;
        }

        public long PersonKey
        {
            // -1 and an empty name stand in once Dispose has cleared the person.
            get { return person == null ? -1 : person.PersonKey; }
        }

        public string PersonName
        {
            get { return person == null ? string.Empty : person.PersonName; }
        }

        public void Dispose()
        {
            person = null;
        }
    }
}
