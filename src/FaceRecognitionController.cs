/*
 * Connects a single shared controller between the local media library and the face scanner.
 * Library events for changed files, drive changes, folder renames, completed thumbnail tasks and
 * edited faces become queued requests to detect, identify or cancel detection of photos. Scanner
 * events come back the other way: detection and match results are saved through FaceOperations,
 * work is queued again when a save fails, and scan start, end and progress reach the UI through
 * the WPF dispatcher. Nothing is detected until Initialize has run and the scanner reports
 * success. Shared state is the initialization state (under syncObj), a user-stop flag, the key of
 * the photo being force-detected and a persisted auto-detection setting.
 */
using Nero.FileScannerLib;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmBasics;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.Library.Diagnostics;
using Nero.Library.Helper;
using Nero.MediaLibrary;
using Elnolin.Plugin.FaceScannerLib;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.Properties;
using Elnolin.Sdk.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using System.Windows.Threading;

namespace Elnolin.Plugins.FaceRecognition
{
    public class FaceRecognitionController
    {
        /// <summary>
        /// Created by the static constructor. Because the constructor is private, this is the only
        /// instance, so the library and face-data handlers are attached a single time.
        /// </summary>
        private static readonly FaceRecognitionController instance;       
        /// <summary>
        /// Moves from Uninitialized to Processing in Initialize, then to Success or Failed in
        /// FaceScanner_InitializeFinished, and back to Uninitialized in Shutdown. It is read and
        /// written only under syncObj. Only Success lets detection or identification run.
        /// </summary>
        private FaceScannerInitializeState scannerInitializeState = FaceScannerInitializeState.Uninitialized;
        /// <summary>
        /// A modified photo is cancelled in the scanner only if its ChangedProperties shares at
        /// least one name with this list. Other property edits are ignored.
        /// </summary>
        private string[] careFileProperties = new string[] 
        {
            "FileModificationTime", 
        };

        /// <summary>
        /// The library whose events drive the scanner. Its BeginInvoke and Invoke run queries on
        /// the library's own dispatcher.
        /// </summary>
        private LibraryAdapter libraryAdapter = MediaLibraries.LocalLibrary;
        private Object syncObj = new Object();
        /// <summary>
        /// -1 means no photo is being force-detected. Any other value is the key whose FaceDetected
        /// result raises ForceDetectingStateChanged with Ended or Error.
        /// </summary>
        private long forceDetectingPhotoKey = -1;
        /// <summary>
        /// Set only when StopScan's scanner Stop succeeds and cleared only by RestartScan. While it
        /// is true, CheckFaceDetectable is false, so automatic detection stays off until
        /// TryRestartScan runs or auto detection is re-enabled.
        /// </summary>
        private bool isUserCancelDetect = false;

        /// <summary>
        /// Raised with a null sender, from pool threads or scanner callbacks, so handlers may run
        /// off the UI thread.
        /// </summary>
        public event EventHandler<ForceDetectingEventArgs> ForceDetectingStateChanged;
        public event EventHandler<FaceScannerStateChangedEventArgs> FaceScannerStateChanged;

        static FaceRecognitionController()
        {
            instance = new FaceRecognitionController();
            Trace.SetMark(typeof(FaceRecognitionController).FullName + " (.cctor)");
        }

        private FaceRecognitionController()
        {
            Trace.SetMark(this.GetType().FullName + " (.ctor)");

            // Attached at construction, but detection calls inside these handlers pass through
            // CheckFaceDetectable, which stays false until the scanner has initialized
            // successfully.
            libraryAdapter.FilesChanged += new EventHandler<MediaLibraryFilesChangedEventArgs>(LibraryAdapter_FilesChanged);
            libraryAdapter.DeviceChanged += LibraryAdapter_DeviceChanged;
            libraryAdapter.FolderRenamed += LibraryAdapter_FolderRenamed;

            libraryAdapter.TaskScheduler.TaskCompleted += TaskScheduler_TaskCompleted;

            FaceOperations.FaceChanged += new EventHandler<FaceDataChangedEventArgs>(HandleFaceDataChanged);
        }

        public static FaceRecognitionController Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Once thumbnails are extracted or upgraded there is image data to scan, so a general
        /// detection pass is queued.
        /// </summary>
        private void TaskScheduler_TaskCompleted(Object sender, TaskCompletedEventArgs e)
        {
            if (e.Task is ThumbnailExtractionTask || e.Task is ThumbnailUpgradeTask)
            {
                StartDetectFaces();
            }
        }

        /// <summary>
        /// Photos deleted before their faces were detected, and photos whose watched properties
        /// changed, are cancelled in the scanner, which then restarts detection. Only when there
        /// are no such photos do additions alone start a pass. Example: one deleted undetected
        /// photo plus two added photos gives one key, so CancelDetectPhotos runs and
        /// StartDetectFaces is not called here.
        /// </summary>
        private void LibraryAdapter_FilesChanged(object sender, MediaLibraryFilesChangedEventArgs e)
        {
            IList<long> modifiedFilesKeys = null;
            if (CheckFaceDetectable())
            {
                List<long> photosKeys = new List<long>();
                if (e.Deleted.Any())
                {
                    var deletedPhotos = e.Deleted.Where((file) => file.MediaKind == MediaKind.Photo)
                          .Where((file) => !file.IsFaceDetected).Select((file) => file.PKFile).ToList();
                    photosKeys.AddRange(deletedPhotos);
                }

                if (e.Modified.Any())
                {
                    // A null ChangedProperties means the file is skipped, not treated as changed.
                    modifiedFilesKeys = e.Modified.Where((file) => file.ChangedProperties != null && file.ChangedProperties.Intersect(careFileProperties).Any())
                        .Where((file) => file.MediaKind == MediaKind.Photo)
                        .Select((file) => file.PKFile).ToList();
                    photosKeys.AddRange(modifiedFilesKeys);
                }

                if (photosKeys.Any())
                {
                    CancelDetectPhotos(photosKeys);
                }
                else if (e.Added.Any())
                {
                    StartDetectFaces();
                }
            }

            // Runs even while detection is off, so face records are cleaned whenever a photo is
            // deleted.
            if (e.Deleted.Any(item => item.MediaKind == MediaKind.Photo))
            {
                FaceOperations.CleanFaces();
            }
        }

        /// <summary>
        /// A connected drive queues a general detection pass. A disconnected drive cancels
        /// detection of every error-free photo on that drive, found by a query on the library
        /// dispatcher.
        /// </summary>
        private void LibraryAdapter_DeviceChanged(Object sender, MediaLibraryDeviceChangedEventArgs e)
        {
            if (e == null || e.Drive == null || !CheckFaceDetectable())
                return;

            if (e.Drive.IsConnected)
            {
                StartDetectFaces();
            }
            else
            {
                String mediaKindString = MediaKind.Photo.ToString();
                libraryAdapter.BeginInvoke(mediaLibrary =>
                {
                    // StateInternal is a bit field. A null value or a clear HasError bit both
                    // count as usable, so files flagged with errors are left out.
                    IQueryable<Nero.Framework.MediaLibrary.File> files = mediaLibrary.Entities.File
                        .Where((file) => file.MediaKindString == mediaKindString && (file.StateInternal == null || (file.StateInternal & (int)Nero.Framework.SmmContracts.MediaLibrary.FileState.HasError) == 0));
                    // Pairs each photo with every drive and keeps the pairs whose DriveId matches
                    // and whose drive is the event's PKDrive. The list holds file keys.
                    var drives = files.SelectMany((file) => mediaLibrary.Entities.Drive, (file, drive) => new { file, drive })
                        .Where((h) => h.file.DriveId == h.drive.DriveId && h.drive.PKDrive == e.Entity.PKDrive)
                        .Select((h) => h.file.PKFile).ToList();
                    if (drives != null && drives.Any())
                    {
                        CancelDetectPhotos(drives);
                    }
                });
            }
        }

        /// <summary>
        /// Photos whose FKFolder equals the renamed folder's PKFolder are cancelled in the scanner.
        /// The same HasError filter as for drives applies.
        /// </summary>
        private void LibraryAdapter_FolderRenamed(Object sender, FolderRenameEventArgs e)
        {
            if (!CheckFaceDetectable())
            {
                return;
            }

            libraryAdapter.BeginInvoke(mediaLibrary =>
                {
                    String mediaKindString = MediaKind.Photo.ToString();
                    IQueryable<Nero.Framework.MediaLibrary.File> files = mediaLibrary.Entities.File
                        .Where((file) => file.MediaKindString == mediaKindString && (file.StateInternal == null || (file.StateInternal & (int)FileState.HasError) == 0));
                    var folders = files.SelectMany((file) => mediaLibrary.Entities.Folder, (file, folder) => new { file, folder })
                        .Where((h) => (h.folder.PKFolder == h.file.FKFolder && h.folder.PKFolder == e.Entity.PKFolder))
                        .Select((h) => h.file.PKFile).ToList();
                    if (folders != null && folders.Any())
                    {
                        CancelDetectPhotos(folders);
                    }
                });
        }

        private void HandleFaceDataChanged(Object sender, FaceDataChangedEventArgs e)
        {
            // Only FaceModified changes start identification. Other change types are ignored.
            if (e.ChangedType != FaceDataChangedType.FaceModified || !CheckFaceDetectable())
            {
                return;
            }

            StartIdentifyFaces();
        }

        /// <summary>
        /// Unsubscribes itself first, so each Initialize call has its result handled once. On
        /// failure the state becomes Failed, and a later Initialize call returns at once until
        /// Shutdown resets it to Uninitialized.
        /// </summary>
        private void FaceScanner_InitializeFinished(Object sender, InitializeFinishedEventArgs e)
        {
            FaceScanner.Instance.InitializeFinished -= FaceScanner_InitializeFinished;
            if (e.ResultType == InitializeResultType.Success)
            {
                lock (syncObj)
                {
                    this.scannerInitializeState = FaceScannerInitializeState.Success;
                }
                // The state is still Success here, so turning auto detection on later goes through
                // RestartScan instead of Initialize.
                if (IsDisableAutoDetection)
                    return;
                StartDetectFaces();
                StartIdentifyFaces();
            }
            else
            {
                lock (syncObj)
                {
                    this.scannerInitializeState = FaceScannerInitializeState.Failed;
                }
                System.Diagnostics.Trace.TraceInformation(e.Message);
            }
        }

        /// <summary>
        /// Raises FaceScannerStateChanged on the calling thread, then posts the view model update
        /// to the application dispatcher so it runs on the UI thread.
        /// </summary>
        private void FaceScanner_ScanStarted(Object sender, EventArgs e)
        {
            var handler = FaceScannerStateChanged;
            if (handler != null)
            {
                handler(this, new FaceScannerStateChangedEventArgs()
                {
                    IsStarted = true
                });
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                FaceScanProgressViewModel.Instance.StartStop(true);
            }));
        }

        private void FaceScanner_ScanEnded(Object sender, EventArgs e)
        {
            var handler = FaceScannerStateChanged;
            if (handler != null)
            {
                handler(this, new FaceScannerStateChangedEventArgs()
                {
                    IsStarted = false
                });
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                FaceScanProgressViewModel.Instance.StartStop(false);
            }));

            // Queued at SystemIdle priority, so CleanAll runs on the library dispatcher after more
            // urgent library work.
            libraryAdapter.BeginInvoke(DispatcherPriority.SystemIdle, mediaLibrary =>
            {
                FaceOperations.CleanAll();
            });
        }

        /// <summary>
        /// Progress arrives on the scanner's thread and is posted to the UI dispatcher without
        /// waiting.
        /// </summary>
        private void FaceScanner_DetectProgressChanged(Object sender, FaceDetectProgressChangedEventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                FaceScanProgressViewModel.Instance.UpdateProgress(e);
            }));
        }

        /// <summary>
        /// Results for cancelled photos are not saved. If saving fails, the photo is tried again:
        /// through ForceDetectFace if it is the force-detected photo, otherwise through a new
        /// detection pass, and in that case no ForceDetectingStateChanged is raised. A successful
        /// save that reports faces queues identification.
        /// </summary>
        private void FaceScanner_FaceDetected(Object sender, FaceDetectedEventArgs e)
        {
            if (e == null)
                return;
            if (e.BasePhoto != null && !e.BasePhoto.IsCanceled)
            {
                if (!FaceOperations.ProcessFaceDetected(e.BasePhoto, e))
                {
                    if (e.BasePhoto != null && e.BasePhoto.PhotoKey == forceDetectingPhotoKey)
                    {
                        ForceDetectFace(forceDetectingPhotoKey);
                    }
                    else
                    {
                        StartDetectFaces();
                    }
                    return;
                }
                else if (e.DetectedFaces != null)
                {
                    StartIdentifyFaces();
                }
            }

            // Reached after a successful save or for a cancelled photo. For the force-detected
            // photo, Ended is reported only if the entity exists, the photo was not cancelled and
            // it is now marked IsFaceDetected; otherwise Error is reported.
            if (e.BasePhoto != null && e.BasePhoto.PhotoKey == forceDetectingPhotoKey)
            {
                ForceDetectingEventArgs args = new ForceDetectingEventArgs()
                {
                    PhotoKey = forceDetectingPhotoKey,
                    State = e.BasePhoto.PhotoEntity != null && !e.BasePhoto.IsCanceled && e.BasePhoto.PhotoEntity.IsFaceDetected ?
                            ForceDetectingState.Ended : ForceDetectingState.Error
                };
                var handler = ForceDetectingStateChanged;
                if (handler != null)
                {
                    handler(null, args);
                }
            }
        }

        /// <summary>
        /// A null MatchedFace is saved with match key -1. If saving fails, a forced identification
        /// is restarted on a pool thread when the scanner is available; otherwise normal
        /// identification is queued behind the usual gate.
        /// </summary>
        private void FaceScanner_FaceIdentified(Object sender, FaceIdentifiedEventArgs e)
        {
            long faceKey = -1;
            if (e.MatchedFace != null)
            {
                faceKey = e.MatchedFace.FaceKey;
            }

            if (!FaceOperations.SaveFaceMatches(e.RecognizedFace.FaceKey, faceKey, e.MatchedScore))
            {
                if (e.IsForce)
                {
                    CustomThreadPool.QueueUserWorkItem(new Action(() =>
                    {
                        if (IsFaceScannerAvailable())
                        {
                            FaceScanner.Instance.ForceStartIdentifyFaces();
                        }
                    }));
                }
                else
                {
                    StartIdentifyFaces();
                }
            }
        }


        /// <summary>
        /// The state check and the move to Processing happen together under the lock, so a second
        /// caller returns at once. Face data is cleaned, then the handlers are attached before the
        /// scanner's Initialize is called, so they are in place when it reports.
        /// </summary>
        public void Initialize()
        {
            lock (syncObj)
            {
                if (this.scannerInitializeState != FaceScannerInitializeState.Uninitialized)
                    return;
                this.scannerInitializeState = FaceScannerInitializeState.Processing;
            }

            FaceOperations.CleanAll();

            FaceScanner.Instance.InitializeFinished += FaceScanner_InitializeFinished;
            FaceScanner.Instance.ScanStarted += FaceScanner_ScanStarted;
            FaceScanner.Instance.ScanEnded += FaceScanner_ScanEnded;
            FaceScanner.Instance.FaceDetected += FaceScanner_FaceDetected;
            FaceScanner.Instance.FaceIdentified += FaceScanner_FaceIdentified;
            FaceScanner.Instance.DetectProgressChanged += FaceScanner_DetectProgressChanged;
            // The same library face folder is used for both face images and identification. The
            // eye distance limits and the minimum match score come from settings.
            FaceScanner.Instance.Initialize(new FaceScannerSettings()
            {
                FaceImageFolderPath = Nero.MediaLibrary.Extensions.GetFaceRootFolder(libraryAdapter),
                FaceIdentifyFolderPath = Nero.MediaLibrary.Extensions.GetFaceRootFolder(libraryAdapter),
                MinEyeDistance = Settings.Default.MinEyeDistance,
                MaxEyeDistance = Settings.Default.MaxEyeDistance,
                FaceMatchScore = CommonSettings.Instance.MinMatchedScore
            });
        }

        /// <summary>Whether faces are being detected and identified now.</summary>
        public bool IsEnableRecognizeMode
        {
            get { return CheckFaceDetectable(); }
        }

        /// <summary>Detects and identifies the faces not handled yet.</summary>
        public void RefreshFaceStatus()
        {
            StartDetectFaces();
            StartIdentifyFaces();
        }

        /// <summary>
        /// True only when initialization succeeded, the user has not stopped scanning and auto
        /// detection is enabled. The automatic detection and identification paths check it.
        /// </summary>
        private bool CheckFaceDetectable()
        {
            return IsFaceScannerAvailable() && !isUserCancelDetect && !IsDisableAutoDetection;
        }

        /// <summary>
        /// Does something only after the user stopped scanning and only while auto detection is
        /// enabled.
        /// </summary>
        public void TryRestartScan()
        {
            if (isUserCancelDetect && !IsDisableAutoDetection)
            {
                RestartScan(false);
            }
        }

        /// <summary>
        /// The scanner restart runs on a pool thread. With isForce, as when auto detection is
        /// re-enabled, the stop flag is cleared even if Restart returns false. From TryRestartScan
        /// the flag is cleared only when Restart succeeds. Detection and identification start only
        /// if the gate then passes.
        /// </summary>
        private void RestartScan(Boolean isForce)
        {
            CustomThreadPool.QueueUserWorkItem(new Action(() =>
            {
                Boolean isRestarted = FaceScanner.Instance.Restart();
                if (isForce | isRestarted)
                {
                    isUserCancelDetect = false;
                    if (CheckFaceDetectable())
                    {
                        FaceScanner.Instance.StartDetectFaces();
                        FaceScanner.Instance.StartIdentifyFaces();
                    }
                }
            }));
        }

        /// <summary>
        /// The stop flag is set only if the scanner reports that it stopped, so a failed Stop
        /// leaves automatic detection on.
        /// </summary>
        public void StopScan()
        {
            CustomThreadPool.QueueUserWorkItem(new Action(() =>
            {
                if (FaceScanner.Instance.Stop())
                {
                    isUserCancelDetect = true;
                }
            }));
        }


        /// <summary>
        /// Resets the state first so that queued gate checks fail, detaches the scanner handlers,
        /// then shuts the scanner down, and finally detaches the library and face-data handlers.
        /// Those were attached in the constructor, so a later Initialize reattaches only the
        /// scanner handlers.
        /// </summary>
        public void Shutdown()
        {
            lock (syncObj)
            {
                this.scannerInitializeState = FaceScannerInitializeState.Uninitialized;
            }

            FaceScanner.Instance.InitializeFinished -= FaceScanner_InitializeFinished;
            FaceScanner.Instance.FaceDetected -= FaceScanner_FaceDetected;
            FaceScanner.Instance.FaceIdentified -= FaceScanner_FaceIdentified;
            FaceScanner.Instance.ScanStarted -= FaceScanner_ScanStarted;
            FaceScanner.Instance.ScanEnded -= FaceScanner_ScanEnded;
            FaceScanner.Instance.DetectProgressChanged -= FaceScanner_DetectProgressChanged;
            FaceScanner.Instance.Shutdown();

            libraryAdapter.FilesChanged -= LibraryAdapter_FilesChanged;
            libraryAdapter.DeviceChanged -= LibraryAdapter_DeviceChanged;
            libraryAdapter.FolderRenamed -= LibraryAdapter_FolderRenamed;

            libraryAdapter.TaskScheduler.TaskCompleted -= TaskScheduler_TaskCompleted;
            FaceOperations.FaceChanged -= HandleFaceDataChanged;
        }

        /// <summary>
        /// Cancels first and then restarts detection, both in one pool work item, so the new pass
        /// starts only after the cancel returns. The restart is skipped when the gate fails.
        /// </summary>
        private void CancelDetectPhotos(IEnumerable<long> photos)
        {
            if (photos != null && photos.Any())
            {
                CustomThreadPool.QueueUserWorkItem(new Action(() =>
                {
                    FaceScanner.Instance.CancelDetect(photos);
                    if (!CheckFaceDetectable())
                        return;
                    FaceScanner.Instance.StartDetectFaces();
                }));
            }
        }

        /// <summary>
        /// On a pool thread, checks synchronously on the library dispatcher that the photo exists
        /// and has no HasError bit. Only then does it record the photo as the force-detecting key
        /// and raise Started. Only scanner availability is checked, so this works while automatic
        /// detection is off.
        /// </summary>
        public void ForceDetectFace(long photoKey)
        {
            CustomThreadPool.QueueUserWorkItem(new Action(() =>
            {
                if (!IsFaceScannerAvailable())
                    return;
                // Cleared before the check, so a photo that fails it leaves no earlier key for
                // FaceScanner_FaceDetected to match.
                forceDetectingPhotoKey = -1;
                bool shouldForceDetect = false;
                libraryAdapter.Invoke(mediaLibrary =>
                {
                    Nero.Framework.MediaLibrary.File file = Nero.Framework.MediaLibrary.File.GetFile(mediaLibrary.Entities, photoKey);
                    if (file != null && (!file.StateInternal.HasValue || (file.StateInternal & (int)Nero.Framework.SmmContracts.MediaLibrary.FileState.HasError) == 0))
                    {
                        shouldForceDetect = true;
                    }
                }, DispatcherPriority.Normal);

                if (shouldForceDetect)
                {
                    forceDetectingPhotoKey = photoKey;
                    var handler = ForceDetectingStateChanged;
                    if (handler != null)
                    {
                        handler(null, new ForceDetectingEventArgs()
                        {
                            PhotoKey = forceDetectingPhotoKey,
                            State = ForceDetectingState.Started
                        });
                    }
                    // The flag is true only when automatic detection is enabled and not stopped by
                    // the user.
                    FaceScanner.Instance.ForceDetectFaceFromPhoto(photoKey, !IsDisableAutoDetection && !isUserCancelDetect);
                }
            }));
        }

        /// <summary>
        /// The gate is checked on the pool thread just before the scanner call, so a state change
        /// made after queueing still applies. StartIdentifyFaces works the same way.
        /// </summary>
        private void StartDetectFaces()
        {
            CustomThreadPool.QueueUserWorkItem(new Action(() =>
            {
                if (!CheckFaceDetectable())
                    return;
                FaceScanner.Instance.StartDetectFaces();
            }));
        }

        /// <summary>
        /// Stored in persisted settings and saved on every change; setting the current value does
        /// nothing. Disabling stops the scanner. Enabling calls Initialize if the state is
        /// Uninitialized, and otherwise (Processing, Success or Failed) force-restarts the scanner.
        /// </summary>
        public Boolean IsDisableAutoDetection
        {
            get
            {
                return Settings.Default.IsDisableAutoDetection;
            }
            set
            {
                if (value != Settings.Default.IsDisableAutoDetection)
                {
                    Settings.Default.IsDisableAutoDetection = value;
                    Settings.Default.Save();

                    if (value)
                    {
                        StopScan();
                    }
                    else
                    {
                        if (!IsFaceScannerInitialized())
                        {
                            Initialize();
                        }
                        else
                        {
                            RestartScan(true);
                        }
                    }
                }
            }
        }

        private bool IsFaceScannerAvailable()
        {
            lock (syncObj)
            {
                return this.scannerInitializeState == FaceScannerInitializeState.Success;
            }
        }

        /// <summary>
        /// True for Processing, Success and Failed. Only Uninitialized counts as not initialized.
        /// </summary>
        private bool IsFaceScannerInitialized()
        {
            lock (syncObj)
            {
                return this.scannerInitializeState != FaceScannerInitializeState.Uninitialized;
            }
        }

        private void StartIdentifyFaces()
        {
            CustomThreadPool.QueueUserWorkItem(new Action(() =>
            {
                if (!CheckFaceDetectable())
                    return;
                FaceScanner.Instance.StartIdentifyFaces();
            }));
        }
    }
}
