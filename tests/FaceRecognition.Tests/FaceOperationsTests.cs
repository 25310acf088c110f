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
            var basePhoto = ReadPhoto(photo, new FileInfo(photo.Uri.LocalPath).LastWriteTimeUtc);
            var detected = new DetectedFace { Guid = Guid.NewGuid().ToString(), Location = new FaceLocation { X = 10, Y = 5, Width = 20, Height = 20 } };

            Assert.True(FaceOperations.ProcessFaceDetected(basePhoto, new FaceDetectedEventArgs { BasePhoto = basePhoto, DetectedFaces = new[] { detected } }));

            var face = Library.Get(mediaLibrary => mediaLibrary.Entities.Face.Single(item => item.FKFile == photo.PKFile));
            Assert.Equal(detected.Guid, face.Guid);
            Assert.Equal("10,5,20,20", face.Location);
            Assert.False(face.IsManual);
            Assert.True(Library.Get(mediaLibrary => File.GetFile(mediaLibrary.Entities, photo.PKFile).IsFaceDetected));
        }

        [Fact]
        public void FacesOfAPhotoChangedSinceItWasReadAreNotStored()
        {
            var photo = Library.AddPhoto();
            var basePhoto = ReadPhoto(photo, new FileInfo(photo.Uri.LocalPath).LastWriteTimeUtc.AddMinutes(-1));
            var detected = new DetectedFace { Guid = Guid.NewGuid().ToString(), Location = new FaceLocation { Width = 20, Height = 20 } };

            Assert.False(FaceOperations.ProcessFaceDetected(basePhoto, new FaceDetectedEventArgs { BasePhoto = basePhoto, DetectedFaces = new[] { detected } }));
            Assert.False(Library.Get(mediaLibrary => mediaLibrary.Entities.Face.Any(item => item.FKFile == photo.PKFile)));
        }

        [Fact]
        public void ConfirmingAFaceWithANewNameNamesItsPerson()
        {
            var face = Library.AddUnnamedPersonFace(Library.AddPhoto().PKFile);
            var name = "Alice " + face.PKFace;

            FaceOperations.ConfirmFace(face.PKFace, name);

            var stored = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace));
            var person = Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, stored.FKPerson));
            Assert.Equal(FaceState.Confirmed, stored.State);
            Assert.Equal(name, person.PersonName);
            Assert.Equal(face.PKFace, person.FKKeyFace);
            Assert.Contains(faceChanges, change => change.ChangedType == FaceDataChangedType.FaceConfirmed && change.Faces.Contains(stored));
            Assert.Contains(personChanges, change => change.ChangedType == FaceDataChangedType.PersonRenamed && change.Person == person);
        }

        [Fact]
        public void ConfirmingAFaceForAnExistingPersonMovesItThere()
        {
            var photoKey = Library.AddPhoto().PKFile;
            var named = Library.AddUnnamedPersonFace(photoKey);
            var name = "Dora " + named.PKFace;
            FaceOperations.ConfirmFace(named.PKFace, name);
            var face = Library.AddUnnamedPersonFace(photoKey);
            var unnamedPersonKey = face.FKPerson;

            FaceOperations.ConfirmFace(face.PKFace, name.ToUpperInvariant());

            var stored = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace));
            Assert.Equal(Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, named.PKFace).FKPerson), stored.FKPerson);
            Assert.Equal(FaceState.Confirmed, stored.State);
            Assert.Contains(faceChanges, change => change.ChangedType == FaceDataChangedType.FaceModified &&
                change.PersonChangedFaces.Any(item => item.Key == unnamedPersonKey && item.Value == stored));
        }

        [Fact]
        public void RenamingAPersonChangesItsName()
        {
            var face = Library.AddUnnamedPersonFace(Library.AddPhoto().PKFile);
            FaceOperations.ConfirmFace(face.PKFace, "Bert " + face.PKFace);
            var personKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).FKPerson);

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

            FaceOperations.RenamePerson(personKey, string.Empty);

            Assert.Equal("Emil " + face.PKFace, Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, personKey).PersonName));
            Assert.Throws<ArgumentException>(() => FaceOperations.RenamePersons(new long[0], "Nobody", -1));
        }

        /// <summary>The photo as the engine reads it, at the given file time.</summary>
        private static Photo ReadPhoto(File photo, DateTime modificationTime)
        {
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
