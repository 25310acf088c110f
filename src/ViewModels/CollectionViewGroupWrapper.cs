/*
 * Wraps a collection view group of faces as one person stack. The person's data comes from the
 * group's first face item. A selection flag and a scroll request are added, and both reach the
 * view as property changes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>A person stack: the group of one person's faces in the stack view.</summary>
    public class CollectionViewGroupWrapper : ObservableObject
    {
        private bool isSelected;

        public CollectionViewGroupWrapper(CollectionViewGroup group)
        {
            Group = group;
        }

        public CollectionViewGroup Group { get; private set; }

        public object Name
        {
            get { return Group.Name; }
        }

        public ReadOnlyObservableCollection<object> Items
        {
            get { return Group.Items; }
        }

        public int ItemCount
        {
            get { return Group.ItemCount; }
        }

        /// <summary>
        /// An empty group, or one without face items, gives a null person, key -1 and an empty
        /// name.
        /// </summary>
        public FacesPersonViewModel Person
        {
            get { return FirstFace == null ? null : FirstFace.Person; }
        }

        public long PersonKey
        {
            get { return FirstFace == null ? -1 : FirstFace.PersonKey; }
        }

        public string PersonName
        {
            get { return FirstFace == null ? string.Empty : FirstFace.PersonName; }
        }

        public FacePersonGroupingKind GroupingKind
        {
            // A stack whose first face has no person name counts as unnamed.
            get { return string.IsNullOrEmpty(PersonName) ? FacePersonGroupingKind.UnnamedPerson : FacePersonGroupingKind.NamedPerson; }
        }

        /// <summary>The person's key face, or FaceItemViewModel.Empty when the stack does not hold it.</summary>
        public FaceItemViewModel KeyItem
        {
            get
            {
                var person = Person;
                // Without a person the predicate never matches, so the result is Empty rather than
                // the group's first face.
                return Items.OfType<FaceItemViewModel>().FirstOrDefault(face => person != null && face.FaceKey == person.PersonKeyFaceKey)
                       ?? FaceItemViewModel.Empty;
            }
        }

        public int FaceCount
        {
            // The person's own face count is used when there is a person, and it can differ from
            // the number of items the group holds.
            get { return Person == null ? ItemCount : Person.FaceCount; }
        }

        public bool IsMarked
        {
            get { return Items.OfType<FaceItemViewModel>().Any(face => face.IsMarked); }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                // The change is raised on every set, even when the value does not change.
                ReportPropertyChanged("IsSelected");
            }
        }

        /// <summary>Asks the view to scroll the stack into sight.</summary>
        public void BringIntoView()
        {
            // Raises a change under a name that is no property; the view takes that change as the
            // request.
            ReportPropertyChanged("BringIntoView");
        }

        private FaceItemViewModel FirstFace
        {
            get { return Items.OfType<FaceItemViewModel>().FirstOrDefault(); }
        }
    }
}
