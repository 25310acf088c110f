/*
 * View model for one detected face in a library item, extending the library item view model with
 * face state, person data, commands and a lazily loaded thumbnail. FaceKind reports mirrored faces
 * as suggested ones. For unknown faces, a second unnamed-face state set by
 * CalculateUnnamedFaceState decides whether the face shows as suggested or confirmed. The commands
 * change no data themselves: they raise the static FaceChanged event with a FaceAction, and a
 * subscriber carries it out. FaceThumbnail returns a cached image, or the default icon while a
 * load is queued on one static STA background thread; the load fills FaceThumbnailCache and raises
 * a change so bindings read the getter again, and rendering callbacks count visible containers to
 * cancel a queued load.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Helpers;
    using Nero.Framework.MediaLibrary;
    using Nero.Framework.MediaLibrary.Helper;
    using Nero.Framework.SmmContracts.MediaLibrary;
    using Nero.Library;
    using Nero.MediaLibrary;
    using Elnolin.Plugin.FaceScannerLib;
    using Elnolin.Sdk.Properties;
    using Elnolin.Sdk.ViewModels;
    using Resources;

    /// <summary>
    /// Tells FaceChanged subscribers which action a command asked for.
    /// </summary>
    public class FaceActionEventArgs : EventArgs
    {
        public FaceActionEventArgs(FaceAction action)
        {
            Action = action;
        }

        public FaceAction Action { get; set; }
    }

    public class FaceItemViewModel : LibraryItemViewModel
    {
        /// <summary>
        /// Shared by every instance, so thumbnail loads and cache trimming run one at a time in
        /// queue order; CloseFaceThumbnailThread closes it and sets it to null.
        /// </summary>
        private static BackgroundThreadWithDispatcher faceThumbnailThread =
            new BackgroundThreadWithDispatcher("Face thumbnail retrieving thread", ApartmentState.STA);

        /// <summary>
        /// Placeholder face built by the private constructor: person keys are -1, the name is
        /// empty, and FaceThumbnail always gives the default icon.
        /// </summary>
        internal static readonly FaceItemViewModel Empty = new FaceItemViewModel(true);
        private static readonly BitmapImage defaultFaceThumbnail =
            ImageProvider.CreateImageSource(new Uri("pack://application:,,,/FaceRecognition;component/Resources/Icons/icon_face_default_thumbnail.png"), false);

        private bool isEmptyFace;

        /// <summary>
        /// Raw stored kind; it may hold MirroredFace, which FaceKind reports as SuggestedFace but
        /// IsSuggested and IsConfirmed read directly.
        /// </summary>
        private FaceState faceKind;
        private string faceLocation;

        /// <summary>
        /// Mutable struct field, so the loader lambda changes this instance's own copy. IsInit is
        /// cleared whenever FaceLocation changes, so the next load parses the new location again.
        /// </summary>
        private FaceSize Size;

        private bool isPhotoView;
        private string personName;

        /// <summary>
        /// Sets MediaKindString to the face kind; the file-based constructor below does not chain
        /// here and leaves it to the base class.
        /// </summary>
        public FaceItemViewModel()
        {
            unnamedFaceState = UnnamedFaceState.Undefined;
            MediaKindString = MediaKind.Face.ToString();
        }

        private UnnamedFaceState unnamedFaceState = UnnamedFaceState.Undefined;

        public FaceItemViewModel(Nero.Framework.MediaLibrary.File file) : base(file)
        {
        }

        /// <summary>
        /// Builds the Empty placeholder: chains to the default constructor, then flags the face as
        /// empty and gives it a blank person.
        /// </summary>
        private FaceItemViewModel(bool isEmptyFace) : this()
        {
            this.isEmptyFace = isEmptyFace;

            IsMarked = false;

            IsPhotoView = false;
            IsFileOffline = false;

            Person = new FacesPersonViewModel
            {
                PersonKey = -1,
                PersonName = string.Empty,
                PersonKeyFaceKey = -1
            };
        }

        /// <summary>
        /// Static, so a subscriber gets actions from every face and has to use the sender to tell
        /// which face the action is for.
        /// </summary>
        public static event EventHandler<FaceActionEventArgs> FaceChanged;

        private void OnFaceChanged(FaceActionEventArgs e)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            EventHandler<FaceActionEventArgs> handler = FaceChanged;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Static; raised from OnPropertyChanged whenever any instance reports an IsMarked change.
        /// </summary>
        public static event EventHandler IsMarkedChanged;

        public bool IsEmptyFace
        {
            get
            {
                return isEmptyFace;
            }
        }

        public FaceState FaceKind
        {
            get
            {
                // Treat FaceState.MirroredFace as FaceState.SuggestedFace
                return faceKind == FaceState.MirroredFace ? FaceState.SuggestedFace : faceKind;
            }

            // Stores the raw value, so setting MirroredFace keeps IsSuggested true while FaceKind
            // reads SuggestedFace; IsSuggested and IsConfirmed are notified because they depend on
            // it.
            set
            {
                if (faceKind != value)
                {
                    faceKind = value;
                    ReportPropertyChanged("FaceKind", "IsSuggested", "IsConfirmed");
                }
            }
        }

        /// <summary>
        /// Reports Undefined unless the face is unknown, so a stored unnamed state survives kind
        /// changes and comes back if the face becomes unknown again. The setter raises no change
        /// notification.
        /// </summary>
        public UnnamedFaceState UnnamedFaceState
        {
            get
            {
                return faceKind != FaceState.UnknownFace ? UnnamedFaceState.Undefined : unnamedFaceState;
            }

            private set
            {
                if (value != unnamedFaceState)
                {
                    unnamedFaceState = value;
                }
            }
        }

        public int UnnamedFaceStateAsNumber
        {
            get { return (int)UnnamedFaceState; }
            set
            {
                // Numbers outside the enum are ignored, so the state stays as it was.
                if (Enum.IsDefined(typeof(UnnamedFaceState), value))
                {
                    UnnamedFaceState = (UnnamedFaceState)value;
                }
            }
        }

        /// <summary>
        /// The getter goes through FaceKind, so a stored MirroredFace reads as the SuggestedFace
        /// number; undefined numbers are ignored by the setter.
        /// </summary>
        public int FaceKindAsNumber
        {
            get { return (int)FaceKind; }
            set
            {
                if (Enum.IsDefined(typeof(FaceState), value))
                {
                    // A MirroredFace number is stored as SuggestedFace, so this path never puts
                    // MirroredFace into the raw field.
                    if (value == (int) FaceState.MirroredFace)
                        FaceKind = FaceState.SuggestedFace;
                    else
                        FaceKind = (FaceState) value;
                }
            }
        }

        public long FaceKey { get; set; }
        public long MatchedFaceKey { get; set; }

        public double MatchingScore { get; set; }

        public string FaceGuid { get; set; }

        /// <summary>
        /// Changing the location clears Size.IsInit so the next thumbnail load takes the face size
        /// from the new location.
        /// </summary>
        public string FaceLocation
        {
            get { return faceLocation; }
            set
            {
                if (faceLocation != value)
                {
                    faceLocation = value;

                    Size.IsInit = false;
                }
            }
        }

        public bool IsPhotoView
        {
            get { return isPhotoView; }
            set
            {
                if (isPhotoView != value)
                {
                    isPhotoView = value;
                    ReportPropertyChanged("IsPhotoView");
                }
            }
        }

        public string FaceKindDescription
        {
            get
            {
                switch (FaceKind)
                {
                    case FaceState.ConfirmedFace:
                        return global::Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_CONFIRMED_PHOTOS;
                    case FaceState.MirroredFace:
                    case FaceState.SuggestedFace:
                        return global::Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_SUGGESTED_PHOTOS;
                    // Unknown faces take their text from the unnamed state; Undefined there, or
                    // any kind not listed, gives an empty string.
                    case FaceState.UnknownFace:
                        switch (UnnamedFaceState)
                        {
                            case UnnamedFaceState.Suggested:
                                return global::Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_SUGGESTED_PHOTOS;
                            case UnnamedFaceState.Confirmed:
                                return global::Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_CONFIRMED_PHOTOS;
                        }

                        break;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Localized prefix and PersonName joined by a space; the PersonName setter notifies this
        /// property.
        /// </summary>
        public string IsThisPerson
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} {1}",
                    global::Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_NOTPERSONFACE, PersonName);
            }
        }

        public FacesPersonViewModel Person { get; set; }

        public long PersonKey { get; set; }

        public string PersonName
        {
            get { return personName; }
            set
            {
                if (personName != value)
                {
                    personName = value;
                    ReportPropertyChanged("PersonName", "IsThisPerson", "FaceInfo");
                }
            }
        }

        public long PersonKeyFace { get; set; }

        public int PersonKindAsNumber { get; set; }

        public long FolderKey { get; set; }

        /// <summary>
        /// Reads the raw field, so MirroredFace counts as suggested; an unknown face counts only
        /// when its unnamed state is Suggested.
        /// </summary>
        public bool IsSuggested
        {
            get { return faceKind == FaceState.MirroredFace || faceKind == FaceState.SuggestedFace || (faceKind == FaceState.UnknownFace && unnamedFaceState == UnnamedFaceState.Suggested); }
        }

        public bool IsConfirmed
        {
            get { return faceKind == FaceState.ConfirmedFace || (faceKind == FaceState.UnknownFace && unnamedFaceState == UnnamedFaceState.Confirmed); }
        }

        /// <summary>
        /// Copies file-level metadata from another face but none of the face fields (key, kind,
        /// location, person), then reports every property changed; a null argument does nothing.
        /// </summary>
        public void UpdateFromFaceItemViewModel(FaceItemViewModel face)
        {
            if (face != null)
            {
                FileKey = face.FileKey;
                RawFolderName = face.RawFolderName;
                RawFileName = face.RawFileName;
                Extension = face.Extension;
                ThumbnailState = face.ThumbnailState;
                Guid = face.Guid;
                FileCreationTime = face.FileCreationTime;
                FileModificationTime = face.FileModificationTime;
                ItemCreationTime = face.ItemCreationTime;
                ItemImportTime = face.ItemImportTime;
                IsFileOffline = face.IsFileOffline;
                FileSize = face.FileSize;
                Width = face.Width;
                Height = face.Height;
                IsMarked = face.IsMarked;
                IsHidden = face.IsHidden;
                MediaObjectFolderId= face.MediaObjectFolderId;
                MimeType = face.MimeType;
                IsFileRemoved = face.IsFileRemoved;
                Longitude = face.Longitude;
                Latitude = face.Latitude;

                ReportAllPropertiesChanged();
            }
        }

        /// <summary>
        /// Named faces are refused with a trace error and left unchanged. Any other face is forced
        /// to UnknownFace without a FaceKind notification, and then gets its unnamed state.
        /// </summary>
        public void CalculateUnnamedFaceState(bool isKeyUnnamedFace, FaceItemViewModel matchedFace)
        {
            if (!String.IsNullOrEmpty(personName))
            {
                Trace.TraceError("Calculate unnamed face state for a named face, error!");
                return;
            }

            if (faceKind != FaceState.UnknownFace)
            {
                faceKind = FaceState.UnknownFace;
            }
            
            // The key face of an unnamed group is confirmed whatever it matched.
            if (isKeyUnnamedFace)
            {
                // means it is confirmed face
                unnamedFaceState = UnnamedFaceState.Confirmed;

                ReportPropertyChanged("UnnamedFaceState", "FaceKindDescription", "IsSuggested", "IsConfirmed");
                return;
            }

            // With no match, or a match that is not itself unknown, the stored unnamed state is
            // kept and no change is reported.
            if (matchedFace == null ||
                matchedFace.FaceKind != FaceState.UnknownFace)
            {
                return;
            }

            if (matchedFace.UnnamedFaceState == UnnamedFaceState.Suggested)
            {
                unnamedFaceState = UnnamedFaceState.Suggested;
            }
            else if (matchedFace.UnnamedFaceState == UnnamedFaceState.Confirmed)
            {
                // Strict comparison: with MinConfirmedScore 0.8, a score of 0.85 gives Confirmed,
                // and exactly 0.8 gives Suggested.
                unnamedFaceState = MatchingScore > CommonSettings.Instance.MinConfirmedScore
                    ? UnnamedFaceState.Confirmed
                    : UnnamedFaceState.Suggested;
            }

            // Also reached when the match's unnamed state is Undefined; the state is then
            // unchanged but the change is still reported.
            ReportPropertyChanged("UnnamedFaceState", "FaceKindDescription", "IsSuggested", "IsConfirmed");
        }

        public void OnRemoved()
        {
            // Drops this face's cached image, keyed by FaceKey, so a later thumbnail read loads it
            // again.
            FaceThumbnailCache.Remove(FaceKey);
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // Turns the per-instance IsMarked change into the static IsMarkedChanged event.
            if (propertyName == "IsMarked")
            {
                EventHandler handler = IsMarkedChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Safe to call more than once: after the first call the field is null and later calls do
        /// nothing.
        /// </summary>
        public static void CloseFaceThumbnailThread()
        {
            if (faceThumbnailThread != null)
            {
                faceThumbnailThread.Close();
                faceThumbnailThread = null;
            }
        }

        /// <summary>
        /// Each of the three command getters builds a new always-executable command on every read;
        /// executing it only raises FaceChanged with the matching action.
        /// </summary>
        public ICommand RemoveConfirmedFaceCommand
        {
            get
            {
                return new GenericCommand
                {
                    CanExecuteCallback = e => true,
                    ExecuteCallback = e => { OnFaceChanged(new FaceActionEventArgs(FaceAction.Removed)); }
                };
            }
        }

        public ICommand ConfirmSuggestedFaceCommand
        {
            get
            {
                return new GenericCommand
                {
                    CanExecuteCallback = e => true,
                    ExecuteCallback = e => { OnFaceChanged(new FaceActionEventArgs(FaceAction.Confirmed)); }
                };
            }
        }

        public ICommand CancelSuggestedFaceCommand
        {
            get
            {
                return new GenericCommand
                {
                    CanExecuteCallback = e => true,
                    ExecuteCallback = e => { OnFaceChanged(new FaceActionEventArgs(FaceAction.Canceled)); }
                };
            }
        }

        /// <summary>
        /// Chooses the action by kind: confirmed gives Removed, suggested or mirrored gives
        /// Canceled, unknown gives Ignored. No CanExecuteCallback is set here.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return new GenericCommand
                {
                    ExecuteCallback = parameter =>
                    {
                        switch (FaceKind)
                        {
                            case FaceState.ConfirmedFace:
                                RemoveConfirmedFaceCommand.Execute(parameter);
                                break;

                            case FaceState.MirroredFace:
                            case FaceState.SuggestedFace:
                                CancelSuggestedFaceCommand.Execute(parameter);
                                break;

                            case FaceState.UnknownFace:
                                OnFaceChanged(new FaceActionEventArgs(FaceAction.Ignored));
                                break;

                            default:
                                // Any other FaceState value throws, with the raw stored kind in
                                // the message.
                                throw new InvalidOperationException("Not supported face kind" + faceKind);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Identity is FaceKey alone, so two view models of the same face are equal and hash alike
        /// even when their other properties differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as FaceItemViewModel);
        }

        public bool Equals(FaceItemViewModel other)
        {
            if (other == null)
                return false;

            return FaceKey == other.FaceKey;
        }

        public override int GetHashCode()
        {
            return FaceKey.GetHashCode();
        }

        /// <summary>
        /// Gives the base item's FileName, so all faces from one file print the same.
        /// </summary>
        public override string ToString()
        {
            return FileName;
        }

        /// <summary>
        /// Order: the empty face gets the default icon, a cache hit gets the cached image,
        /// otherwise a load is queued and the default is returned until the load reports
        /// FaceThumbnail changed.
        /// </summary>
        public ImageSource FaceThumbnail
        {
            get
            {
                if (isEmptyFace)
                {
                    return defaultFaceThumbnail;
                }

                var thumbnail = FaceThumbnailCache.TryGetThumbnail(FaceKey);
                if (thumbnail != null)
                {
                    return thumbnail;
                }

                RetrieveFaceThumbnailAsync();
                return defaultFaceThumbnail;
            }
        }

        /// <summary>
        /// Set by RenderingStopped and read on the thumbnail thread, hence volatile.
        /// </summary>
        private volatile bool shouldCancelRetrievingThumbnail;

        /// <summary>
        /// Keeps repeated getter reads from queuing more than one load for the same face.
        /// </summary>
        private volatile bool isRetrievingThumbnail;

        private void RetrieveFaceThumbnailAsync()
        {
            if (isRetrievingThumbnail)
            {
                return;
            }

            isRetrievingThumbnail = true;
            // Cleared so a stop from an earlier rendering pass does not cancel this new request.
            shouldCancelRetrievingThumbnail = false;

            faceThumbnailThread.BeginInvoke(() =>
            {
                // Runs on the thumbnail thread; if every container stopped rendering since the
                // load was queued, it is skipped and the flag is cleared for a later retry.
                if (shouldCancelRetrievingThumbnail)
                {
                    isRetrievingThumbnail = false;
                    return;
                }                

                using (Stream stream = FaceThumbnailProvider.Instance.GetThumbnailStream(FaceGuid))
                {
                    // Nothing is cached, so the next getter read queues another attempt.
                    if (stream == null)
                    {
                        isRetrievingThumbnail = false;
                        return;
                    }

                    // The size is parsed once per location; if parsing gives null, Height and
                    // Width keep their earlier values (zero at first) but IsInit is still set.
                    if (!Size.IsInit)
                    {
                        var faceLocation = Elnolin.Plugin.FaceScannerLib.FaceLocation.Parse(FaceLocation);
                        if (faceLocation != null)
                        {
                            Size.Height = faceLocation.Height;
                            Size.Width = faceLocation.Width;
                        }
                        Size.IsInit = true;
                    }
                    BitmapImage imageSource = ImageProvider.CreateImageSource(stream);

                    //need to fix width here, while face height not equals face width
                    if (imageSource != null)
                    {
                        double width = imageSource.Width;
                        double height = imageSource.Height;
                        // Scales width to the face height while keeping the image's aspect: an
                        // image of 120x160 with face height 200 gives width 120*200/160 = 150. The
                        // check avoids dividing by zero.
                        if (height > 0)
                        {
                            Size.Width = (int)(width * Size.Height / height);
                        }
                    }

                    // When the face area reaches OversizedFaceImageSize, the image is decoded
                    // again at StandardFaceImageHeight with width kept in ratio: 150x200 with
                    // standard height 100 gives width 150/200*100 = 75.
                    if (Size.Height * Size.Width >= CommonSettings.Instance.OversizedFaceImageSize)
                    {
                        int maxHeight = CommonSettings.Instance.StandardFaceImageHeight;
                        imageSource = ImageProvider.CreateImageSource(stream, (int)((double)Size.Width / Size.Height * maxHeight), maxHeight);
                    }

                    // Cleared before the change is reported, so a getter call made in response can
                    // queue a new load if the image did not reach the cache.
                    isRetrievingThumbnail = false;

                    // Reports only if this add succeeded or an entry for the key already exists,
                    // for example one added by another instance with the same FaceKey.
                    if (imageSource != null && (FaceThumbnailCache.Add(FaceKey, imageSource) ||
                        FaceThumbnailCache.TryGetThumbnail(FaceKey) != null))
                        ReportPropertyChanged("FaceThumbnail");
                }
            });
        }

        /// <summary>
        /// Queued on the thumbnail thread so trimming runs in order with loads that add to the
        /// cache; it does nothing once the thread is closed.
        /// </summary>
        public static void CutDownThumbnailCache(double reservedPercent)
        {
            if (faceThumbnailThread == null)
            {
                return;
            }
            faceThumbnailThread.BeginInvoke(() => { FaceThumbnailCache.CutDown(reservedPercent); });
        }

        /// <summary>
        /// Face dimensions used to size the thumbnail; IsInit says whether they were taken from the
        /// current FaceLocation.
        /// </summary>
        private struct FaceSize
        {
            internal int Height { get; set; }
            internal int Width { get; set; }
            internal bool IsInit { get; set; }
        }

        #region ItemInfo

        public static ImageSource DefaultFaceThumbnail
        {
            get { return defaultFaceThumbnail; }
        }

        /// <summary>
        /// Empty when Extension is blank, otherwise the localized type label followed by the
        /// extension.
        /// </summary>
        public string TypeInfo
        {
            get
            {
                if (String.IsNullOrWhiteSpace(Extension))
                    return string.Empty;

                return Elnolin.Sdk.Resources.Strings.IDS_TYPE + ": " + Extension;
            }
        }

        /// <summary>
        /// Same pattern as TypeInfo, using the tag string.
        /// </summary>
        public string TagInfo
        {
            get
            {
                if (String.IsNullOrWhiteSpace(TagString))
                    return string.Empty;

                return Elnolin.Sdk.Resources.Strings.IDS_TAGS + ": " + TagString;
            }
        }

        /// <summary>
        /// Not blank-checked, so a face without a name still gives the label followed by ": ".
        /// </summary>
        public string FaceInfo
        {
            get { return global::Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_FACES + ": " + personName; }
        }

        public static string PlaceInfo
        {
            get { return string.Empty; }
        }
        #endregion

        /// <summary>
        /// Number of containers currently rendering this item; changed with Interlocked so
        /// concurrent start and stop callbacks keep it exact.
        /// </summary>
        private int retrievingThumbnailCount = 0;

        #region overrides

        /// <summary>
        /// The base call is skipped for a null container but the count still rises, so a null start
        /// must be paired with a null stop.
        /// </summary>
        public override void RenderingStarted(FrameworkElement itemContainer)
        {
            if (itemContainer != null)
            {
                base.RenderingStarted(itemContainer);
            }

            Interlocked.Increment(ref retrievingThumbnailCount);
        }

        public override void RenderingStopped(FrameworkElement itemContainer)
        {
            if (itemContainer != null)
            {
                base.RenderingStopped(itemContainer);
            }

            // When the last container stops, a queued load is cancelled; a load already past its
            // first check still finishes.
            if (Interlocked.Decrement(ref retrievingThumbnailCount) == 0)
            {
                shouldCancelRetrievingThumbnail = true;
            }
        }

        #endregion

    }
}
