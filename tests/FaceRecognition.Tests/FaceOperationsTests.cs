/*
 * Tests FaceOperations, the static API that stores detected faces and confirms, moves, renames,
 * merges and deletes faces, persons and groups in the shared library. Each test seeds a photo and
 * unnamed-person faces through the Library helper and calls one operation. It then reloads the
 * rows through Library.Get to check states, person keys and names. The static FaceChanged and
 * PersonChanged events are subscribed per test instance and unsubscribed in Dispose. As a result,
 * the two lists gather the changes raised during one test, and earlier instances stop receiving
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elnolin.Plugin.FaceScannerLib;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Nero.Framework.MediaLibrary;
using File = Nero.Framework.MediaLibrary.File;
using Xunit;

namespace FaceRecognition.Tests
{
    public class FaceOperationsTests : IDisposable
    {
        /// <summary>
        /// Filled by the event handlers under a lock, since the events may be raised off the test
        /// thread.
        /// </summary>
        private readonly List<FaceDataChangedEventArgs> faceChanges = new List<FaceDataChangedEventArgs>();
        private readonly List<PersonDataChangedEventArgs> personChanges = new List<PersonDataChangedEventArgs>();

        public FaceOperationsTests()
        {
            FaceOperations.FaceChanged += OnFaceChanged;
            FaceOperations.PersonChanged += OnPersonChanged;
        }

        public void Dispose()
        {
            FaceOperations.FaceChanged -= OnFaceChanged;
            FaceOperations.PersonChanged -= OnPersonChanged;
        }

        [Fact]
        public void FacesDetectedInAPhotoAreStored()
        {
            var photo = Library.AddPhoto();
            // The engine's view of the photo carries the file's current write time, so the faces
            // are accepted. The next test moves that time back a minute, and the faces are
            // refused.
            var basePhoto = ReadPhoto(photo, new FileInfo(photo.Uri.LocalPath).LastWriteTimeUtc);
            var detected = new DetectedFace { Guid = Guid.NewGuid().ToString(), Location = new FaceLocation { X = 10, Y = 5, Width = 20, Height = 20 } };

            // True means the faces were stored and the photo was flagged as detected.
            Assert.True(FaceOperations.ProcessFaceDetected(basePhoto, new FaceDetectedEventArgs { BasePhoto = basePhoto, DetectedFaces = new[] { detected } }));

            var face = Library.Get(mediaLibrary => mediaLibrary.Entities.Face.Single(item => item.FKFile == photo.PKFile));
            Assert.Equal(detected.Guid, face.Guid);
            // The location is stored as the string X,Y,Width,Height: here 10, 5, 20 and 20 become
            // "10,5,20,20".
            Assert.Equal("10,5,20,20", face.Location);
            Assert.False(face.IsManual);
            Assert.True(Library.Get(mediaLibrary => File.GetFile(mediaLibrary.Entities, photo.PKFile).IsFaceDetected));
        }

        [Fact]
        public void FacesOfAPhotoChangedSinceItWasReadAreNotStored()
        {
            var photo = Library.AddPhoto();
            // A read time one minute before the file's write time marks the photo as changed since
            // the engine read it.
            var basePhoto = ReadPhoto(photo, new FileInfo(photo.Uri.LocalPath).LastWriteTimeUtc.AddMinutes(-1));
            var detected = new DetectedFace { Guid = Guid.NewGuid().ToString(), Location = new FaceLocation { Width = 20, Height = 20 } };

            Assert.False(FaceOperations.ProcessFaceDetected(basePhoto, new FaceDetectedEventArgs { BasePhoto = basePhoto, DetectedFaces = new[] { detected } }));
            // Nothing is stored for the photo when ProcessFaceDetected returns false.
            Assert.False(Library.Get(mediaLibrary => mediaLibrary.Entities.Face.Any(item => item.FKFile == photo.PKFile)));
        }

        [Fact]
        public void ConfirmingAFaceWithANewNameNamesItsPerson()
        {
            var face = Library.AddUnnamedPersonFace(Library.AddPhoto().PKFile);
            // The face key in the name keeps it from matching a person created by another test in
            // the same library.
            var name = "Alice " + face.PKFace;

            FaceOperations.ConfirmFace(face.PKFace, name);

            var stored = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace));
            var person = Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, stored.FKPerson));
            Assert.Equal(FaceState.Confirmed, stored.State);
            Assert.Equal(name, person.PersonName);
            // The confirmed face becomes the key face of its newly named person.
            Assert.Equal(face.PKFace, person.FKKeyFace);
            // Confirmation raises FaceConfirmed listing the stored face, and PersonRenamed for the
            // person that now has the name.
            Assert.Contains(faceChanges, change => change.ChangedType == FaceDataChangedType.FaceConfirmed && change.Faces.Contains(stored));
            Assert.Contains(personChanges, change => change.ChangedType == FaceDataChangedType.PersonRenamed && change.Person == person);
        }

        [Fact]
        public void ConfirmingAFaceWithAnEmptyNameLeavesItUnconfirmed()
        {
            var face = Library.AddUnnamedPersonFace(Library.AddPhoto().PKFile);

            // An empty name is ignored, so the face keeps the Unmatched state that
            // AddUnnamedPersonFace gave it.
            FaceOperations.ConfirmFace(face.PKFace, string.Empty);

            Assert.Equal(FaceState.Unmatched, Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).State));
        }

        [Fact]
        public void ConfirmingAFaceForAnExistingPersonMovesItThere()
        {
            var photoKey = Library.AddPhoto().PKFile;
            var named = Library.AddUnnamedPersonFace(photoKey);
            var name = "Dora " + named.PKFace;
            FaceOperations.ConfirmFace(named.PKFace, name);
            // This face is added after the first one was named, so it starts on its own unnamed
            // person; that person's key is kept to check the move.
            var face = Library.AddUnnamedPersonFace(photoKey);
            var unnamedPersonKey = face.FKPerson;

            // The upper-cased name still finds the named person, so names match regardless of
            // case. The face therefore moves rather than creating a second person.
            FaceOperations.ConfirmFace(face.PKFace, name.ToUpperInvariant());

            var stored = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace));
            Assert.Equal(Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, named.PKFace).FKPerson), stored.FKPerson);
            Assert.Equal(FaceState.Confirmed, stored.State);
            // FaceModified lists each moved face together with the key of the person it left.
            Assert.Contains(faceChanges, change => change.ChangedType == FaceDataChangedType.FaceModified &&
                change.PersonChangedFaces.Any(item => item.Key == unnamedPersonKey && item.Value == stored));
        }

        [Fact]
        public void RenamingAPersonChangesItsName()
        {
            var face = Library.AddUnnamedPersonFace(Library.AddPhoto().PKFile);
            FaceOperations.ConfirmFace(face.PKFace, "Bert " + face.PKFace);
            var personKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).FKPerson);

            // A rename raises both PersonRenamed and PersonMerged for the same person, even when
            // no other person has that name.
            FaceOperations.RenamePerson(personKey, "Bob " + face.PKFace);

            var person = Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, personKey));
            Assert.Equal("Bob " + face.PKFace, person.PersonName);
            Assert.Contains(personChanges, change => change.ChangedType == FaceDataChangedType.PersonRenamed && change.Person == person);
            Assert.Contains(personChanges, change => change.ChangedType == FaceDataChangedType.PersonMerged && change.Person == person);
        }

        [Fact]
        public void RenamingTwoPersonsToOneNameMergesThem()
        {
            var photoKey = Library.AddPhoto().PKFile;
            var first = Library.AddUnnamedPersonFace(photoKey);
            var second = Library.AddUnnamedPersonFace(photoKey);
            FaceOperations.ConfirmFace(first.PKFace, "Anna " + first.PKFace);
            FaceOperations.ConfirmFace(second.PKFace, "Zoe " + first.PKFace);
            var firstPersonKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, first.PKFace).FKPerson);
            var secondPersonKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, second.PKFace).FKPerson);

            // Both persons are given one name, so they merge. Here the first key survives, the
            // second person is deleted, and its face moves to the first.
            FaceOperations.RenamePersons(new[] { firstPersonKey, secondPersonKey }, "Carol " + first.PKFace, -1);

            Assert.Equal("Carol " + first.PKFace, Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, firstPersonKey).PersonName));
            Assert.Null(Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, secondPersonKey)));
            Assert.Equal(firstPersonKey, Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, second.PKFace).FKPerson));
            Assert.Contains(personChanges, change => change.ChangedType == FaceDataChangedType.PersonDeleted && change.Person.PKPerson == secondPersonKey);
            Assert.Contains(personChanges, change => change.ChangedType == FaceDataChangedType.PersonMerged && change.Person.PKPerson == firstPersonKey);
        }

        [Fact]
        public void RenamingWithAnEmptyNameKeepsTheNameAndRenamingNoPersonIsRefused()
        {
            var face = Library.AddUnnamedPersonFace(Library.AddPhoto().PKFile);
            FaceOperations.ConfirmFace(face.PKFace, "Emil " + face.PKFace);
            var personKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).FKPerson);

            // An empty name is ignored and the old name stays; an empty key list throws instead of
            // doing nothing.
            FaceOperations.RenamePerson(personKey, string.Empty);

            Assert.Equal("Emil " + face.PKFace, Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, personKey).PersonName));
            Assert.Throws<ArgumentException>(() => FaceOperations.RenamePersons(new long[0], "Nobody", -1));
        }

        [Fact]
        public void AFaceAddedByHandWithANameIsConfirmedForThatPersonNewOrExisting()
        {
            var photoKey = Library.AddPhoto().PKFile;
            var name = "Hand " + photoKey;

            // The second call uses the same name upper-cased, so both manual faces end up on one
            // confirmed person, and the stored name stays as first written.
            FaceOperations.AddManualFace(photoKey, "first-" + photoKey, "1,1,10,10", name);
            FaceOperations.AddManualFace(photoKey, "second-" + photoKey, "20,1,10,10", name.ToUpperInvariant());

            var faces = Library.Get(mediaLibrary => mediaLibrary.Entities.Face.Where(face => face.FKFile == photoKey).ToList());
            Assert.Equal(2, faces.Count);
            Assert.All(faces, face => Assert.True(face.IsManual));
            Assert.All(faces, face => Assert.Equal(FaceState.Confirmed, face.State));
            Assert.Single(faces.Select(face => face.FKPerson).Distinct());
            Assert.Equal(name, Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, faces[0].FKPerson).PersonName));
        }

        [Fact]
        public void RemovingAPersonsOnlyFaceMakesItAnUnnamedPersonAndDeletesThePerson()
        {
            var face = Library.AddUnnamedPersonFace(Library.AddPhoto().PKFile);
            FaceOperations.ConfirmFace(face.PKFace, "Gone " + face.PKFace);
            var personKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).FKPerson);

            // Taking away a person's only face leaves the person with none, so it is deleted and
            // the face goes to a new unnamed person.
            FaceOperations.RemoveFaceFromPerson(face.PKFace);

            var stored = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace));
            Assert.Equal(FaceState.Unmatched, stored.State);
            Assert.NotEqual(personKey, stored.FKPerson);
            Assert.Equal(string.Empty, Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, stored.FKPerson).PersonName));
            Assert.Null(Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, personKey)));
        }

        [Fact]
        public void IgnoringAnUnnamedPersonsKeyFaceDeletesFaceAndPersonAndDeletingANamedPersonKeepsItsFacesUnnamed()
        {
            var photoKey = Library.AddPhoto().PKFile;
            var ignored = Library.AddUnnamedPersonFace(photoKey);
            var named = Library.AddUnnamedPersonFace(photoKey);
            FaceOperations.ConfirmFace(named.PKFace, "Deleted " + named.PKFace);
            var personKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, named.PKFace).FKPerson);

            // Ignoring the only face of an unnamed person removes both the face and the person.
            // Deleting a named person keeps its faces but moves them, Unmatched, to a new unnamed
            // person.
            FaceOperations.IgnoreFace(ignored.PKFace);
            FaceOperations.DeletePerson(personKey);

            Assert.Null(Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, ignored.PKFace)));
            Assert.Null(Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, ignored.FKPerson)));
            Assert.Null(Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, personKey)));
            var kept = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, named.PKFace));
            Assert.Equal(FaceState.Unmatched, kept.State);
            Assert.Equal(string.Empty, Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, kept.FKPerson).PersonName));
        }

        [Fact]
        public void GroupsKeepTheirPersonsOnceAndAreRenamedAndDeleted()
        {
            var face = Library.AddUnnamedPersonFace(Library.AddPhoto().PKFile);
            FaceOperations.ConfirmFace(face.PKFace, "Member " + face.PKFace);
            var personKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).FKPerson);
            var group = FaceOperations.AddFaceGroup("Group " + face.PKFace);

            // Adding the same person twice still leaves one group row, which the count below
            // checks.
            FaceOperations.AddFaceGroupPerson(group.PKGroup, personKey);
            FaceOperations.AddFaceGroupPerson(group.PKGroup, personKey);
            FaceOperations.RenameFaceGroup(group.PKGroup, "Renamed group " + face.PKFace);

            Assert.Equal(1, Library.Get(mediaLibrary => mediaLibrary.Entities.FaceGroupPerson.Count(item => item.FKGroup == group.PKGroup && item.FKPerson == personKey)));
            Assert.Equal("Renamed group " + face.PKFace, Library.Get(mediaLibrary => FaceGroup.GetFaceGroup(mediaLibrary.Entities, group.PKGroup).GroupName));

            // The person is removed first, so the group is empty when deleted; the next test
            // deletes groups that still hold persons.
            FaceOperations.RemoveFaceGroupPerson(group.PKGroup, personKey);
            FaceOperations.DeleteGroup(group.PKGroup);

            Assert.False(Library.Get(mediaLibrary => mediaLibrary.Entities.FaceGroupPerson.Any(item => item.FKGroup == group.PKGroup)));
            Assert.Null(Library.Get(mediaLibrary => FaceGroup.GetFaceGroup(mediaLibrary.Entities, group.PKGroup)));
        }

        [Fact]
        public void DeletingAPersonOrAGroupRemovesItsGroupRows()
        {
            var photoKey = Library.AddPhoto().PKFile;
            // Each face is confirmed under its own name, so the two become two separate named
            // persons.
            var personKeys = new[] { Library.AddUnnamedPersonFace(photoKey), Library.AddUnnamedPersonFace(photoKey) }.Select(face =>
            {
                FaceOperations.ConfirmFace(face.PKFace, "Grouped " + face.PKFace);
                return Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).FKPerson);
            }).ToList();
            var group = FaceOperations.AddFaceGroup("Cascade " + photoKey);
            personKeys.ForEach(personKey => FaceOperations.AddFaceGroupPerson(group.PKGroup, personKey));

            // Deleting one person removes only its own group row; the other member stays in the
            // group.
            FaceOperations.DeletePerson(personKeys[0]);

            Assert.Equal(new[] { personKeys[1] }, Library.Get(mediaLibrary => mediaLibrary.Entities.FaceGroupPerson.Where(item => item.FKGroup == group.PKGroup).Select(item => item.FKPerson).ToList()));

            // Deleting the group then removes the row still left for the second person.
            FaceOperations.DeleteGroup(group.PKGroup);

            Assert.False(Library.Get(mediaLibrary => mediaLibrary.Entities.FaceGroupPerson.Any(item => item.FKPerson == personKeys[1])));
        }

        /// <summary>The photo as the engine reads it, at the given file time.</summary>
        private static Photo ReadPhoto(File photo, DateTime modificationTime)
        {
            // Only the key, path, modification time and entity are set; the two detection tests
            // show that the modification time decides whether the faces are stored.
            return new Photo { PhotoKey = photo.PKFile, PhotoPath = photo.Uri.LocalPath, ModificationTime = modificationTime, PhotoEntity = photo };
        }

        private void OnFaceChanged(object sender, FaceDataChangedEventArgs e)
        {
            lock (faceChanges)
            {
                faceChanges.Add(e);
            }
        }

        private void OnPersonChanged(object sender, PersonDataChangedEventArgs e)
        {
            lock (personChanges)
            {
                personChanges.Add(e);
            }
        }
    }
}
