namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Elnolin.Plugins.FaceRecognition.Helpers;
    using Nero.Framework.MediaLibrary;
    using Nero.Framework.SmmContracts.MediaLibrary;

    /// <summary>
    /// The queries that read the faces the view shows from the library.
    /// </summary>
    public partial class FacesBrowsingViewModelBase
    {
        /// <summary>
        /// Every face of a person, named or not, in a photo that is not in the recycle bin.
        /// </summary>
        protected static IQueryable<FaceItemViewModel> BaseQuery(Entities entities)
        {
            // These are inner joins, so a face whose file row or person row is absent never
            // appears. A file is kept when its Removed flag bit is clear, and a null state counts
            // as no flags set.
            return from face in entities.Face
                   where IsPersonFace(face)
                   join file in entities.File on face.FKFile equals file.PKFile
                   where ((file.StateInternal ?? 0) & (int)FileState.Removed) == 0
                   join person in entities.Person on face.FKPerson equals person.PKPerson
                   select new FaceItemViewModel(file)
                   {
                       FaceKey = face.PKFace,
                       FaceKindAsNumber = face.StateInternal,
                       MatchedFaceKey = face.FKMatchingFace,
                       MatchingScore = face.MatchingScore,
                       FaceGuid = face.Guid,
                       FaceLocation = face.Location,
                       PersonKey = person.PKPerson,
                       PersonName = person.PersonName,
                       PersonKeyFace = person.FKKeyFace,
                       PersonKindAsNumber = (int)(string.IsNullOrEmpty(person.PersonName) ? FacePersonGroupingKind.UnnamedPerson : FacePersonGroupingKind.NamedPerson),
                       FolderKey = file.FKFolder
                   };
        }

        /// <summary>
        /// Whether the face shows a person: it has one, unnamed, suggested or confirmed.
        /// </summary>
        internal static bool IsPersonFace(Face face)
        {
            // A person key of zero or below means no person. Faces in any other state are left out
            // of every query built on BaseQuery.
            return face.FKPerson > 0 &&
                   (face.StateInternal == (int)FaceState.Unmatched || face.StateInternal == (int)FaceState.ConflictResolved ||
                    face.StateInternal == (int)FaceState.ConflictedResolved || face.StateInternal == (int)FaceState.Confirmed);
        }

        /// <summary>
        /// The faces of the given persons.
        /// </summary>
        protected static IQueryable<FaceItemViewModel> DetailFacesQuery(Entities entities, IEnumerable<long> personKeys)
        {
            // The keys are copied into a list once, so the query tests membership against a fixed
            // set. An empty set yields no faces.
            var keys = personKeys.ToList();
            return BaseQuery(entities).Where(item => keys.Contains(item.PersonKey));
        }

        /// <summary>
        /// The faces of one person.
        /// </summary>
        protected static IQueryable<FaceItemViewModel> OnePersonQuery(Entities entities, Person person)
        {
            return DetailFacesQuery(entities, new[] { person.PKPerson });
        }

        /// <summary>
        /// The confirmed faces of the persons of a group.
        /// </summary>
        protected IQueryable<FaceItemViewModel> GroupFacesQuery(Entities entities, long groupKey)
        {
            // ToList runs the group lookup now and passes a fixed key list on.
            var personKeys = GetGroupPersons(entities, groupKey).ToList();
            return DetailFacesQuery(entities, personKeys).Where(item => item.FaceKind == FaceState.Confirmed);
        }

        /// <summary>
        /// The given faces, those of offline files left out where asked, and only those the filter mode keeps.
        /// </summary>
        protected static IQueryable<FaceItemViewModel> FacesQuery(Entities entities, bool hideOfflineFiles, IEnumerable<long> faceKeys, FaceItemFilterMode filterMode = FaceItemFilterMode.All)
        {
            var keys = faceKeys.ToList();
            // Each later condition passes everything when its switch is off. With hideOfflineFiles
            // false and filterMode All, only the key test remains.
            return BaseQuery(entities)
                .Where(item => keys.Contains(item.FaceKey))
                .Where(item => !hideOfflineFiles || !item.IsFileOffline)
                .Where(item => filterMode != FaceItemFilterMode.Confirmed || item.IsConfirmed)
                .Where(item => filterMode != FaceItemFilterMode.Suggested || item.IsSuggested);
        }

        /// <summary>
        /// The keys of the persons of a group.
        /// </summary>
        protected IEnumerable<long> GetGroupPersons(Entities entities, long groupKey)
        {
            return entities.FaceGroupPerson.Where(item => item.FKGroup == groupKey).Select(item => item.FKPerson);
        }

        /// <summary>
        /// The keys of the faces a group of these persons shows: their confirmed faces.
        /// </summary>
        protected static IEnumerable<long> GetFaceCount(MediaLibrary mediaLibrary, IEnumerable<long> personKeys)
        {
            // This yields face keys rather than a number; counting is left to the caller.
            return DetailFacesQuery(mediaLibrary.Entities, personKeys).Where(item => item.FaceKind == FaceState.Confirmed).Select(item => item.FaceKey);
        }

        /// <summary>
        /// Runs the action against the library.
        /// </summary>
        protected void HookOperate(Action<MediaLibrary> action)
        {
            // The action is queued on the adapter, and this method returns before it has run.
            LibraryAdapter.BeginInvoke(action);
        }

        /// <summary>
        /// Applies the search to the faces and the persons shown.
        /// </summary>
        protected override void OnSearchQueryChanged()
        {
            // The filter is applied first so that, in the stack view, the person lists below are
            // rebuilt from the refiltered groups.
            InternalUpdateFilter();
            if (IsFaceStackView)
            {
                // the refiltered stacks are new groups: the person lists follow them
                DirectUpdatePersonCollection();
            }

            // Undefined differs from every real mode. This makes UpdatePersonFilter reapply the
            // person filter for the new search text even though the filter mode is unchanged.
            prePersonFilterMode = FacePersonFilterMode.Undefined;
            UpdatePersonFilter();
        }
    }
}
