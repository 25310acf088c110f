/*
 * Exercises the face-recognition controller singleton against the shared media library. Tests seed
 * photos, faces and drives through the Library helper. They drive the controller through public
 * calls, its events, or private members reached by reflection, then assert on stored entities with
 * WaitFor where the outcome arrives later. xUnit builds a new class instance per test, so the
 * constructor initializes the same singleton before each one. Handlers and private flags a test
 * changes are restored in finally blocks, so the next test finds the controller as before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Elnolin.Plugin.FaceScannerLib;
using Elnolin.Plugins.FaceRecognition;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.MediaLibrary;
using File = Nero.Framework.MediaLibrary.File;
using Xunit;

namespace FaceRecognition.Tests
{
    public class ControllerTests
    {
        public ControllerTests()
        {
            // What the plug-in's start does while automatic detection is enabled.
            Assert.False(FaceRecognitionController.Instance.IsDisableAutoDetection);
            FaceRecognitionController.Instance.Initialize();
        }

        [Fact]
        public void AddedPhotosAreDetectedAndTheirFacesIdentified()
        {
            var photo = Library.AddPhoto();

            // The file is fetched again from the entities inside the predicate, so the check reads
            // the flag as the library stores it.
            Assert.True(Library.WaitFor(mediaLibrary => File.GetFile(mediaLibrary.Entities, photo.PKFile).IsFaceDetected));

            // A face added by hand starts the identification of the faces not identified yet:
            // the engine matches this one with nobody, so it becomes a new unnamed person.
            var face = Library.Get(mediaLibrary =>
            {
                // Created directly in the entities rather than through FaceOperations, so this
                // face has not been identified yet; the location string is x,y,width,height.
                var added = Face.CreateNewFace(mediaLibrary.Entities, photo.PKFile, "added", "1,1,10,10");
                mediaLibrary.Save();
                return added;
            });
            FaceOperations.AddManualFace(photo.PKFile, "manual", "2,2,10,10", null);
            // The wait passes only after identification has stored its result; the empty
            // PersonName checked next is what marks the new person as unnamed.
            Assert.True(Library.WaitFor(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).State == FaceState.Unmatched));
            var personKey = Library.Get(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace).FKPerson);
            Assert.Equal(string.Empty, Library.Get(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, personKey).PersonName));
        }

        [Fact]
        public void AForcedDetectionOfAPhotoThatCannotBeReadEndsInError()
        {
            var photo = Library.Get(mediaLibrary =>
            {
                // A random name in the temp folder that is never written, so the photo cannot be
                // read when detection is forced.
                var file = new File { Uri = new Uri(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg")), MediaKind = MediaKind.Photo };
                mediaLibrary.Entities.AddToFile(file);
                mediaLibrary.Save();
                return file;
            });
            var states = new List<ForceDetectingState>();
            EventHandler<ForceDetectingEventArgs> handler = (sender, e) =>
            {
                // The test reads the list under the same lock, so the handler and the test never
                // touch it at once. Events for other photos of the shared controller are dropped.
                lock (states)
                {
                    if (e.PhotoKey == photo.PKFile)
                    {
                        states.Add(e.State);
                    }
                }
            };
            FaceRecognitionController.Instance.ForceDetectingStateChanged += handler;
            try
            {
                FaceRecognitionController.Instance.ForceDetectFace(photo.PKFile);

                Assert.True(Library.WaitFor(mediaLibrary => { lock (states) { return states.Contains(ForceDetectingState.Error); } }));
                lock (states)
                {
                    // Started has to come before Error, so the first recorded state is checked
                    // rather than only its presence.
                    Assert.Equal(ForceDetectingState.Started, states.First());
                }
            }
            finally
            {
                // Removing the handler keeps it off the singleton for later tests.
                FaceRecognitionController.Instance.ForceDetectingStateChanged -= handler;
            }
        }

        [Fact]
        public void AFaceDetectedEventWithoutAPhotoIsPassedOver()
        {
            // The private detection handler is called with empty arguments that carry no photo.
            // The test passes if the call returns, since Invoke would surface any exception as a
            // TargetInvocationException.
            typeof(FaceRecognitionController).GetMethod("FaceScanner_FaceDetected", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(FaceRecognitionController.Instance, new object[] { FaceScanner.Instance, new FaceDetectedEventArgs() });
        }

        [Fact]
        public void DisconnectingADriveCancelsTheDetectionOfItsPhotosAlone()
        {
            var onConnectedDrive = Library.AddPhoto();
            var onRemovedDrive = Library.AddPhoto();
            var removedDrive = Library.Get(mediaLibrary =>
            {
                // Only the first drive is marked connected; the second keeps its default, and the
                // change raised for it stands for its removal.
                var connected = new Drive { DriveId = Guid.NewGuid().ToString(), IsConnected = true };
                var removed = new Drive { DriveId = Guid.NewGuid().ToString() };
                mediaLibrary.Entities.AddToDrive(connected);
                mediaLibrary.Entities.AddToDrive(removed);
                File.GetFile(mediaLibrary.Entities, onConnectedDrive.PKFile).DriveId = connected.DriveId;
                File.GetFile(mediaLibrary.Entities, onRemovedDrive.PKFile).DriveId = removed.DriveId;
                mediaLibrary.Save();
                return removed;
            });
            // The scanner's private set of photo keys to cancel; the test reads it under its lock
            // below.
            var canceled = (HashSet<long>)typeof(FaceScanner).GetField("canceledPhotos", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(FaceScanner.Instance);
            // The backing delegate of the adapter's DeviceChanged event, read so the test can
            // raise the event itself as a drive change would.
            var deviceChanged = (EventHandler<MediaLibraryDeviceChangedEventArgs>)typeof(LibraryAdapter)
                .GetField("DeviceChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MediaLibraries.LocalLibrary);
            var userCanceled = typeof(FaceRecognitionController).GetField("isUserCancelDetect", BindingFlags.NonPublic | BindingFlags.Instance);
            // Both photos finish their first detection before the drive change, so any cancel seen
            // later comes from that change.
            Assert.True(Library.WaitFor(mediaLibrary => onConnectedDrive.IsFaceDetected && onRemovedDrive.IsFaceDetected));

            try
            {
                // The user stops the scan right after the drive goes: no new scan clears the photos the engine was told to cancel.
                Library.Run(mediaLibrary =>
                {
                    deviceChanged(MediaLibraries.LocalLibrary, new MediaLibraryDeviceChangedEventArgs(removedDrive));
                    userCanceled.SetValue(FaceRecognitionController.Instance, true);
                });

                Assert.True(Library.WaitFor(mediaLibrary => { lock (canceled) { return canceled.Contains(onRemovedDrive.PKFile); } }));
                lock (canceled)
                {
                    // Only the photo on the removed drive may be canceled; the photo on the
                    // connected drive must not be in the set.
                    Assert.DoesNotContain(onConnectedDrive.PKFile, canceled);
                }
            }
            finally
            {
                // Clearing the flag again keeps later tests' scans from counting as stopped by the
                // user.
                userCanceled.SetValue(FaceRecognitionController.Instance, false);
            }
        }

        [Fact]
        public void DeletingPhotosCleansUpTheirDeletedFaces()
        {
            var photo = Library.AddPhoto();
            var face = Library.AddUnnamedPersonFace(photo.PKFile);
            Library.Run(mediaLibrary =>
            {
                // The face is marked deleted before its photo is removed; that is the case the
                // cleanup after a photo deletion has to handle.
                Face.GetFace(mediaLibrary.Entities, face.PKFace).State = FaceState.Deleted;
                mediaLibrary.Save();
            });

            Library.Run(mediaLibrary =>
            {
                mediaLibrary.Entities.DeleteObject(File.GetFile(mediaLibrary.Entities, photo.PKFile));
                mediaLibrary.Save();
            });

            Assert.True(Library.WaitFor(mediaLibrary => Face.GetFace(mediaLibrary.Entities, face.PKFace) == null));
            Assert.True(Library.WaitFor(mediaLibrary => Person.GetPerson(mediaLibrary.Entities, face.FKPerson) == null));
        }
    }
}
