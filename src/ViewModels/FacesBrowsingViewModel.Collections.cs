using System.Collections.Generic;
using System.Linq;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Resources;
using Nero.Framework.MediaLibrary;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>How the faces overview shows the persons.</summary>
    public enum FaceThumbnailShowMode
    {
        [LocalizableDescription("IDS_PLUGIN_FACES_STACKVIEW")]
        StackView,

        [LocalizableDescription("IDS_PLUGIN_FACES_PERSONVIEW")]
        PersonView,
    }

    public partial class FacesBrowsingViewModel
    {
        private readonly CustomObservableCollection<KeyValuePair<long, long>> faceKeyMappingList = new CustomObservableCollection<KeyValuePair<long, long>>();

        private FaceThumbnailShowMode faceThumbnailShowMode;

        /// <summary>Whether the overview shows person stacks or the persons as a list.</summary>
        public FaceThumbnailShowMode FaceThumbnailShowMode
        {
            get { return faceThumbnailShowMode; }
            set
            {
                faceThumbnailShowMode = value;
                ReportPropertyChanged("FaceThumbnailShowMode");
            }
        }

        /// <summary>The persons of each group, with their face counts, by group key.</summary>
        public IEnumerable<IGrouping<long, GroupPersonItem>> GroupPersonItemCollection
        {
            get
            {
                // Pairs each person item with its group's key and regroups by that key, so groups
                // that share a key merge into one entry. The query is lazy and reads faceGroupList
                // again on every enumeration.
                return faceGroupList.SelectMany(group => group.PersonItems.Select(item => new { group.GroupKey, Item = item }))
                                    .GroupBy(entry => entry.GroupKey, entry => entry.Item);
            }
        }

        /// <summary>The faces of the stack with the keys of their persons.</summary>
        private CustomObservableCollection<KeyValuePair<long, long>> FaceKeyMappingList
        {
            get { return faceKeyMappingList; }
        }

        private IEnumerable<KeyValuePair<long, long>> faceKeyPersonKeyMappingList
        {
            get
            {
                // A null StackCollection gives an empty list. ToList takes a snapshot, so later
                // changes to the stack don't alter a list already handed out.
                return (StackCollection ?? new List<FaceItemViewModel>())
                    .Select(face => new KeyValuePair<long, long>(face.FaceKey, face.PersonKey)).ToList();
            }
        }

        /// <summary>Takes each face's person key from the library.</summary>
        private static void ReplaceFaceKeyPersonMappingFromLibrary(MediaLibrary mediaLibrary, CustomObservableCollection<KeyValuePair<long, long>> mappings)
        {
            // ToList finishes reading the mappings before ReplaceCollection overwrites the same
            // collection.
            var updated = mappings.Select(mapping =>
            {
                var face = Face.GetFace(mediaLibrary.Entities, mapping.Key);
                // -1 marks a face that the library no longer holds. Such a face keeps its entry
                // instead of being dropped.
                return new KeyValuePair<long, long>(mapping.Key, face == null ? -1 : face.FKPerson);
            }).ToList();
            mappings.ReplaceCollection(updated);
        }
    }
}
