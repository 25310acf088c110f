/*
 * Supplies person tags, each tracking the picture files where that person's confirmed faces
 * appear, and keeps them current as faces, persons and files change. The Items getter loads
 * persons once on the local library's dispatcher through LoadPersons. LoadPersons builds the
 * person dictionary, fills each person's face-to-file map in chunks through UpdatePersonFaceKeys,
 * records which picture files are already removed, and only then subscribes to the three change
 * events. The handlers share the persons dictionary and the removed-file set, adjust the affected
 * items, and raise ItemsChanged with the kind of change.
 */
using Nero.Framework.MediaLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.Composition;
using Nero.MediaLibrary;
using Nero.Library.Helper;
using MediaKind = Nero.Framework.SmmContracts.MediaLibrary.MediaKind;
using FileState = Nero.Framework.SmmContracts.MediaLibrary.FileState;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>
    /// Represents a person tag items provider.
    /// </summary>
    [ExportTagItemsProvider]
    public class PersonTagItemsProvider : ITagItemsProvider
    {
        #region Nested Types

        /// <summary>
        /// Represents a tag item.
        /// </summary>
        private class PersonTagItem : ITagItem
        {
            #region Static Fields

            /// <summary>
            /// Shared sentinel that every item without data points to. RemoveRelatedFiles and
            /// AppendRelatedFiles test for it by reference, and AppendRelatedFiles swaps it for a
            /// private dictionary before adding, so this instance itself stays empty.
            /// </summary>
            private static readonly Dictionary<long, long> empty = new Dictionary<long, long>();

            #endregion

            #region Instance Fields

            /// <summary>
            /// Mirrors relatedFileKeys.Count and is refreshed whenever the map is replaced or
            /// edited, so it counts faces rather than distinct files.
            /// </summary>
            private int  occurrence = 0;
            /// <summary>
            /// Set when the map is reset, or when a remove or append actually changes it;
            /// RetrieveRelatedFiles clears it.
            /// </summary>
            private bool isRelatedFilesChanged;

            #endregion

            /// <summary>
            /// Maps face key to file key. Example: faces 10 and 11 of this person on file 5 give
            /// {10:5, 11:5}, so Occurrence is 2 while RelatedFiles yields only [5].
            /// </summary>
            Dictionary<long, long> relatedFileKeys = empty;

            #region Interface Implementations

            #region ITagItem

            /// <summary>
            /// Gets the title.
            /// </summary>
            public string Title
            { get; set; }

            /// <summary>
            /// Gets the entity key.
            /// </summary>
            /// <value>
            /// The entity key.
            /// </value>
            public long EntityKey
            { get; set; }

            /// <summary>
            /// Gets the kind.
            /// </summary>
            public TagKind Kind
            { get { return TagKind.Person; } }

            /// <summary>
            /// Gets the sub kind.
            /// </summary>
            public int SubKind
            { get { return 0; } }

            /// <summary>
            /// Gets the occurrence.
            /// </summary>
            public int Occurrence
            {
                get { return this.occurrence; }
            }

            /// <summary>
            /// Gets the related file keys.
            /// </summary>
            public IEnumerable<long> RelatedFiles
            { get { return this.relatedFileKeys.Values.Distinct().ToList(); } }

            /// <summary>
            /// With isReset the map is rebuilt by LoadRelatedFiles on the library dispatcher and
            /// this call blocks on that operation; either way the changed flag is cleared and the
            /// distinct file keys of the current map are returned as a new list.
            /// </summary>
            public IEnumerable<long> RetrieveRelatedFiles(bool isReset)
            {
                if (isReset)
                    SimpleTaskThreadPool.WaitDispatchOperationOrAppClosing(MediaLibraries.LocalLibrary.BeginInvoke(this.LoadRelatedFiles));
                this.isRelatedFilesChanged = false;
                return this.relatedFileKeys.Values.Distinct().ToList();
            }

            public bool IsRelatedFilesChanged
            { get { return this.isRelatedFilesChanged; } }

            #endregion

            #endregion

            /// <summary>
            /// Replaces the whole map; UpdatePersonFaceKeys passes one person's grouped face/file
            /// pairs. Null falls back to the shared sentinel, and a duplicate face key in the input
            /// makes ToDictionary throw.
            /// </summary>
            internal void ResetRelatedFiles(IEnumerable<KeyValuePair<long, long>> faceWithfileKeys)
            {
                if (faceWithfileKeys == null)
                    this.relatedFileKeys = empty;
                else
                    this.relatedFileKeys = faceWithfileKeys.ToDictionary(item => item.Key, item => item.Value);
                this.occurrence = this.relatedFileKeys.Count;
                this.isRelatedFilesChanged = true;
            }

            /// <summary>
            /// Rebuilds the map straight from the library: confirmed faces of this person paired
            /// with files whose Removed flag is clear, ordered by file key. Unlike
            /// UpdatePersonFaceKeys it checks file state directly rather than the provider's
            /// removed-file set.
            /// </summary>
            private void LoadRelatedFiles(MediaLibrary mediaLibrary)
            {
                var faces = mediaLibrary.Entities.Face
                    .Where(face => face.FKPerson == EntityKey).Where(face => face.StateInternal == (int)FaceState.Confirmed);

                // Pairs each face with every file and keeps only pairs whose keys match, which
                // acts as an inner join that drops faces on removed files.
                var faceKeys = faces
                    .Where(face => face.FKPerson == EntityKey && face.StateInternal == (int)FaceState.Confirmed)
                    .Where(face => face.StateInternal == (int)FaceState.Confirmed)
                    .SelectMany(face => mediaLibrary.Entities.File, (face, file) => new { face = face, file = file })
                    .Where(item => item.file.PKFile == item.face.FKFile && (item.file.StateInternal & (int)FileState.Removed) == 0)
                    .OrderBy(item => item.file.PKFile);

                // Occurrence is reset here but the changed flag is not, since RetrieveRelatedFiles
                // clears it right after this runs.
                this.relatedFileKeys = faceKeys.Select(item => new { FaceKey = item.face.PKFace, FileKey = item.face.FKFile }).ToDictionary(item => item.FaceKey, item => item.FileKey);
                this.occurrence = this.relatedFileKeys.Count;
            }

            /// <summary>
            /// Removes entries by face key and reports whether anything went. Callers use the
            /// result to collect changed persons. Example: map {10:5, 11:5, 12:7} with keys [11,
            /// 99] becomes {10:5, 12:7}, Occurrence 2, returns true. Null input throws.
            /// </summary>
            internal bool RemoveRelatedFiles(IEnumerable<long> faceKeys)
            {
                if (faceKeys == null)
                    throw new ArgumentNullException("faceKeys");
                // The shared sentinel has nothing to remove, so the call returns early without
                // touching it.
                if (this.relatedFileKeys == empty)
                    return false;
                bool isChanged = false;
                foreach (var faceKey in faceKeys)
                {
                    if (this.relatedFileKeys.Remove(faceKey))
                    {
                        isRelatedFilesChanged = true;
                        isChanged = true;
                    }
                }
                if (isChanged)
                    this.occurrence = this.relatedFileKeys.Count;
                return isChanged;
            }

            /// <summary>
            /// Adds pairs whose face key is not present yet; an existing face key keeps its old
            /// file value. Example: map {10:5} with pairs (10:8), (11:5) becomes {10:5, 11:5} and
            /// returns true. Null input throws.
            /// </summary>
            internal bool AppendRelatedFiles(IEnumerable<KeyValuePair<long, long>> faceWithfileKeys)
            {
                if (faceWithfileKeys == null)
                    throw new ArgumentNullException("faceWithfileKeys");
                // Without this swap the Add below would write into the sentinel shared by every
                // other item.
                if (this.relatedFileKeys == empty)
                    this.relatedFileKeys = new Dictionary<long, long>();
                bool isChanged = false;
                foreach (var faceWithfileKey in faceWithfileKeys)
                {
                    if (!this.relatedFileKeys.ContainsKey(faceWithfileKey.Key))
                    {
                        this.relatedFileKeys.Add(faceWithfileKey.Key, faceWithfileKey.Value);
                        this.isRelatedFilesChanged = true;
                        isChanged = true;
                    }
                }
                if (isChanged)
                    this.occurrence = this.relatedFileKeys.Count;
                return isChanged;
            }
        }

        #endregion

        #region Instance Fields

        /// <summary>
        /// Keys of persons added through PersonChanged that still await a face load on the library
        /// dispatcher; the queued load consumes and replaces the list.
        /// </summary>
        List<long> changedPersonKeys = new List<long>();

        /// <summary>
        /// Stays null until LoadPersons runs, and that null doubles as the "not loaded" flag for
        /// Items and LoadPersons. The handlers dereference it but are subscribed only after it is
        /// assigned.
        /// </summary>
        private Dictionary<long, PersonTagItem> persons;
        /// <summary>
        /// Keys of picture files currently flagged Removed. LoadPersons seeds it,
        /// LocalLibrary_FilesChanged keeps it current, and face handling uses it to skip faces on
        /// those files.
        /// </summary>
        private HashSet<long> allRemovedFileKeys = new HashSet<long>();

        #endregion

        #region Instance Methods

        #region Constructor

        public PersonTagItemsProvider()
        {
        }

        #endregion

        /// <summary>
        /// Runs on the library dispatcher. The null guard makes only the first call load data and
        /// subscribe. It keeps only persons with a key face and a non-empty name.
        /// </summary>
        private void LoadPersons(MediaLibrary mediaLibrary)
        {
            if (this.persons == null)
            {
                this.persons = mediaLibrary.Entities.Person
                    .Where(person => person.FKKeyFace > 0 && !string.IsNullOrEmpty(person.PersonName))
                    .Select(person => new PersonTagItem
                    {
                        EntityKey = person.PKPerson,
                        Title = person.PersonName,
                    })
                    .ToDictionary(item => item.EntityKey);
                if (this.persons != null && this.persons.Any())
                {
                    // Sorted ascending so UpdatePersonFaceKeys can express each chunk as a key
                    // range. This runs before allRemovedFileKeys is seeded below, so for the first
                    // chunk the join on non-removed files is what excludes removed files.
                    var personKeys = this.persons.Where(item => item.Value != null).Select(item => item.Value.EntityKey)
                        .OrderBy(key => key).ToList();
                    UpdatePersonFaceKeys(mediaLibrary, personKeys);
                }

                // Matches the media kind exactly here, whereas LocalLibrary_FilesChanged compares
                // it ignoring case.
                var mediaKindString = MediaKind.Picture.ToString();
                this.allRemovedFileKeys = new HashSet<long>(mediaLibrary.Entities.File
                    .Where(file => file != null && file.MediaKindString == mediaKindString && (file.StateInternal & (int)FileState.Removed) != 0)
                    .Select(item => item.PKFile));

                // Placed inside the null guard, so each handler is attached once, and after
                // persons is set, so the handlers find it.
                FaceOperations.PersonChanged += FaceOperations_PersonChanged;
                FaceOperations.FaceChanged += FaceOperations_FaceChanged;
                MediaLibraries.LocalLibrary.FilesChanged += LocalLibrary_FilesChanged;
            }
        }

        /// <summary>
        /// Handles the FilesChanged event of the LocalLibrary control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MediaLibraryFilesChangedEventArgs"/> instance containing the event data.</param>
        private void LocalLibrary_FilesChanged(object sender, MediaLibraryFilesChangedEventArgs e)
        {
            // Only modified picture files whose StateInternal changed with the removed state
            // toggled are considered; they are split by the current Removed flag into removed and
            // restored keys.
            var mediaKindString = MediaKind.Picture.ToString();
            var mediaLibrary = sender as MediaLibrary;
            var removedFileKeys = e.Modified
                .Where(file => string.Compare(file.MediaKindString, mediaKindString, StringComparison.CurrentCultureIgnoreCase) == 0 && file.ChangedProperties != null 
                               && file.ChangedProperties.Contains("StateInternal") &&  file.IsRemovedChanged)
                .Where(file => (file.StateInternal & (int)FileState.Removed) != 0)
                .Select(item => item.PKFile).Distinct().ToList();


            var restoredFileKeys = e.Modified
                .Where(file => string.Compare(file.MediaKindString, mediaKindString, StringComparison.CurrentCultureIgnoreCase) == 0 && 
                               file.ChangedProperties != null
                               && file.ChangedProperties.Contains("StateInternal") && file.IsRemovedChanged)
                .Where(file => (file.StateInternal & (int)FileState.Removed) == 0)
                .Select(item => item.PKFile).Distinct().ToList();

            // Only restored keys known as removed count as recovered, and only removed keys not
            // yet known count as new, so repeated notifications change nothing. Example: set {5};
            // restoring 5 and removing 8 gives recovered [5], new [8], set {8}.
            var recoveredFileKeys = restoredFileKeys.Where(key => allRemovedFileKeys.Contains(key)).ToList();
            foreach (var recoveredFileKey in recoveredFileKeys)
                allRemovedFileKeys.Remove(recoveredFileKey);                
            var newAllRemovedFileKeys = removedFileKeys.Where(key => !allRemovedFileKeys.Contains(key)).ToList();
            foreach (var newRemovedFileKey in newAllRemovedFileKeys)
                allRemovedFileKeys.Add(newRemovedFileKey);


            // Stops here when the removed-file set did not actually change.
            if (!recoveredFileKeys.Any() && !newAllRemovedFileKeys.Any())
                return;

            var changedPersons = new List<PersonTagItem>();
            if (newAllRemovedFileKeys.Any())
            {
                // Takes every face on the newly removed files, whatever its state or person, and
                // strips those face keys from all persons.
                var removedFaceKeys = mediaLibrary.Entities.Face.Where(face => newAllRemovedFileKeys.Contains(face.FKFile)).Select(face => face.PKFace).ToList();
                foreach(var item in this.persons)
                {
                    if (item.Value.RemoveRelatedFiles(removedFaceKeys))
                        changedPersons.Add(item.Value);
                }
            }
            // Confirmed faces on recovered files are grouped per person as face/file pairs and
            // appended. Persons not in the dictionary, such as unnamed ones, are skipped.
            foreach (var personItem in mediaLibrary.Entities.Face
                .Where(face => recoveredFileKeys.Contains(face.FKFile)).Where(face => face.StateInternal == (int)FaceState.Confirmed)
                .ToList().GroupBy(face => face.FKPerson, face => new KeyValuePair<long, long>(face.PKFace, face.FKFile)))
            {
                PersonTagItem item;
                if (this.persons.TryGetValue(personItem.Key, out item) && item != null)
                {
                    if (item.AppendRelatedFiles(personItem))
                        changedPersons.Add(item);
                }
            }
            // One person can be both stripped and appended in the same event, so Distinct keeps a
            // single entry.
            if (changedPersons.Any())
            {
                this.ReportItemsChanged(new TagItemsChangedEventArgs(TagItemsChangedType.Updated,
                    changedPersons.Distinct().ToList()));
            }
        }

        #region Event Handlers

        /// <summary>
        /// FaceDeleted and FaceReset strip the listed faces from every person. FaceConfirmed and
        /// FaceModified first remove faces, then re-add those still confirmed and not on removed
        /// files, under each face's current FKPerson.
        /// </summary>
        private void FaceOperations_FaceChanged(object sender, FaceDataChangedEventArgs e)
        {
            var faceKeys = e.Faces.Select(face => face.PKFace).Distinct().ToList();
            var changedPersons = new List<PersonTagItem>();
            switch (e.ChangedType)
            {
                case FaceDataChangedType.FaceDeleted:
                case FaceDataChangedType.FaceReset:
                    foreach (var item in this.persons)
                    {
                        if (item.Value.RemoveRelatedFiles(faceKeys))
                            changedPersons.Add(item.Value);
                    }
                    break;
                case FaceDataChangedType.FaceConfirmed:
                case FaceDataChangedType.FaceModified:
                    // Pairs are removed from the person named by each pair's key and re-added
                    // under the face's FKPerson. Example: face 10 on file 5 with pair key 1 and
                    // FKPerson 2 is dropped from person 1 and added as {10:5} to person 2.
                    if (e.PersonChangedFaces != null)
                    {
                        foreach (var personItem in e.PersonChangedFaces.GroupBy(item => item.Key,
                            item => item.Value.PKFace))
                        {
                            PersonTagItem item;
                            if (this.persons.TryGetValue(personItem.Key, out item) && item != null)
                            {
                                if (item.RemoveRelatedFiles(personItem))
                                    changedPersons.Add(item);
                            }
                        }
                        foreach (var personItem in e.PersonChangedFaces.Where(item => item.Value.StateInternal == (int)FaceState.Confirmed)
                            .Where(item => !allRemovedFileKeys.Contains(item.Value.FKFile)).GroupBy(item => item.Value.FKPerson, item => new KeyValuePair<long, long>(item.Value.PKFace, item.Value.FKFile)))
                        {
                            PersonTagItem item;
                            if (this.persons.TryGetValue(personItem.Key, out item) && item != null )
                            {
                                if (item.AppendRelatedFiles(personItem))
                                    changedPersons.Add(item);
                            }
                        }
                    }
                    else
                    {
                        // Without per-person pairs, the faces are stripped from everyone and
                        // re-added by current person, so a modified face that is no longer
                        // confirmed ends up removed.
                        foreach (var item in this.persons)
                        {
                            if (item.Value.RemoveRelatedFiles(faceKeys))
                                changedPersons.Add(item.Value);
                        }
                        foreach (var personItem in e.Faces.Where(face => face.StateInternal == (int)FaceState.Confirmed)
                            .Where(face => !allRemovedFileKeys.Contains(face.FKFile))

                            .GroupBy(face => face.FKPerson, face => new KeyValuePair<long, long>(face.PKFace, face.FKFile)))
                        {
                            PersonTagItem item;
                            if (this.persons.TryGetValue(personItem.Key, out item) && item != null )
                            {
                                if (item.AppendRelatedFiles(personItem))
                                    changedPersons.Add(item);
                            }
                        }
                    }
                    break;
            }
            if (changedPersons.Any())
            {
                this.ReportItemsChanged(new TagItemsChangedEventArgs(TagItemsChangedType.Updated,
                    changedPersons.Distinct().ToList()));
            }
        }

        /// <summary>
        /// A null argument throws, while a missing person or a key of zero or less is ignored. An
        /// unknown named person is added as an empty item, and its faces are loaded later on the
        /// dispatcher. Clearing a person's name removes its tag, matching LoadPersons' skip of
        /// unnamed persons.
        /// </summary>
        private void FaceOperations_PersonChanged(object sender, PersonDataChangedEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");
            if (e.Person == null || e.Person.PKPerson <= 0)
                return;

            var keys = new List<long>();
            TagItemsChangedEventArgs args = null;
            switch (e.ChangedType)
            {
                case FaceDataChangedType.PersonAdded:
                    // The ContainsKey check keeps Add below from throwing on a repeated
                    // notification.
                    if (!string.IsNullOrEmpty(e.Person.PersonName) && !this.persons.ContainsKey(e.Person.PKPerson))
                    {
                        var item = new PersonTagItem
                        {
                            Title = e.Person.PersonName,
                            EntityKey = e.Person.PKPerson,
                        };
                        // A new item starts on the shared empty map, so it is announced with
                        // Occurrence 0; the queued face load raises Updated if faces are found.
                        this.persons.Add(e.Person.PKPerson, item);
                        keys.Add(e.Person.PKPerson);
                        args = new TagItemsChangedEventArgs(TagItemsChangedType.Added, new List<ITagItem>() { item });
                    }                    
                    break;
                case FaceDataChangedType.PersonModified:
                case FaceDataChangedType.PersonMerged:
                case FaceDataChangedType.PersonRenamed:
                    PersonTagItem personItem = null;
                    this.persons.TryGetValue(e.Person.PKPerson, out personItem);
                    if (personItem != null)
                    {
                        if (string.IsNullOrEmpty(e.Person.PersonName))
                        {
                            this.persons.Remove(e.Person.PKPerson);
                            args = new TagItemsChangedEventArgs(TagItemsChangedType.Removed,
                                new List<ITagItem>() { personItem });
                        }
                        else if (personItem.Title != e.Person.PersonName)
                        {
                            personItem.Title = e.Person.PersonName;
                            args = new TagItemsChangedEventArgs(TagItemsChangedType.Renamed,
                                new List<ITagItem>() { personItem });
                        }
                    }
                    else if(!string.IsNullOrEmpty(e.Person.PersonName))
                    {
                        var item = new PersonTagItem
                        {
                            Title = e.Person.PersonName,
                            EntityKey = e.Person.PKPerson,
                        };
                        this.persons.Add(e.Person.PKPerson, item);
                        keys.Add(e.Person.PKPerson);
                        args = new TagItemsChangedEventArgs(TagItemsChangedType.Added, new List<ITagItem>() { item });
                    }
                    break;
                case FaceDataChangedType.PersonDeleted:
                    PersonTagItem personItem2 = null;
                    if (this.persons.TryGetValue(e.Person.PKPerson, out personItem2) && personItem2 != null)
                    {
                        this.persons.Remove(e.Person.PKPerson);
                        args = new TagItemsChangedEventArgs(TagItemsChangedType.Removed,
                            new List<ITagItem>() { personItem2 });
                    }
                    break;
            }
            if (args != null)
                this.ReportItemsChanged(args);
            if(keys.Any())
            {
                // Merges without duplicates. The queued action reads the list when it runs, so the
                // first queued action processes every pending key and resets the list, and later
                // ones find it empty and return early.
                this.changedPersonKeys.AddRange(keys.Except(this.changedPersonKeys).ToList());
                MediaLibraries.LocalLibrary.BeginInvoke(mediaLibrary =>
                {
                    UpdatePersonFaceKeys(mediaLibrary, this.changedPersonKeys.OrderBy(key => key).ToList());
                    this.changedPersonKeys = new List<long>();
                });
            }
        }

        /// <summary>
        /// Expects distinct keys in ascending order and handles the first 200. It loads confirmed
        /// faces whose person key lies in the chunk's range, skipping known removed files and files
        /// flagged Removed. Persons with no matching faces keep their current map.
        /// </summary>
        private void UpdatePersonFaceKeys(MediaLibrary mediaLibrary, IEnumerable<long> personKeys)
        {
            var chunkItems = personKeys.Take(200).ToList();
            if (!chunkItems.Any())
                return;
            var firstKey = chunkItems.First();
            var lastKey = chunkItems.Last();
            // The range alone is exact only when the chunk fills it. Example: [3,4,5] gives 5-3+1
            // = 3, which is contiguous; [3,7,9] gives 7, not 3, so the extra Contains filter is
            // added.
            var isContiguous = lastKey - firstKey + 1 == chunkItems.Count();
            IQueryable<Face> personFaceQueryable = mediaLibrary.Entities.Face
                .Where(face => face.FKPerson >= firstKey && face.FKPerson <= lastKey)
                .Where(face => !allRemovedFileKeys.Contains(face.FKFile))
                .Where(face => face.StateInternal == (int)FaceState.Confirmed)
                .Join(mediaLibrary.Entities.File.Where(file => (file.StateInternal & (int)FileState.Removed) == 0),
                    face => face.FKFile, file => file.PKFile, (face, file) => face);
            if (!isContiguous)
                personFaceQueryable = personFaceQueryable.Where(face => chunkItems.Contains(face.FKPerson));
            var groupedPersonsFaceAndFileKeys = personFaceQueryable.ToList().GroupBy(face => face.FKPerson, face => new KeyValuePair<long, long>(face.PKFace, face.FKFile));
            var changedPersons = new List<PersonTagItem>();
            foreach (var personItem in groupedPersonsFaceAndFileKeys )
            {
                // The indexer throws for a missing key. Here every grouped key lies in the chunk,
                // either because the range is full or because of the Contains filter.
                var personTagItem = this.persons[personItem.Key];
                changedPersons.Add(personTagItem);
                personTagItem.ResetRelatedFiles(personItem);
            }
            // The rest is re-queued on the dispatcher 200 at a time; for example 450 keys run as
            // 200, 200 and 50.
            var nextKeys = personKeys.Skip(200).ToList();
            if (nextKeys.Any())
            {
                MediaLibraries.LocalLibrary.BeginInvoke(library =>
                {
                    UpdatePersonFaceKeys(library, nextKeys);
                });
            }
            if(changedPersons.Any())
                this.ReportItemsChanged(new TagItemsChangedEventArgs(TagItemsChangedType.Updated, changedPersons));

        }
        #endregion

        #endregion

        #region Interface Implementations

        #region ITagItemsProvider

        /// <summary>
        /// Occurs when the category items changed.
        /// </summary>
        public event EventHandler<TagItemsChangedEventArgs> ItemsChanged;

        private void ReportItemsChanged(TagItemsChangedEventArgs e)
        {
            // Copying to a local means an unsubscribe between the null check and the call cannot
            // null the delegate being invoked.
            var handler = this.ItemsChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Gets the tag items.
        /// </summary>
        public IList Items
        {
            get
            {
                // Without the license nothing is loaded or subscribed, and an empty list is
                // returned.
                if (!FaceLicenseHelper.IsFaceRecognitionLicensed)
                    return new List<PersonTagItem>();
                if (this.persons == null)
                {
                    // Blocks until LoadPersons has run on the library dispatcher; if the
                    // application is closing, an empty list is returned instead.
                    SimpleTaskThreadPool.WaitDispatchOperationOrAppClosing(MediaLibraries.LocalLibrary.BeginInvoke(this.LoadPersons));
                    if (SimpleTaskThreadPool.IsApplicationClosing)
                        return new List<PersonTagItem>();
                }
                if (this.persons == null || this.persons.Values == null)
                    return new List<PersonTagItem>();
                // A new list is returned, but its items are the live objects that the handlers
                // keep updating.
                return this.persons.Values.ToList();
            }
        }

        #endregion

        #endregion
    }
}
