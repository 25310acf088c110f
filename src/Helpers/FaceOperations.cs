/*
 * Manages faces, persons and face groups in the local media library, and turns the library's own
 * change notifications into face-level and person-level events. Public operations do their entity
 * work inside callbacks passed to the library adapter's Invoke or BeginInvoke. The adapter is
 * fetched lazily, and on that first fetch this class subscribes to its change events and re-raises
 * them through its static FaceChanged and PersonChanged events. Faces form match chains through
 * FKMatchingFace, where -1 means no match and most queries keep only faces whose FKMatchingFace is
 * below their PKFace. MoveMatchedFacesToPerson and MoveMatchedFacesToUnnamedPerson spread state
 * along those chains, CheckPersonChanges repairs or deletes named persons left without a valid
 * confirmed key face, and CleanFaces runs the purge steps in order at background priority.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Nero;
using Nero.Framework.MediaLibrary;
using Nero.Framework.MediaLibrary.Helper;
using Nero.Framework.SmmBasics.Extensions;
using Nero.Library;
using Nero.Library.Extensions;
using Nero.Library.Helper;
using Elnolin.Plugin.FaceScannerLib;
using Elnolin.Sdk.Properties;
using Nero.Framework.SmmBasics;
using Face = Nero.Framework.MediaLibrary.Face;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
	public static class FaceOperations
    {
        /// <summary>
        /// Public extension constants, written without a leading dot.
        /// </summary>
        public const string FaceImageExtension = "face";

        public const string FaceIdentifyExtension = "fir";

        /// <summary>
        /// Cached adapter; stays null until the LibraryAdapter property is first read.
        /// </summary>
        private static LibraryAdapter libraryAdapter;

        /// <summary>
        /// Lazily binds to the local library and subscribes both change handlers on that first read
        /// only. The static FaceChanged and PersonChanged events of this class therefore fire only
        /// after some operation has touched this property.
        /// </summary>
        private static LibraryAdapter LibraryAdapter
        {
            get
            {
                if (libraryAdapter == null)
                {
                    libraryAdapter = Nero.MediaLibrary.MediaLibraries.LocalLibrary;
                    libraryAdapter.PersonChanged += libraryAdapter_PersonChanged;
                    libraryAdapter.FaceChanged += libraryAdapter_FaceChanged;
                }

                return libraryAdapter;
            }
        }

        /// <summary>
        /// Sorts the modified faces of one library notification into categories and raises one
        /// FaceChanged call per non-empty category, then reports deleted faces. A face moved from
        /// Unmatched to Confirmed lands in both toConfirmed and toMatchedFaces, so it is reported
        /// as FaceConfirmed and again as UnnamedFaceNamed. Faces whose new state is Deleted are
        /// only excluded here, never reported from Modified.
        /// </summary>
        private static void libraryAdapter_FaceChanged(object sender, FaceChangedEventArgs args)
        {
            if (args.Modified.Any())
            {
                // Faces whose current state is Unassigned form their own group, whatever else
                // changed on them.
                var resetFaces = args.Modified.Where(face => face.Entity.State == FaceState.Unassigned);
                // Faces whose FKPerson changed are kept out of every state category, so they can
                // only end up in personChanged.
                var modifiedFaces = args.Modified.Except(resetFaces).Where(face => !face.Modifications.ContainsKey("FKPerson"));
                var toMatchedFaces = modifiedFaces.Where(face =>
                    face.Modifications.ContainsKey("StateInternal") && (FaceState)face.Modifications["StateInternal"].OldValue == FaceState.Unmatched &&
                    (FaceState)face.Modifications["StateInternal"].NewValue == FaceState.Confirmed);
                // toConfirmed takes any transition into Confirmed, so it is a superset of
                // toMatchedFaces.
                var toConfirmed = modifiedFaces.Where(face => face.Modifications.ContainsKey("StateInternal") && (FaceState)face.Modifications["StateInternal"].NewValue == FaceState.Confirmed);
                var toDeleted = modifiedFaces.Where(face => face.Modifications.ContainsKey("StateInternal") && (int)(FaceState)face.Modifications["StateInternal"].NewValue == (int)FaceState.Deleted);
                // Everything not reported above is a person-level modification, including faces
                // whose FKPerson changed and faces whose state moved to anything other than
                // Confirmed or Deleted.
                var personChanged = args.Modified.Except(toConfirmed).Except(resetFaces).Except(toMatchedFaces).Except(toDeleted);

                if (toConfirmed.Any())
                {
                    ReportFaceChanged(FaceDataChangedType.FaceConfirmed, toConfirmed.Select(face => face.Entity));
                }

                if (resetFaces.Any())
                {
                    ReportFaceChanged(FaceDataChangedType.FaceReset, resetFaces.Select(face => face.Entity));
                }

                if (toMatchedFaces.Any())
                {
                    ReportFaceChanged(FaceDataChangedType.UnnamedFaceNamed, toMatchedFaces.Select(face => face.Entity));
                }

                if (personChanged.Any())
                {
                    var modifiedFaceInfos = new List<KeyValuePair<long, Face>>();
                    foreach (var face in personChanged)
                    {
                        Modification value;
                        // When the face changed person, the pair carries the old person key so
                        // listeners can update the person it left; otherwise it carries the
                        // current person key.
                        if (face.Modifications.TryGetValue("FKPerson", out value) && value.NewValue != value.OldValue)
                        {
                            modifiedFaceInfos.Add(new KeyValuePair<long, Face>((long)value.OldValue, face.Entity));
                        }
                        else
                        {
                            modifiedFaceInfos.Add(new KeyValuePair<long, Face>(face.Entity.FKPerson, face.Entity));
                        }
                    }

                    ReportFaceModified(modifiedFaceInfos);
                }
            }

            if (args.Deleted.Any())
            {
                ReportFaceChanged(FaceDataChangedType.FaceDeleted, args.Deleted);
            }
        }

        /// <summary>
        /// Re-raises person additions, modifications and deletions one person at a time through
        /// ReportPersonChanged.
        /// </summary>
        private static void libraryAdapter_PersonChanged(object sender, PersonChangedEventArgs args)
        {
            if (args.Added.Any())
            {
                foreach (var item in args.Added)
                {
                    ReportPersonChanged(FaceDataChangedType.PersonAdded, item);
                }
            }

            if (args.Modified.Any())
            {
                // A change counts as a rename only when PersonName is the sole modified property;
                // a rename combined with any other change is reported as PersonModified.
                var renamedItems = args.Modified.Where(person => person.Modifications.ContainsKey("PersonName") && person.Modifications.Count == 1);
                var modifiedItems = args.Modified.Except(renamedItems);

                foreach (var item in renamedItems)
                {
                    ReportPersonChanged(FaceDataChangedType.PersonRenamed, item.Entity);
                }

                foreach (var item in modifiedItems)
                {
                    ReportPersonChanged(FaceDataChangedType.PersonModified, item.Entity);
                }
            }

            if (args.Deleted.Any())
            {
                foreach (var item in args.Deleted)
                {
                    ReportPersonChanged(FaceDataChangedType.PersonDeleted, item);
                }
            }
        }

		#region Face Group
        /// <summary>
        /// Runs through Invoke and returns the created group, which is assigned inside the
        /// callback; if the callback does not run, null is returned.
        /// </summary>
        public static FaceGroup AddFaceGroup(string groupName)
        {
            FaceGroup result = null;
            LibraryAdapter.Invoke(mediaLibrary =>
            {
                result = FaceGroup.CreateNewFaceGroup(mediaLibrary.Entities, groupName);
                mediaLibrary.Save();
            }, DispatcherPriority.Normal);

            return result;
        }

        public static void RenameFaceGroup(long groupKey, string groupName)
        {
            // Unknown group keys are ignored without error.
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                FaceGroup group = FaceGroup.GetFaceGroup(mediaLibrary.Entities, groupKey);
                if (group != null)
                {
                    group.GroupName = groupName;
                    mediaLibrary.Save();
                }
            });
        }

        public static void DeleteGroup(long groupKey)
        {
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                FaceGroup group = FaceGroup.GetFaceGroup(mediaLibrary.Entities, groupKey);
                if (group != null)
                {
                    mediaLibrary.Entities.DeleteObject(group);
                    mediaLibrary.Save();
                }
            });
        }

        /// <summary>
        /// Adds the group membership only when the same group/person pair is not already stored, so
        /// repeated calls leave one row.
        /// </summary>
        public static void AddFaceGroupPerson(long groupKey, long personKey)
        {
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                if (mediaLibrary.Entities.FaceGroupPerson.Any(item => item.FKGroup == groupKey && item.FKPerson == personKey))
                {
                    return;
                }

                var faceGroupPerson = FaceGroupPerson.CreateFaceGroupPerson(0, groupKey, personKey);
                mediaLibrary.Entities.AddToFaceGroupPerson(faceGroupPerson);
                mediaLibrary.Save();
            });
        }

        public static void RemoveFaceGroupPerson(long groupKey, long personKey)
        {
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                var faceGroupPerson = mediaLibrary.Entities.FaceGroupPerson.Where(item => item.FKGroup == groupKey && item.FKPerson == personKey).FirstOrDefault();
                if (faceGroupPerson != null)
                {
                    mediaLibrary.Entities.DeleteObject(faceGroupPerson);
                    mediaLibrary.Save();
                }
            });
        }
		#endregion

        #region Add person

        /// <summary>
        /// Creates a person with an empty name whose key face is the given face, and saves at once
        /// so the caller can read the new person's PKPerson. Returns null for a null face.
        /// </summary>
        private static Person AddUnnamedPerson(MediaLibrary mediaLibrary, Face face)
        {
            if (face == null)
            {
                return null;
            }

            var addedPerson = Person.CreateNewPerson(mediaLibrary.Entities, string.Empty, face.PKFace);
            mediaLibrary.Save();
            return addedPerson;
        }

        /// <summary>
        /// Finds or creates the person a face should be confirmed to under the given name, names
        /// it, makes the face its key face and confirms the face together with its match chain.
        /// Returns null for an empty name or a missing face. An existing person is reused only when
        /// it is the face's own unnamed group rooted at or confidently linked to this face, or when
        /// this face is that person's single confirmed face; otherwise a new person is created.
        /// </summary>
        private static Person AddNamedPerson(MediaLibrary mediaLibrary, string personName, long keyFaceKey)
        {
            if (string.IsNullOrEmpty(personName))
            {
                return null;
            }

            var keyFace = Face.GetFace(mediaLibrary.Entities, keyFaceKey);
            if (keyFace == null)
            {
                return null;
            }

            Person person = null;
            // Only an unmatched face already in an unnamed group can take over that group;
            // FKPerson -1 means it belongs to no person.
            if (keyFace.State == FaceState.Unmatched && keyFace.FKPerson != -1L)
            {
                var associatedUnnamedPerson = Person.GetPerson(mediaLibrary.Entities, keyFace.FKPerson);

                // Select an unname person
                if (associatedUnnamedPerson.FKKeyFace == keyFace.PKFace)
                {
                    person = associatedUnnamedPerson;
                }
                else if (associatedUnnamedPerson.FKKeyFace == keyFace.FKMatchingFace)
                {
                    // The face matched the group's key face directly, so the group is adopted only
                    // if that match reached MinConfirmedScore.
                    if (keyFace.MatchingScore >= CommonSettings.Instance.MinConfirmedScore)
                    {
                        person = associatedUnnamedPerson;
                    }
                }
                else if (associatedUnnamedPerson.FKKeyFace > 0)
                {
                    // Otherwise the face may sit further along a chain from the key face;
                    // IsUnnamedConfirmedFace walks that chain starting from the key face.
                    var confirmedFaceKeys = new List<long> { associatedUnnamedPerson.FKKeyFace };
                    if (IsUnnamedConfirmedFace(mediaLibrary, confirmedFaceKeys, keyFace))
                    {
                        person = associatedUnnamedPerson;
                    }
                }
            }
            else if (keyFace.State == FaceState.Confirmed)
            {
                // A confirmed face keeps its current person only when it is that person's one
                // confirmed root face, so renaming it does not carry other confirmed faces along.
                if (IsOnlyOneConfirmedFaceOfPerson(mediaLibrary, keyFace.FKPerson))
                {
                    person = Person.GetPerson(mediaLibrary.Entities, keyFace.FKPerson);
                }
            }

            // A new person is saved before use so that its PKPerson exists for MoveFaceToPerson
            // below.
            if (person == null)
            {
                person = Person.CreateNewPerson(mediaLibrary.Entities, personName, keyFaceKey);
                mediaLibrary.Save();
            }
            else if (person.PersonName != personName)
            {
                person.PersonName = personName;
            }

            if (person.FKKeyFace != keyFaceKey)
            {
                person.FKKeyFace = keyFaceKey;
            }

            // Confirming through MoveFaceToPerson also pulls the face's matched chain into the
            // person and then runs CheckPersonChanges over the whole library.
            MoveFaceToPerson(mediaLibrary.Entities, keyFaceKey, person.PKPerson, FaceState.Confirmed);
            mediaLibrary.Save();

            return person;
        }

        /// <summary>
        /// Keys of the person's confirmed faces whose FKMatchingFace is lower than their own key,
        /// which includes faces with no match (-1). The query is lazy and runs when enumerated.
        /// </summary>
        private static IEnumerable<long> ConfirmedFaceOfPerson(MediaLibrary mediaLibrary, long personKey)
        {
            return mediaLibrary.Entities.Face
                    .Where(face => face.FKPerson == personKey)
                    .Where(face => face.FKMatchingFace < face.PKFace)
                    .Where(face => face.StateInternal == (int)FaceState.Confirmed)
                    .Select(face => face.PKFace);
        }

        /// <summary>
        /// Enumerates at most two keys and returns true only for exactly one; no keys returns
        /// false, two or more return false as soon as the second is seen.
        /// </summary>
        private static bool IsOnlyOneConfirmedFaceOfPerson(MediaLibrary mediaLibrary, long personKey)
        {
            int count = 0;
            foreach (var key in ConfirmedFaceOfPerson(mediaLibrary, personKey))
            {
                if (count == 1)
                {
                    return false;
                }
                count++;
            }

            return count == 1;
        }

        /// <summary>
        /// Walks a match chain forward one level per call: starting from a set of face keys, it
        /// finds faces of the matching face's person that matched one of those keys with at least
        /// MinConfirmedScore. For example, key face 10, face 15 matched 10 at a confirmed score,
        /// and face 22 matched 15: the first level yields {15}, 15 equals face 22's FKMatchingFace,
        /// so the result is whether 22's own score reaches MinConfirmedScore.
        /// </summary>
        private static bool IsUnnamedConfirmedFace(MediaLibrary mediaLibrary,
            IEnumerable<long> unnamedConfirmedFaceKeys, Face matchingFace)
        {
            var joinedFaces = from face in mediaLibrary.Entities.Face
                                from f in unnamedConfirmedFaceKeys
                                where face.FKPerson == matchingFace.FKPerson
                                where face.FKMatchingFace < face.PKFace
                                select new
                                {
                                    face = face,
                                    f = f
                                };
            // Every kept face has FKMatchingFace below its PKFace, so each new level holds only
            // keys larger than some key of the level before.
            var filteredItems = joinedFaces.Where(item => item.face.FKMatchingFace == item.f && item.face.MatchingScore >= CommonSettings.Instance.MinConfirmedScore);
            unnamedConfirmedFaceKeys = filteredItems.Select(item => item.face.PKFace).ToList();

            if (!unnamedConfirmedFaceKeys.Any())
            {
                return false;
            }

            // The first key that is either the face itself or the face it matched decides the
            // result; keys are checked in the order the query returns them.
            foreach (var key in unnamedConfirmedFaceKeys)
            {
                if (key == matchingFace.PKFace)
                {
                    return true;
                }

                if (key == matchingFace.FKMatchingFace)
                {
                    return matchingFace.MatchingScore >= CommonSettings.Instance.MinConfirmedScore;
                }
            }

            // No decision at this level, so the walk continues from the newly found faces; it ends
            // when a level comes back empty.
            return IsUnnamedConfirmedFace(mediaLibrary, unnamedConfirmedFaceKeys, matchingFace);
        }
        #endregion

        #region Modify

		/// <summary>
		/// Renames a single person; -1 as the merge key makes RenamePersons look for an existing
		/// person with the same name to merge into.
		/// </summary>
		public static void RenamePerson(long personKey, string personName)
        {
            RenamePersons(new List<long> { personKey }, personName, -1);
        }

        /// <summary>
        /// Gives all listed persons one name and merges them into a single person, deleting the
        /// others. Throws for an empty key list and logs and returns for an empty name, both before
        /// any work is queued. The surviving person is mergedPersonKey when positive; otherwise a
        /// person already carrying the exact name, else the listed person whose name sorts first.
        /// Reports PersonMerged after saving.
        /// </summary>
        public static void RenamePersons(IEnumerable<long> personKeys, string personName, long mergedPersonKey)
        {
            if (personKeys.IsNullOrEmpty())
            {
                throw new ArgumentException("personKeys is empty!!!!");
            }

            if (string.IsNullOrEmpty(personName))
            {
                Trace.TraceError("It is not allowed to rename a person with empty string");
                return;
            }

            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                // Sorting by name makes persons.FirstOrDefault pick the alphabetically first
                // listed person as the fallback survivor.
                var persons = mediaLibrary.Entities.Person.Where(person => personKeys.Contains(person.PKPerson)).OrderBy(person => person.PersonName).ToList();
                IEnumerable<Person> mergedPersons = null;

                // The exact-name lookup covers the whole library, so the survivor can be a person
                // outside personKeys; its own faces are then not part of faceDictionary below.
                var mergedPerson = mergedPersonKey <= 0 ? mediaLibrary.Entities.Person.FirstOrDefault(person => person.PersonName == personName) ?? persons.FirstOrDefault() : Person.GetPerson(mediaLibrary.Entities, mergedPersonKey);

                if (mergedPerson == null)
                {
                    return;
                }

                mergedPersons = persons.Where(person => person.PKPerson != mergedPerson.PKPerson).ToList();
                // Nothing to merge and the name already matches, so no write and no event.
                if (mergedPersons.IsNullOrEmpty() && mergedPerson.PersonName == personName)
                {
                    return;
                }

                if (mergedPerson.PersonName != personName)
                {
                    mergedPerson.PersonName = personName;
                }

                // Faces of all listed persons, keyed by PKFace so a face's matched face can be
                // looked up in the same set.
                var faceDictionary = mediaLibrary.Entities.Face
                                        .Where(face => personKeys.Contains(face.FKPerson))
                                        .Where(face => face.FKMatchingFace < face.PKFace)
                                        .ToDictionary(item => item.PKFace);

                // Ascending key order visits a matched face, which has the lower key, before the
                // faces that matched it, so matchedFace.State below is already updated.
                foreach (var face in faceDictionary.Values.OrderBy(item => item.PKFace))
                {
                    if (face.FKPerson != mergedPerson.PKPerson)
                    {
                        face.FKPerson = mergedPerson.PKPerson;
                    }

                    // A score of zero or less marks a face without a match, which becomes
                    // Confirmed directly under the merged person.
                    if (face.MatchingScore <= 0)
                    {
                        face.State = FaceState.Confirmed;
                    }
                    else if (face.State == FaceState.Unmatched)
                    {
                        Face matchedFace;
                        // An unmatched face is re-rated from its score and its matched face's
                        // state only when that matched face is in the merged set; otherwise it
                        // stays Unmatched.
                        if (faceDictionary.TryGetValue(face.FKMatchingFace, out matchedFace))
                        {
                            face.State = ConvertFaceMatchState(GetFaceMatchState(face.MatchingScore), matchedFace.State);
                        }
                    }
                }

                foreach (var person in mergedPersons)
                {
                    mediaLibrary.Entities.DeleteObject(person);
                }

                mediaLibrary.Save();

                // Raised from inside the callback, after Save, on the thread that runs the
                // adapter's callbacks.
                ReportPersonChanged(FaceDataChangedType.PersonMerged, mergedPerson);
            });
        }

        /// <summary>
        /// Moves all faces of an unnamed person to another person and deletes the unnamed person.
        /// Keys of zero or less, or a missing unnamed person, end the call without changes; a
        /// missing target person leaves both untouched.
        /// </summary>
        public static void MergeUnnamedPersonToPerson(long unnamedPersonKey, long mergeToPersonKey, IEnumerable<long> wouldConfirmedFaces)
        {
            if (unnamedPersonKey <= 0 || mergeToPersonKey <= 0)
            {
                return;
            }

            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                var person = Person.GetPerson(mediaLibrary.Entities, unnamedPersonKey);
                if (person == null)
                {
                    return;
                }

                var mergeToPerson = Person.GetPerson(mediaLibrary.Entities, mergeToPersonKey);
                if (mergeToPerson != null)
                {
                    // The listed faces and the unnamed person's key face become Confirmed; the
                    // rest are re-rated against their matched face.
                    UpdateUnnamedPersonFace(mediaLibrary, person, mergeToPerson.PKPerson, wouldConfirmedFaces);

                    mediaLibrary.Entities.DeleteObject(person);
                    mediaLibrary.Save();
                }
            });
        }

        /// <summary>
        /// Reassigns a person's faces to mergedPersonKey when it is positive and sets each face's
        /// state. Faces are taken in ascending key order, so a matched face is rated before the
        /// faces that matched it. The returned list is the same set of face entities.
        /// </summary>
        private static IEnumerable<Face> UpdateUnnamedPersonFace(MediaLibrary mediaLibrary, Person person, long mergedPersonKey, IEnumerable<long> wouldConfirmedFaces)
        {
            var availableConfirmedFaces = !wouldConfirmedFaces.IsNullOrEmpty();
            // Materialised so the later FirstOrDefault lookups search this in-memory list rather
            // than the database.
            var faces = mediaLibrary.Entities.Face.Where(face => face.FKPerson == person.PKPerson).OrderBy(face => face.PKFace).ToList();
            foreach (var face in faces)
            {
                if (mergedPersonKey > 0)
                {
                    face.FKPerson = mergedPersonKey;
                }

                // The key face and every listed face become Confirmed regardless of their scores.
                if (face.PKFace == person.FKKeyFace || (availableConfirmedFaces && wouldConfirmedFaces.Contains(face.PKFace)))
                {
                    face.State = FaceState.Confirmed;
                }
                else if (face.FKMatchingFace <= 0)
                {
                    Trace.TraceError("UpdateUnnamedPersonFace :  FKMatchingFace should not be invalid in this case");
                }
                else
                {
                    // The matched face has to belong to the same person; if it does not, the face
                    // keeps its state and an error is traced.
                    var matchedFace = faces.FirstOrDefault(item => item.PKFace == face.FKMatchingFace);
                    if (matchedFace != null)
                    {
                        face.State = ConvertFaceMatchState(GetFaceMatchState(face.MatchingScore), matchedFace.State);
                    }
                    else
                    {
                        Trace.TraceError("UpdateUnnamedPersonFace : Wrong case, FKMatchingFace is valid but is not associated with the same person");
                    }
                }
            }

            return faces;
        }

        /// <summary>
        /// Makes a face the key face of a named person. Only the three accepted states are allowed,
        /// checked before anything is queued. Faces in ConflictResolved or ConflictedResolved are
        /// first confirmed into the person, which also moves them to that person.
        /// </summary>
        public static void SetPersonKeyFace(long personKey, long personFaceKey, FaceState faceKind)
        {
            if (faceKind != FaceState.Confirmed && faceKind != FaceState.ConflictedResolved && faceKind != FaceState.ConflictResolved)
            {
                throw new InvalidOperationException("It is not possible to try to set a not supported kind of face as person key face.");
            }

            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                var targetPerson = Person.GetPerson(mediaLibrary.Entities, personKey);
                if (targetPerson == null)
                {
                    return;
                }

                // This exception is thrown inside the adapter callback, not to the caller of
                // SetPersonKeyFace.
                if (string.IsNullOrEmpty(targetPerson.PersonName))
                {
                    throw new NotSupportedException("Set key face for an unamed person is forbidden");
                }

                // A Confirmed face is not moved, so its FKPerson is not checked against personKey
                // before it becomes the key face.
                if (faceKind != FaceState.Confirmed)
                {
                    MoveFaceToPerson(mediaLibrary.Entities, personFaceKey, personKey, FaceState.Confirmed);
                }

                var personFace = Face.GetFace(mediaLibrary.Entities, personFaceKey);
                if (personFace == null)
                {
                    return;
                }

                targetPerson.FKKeyFace = personFaceKey;
                mediaLibrary.Save();
            });
        }

        /// <summary>
        /// Named and unnamed persons are deleted differently: an unnamed person takes its faces
        /// with it, while a named person's faces are redistributed into unnamed groups.
        /// </summary>
        public static void DeletePerson(long personKey)
        {
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                var person = Person.GetPerson(mediaLibrary.Entities, personKey);
                if (person == null)
                {
                    return;
                }

                if (string.IsNullOrEmpty(person.PersonName))
                {
                    DeleteUnnamedPerson(mediaLibrary, person);
                }
                else
                {
                    DeleteNamedPerson(mediaLibrary, person);
                }
            });
        }

        /// <summary>
        /// Faces are reset before the person is removed so that each face's FKPerson can still find
        /// them.
        /// </summary>
        private static void DeleteNamedPerson(MediaLibrary mediaLibrary, Person person)
        {
            ResetFaceAfterPersonDeleted(mediaLibrary, person.PKPerson);
            mediaLibrary.Entities.DeleteObject(person);
            mediaLibrary.Save();
        }

        /// <summary>
        /// Deletes every face of the unnamed person, whatever its state, then the person itself,
        /// and saves once.
        /// </summary>
        private static void DeleteUnnamedPerson(MediaLibrary mediaLibrary, Person person)
        {
            var faces = mediaLibrary.Entities.Face
                                .Where(item => item.FKPerson == person.PKPerson)
                                .ToList();

            foreach (var face in faces)
            {
                mediaLibrary.Entities.DeleteObject(face);
            }

            mediaLibrary.Entities.DeleteObject(person);
            mediaLibrary.Save();
        }

        /// <summary>
        /// Moves every live face of a deleted named person back into unnamed groups. Faces are
        /// walked in ascending key order: a face without a match starts a new unnamed person keyed
        /// on itself, and a matched face follows the person its matched face was given. Deleted,
        /// Ignored, Ignorable and Unassigned faces keep their state and person key.
        /// </summary>
        private static void ResetFaceAfterPersonDeleted(MediaLibrary mediaLibrary, long personKey)
        {
            var faces = mediaLibrary.Entities.Face
                            .Where(item => item.FKPerson == personKey)
                            .OrderBy(item => item.PKFace);
            if (!faces.Any())
            {
                return;
            }

            var modifiedFaceItems = new List<Face>();
            foreach (var face in faces)
            {
                if (face.State == FaceState.Deleted || face.State == FaceState.Ignored || face.State == FaceState.Ignorable || face.State == FaceState.Unassigned)
                {
                    continue;
                }

                face.State = FaceState.Unmatched;
                // FKMatchingFace -1 marks a root face; AddUnnamedPerson saves, so the new person's
                // key is set at once.
                if (face.FKMatchingFace < 0)
                {
                    var addedPerson = AddUnnamedPerson(mediaLibrary, face);
                    face.FKPerson = addedPerson.PKPerson;
                    modifiedFaceItems.Add(face);
                }
                else
                {
                    // The matched face is looked up first among faces already moved in this pass,
                    // because its new FKPerson is what this face should follow; a database lookup
                    // is the fallback.
                    var matchedFace = modifiedFaceItems.FirstOrDefault(item => item.PKFace == face.FKMatchingFace);
                    if (matchedFace == null)
                    {
                        matchedFace = mediaLibrary.Entities.Face.FirstOrDefault(item => item.PKFace == face.FKMatchingFace);
                    }

                    if (matchedFace != null)
                    {
                        face.FKPerson = matchedFace.FKPerson;
                        modifiedFaceItems.Add(face);
                        // If the matched face is still Unmatched this face stays Unmatched too;
                        // otherwise its state comes from its score, reduced to ConflictResolved
                        // when the matched face is conflict-resolved.
                        if (matchedFace.State != FaceState.Unmatched)
                        {
                            face.State = ConvertFaceMatchState(GetFaceMatchState(face.MatchingScore), matchedFace.State);
                        }
                    }
                    else
                    {
                        Trace.TraceWarning("Invalid case, faces that with valid FKMatchingFace should be able to get the matching face in db");
                    }
                }
            }

            mediaLibrary.Save();
        }

        /// <summary>
        /// Repairs one named person after its faces changed: deletes it when no confirmed face
        /// remains, or makes its first confirmed face the key face when the current key face is not
        /// a confirmed face of this person. Null or unnamed persons are ignored. Saves only when
        /// shouldSave is true.
        /// </summary>
        private static void CheckPersonChanges(Entities entities, Person person, bool shouldSave)
        {
            if (person == null || string.IsNullOrEmpty(person.PersonName))
            {
                return;
            }

            // Any confirmed face of the person qualifies; FirstOrDefault takes whichever the query
            // returns first.
            var keyFace = entities.Face.FirstOrDefault(item => item.FKPerson == person.PKPerson && item.StateInternal == (int)FaceState.Confirmed);
            if (keyFace == null)
            {
                entities.DeleteObject(person);
                if (shouldSave)
                {
                    entities.MediaLibrary.Save();
                }
            }
            else if (!entities.Face.Any(item => item.PKFace == person.FKKeyFace && item.FKPerson == person.PKPerson && item.StateInternal == (int)FaceState.Confirmed))
            {
                person.FKKeyFace = keyFace.PKFace;
                if (shouldSave)
                {
                    entities.MediaLibrary.Save();
                }
            }
        }

        /// <summary>
        /// Processes up to ten persons per pass: each is deleted if it has no confirmed face,
        /// otherwise its key face is set to a confirmed face. The batch is saved, then the rest are
        /// re-queued at Background priority, and the callback is queued only after the last batch.
        /// </summary>
        private static void CheckPersonChanges(Entities entities, IEnumerable<Person> persons, Action callback)
        {
            foreach (var person in persons.Take(10))
            {
                var keyFace = entities.Face.FirstOrDefault(item => item.FKPerson == person.PKPerson && item.StateInternal == (int)FaceState.Confirmed);
                if (keyFace == null)
                {
                    entities.DeleteObject(person);
                }
                else
                {
                    person.FKKeyFace = keyFace.PKFace;
                }
            }

            entities.MediaLibrary.Save();

            // Skip is lazy over the same list; the re-queued pass intersects it with
            // entities.Person so persons deleted in the meantime are dropped.
            var pendingPerson = persons.Skip(10);
            if (pendingPerson.Any())
            {
                entities.MediaLibrary.BeginInvoke(DispatcherPriority.Background,
                    () => CheckPersonChanges(entities, pendingPerson.Intersect(entities.Person).ToList(), callback));
            }
            else
            {
                if (callback != null)
                {
                    entities.MediaLibrary.BeginInvoke(DispatcherPriority.Background, callback);
                }
            }
        }

        private static void CheckPersonChanges(Entities entities)
        {
            CheckPersonChanges(entities, null);
        }

        /// <summary>
        /// Collects named persons with FKKeyFace -1 and named persons whose key face belongs to
        /// another person or is not Confirmed, then resolves them in batches. With nothing to
        /// resolve, only the callback is queued.
        /// </summary>
        private static void CheckPersonChanges(Entities entities, Action callback)
        {
            //// case 1. person without key face
            var items = entities.Person.Where(person => !string.IsNullOrEmpty(person.PersonName) && person.FKKeyFace == -1).Select(person => person);
            //// case 2. person without associated face or with invalid key face
            var realPersons = entities.Person.Where(person => !string.IsNullOrEmpty(person.PersonName) && person.FKKeyFace > -1);
            // The join is inner, so only persons whose FKKeyFace matches an existing face row take
            // part in this check.
            var joinedPersons = realPersons.Join(entities.Face, person => person.FKKeyFace, face => face.PKFace, (person, face) => new { Person = person, Face = face });
            var invalidKeyFacePersons = joinedPersons.Where(joined => joined.Face.FKPerson != joined.Person.PKPerson || joined.Face.StateInternal != (int)FaceState.Confirmed).Select(joined => joined.Person);

            // Distinct keeps a person listed in both cases from being handled twice.
            var personNeedsResolve = items.Concat(invalidKeyFacePersons).Distinct().ToList();

            if (personNeedsResolve.Any())
            {
                CheckPersonChanges(entities, personNeedsResolve.ToList(), callback);
            }
            else
            {
                if (callback != null)
                {
                    entities.MediaLibrary.BeginInvoke(DispatcherPriority.Background, callback);
                }
            }
        }
        #endregion // Modify

        /// <summary>
        /// Applies one face-detection result to a photo through a synchronous Invoke and returns
        /// whether it was applied. It is rejected when the photo has no entity, or when the file's
        /// last write time no longer equals the stored modification time, so results from an older
        /// version of the file are dropped. Deleted faces are only marked Deleted here; CleanFaces
        /// removes them later.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool ProcessFaceDetected(
            Photo basePhoto,
            FaceDetectedEventArgs e)
        {
            return LibraryAdapter.Invoke<bool>(mediaLibrary =>
            {
                var entities = mediaLibrary.Entities;
                var photoEntity = basePhoto.PhotoEntity;
                try
                {
                    var info = new FileInfo(basePhoto.PhotoPath);
                    // Reading the file time can throw; any exception is traced and treated as a
                    // rejection.
                    if (photoEntity == null || !MetadataComparer.AreEqual(info.SafeLastWriteTimeUtc(), basePhoto.ModificationTime, true))
                    {
                        return false;
                    }
                }
                catch (Exception exp)
                {
                    MHStackTrace.Instance.Trace(exp);
                    return false;
                }

                photoEntity.IsFaceDetected = true;
                // A missing width or height becomes 0 and is passed to the location scaling as is.
                var photoWidth = photoEntity.Width ?? 0;
                var photoHeight = photoEntity.Height ?? 0;

                if (!e.DeletedFaces.IsNullOrEmpty())
                {
                    // Faces are only marked Deleted, keeping their rows and links until
                    // DeleteRemovedFacesFromDb purges them.
                    foreach (var face in mediaLibrary.Entities.Face.Where(item => e.DeletedFaces.Contains(item.PKFace)))
                    {
                        face.State = FaceState.Deleted;
                    }
                }

                var faceGuids = new List<string>();

                if (!e.ModifiedFaces.IsNullOrEmpty())
                {
                    var manualFaces = new List<Face>();
                    foreach (var face in e.ModifiedFaces)
                    {
                        var faceEntity = Face.GetFace(mediaLibrary.Entities, face.FaceKey);
                        if (faceEntity == null)
                        {
                            continue;
                        }

                        // Manual faces keep their stored guid and location; they are collected so
                        // their thumbnails are rebuilt from the current image.
                        if (faceEntity != null && faceEntity.IsManual.Value)
                        {
                            manualFaces.Add(faceEntity);
                            continue;
                        }

                        // The face entity takes the new guid; its previous guid is collected into
                        // faceGuids first.
                        if (!face.Guid.IsNullOrEmpty())
                        {
                            faceGuids.Add(faceEntity.Guid);
                            faceEntity.Guid = face.Guid;
                        }

                        // The location is rewritten only when it is non-empty and differs from the
                        // stored one, and it is scaled to the photo size before being stored as
                        // text.
                        if (face.Location != null && face.Location != FaceLocation.Empty && !face.Location.EqualLocation(FaceLocation.Parse(faceEntity.Location)))
                        {
                            FaceLocation.UpdateLocationToPhotoSize(face.Location, photoWidth, photoHeight);
                            faceEntity.Location = face.Location.ToString();
                        }
                    }

                    UpdateManualFacesImage(photoEntity, photoWidth, photoHeight, manualFaces);
                }

                if (!e.DetectedFaces.IsNullOrEmpty())
                {
                    foreach (var face in e.DetectedFaces)
                    {
                        FaceLocation.UpdateLocationToPhotoSize(face.Location, photoWidth, photoHeight);
                        // New faces are created with IsManual false and whatever default state and
                        // person CreateNewFace gives them.
                        var detectedFace = Face.CreateNewFace(entities, basePhoto.PhotoKey, face.Guid, face.Location.ToString());
                        detectedFace.IsManual = false;
                    }
                }

                // All changes above, including the Ignored state set on manual faces by
                // UpdateManualFacesImage, are saved together here.
                mediaLibrary.Save(false);

                return true;
            });
        }

        /// <summary>
        /// Rebuilds thumbnails of manual faces by cropping them from the photo on a worker thread.
        /// Each face is set to Ignored while its crop is pending; afterwards successful faces get
        /// their earlier state back and failed ones become Deleted. Returns early for a missing
        /// entity, a non-file URI, an empty source path or no faces.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void UpdateManualFacesImage(Nero.Framework.MediaLibrary.File photoEntity, int photoWidth, int photoHeight, IEnumerable<Face> manualFaces)
        {
            if (photoEntity == null || !photoEntity.Uri.IsFile || manualFaces.IsNullOrEmpty())
            {
                return;
            }

            var sourcePath = photoEntity.Uri.LocalPath;
            if (string.IsNullOrEmpty(sourcePath))
            {
                return;
            }

            // The snapshot holds the key, old state, guid and location so the worker thread does
            // not read the entities, and so the old state survives the Ignored change below.
            var faces = manualFaces.Select(item => new { FaceKey = item.PKFace, OldFaceState = item.State, FaceGuid = item.Guid, FaceLocation = item.Location }).ToList();
            foreach (var face in manualFaces)
            {
                face.State = FaceState.Ignored;
            }

            CustomThreadPool.QueueUserWorkItem(() =>
            {
                var successFaceKeys = new List<long>();
                using (FaceThumbnailProvider.Instance.DeferFlush())
                {
                    foreach (var face in faces)
                    {
                        var location = FaceLocation.Parse(face.FaceLocation);
                        FaceLocation.UpdateLocationToPhotoSize(location, photoWidth, photoHeight);
                        // The face rectangle is turned into fractions of the photo size; for a
                        // 1000×800 photo, X=100, Y=80, Width=200, Height=160 gives (0.1, 0.1, 0.2,
                        // 0.2).
                        var rect = new Rect((double)location.X / photoWidth, (double)location.Y / photoHeight, (double)location.Width / photoWidth, (double)location.Height / photoHeight);

                        // Every fraction must lie strictly between 0 and 1, so a face touching the
                        // left or top edge (X or Y of 0) is not cropped and counts as failed.
                        if (rect.X > 0 && rect.X < 1 && rect.Y > 0 && rect.Y < 1 && rect.Width > 0 && rect.Width < 1 && rect.Height > 0 && rect.Height < 1)
                        {
                            try
                            {
                                using (var stream = new MemoryStream())
                                {
                                    CropOperation.CropImageFromSource(sourcePath, rect, stream);
                                    stream.Seek(0, SeekOrigin.Begin);
                                    FaceThumbnailProvider.Instance.AddFaceStream(face.FaceGuid, stream, null);
                                }
                            }
                            catch (Exception exp)
                            {
                                MHStackTrace.Instance.Trace(exp);
                                continue;
                            }

                            successFaceKeys.Add(face.FaceKey);
                        }
                    }
                }

                // A face counts as failed when its crop threw or when its rectangle was out of
                // range.
                var unsuccessFaceKeys = faces.Where(face => !successFaceKeys.Contains(face.FaceKey)).Select(face => face.FaceKey).ToList();
                LibraryAdapter.BeginInvoke(mediaLibrary =>
                {
                    if (successFaceKeys.Any())
                    {
                        foreach (var face in mediaLibrary.Entities.Face.Where(face => successFaceKeys.Contains(face.PKFace)))
                        {
                            // Restores the state captured before the face was set to Ignored.
                            face.State = faces.First(item => item.FaceKey == face.PKFace).OldFaceState;
                        }
                    }

                    if (unsuccessFaceKeys.Any())
                    {
                        foreach (var face in mediaLibrary.Entities.Face.Where(face => unsuccessFaceKeys.Contains(face.PKFace)))
                        {
                            face.State = FaceState.Deleted;
                        }
                    }
                });
            });
        }

        #region Face Operations
        /// <summary>
        /// Creates a manual face on a photo inside a synchronous Invoke. With a name matching an
        /// existing person (case-insensitively), the face is confirmed to that person. With an
        /// unknown name, a new named person is created around the face. With no name, the face
        /// starts its own unnamed group. Reports FaceModified at the end.
        /// </summary>
        public static void AddManualFace(long photoKey, string guid, string location, string personName)
        {
            LibraryAdapter.Invoke(mediaLibrary =>
            {
                var addedFace = Face.CreateNewFace(mediaLibrary.Entities, photoKey, guid, location);

                addedFace.IsManual = true;

                Person associatedPerson = null;
                if (!string.IsNullOrEmpty(personName))
                {
                    // Comparison ignores case under the invariant culture, so "anna" finds a
                    // person named "Anna".
                    associatedPerson = mediaLibrary.Entities.Person.Where(item => string.Compare(item.PersonName, personName, true, CultureInfo.InvariantCulture) == 0).FirstOrDefault();
                }

                if (associatedPerson != null)
                {
                    addedFace.State = FaceState.Confirmed;
                    addedFace.FKPerson = associatedPerson.PKPerson;
                }
                else
                {
                    addedFace.State = FaceState.Unmatched;
                    addedFace.FKPerson = -1;
                    // Saved before the face's PKFace is passed to AddNamedPerson or used as an
                    // unnamed person's key face.
                    mediaLibrary.Save();
                    if (!string.IsNullOrEmpty(personName))
                    {
                        // AddNamedPerson finds the face Unmatched with FKPerson -1, so it creates
                        // a new person with this face as key face.
                        AddNamedPerson(mediaLibrary, personName, addedFace.PKFace);
                    }
                    else
                    {
                        var addedPerson = AddUnnamedPerson(mediaLibrary, addedFace);
                        addedFace.FKPerson = addedPerson.PKPerson;
                    }
                }

                mediaLibrary.Save();
                ReportFaceChanged(FaceDataChangedType.FaceModified, addedFace);
            });
        }

        /// <summary>
        /// Confirms a face under a name: an existing person with that name, compared
        /// case-insensitively, receives the face through ConfirmFace(long, long); otherwise a new
        /// person is built around the face. An empty name is traced and ignored.
        /// </summary>
        public static void ConfirmFace(long faceKey, string newPersonName)
        {
            if (string.IsNullOrEmpty(newPersonName))
            {
                Trace.TraceError("Invalid operation to confirm a face with an empty name");
                return;
            }

            LibraryAdapter.Invoke(mediaLibrary =>
            {
                var namedPerson = mediaLibrary.Entities.Person.Where(item => string.Compare(item.PersonName, newPersonName, true, CultureInfo.InvariantCulture) == 0).FirstOrDefault();
                if (namedPerson != null)
                {
                    ConfirmFace(faceKey, namedPerson.PKPerson);
                }
                else
                {
                    AddNamedPerson(mediaLibrary, newPersonName, faceKey);
                }
            });
        }

        public static void ConfirmFace(long faceKey, long personKey)
        {
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                MoveFaceToPerson(mediaLibrary.Entities, faceKey, personKey, FaceState.Confirmed);
                mediaLibrary.Save();
            });
        }

        /// <summary>
        /// Confirms faces already assigned to a named person and spreads confirmation along their
        /// match chains. Runs directly on the given library, with no adapter call. Null or empty
        /// input, a negative person key, or an unnamed or missing person end the call; faces
        /// belonging to another person are traced and skipped.
        /// </summary>
        public static void ConfirmFaces(MediaLibrary mediaLibrary, IEnumerable<long> faceKeys, long personKey)
        {
            if (mediaLibrary == null || faceKeys == null || !faceKeys.Any() || personKey < 0)
            {
                return;
            }

            var entities = mediaLibrary.Entities;
            var personEntity = Person.GetPerson(entities, personKey);

            if (personEntity == null || string.IsNullOrEmpty(personEntity.PersonName))
            {
                Trace.TraceError("Error, try to move a face to an unnamed person");
                return;
            }

            var faceEntities = new List<Face>();
            // Ascending key order confirms lower-keyed faces first, before faces that matched
            // them.
            faceKeys = faceKeys.OrderBy(item => item);
            foreach (var faceKey in faceKeys)
            {
                var face = Face.GetFace(entities, faceKey);
                if (face != null)
                {
                    // Faces already Confirmed are neither changed nor used as a starting point
                    // below.
                    if (face.FKPerson != personKey)
                    {
                        Trace.TraceError("It is not supportted to confirm a face to another person");
                    }
                    else if (face.StateInternal != (int)FaceState.Confirmed)
                    {
                        face.State = FaceState.Confirmed;
                        faceEntities.Add(face);
                    }
                }
            }

            mediaLibrary.Save();

            // Each confirmed face starts a fresh visit list, and matchedFaces merges the visited
            // faces across all starting faces without duplicates.
            var matchedFaces = new List<Face>();
            var tempMatchedFaces = new List<Face>();
            foreach (var face in faceEntities)
            {
                tempMatchedFaces.Clear();
                tempMatchedFaces.Add(face);
                MoveMatchedFacesToPerson(entities, face, tempMatchedFaces);
                foreach (var matchedface in tempMatchedFaces)
                {
                    if (!matchedFaces.Any(item => item.PKFace == matchedface.PKFace))
                    {
                        matchedFaces.Add(matchedface);
                    }
                }
            }

            mediaLibrary.Save();

            // Confirmation can change which face is a person's valid key face, so all named
            // persons are checked afterwards.
            CheckPersonChanges(entities);
        }

        /// <summary>
        /// A person key of 0 tells MoveFaceToPerson to keep the face's current person, so the face
        /// is confirmed where it is.
        /// </summary>
        public static void ConfirmFace(long faceKey)
        {
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                MoveFaceToPerson(mediaLibrary.Entities, faceKey, 0, FaceState.Confirmed);
                mediaLibrary.Save();
            });
        }

        /// <summary>
        /// Moves a face to a person, sets its state and pulls its match chain along through
        /// MoveMatchedFacesToPerson. personKey 0 keeps the current person. If the face left an
        /// unnamed person whose key face ended up in the moved chain, that person's key face is
        /// cleared to -1, which DeleteRemovedPersonsFromDb later treats as removable. Saves, then
        /// checks all named persons.
        /// </summary>
        private static void MoveFaceToPerson(Entities entities, long faceKey, long personKey, FaceState state)
        {
            var face = Face.GetFace(entities, faceKey);
            if (face == null)
            {
                return;
            }

            var oldPersonKey = face.FKPerson;
            var personChanged = face.FKPerson != personKey;
            // personChanged is computed against personKey itself, so with 0 it is true for any
            // face already assigned to a person.
            if (personKey != 0 && face.FKPerson != personKey)
            {
                face.FKPerson = personKey;
            }

            var person = Person.GetPerson(entities, face.FKPerson);
            if (person == null || string.IsNullOrEmpty(person.PersonName))
            {
                Trace.TraceError("Error, try to move a face to an unnamed person");
            }

            face.State = state;
            var matchedFaces = new List<Face>();

            matchedFaces.Add(face);
            MoveMatchedFacesToPerson(entities, face, matchedFaces);

            if (personChanged && oldPersonKey > 0)
            {
                var oldPerson = Person.GetPerson(entities, oldPersonKey);
                // Only an unnamed old person is touched; a named old person is handled by
                // CheckPersonChanges below.
                if (string.IsNullOrEmpty(oldPerson.PersonName) && matchedFaces.Any(faceItem => faceItem.PKFace == oldPerson.FKKeyFace))
                {
                    oldPerson.FKKeyFace = -1;
                }
            }

            entities.MediaLibrary.Save();

            CheckPersonChanges(entities);
        }

        /// <summary>
        /// Takes a face away from a named person and makes it the root of a new unnamed group,
        /// pulling along faces that matched it. Missing faces, faces with no person, and faces of
        /// unnamed persons are left alone. The old person is then repaired or deleted.
        /// </summary>
        public static void RemoveFaceFromPerson(long faceKey)
        {
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                var face = Face.GetFace(mediaLibrary.Entities, faceKey);
                if (face == null)
                {
                    return;
                }

                var oldPersonKey = face.FKPerson;
                if (oldPersonKey < 0)
                {
                    return;
                }

                var oldPerson = Person.GetPerson(mediaLibrary.Entities, oldPersonKey);
                if (oldPerson == null || string.IsNullOrEmpty(oldPerson.PersonName))
                {
                    return;
                }

                // Clearing the match makes this face a chain root, so the new unnamed person can
                // use it as key face.
                face.FKMatchingFace = -1;
                face.MatchingScore = 0;

                var person = AddUnnamedPerson(mediaLibrary, face);
                face.FKPerson = person.PKPerson;
                face.State = FaceState.Unmatched;

                MoveMatchedFacesToUnnamedPerson(mediaLibrary.Entities, face);
                mediaLibrary.Save();

                // The old person may have lost its key face or its last confirmed face.
                CheckPersonChanges(mediaLibrary.Entities, oldPerson, true);
            });
        }

        /// <summary>
        /// Ignoring a face removes it. Missing, Deleted and Ignored faces are left as they are;
        /// Unmatched faces go through the unnamed path, all other states through the named path.
        /// </summary>
        public static void IgnoreFace(long faceKey)
        {
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                var face = Face.GetFace(mediaLibrary.Entities, faceKey);
                if (face == null || face.State == FaceState.Deleted || face.State == FaceState.Ignored)
                {
                    return;
                }

                if (face.State == FaceState.Unmatched)
                {
                    InternalIgnoreUnnamedFace(mediaLibrary, face);
                }
                else
                {
                    InternalIgnoreNamedFace(mediaLibrary, face);
                }
            });
        }

        /// <summary>
        /// Deletes the face entity, then uses its FKPerson value from the in-memory object to
        /// repair that person.
        /// </summary>
        private static void InternalIgnoreNamedFace(MediaLibrary mediaLibrary, Face face)
        {
            mediaLibrary.Entities.DeleteObject(face);
            mediaLibrary.Save();

            if (face.FKPerson > 0)
            {
                var associatedPerson = Person.GetPerson(mediaLibrary.Entities, face.FKPerson);
                if (associatedPerson != null)
                {
                    CheckPersonChanges(mediaLibrary.Entities, associatedPerson, true);
                }
            }
        }

        /// <summary>
        /// Removes an unmatched face, repairing its unnamed group first when the face is that
        /// group's key face. Faces that matched the removed face with at least MinConfirmedScore
        /// take over: the lowest-keyed one becomes the new root and key face, and the others are
        /// re-pointed to it. For example, key face 5 with faces 8 and 12 matched to it at a
        /// confirmed score: 8 becomes the key face and 12 now matches 8 with score
        /// MinConfirmedScore.
        /// </summary>
        private static void InternalIgnoreUnnamedFace(MediaLibrary mediaLibrary, Face face)
        {
            if (face.State != FaceState.Unmatched)
            {
                return;
            }

            var person = Person.GetPerson(mediaLibrary.Entities, face.FKPerson);

            // If the current face is the key face of a unname person, all the faces which are associated with this face must be reassigned another unname person
            if (person != null && person.FKKeyFace == face.PKFace)
            {
                IEnumerable<Face> confirmedFaces = null;

                // try to find a face associated with a matching confirmed face and it has bigger key
                if (string.IsNullOrEmpty(person.PersonName))
                {
                    confirmedFaces = mediaLibrary.Entities.Face.Where(f => f.FKMatchingFace == face.PKFace && f.FKPerson == face.FKPerson && f.StateInternal == (int)FaceState.Unmatched && f.MatchingScore >= CommonSettings.Instance.MinConfirmedScore)
                                                    .OrderBy(f => f.PKFace)
                                                    .ToList();
                }

                // make sure all the associated faces will be changed to another person
                var photoFaces = mediaLibrary.Entities.Face.Where(item => item.FKPerson == person.PKPerson && item.StateInternal != (int)FaceState.Deleted && item.StateInternal != (int)FaceState.Confirmed)
                                                            .ToList();
                // Every non-deleted, non-confirmed face of the group, the candidates included, is
                // first detached as Unassigned; the candidates are the same entity objects, so
                // their state is overwritten again below.
                foreach (var item in photoFaces)
                {
                    item.FKPerson = -1;
                    item.State = FaceState.Unassigned;
                }

                if (!confirmedFaces.IsNullOrEmpty())
                {
                    // The new key face becomes a root: no match, score 0, Unmatched, and the
                    // person's FKKeyFace points at it.
                    var keyFaceKey = -1L;
                    var keyFace = confirmedFaces.First();
                    keyFace.FKPerson = person.PKPerson;
                    keyFace.State = FaceState.Unmatched;
                    keyFace.FKMatchingFace = -1;
                    keyFace.MatchingScore = 0;
                    keyFaceKey = keyFace.PKFace;
                    person.FKKeyFace = keyFaceKey;
                    foreach (var item in confirmedFaces.Where(f => f.FKMatchingFace == keyFaceKey && f.PKFace > keyFaceKey).ToList())
                    {
                        item.FKPerson = person.PKPerson;
                        item.State = FaceState.Unmatched;

                        MoveMatchedFacesToUnnamedPerson(mediaLibrary.Entities, item);
                    }

                    // The candidates were sorted by key, so every candidate after the first has a
                    // larger key than the new key face.
                    var otherMatchedPersonFaces = confirmedFaces.Skip(1).Where(item => item.PKFace > keyFaceKey)
                        .ToList();
                    foreach (var item in otherMatchedPersonFaces)
                    {
                        item.FKPerson = person.PKPerson;
                        item.State = FaceState.Unmatched;
                        item.FKMatchingFace = keyFaceKey;
                        item.MatchingScore = CommonSettings.Instance.MinConfirmedScore;
                    }

                    foreach (var item in otherMatchedPersonFaces)
                    {
                        MoveMatchedFacesToUnnamedPerson(mediaLibrary.Entities, item);
                    }
                }
                else
                {
                    // No candidate can take over the group, so the person is deleted; its other
                    // faces stay Unassigned.
                    mediaLibrary.Entities.DeleteObject(person);
                }
            }

            mediaLibrary.Entities.DeleteObject(face);
            mediaLibrary.Save();
        }

        /// <summary>
        /// Records the result of matching a face against another face and returns whether it was
        /// applied. The state comes from the score. A positive right key makes the left face join
        /// the right face's person; otherwise a new unnamed person is created with the left face as
        /// root and key face. Returns false when the left face is missing, or the right face is
        /// missing or Deleted.
        /// </summary>
        public static bool SaveFaceMatches(long leftFaceKey, long rightFaceKey, double matchingScore)
        {
            var faceState = GetFaceMatchState(matchingScore);

            return LibraryAdapter.Invoke(mediaLibrary =>
            {
                var leftFace = Face.GetFace(mediaLibrary.Entities, leftFaceKey);
                if (leftFace == null)
                {
                    return false;
                }

                // Matches with a face
                if (rightFaceKey > 0)
                {
                    var rightFace = Face.GetFace(mediaLibrary.Entities, rightFaceKey);
                    if (rightFace == null || rightFace.State == FaceState.Deleted)
                    {
                        return false;
                    }

                    // When the right face has no person the left face keeps its own person key and
                    // only its state and match fields change.
                    if (rightFace.FKPerson > 0)
                    {
                        leftFace.FKPerson = rightFace.FKPerson;
                        // Joining an unnamed group keeps the face Unmatched whatever its score; a
                        // confirmed-level match to a ConflictResolved face becomes
                        // ConflictedResolved.
                        if (rightFace.State == FaceState.Unmatched)
                        {
                            faceState = FaceState.Unmatched;
                        }
                        else if (faceState == FaceState.Confirmed && rightFace.State == FaceState.ConflictResolved)
                        {
                            faceState = FaceState.ConflictedResolved;
                        }
                    }

                    leftFace.State = faceState;
                    leftFace.FKMatchingFace = rightFaceKey;
                    leftFace.MatchingScore = matchingScore;
                    mediaLibrary.Save();

                    // Unnamed membership is spread forward along the chain; any other state goes
                    // through MoveFaceToPerson, which also spreads confirmation and checks all
                    // named persons.
                    if (faceState == FaceState.Unmatched)
                    {
                        MoveMatchedFacesToUnnamedPerson(mediaLibrary.Entities, leftFace);
                    }
                    else
                    {
                        MoveFaceToPerson(mediaLibrary.Entities, leftFace.PKFace, leftFace.FKPerson, faceState);
                    }

                    mediaLibrary.Save();
                }
                else // Create an unnamed person
                {
                    if (leftFace.FKPerson > 0)
                    {
                        Trace.TraceError("Invalid operation, left face should not have associated person in this case");
                    }

                    // The new person is saved first so its PKPerson can be written to the face.
                    var addedPerson = Person.CreateNewPerson(mediaLibrary.Entities, string.Empty, leftFaceKey);
                    mediaLibrary.Save();
                    leftFace.FKPerson = addedPerson.PKPerson;
                    leftFace.State = FaceState.Unmatched;
                    leftFace.FKMatchingFace = -1;
                    leftFace.MatchingScore = 0;

                    MoveMatchedFacesToUnnamedPerson(mediaLibrary.Entities, leftFace);
                    mediaLibrary.Save();
                }

                return true;
            });
        }

        /// <summary>
        /// Maps a score to a state by the two thresholds, checked from the top: at or above
        /// MinConfirmedScore gives Confirmed, at or above MinMatchedScore gives ConflictResolved,
        /// anything lower Unmatched. With thresholds of 0.8 and 0.6, a score of 0.7 gives
        /// ConflictResolved.
        /// </summary>
        private static FaceState GetFaceMatchState(double matchingScore)
        {
            var faceState = FaceState.Unmatched;
            if (matchingScore >= CommonSettings.Instance.MinConfirmedScore)
            {
                faceState = FaceState.Confirmed;
            }
            else if (matchingScore >= CommonSettings.Instance.MinMatchedScore)
            {
                faceState = FaceState.ConflictResolved;
            }

            return faceState;
        }

        /// <summary>
        /// Lowers Confirmed to ConflictResolved when the matched face is itself in either
        /// conflict-resolved state; every other combination returns the state unchanged.
        /// </summary>
        private static FaceState ConvertFaceMatchState(FaceState state, FaceState matchedFaceState)
        {
            if (state == FaceState.Confirmed && (matchedFaceState == FaceState.ConflictResolved || matchedFaceState == FaceState.ConflictedResolved))
            {
                return FaceState.ConflictResolved;
            }

            return state;
        }

        /// <summary>
        /// Spreads a face's person and state to its neighbours in the match graph, recursively.
        /// Neighbours are faces that matched this face, and the face this one matched when its
        /// score reached MinConfirmedScore; faces that already have a person and are Confirmed are
        /// left out. matchedFaces acts as the visited list, so each face is assigned at most once
        /// and recursion stops on cycles.
        /// </summary>
        private static void MoveMatchedFacesToPerson(Entities entities, Face face, IList<Face> matchedFaces)
        {
            var dependentFaces = entities.Face.Where(faceItem => faceItem.StateInternal != (int)FaceState.Confirmed || faceItem.FKPerson == -1)
                                    .Where(faceItem => faceItem.FKMatchingFace == face.PKFace || (faceItem.PKFace == face.FKMatchingFace && face.MatchingScore >= CommonSettings.Instance.MinConfirmedScore));

            var modifiedFaces = new List<Face>();
            foreach (var faceItem in dependentFaces)
            {
                // A face that matched this one is rated by its own score; the face this one
                // matched is rated by this face's score, the score of the link between them.
                var matchedState = GetFaceMatchState(faceItem.MatchingScore);
                if (face.PKFace != faceItem.FKMatchingFace)
                {
                    matchedState = GetFaceMatchState(face.MatchingScore);
                }

                var originState = matchedFaces.Where(item => item.PKFace == faceItem.PKFace).FirstOrDefault();
                if (originState == null)
                {
                    // A neighbour reached through a face that is not itself Confirmed cannot
                    // become plain Confirmed and is lowered to ConflictedResolved.
                    if (face.State != FaceState.Confirmed && matchedState == FaceState.Confirmed)
                    {
                        matchedState = FaceState.ConflictedResolved;
                    }

                    faceItem.State = matchedState;
                    faceItem.FKPerson = face.FKPerson;

                    modifiedFaces.Add(faceItem);
                    matchedFaces.Add(faceItem);
                }
                else if (originState.State != FaceState.Confirmed && face.State == FaceState.Confirmed && matchedState == FaceState.Confirmed)
                {
                    // An already visited, non-confirmed face is promoted when it is reached again
                    // from a Confirmed face over a confirmed-level link; it is not reassigned to
                    // another person.
                    modifiedFaces.Add(faceItem);
                    faceItem.State = matchedState;
                }
            }

            if (modifiedFaces.Any())
            {
                foreach (var item in modifiedFaces)
                {
                    MoveMatchedFacesToPerson(entities, item, matchedFaces);
                }
            }
        }

        /// <summary>
        /// Pulls every face that matched this one, and their followers in turn, into this face's
        /// person as Unmatched. Only faces with a larger key than the face they matched are
        /// followed, so keys rise along the chain and the recursion ends; confirmed faces that
        /// already have a person are skipped.
        /// </summary>
        private static void MoveMatchedFacesToUnnamedPerson(Entities entities, Face face)
        {
            var modifiedFaces = entities.Face.Where(faceItem => faceItem.FKPerson == -1 || faceItem.StateInternal != (int)FaceState.Confirmed)
                                .Where(faceItem => faceItem.FKMatchingFace == face.PKFace && faceItem.PKFace > faceItem.FKMatchingFace)
                                .ToList();

            modifiedFaces.ForEach(item =>
            {
                item.State = FaceState.Unmatched;
                item.FKPerson = face.FKPerson;
            });

            foreach (var item in modifiedFaces)
            {
                MoveMatchedFacesToUnnamedPerson(entities, item);
            }
        }
        #endregion// Face Operations

        /// <summary>
        /// Static events raised with a null sender; handlers run on whichever thread raised the
        /// event, which is often the library adapter's callback.
        /// </summary>
        public static event EventHandler<FaceDataChangedEventArgs> FaceChanged;

        public static event EventHandler<PersonDataChangedEventArgs> PersonChanged;

        /// <summary>
        /// Copies the delegate into a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private static void ReportFaceChanged(FaceDataChangedType changedType, IEnumerable<Face> faces)
        {
            EventHandler<FaceDataChangedEventArgs> handler = FaceChanged;
            if (handler != null)
            {
                handler(null, new FaceDataChangedEventArgs(changedType, faces));
            }
        }

        /// <summary>
        /// Each pair holds the person key to report for the face, which is the previous person when
        /// the face moved.
        /// </summary>
        private static void ReportFaceModified(IEnumerable<KeyValuePair<long, Face>> faces)
        {
            EventHandler<FaceDataChangedEventArgs> handler = FaceChanged;
            if (handler != null)
            {
                handler(null, new FaceDataChangedEventArgs(faces));
            }
        }

        private static void ReportFaceChanged(FaceDataChangedType changedType, Face face)
        {
            ReportFaceChanged(changedType, new List<Face> { face });
        }

        private static void ReportPersonChanged(FaceDataChangedType changedType, Person person)
        {
            EventHandler<PersonDataChangedEventArgs> handler = PersonChanged;
            if (handler != null)
            {
                handler(null, new PersonDataChangedEventArgs(changedType, person));
            }
        }

        /// <summary>
        /// Deletes unnamed persons whose key face is below zero and detaches their faces as
        /// Unassigned with FKPerson -1. Saves only when something was deleted.
        /// </summary>
        private static void DeleteRemovedPersonsFromDb(MediaLibrary mediaLibrary)
        {
            var persons = mediaLibrary.Entities.Person.Where(item => item.FKKeyFace < 0 && string.IsNullOrEmpty(item.PersonName)).ToList();
            var removedPersonKeys = persons.Select(item => item.PKPerson).ToArray();
            if (persons.Any())
            {
                foreach (var person in persons)
                {
                    mediaLibrary.Entities.DeleteObject(person);
                }

                var unassignedFaces = mediaLibrary.Entities.Face
                            .Where(item => removedPersonKeys.Contains(item.FKPerson));

                foreach (var face in unassignedFaces)
                {
                    face.FKPerson = -1;
                    face.State = FaceState.Unassigned;
                }

                mediaLibrary.Save();
            }
        }

        /// <summary>
        /// Purges faces in state Deleted and repairs the persons they belonged to. For an unnamed
        /// person, losing its key face dissolves the group; losing another face unassigns the chain
        /// of faces that matched it. For a named person, chained conflict-resolved faces are
        /// unassigned, a new key face is chosen when needed, and remaining faces that matched the
        /// deleted face become roots.
        /// </summary>
        private static void DeleteRemovedFacesFromDb(MediaLibrary mediaLibrary)
        {
            var results = new List<string>();
            var deletedFaces = mediaLibrary.Entities.Face.Where(item => item.StateInternal == (int)FaceState.Deleted).Select(item => item).ToList();
            if (deletedFaces.Any())
            {
                // Grouping by FKPerson loads each owning person once; a group whose key is not a
                // person's key gets null and only has its faces removed.
                foreach (var group in deletedFaces.GroupBy(face => face.FKPerson))
                {
                    var person = Person.GetPerson(mediaLibrary.Entities, group.Key);
                    foreach (var face in group)
                    {
                        results.Add(face.Guid);
                        results.Add(face.Guid);
                        mediaLibrary.Entities.DeleteObject(face);

                        // deleted face is assigned to a person
                        if (person != null)
                        {
                            // faces which associated to this person deleted face
                            var personFaces = mediaLibrary.Entities.Face
                                                .Where(item => item.FKPerson == group.Key && item.PKFace > item.FKMatchingFace && item.StateInternal != (int)FaceState.Deleted && item.StateInternal != (int)FaceState.Unassigned && item.StateInternal != (int)FaceState.Ignored)
                                                .ToList();

                            // personFaces is queried again for every deleted face, so changes made
                            // for an earlier face of the group are already visible.
                            if (string.IsNullOrEmpty(person.PersonName))
                            {
                                // deleted face is the key face of the person, the person needed to be removed from db.
                                if (person.FKKeyFace == face.PKFace)
                                {
                                    foreach (var item in personFaces)
                                    {
                                        item.FKPerson = -1;
                                        item.State = FaceState.Unassigned;
                                    }

                                    mediaLibrary.Entities.DeleteObject(person);
                                }
                                else
                                {
                                    // below operation reset associated matched faces with PKFace greater than deleted face
                                    personFaces = personFaces.Where(item => item.PKFace > face.PKFace).ToList();
                                    CleanUpFaces(personFaces, face);
                                }
                            }
                            else
                            {
                                // below operation reset associated matched faces with PKFace greater than deleted face
                                CleanUpFaces(personFaces.Where(item => item.StateInternal == (int)FaceState.ConflictResolved || item.StateInternal == (int)FaceState.ConflictedResolved).Where(item => item.PKFace > face.PKFace).ToList(), face);

                                // The new key face is the confirmed face that matched the deleted
                                // one with the highest score, else the lowest-keyed confirmed
                                // face, else -1.
                                if (person.FKKeyFace == face.PKFace)
                                {
                                    var confirmedFaces = personFaces.Where(item => item.StateInternal == (int)FaceState.Confirmed).ToList();
                                    var confirmFace = confirmedFaces.Where(item => item.FKMatchingFace == face.PKFace).OrderByDescending(item => item.MatchingScore).FirstOrDefault();
                                    if (confirmFace == null)
                                    {
                                        confirmFace = confirmedFaces.OrderBy(item => item.PKFace).FirstOrDefault();
                                    }

                                    person.FKKeyFace = confirmFace == null ? -1 : confirmFace.PKFace;
                                }

                                // Faces that matched the deleted face keep this person but become
                                // roots with score 0 and no match.
                                foreach (var item in personFaces.Where(item => item.FKMatchingFace == face.PKFace))
                                {
                                    item.MatchingScore = 0;
                                    item.FKMatchingFace = -1;
                                }
                            }
                        }
                    }
                }

                mediaLibrary.Save();
            }
        }

        /// <summary>
        /// Queues three background-priority steps, each scheduled from the one before: remove
        /// unnamed persons without a key face, purge Deleted faces, then repair named persons whose
        /// key face was lost. The empty callback passed to the last step does nothing.
        /// </summary>
        public static void CleanFaces()
        {
            LibraryAdapter.BeginInvoke(DispatcherPriority.Background, mediaLibrary =>
            {
                DeleteRemovedPersonsFromDb(mediaLibrary);
                mediaLibrary.BeginInvoke(DispatcherPriority.Background, () =>
                {
                    DeleteRemovedFacesFromDb(mediaLibrary);

                    // After deleting faces, some persons might have no key face.
                    mediaLibrary.BeginInvoke(DispatcherPriority.Background, () => CheckPersonChanges(mediaLibrary.Entities, () => { }));
                });
            });
        }

        /// <summary>
        /// Marks every Ignored face as Deleted and saves, so that the following CleanFaces purges
        /// them as well.
        /// </summary>
        public static void CleanAll()
        {
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                var ignoredFaces = mediaLibrary.Entities.Face.Where(item => item.StateInternal == (int)FaceState.Ignored).Select(item => item).ToList();
                if (ignoredFaces.Any())
                {
                    foreach (var item in ignoredFaces)
                    {
                        item.State = FaceState.Deleted;
                    }

                    mediaLibrary.Save();
                }

                CleanFaces();
            });
        }

        /// <summary>
        /// Unassigns every face in personFaces that matched the given face, then recurses on each
        /// one to follow the chain within the same list. The callers' lists hold only faces whose
        /// key is greater than the key they matched, so each step moves to a larger key and the
        /// recursion ends.
        /// </summary>
        private static void CleanUpFaces(IEnumerable<Face> personFaces, Face face)
        {
            var needCleanFaces = personFaces.Where(item => item.FKMatchingFace == face.PKFace);
            foreach (var item in needCleanFaces)
            {
                item.FKPerson = -1;
                item.State = FaceState.Unassigned;
                CleanUpFaces(personFaces, item);
            }
        }
    }
}
