using System;
using System.Collections.Generic;
using System.Linq;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>A person with the faces of it that the view has loaded.</summary>
    public class FacesPersonViewModel : ObservableObject
    {
        private readonly List<FaceItemViewModel> faces = new List<FaceItemViewModel>();
        private string personName;
        private bool isEditingName;

        /// <summary>Raised when the user renames the person.</summary>
        public static event EventHandler<PersonActionEventArgs> PersonChanged;

        public long PersonKey { get; set; }

        public long PersonKeyFaceKey { get; set; }

        /// <summary>Whether the faces of offline files are left out of the counts.</summary>
        public bool HideOfflineFiles { get; set; }

        /// <summary>Whether the person's faces are filtered by the view's face filter.</summary>
        public bool IsFilterPerson { get; set; }

        public string PersonName
        {
            get { return personName; }
            set
            {
                if (personName != value)
                {
                    personName = value;
                    // DisplayPersonName and PersonKind are both derived from PersonName, so all
                    // three are reported.
                    ReportPropertyChanged("PersonName", "DisplayPersonName", "PersonKind");
                }
            }
        }

        /// <summary>The name shown; the name the user types in its place renames the person.</summary>
        public string DisplayPersonName
        {
            get { return string.IsNullOrEmpty(PersonName) ? Strings.IDS_PLUGIN_FACES_SHOW_UNNAMED_PERSON : PersonName; }
            set
            {
                // Comparing against the shown text keeps the unnamed placeholder from being taken
                // as a new name.
                if (value != DisplayPersonName)
                {
                    RenamePersonName(value);
                }
            }
        }

        public FacePersonGroupingKind PersonKind
        {
            get { return string.IsNullOrEmpty(PersonName) ? FacePersonGroupingKind.UnnamedPerson : FacePersonGroupingKind.NamedPerson; }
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

        public int FaceCount
        {
            // The counts are computed on each read, so callers must call ReportFaceChanged after
            // changing faces for bindings to read them again.
            get { return CountedFaces.Count(); }
        }

        public int ConfirmedFaceCount
        {
            get { return CountedFaces.Count(face => face.IsConfirmed); }
        }

        public int SuggestedFaceCount
        {
            get { return CountedFaces.Count(face => face.IsSuggested); }
        }

        private IEnumerable<FaceItemViewModel> CountedFaces
        {
            // When HideOfflineFiles is false, every face counts. When it is true, only faces whose
            // file is online count.
            get { return faces.Where(face => !HideOfflineFiles || !face.IsFileOffline); }
        }

        public void AddFace(FaceItemViewModel face)
        {
            // Duplicates, as FaceItemViewModel equality defines them, are ignored.
            if (!faces.Contains(face))
            {
                faces.Add(face);
            }
        }

        public void AddFaces(IEnumerable<FaceItemViewModel> newFaces)
        {
            foreach (var face in newFaces)
            {
                AddFace(face);
            }
        }

        public void RemoveFace(FaceItemViewModel face)
        {
            faces.Remove(face);
        }

        /// <summary>Takes the face's new data in place of the one loaded before.</summary>
        public void UpdateFace(FaceItemViewModel face)
        {
            // The new item replaces the entry that compares equal to it. A face not in the list is
            // ignored.
            var index = faces.IndexOf(face);
            if (index >= 0)
            {
                faces[index] = face;
            }
        }

        public void ReportFaceChanged()
        {
            ReportPropertyChanged("FaceCount", "ConfirmedFaceCount", "SuggestedFaceCount");
        }

        /// <summary>Takes a name the person got elsewhere.</summary>
        public void SetPersonName(string name)
        {
            // Unlike RenamePersonName, this raises no PersonChanged.
            PersonName = name;
        }

        /// <summary>Renames the person as the user asked.</summary>
        public void RenamePersonName(string name)
        {
            var oldPersonName = PersonName;
            // An empty or unchanged name renames nothing and raises no event.
            if (string.IsNullOrEmpty(name) || name == oldPersonName)
            {
                return;
            }

            PersonName = name;
            // The old name travels with the event, because Person already carries the new one.
            PersonChanged?.Invoke(this, new PersonActionEventArgs { Action = PersonAction.Rename, Person = this, OldPersonName = oldPersonName });
        }

        /// <summary>Opens the person's name for editing in the view.</summary>
        public void StartEditPersonName()
        {
            IsEditingName = true;
        }

        /// <summary>
        /// Identity is PersonKey alone. Name and faces do not take part, and GetHashCode matches
        /// this.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as FacesPersonViewModel;
            return other != null && other.PersonKey == PersonKey;
        }

        public override int GetHashCode()
        {
            return PersonKey.GetHashCode();
        }
    }
}
