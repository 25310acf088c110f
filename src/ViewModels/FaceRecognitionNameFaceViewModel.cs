/*
 * Drives the face-naming mode of the image edit view. It overlays a Canvas of face frame controls
 * on the host's annotation panel, loads the selected photo's faces from the local media library,
 * and passes naming, confirming, ignoring and manual face-adding actions to FaceOperations. One
 * shared instance listens for forced face detection to show a scanning indicator. StartNameFace
 * subscribes to selection, height, visible-rect, tool-window and face-change notifications, and
 * StopNameFace removes them again. Each selection change resolves the photo's library key from its
 * path, rebuilds the frames off the UI thread and posts them back to the dispatcher, where their
 * image-pixel locations are scaled to the panel and grouped into rows that set the Tab order.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Nero.Framework.MediaLibrary;
    using Nero.Framework.MediaLibrary.Helper;
    using Nero.Framework.SmmContracts.MediaLibrary;
    using Nero.Library;
    using Nero.Library.Helper;
    using Nero.MediaLibrary;
    using Elnolin.Plugin.FaceScannerLib;
    using Elnolin.Plugins.FaceRecognition.Controls;
    using Elnolin.Plugins.FaceRecognition.Helpers;
    using Elnolin.Plugins.FaceRecognition.Resources;
    using Elnolin.Sdk.Controls;
    using Elnolin.Sdk.Dialogs;
    using Elnolin.Sdk.Helper;
    using Elnolin.Sdk.ViewModels;

    /// <summary>
    /// Singleton: the private constructor and the static Instance keep a single object, which is
    /// disposed from Application.Exit.
    /// </summary>
    public sealed class FaceRecognitionNameFaceViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Fraction of the visible panel width and height used as the starting size of a manually
        /// drawn face; a visible area of 800 by 600 gives a 200 by 150 rectangle.
        /// </summary>
        private const double AddMissingFaceRectDefaultFactor = 0.25;

        /// <summary>
        /// Exclusive lower bound, in pixels, for both image dimensions: adding a missing face stays
        /// disabled unless width and height both exceed it, so a 20 by 500 image does not qualify.
        /// </summary>
        private const int ImageValidWidthHeight = 20;

        /// <summary>
        /// Sidebar control created by StartNameFace; while it is non-null naming mode counts as
        /// active, StopNameFace does its cleanup and the start command's Execute toggles to stop
        /// instead.
        /// </summary>
        private NameFaceControl nameFaceControl;

        /// <summary>
        /// Rectangle the user places in add-missing-face mode; created by
        /// StartAddMissingFaceCommand and dropped when that mode closes or naming stops.
        /// </summary>
        private AddMissingFaceControl addMissingFaceControl;
        
        /// <summary>
        /// Created on the first Started detection event and then reused; ClearFaceFrames puts it
        /// back on the canvas after clearing so a running scan stays visible.
        /// </summary>
        private LoadingIndicator loadingIndicator;

        /// <summary>
        /// Holds the face frames, the drawn missing-face control and the indicator;
        /// AddAnnotationPanel and RemoveAnnotationPanel attach it to and detach it from the host.
        /// </summary>
        private readonly Canvas annotationPanel = new Canvas();

        /// <summary>
        /// Cleared when the selected item reports an error state or when cropping a drawn face
        /// fails; StartAddMissingFaceCommand cannot execute while it is false.
        /// </summary>
        private bool isAddMissingFaceAvailable = true;
        
        /// <summary>
        /// True from the Started detection event for the selected photo until Ended, Error, a new
        /// key lookup or StopNameFace; while set, adding a missing face is disabled.
        /// </summary>
        private bool isScanningFaces;

        /// <summary>
        /// Gets or sets the <c>Canvas</c> height property notification.
        /// </summary>
        private PropertyBinding<double> canvasHeight;

        /// <summary>
        /// Gets or sets the current view mode property notification.
        /// </summary>
        private PropertyBinding<string> currentViewMode;

        /// <summary>
        /// Gets or sets the current selected media item property notification.
        /// </summary>
        private PropertyBinding<IUIMediaItem> selectedItem;

        /// <summary>
        /// Rebuilt for every new selection so that a change of the item's Height triggers a new key
        /// lookup and frame rebuild in selectedItemHeight_ValueChanged.
        /// </summary>
        private PropertyBinding<int> selectedItemHeight;

        /// <summary>
        /// Gets or sets the full screen window state notification.
        /// </summary>
        private PropertyBinding<bool> isFullScreenWindowOpen;

        /// <summary>
        /// Gets or sets the current selected item state.
        /// </summary>
        private FileStates selectedImageState = FileStates.UnKnown;

        /// <summary>
        /// Set by InitializeBindings and reset by ClearBindings; CanExecuteNamingFace returns false
        /// while it is unset.
        /// </summary>
        private bool isBindingsInitialized;

        /// <summary>
        /// Item for which isNameFaceButtonEnabled was last computed, so the file is reopened only
        /// when the host's selection changes.
        /// </summary>
        private IUIMediaItem previewSelectedItem;

        /// <summary>
        /// Cached result of CheckSelectedItem for previewSelectedItem.
        /// </summary>
        private bool isNameFaceButtonEnabled;

        /// <summary>
        /// Created on the first GetAnnotationPanelHost call; StartNameFace attaches
        /// VisiblePanelRectBindingValueChanged to it and StopNameFace detaches it.
        /// </summary>
        private PropertyBinding<IAnnotationPanelRect> visiblePanelRectBinding;

        /// <summary>
        /// Frames of the selected photo. In add-missing-face mode the list keeps frames that are
        /// off the canvas, so ClosePromptDialog can add them back; code that rebuilds frames clears
        /// the list in place.
        /// </summary>
        private IList<FaceFrameControl> faceFrames = new List<FaceFrameControl>();

        /// <summary>
        /// Library primary key of the selected photo, -1 until a lookup resolves it; detection
        /// events, face-change events and queued query results for other keys are ignored.
        /// </summary>
        private long selectedImageFileKey = -1;

        /// <summary>
        /// Runs once, for the shared instance, so the detection and exit handlers stay subscribed
        /// for the life of the application; Dispose removes the detection handler.
        /// </summary>
        private FaceRecognitionNameFaceViewModel()
        {
            FaceRecognitionController.Instance.ForceDetectingStateChanged += this.FaceRecognitionController_ForceDetectingStateChanged;
            Application.Current.Exit += this.Current_Exit;
        }

        /// <summary>
        /// Disposing on exit detaches the detection handler and disposes every property binding
        /// this object created.
        /// </summary>
        private void Current_Exit(object sender, ExitEventArgs e)
        {
            Instance.Dispose();
        }

        /// <summary>
        /// The controller may raise this from another thread, so the UI work is posted to the
        /// dispatcher.
        /// </summary>
        private void FaceRecognitionController_ForceDetectingStateChanged(object sender, ForceDetectingEventArgs e)
        {
            // Checked before posting, so a null argument fails on the raising thread and not
            // inside the queued action.
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The key is compared when the posted action runs, so an event that arrives after
                // the user has moved to another photo changes nothing.
                if (e.PhotoKey != this.selectedImageFileKey)
                {
                    return;
                }

                switch (e.State)
                {
                    case ForceDetectingState.Started:
                        if (this.annotationPanel != null)
                        {
                            if (this.loadingIndicator == null)
                            {
                                // The indicator is made once and kept for later scans of any
                                // photo.
                                this.loadingIndicator = new LoadingIndicator
                                {
                                    IsVisible = true,
                                    ShowInstantly = true,
                                    Text = Strings.IDS_PLUGIN_FACES_SCANNING
                                };
                            }

                            // A WPF panel does not accept the same child twice, so a repeated
                            // Started event must not add the indicator again; the flag is set and
                            // the indicator centered only when it is actually added.
                            if (!this.annotationPanel.Children.Contains(this.loadingIndicator))
                            {
                            this.isScanningFaces = true;
                                this.annotationPanel.Children.Add(this.loadingIndicator);
                            this.SetIndicatorPosition();
                            }
                        }

                        break;
                    case ForceDetectingState.Ended:
                    case ForceDetectingState.Error:
                        // Ended and Error are handled alike: the flag that blocks adding a missing
                        // face is cleared and the indicator is taken off the canvas if present.
                        this.isScanningFaces = false;
                        if (this.annotationPanel != null && this.annotationPanel.Children.Contains(this.loadingIndicator))
                        {
                            this.annotationPanel.Children.Remove(this.loadingIndicator);
                        }

                        break;
                }
            }));
        }

        private static readonly FaceRecognitionNameFaceViewModel instance = new FaceRecognitionNameFaceViewModel();

        static FaceRecognitionNameFaceViewModel()
        {
            // Explicit static constructor to tell C# compiler
            // not to mark type as beforefieldinit
            Nero.Library.Diagnostics.Trace.SetMark(typeof(FaceRecognitionNameFaceViewModel).FullName + " (.cctor)");
        }

        /// <summary>
        /// Gets the single instance of the <see cref="FaceRecognitionNameFaceViewModel" /> class.
        /// </summary>
        public static FaceRecognitionNameFaceViewModel Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Gets or sets Lazy ViewModel for ImageEdit page.
        /// </summary>
        public Lazy<ViewModelBase> LazyImageEditViewModel { get; set; }

        /// <summary>
        /// Ratio of the panel's displayed height to the image's pixel height, used to map stored
        /// face locations onto the canvas: a 600-pixel panel showing a 3000-pixel photo gives 0.2.
        /// Without a selected item, or with a zero height, it returns 1.0 so nothing divides by
        /// zero.
        /// </summary>
        private double ZoomFactor
        {
            get
            {
                if (this.selectedItem == null || this.selectedItem.Value == null || this.selectedItem.Value.Height == 0)
                {
                    return 1.0;
                }

                return annotationPanel.ActualHeight / this.selectedItem.Value.Height;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the add missing face mode is active
        /// </summary>
        public bool IsAddMissingFaceMode
        {
            get
            {
                return this.isAddMissingFaceMode;
            }

            set
            {
                // A change of mode is mirrored into the image edit view model's clip selection.
                // Reading LazyImageEditViewModel.Value requires the lazy to be assigned, and
                // creates its value if it does not exist yet.
                if (this.isAddMissingFaceMode != value)
                {
                    this.isAddMissingFaceMode = value;

                    var imageEditHosting = this.LazyImageEditViewModel.Value as IImageEditViewModel;
                    if (imageEditHosting != null)
                {
                        imageEditHosting.IsClipSelectionActive = value;
                    }

                    this.ReportPropertyChanged("IsAddMissingFaceMode");
                }
            }
        }

        private bool isAddMissingFaceMode;

        /// <summary>
        /// Gets or sets a value indicating whether the full screen window is open.
        /// </summary>
        public bool IsFullScreenWindowOpen { get; set; }

        /// <summary>
        /// Gets the bottom value of the current visible rect in the main view
        /// </summary>
        public double CurrentVisibleBottom
        {
            get
            {
                // GetAnnotationPanelHost also creates the VisiblePanelRect binding on its first
                // call.
                var host = GetAnnotationPanelHost();

                // -1 means there is nothing to lay out; UpdateAddMissingControlLayout returns
                // early on any negative value.
                if (!IsAnnotationPanelHostCreated || host == null || host.SelectedItem == null)
                {
                    return -1;
                }

                var visiblePanelRect = host.DisplayRect.ToPanelCoordinates();
                // A negative top is doubled before the height is added. For example, top -50 and
                // height 400 give 300, while top 20 and height 400 give 420.
                var top = visiblePanelRect.Top < 0 ? visiblePanelRect.Top * 2 : visiblePanelRect.Top;

                return top + visiblePanelRect.Height;
            }
        }

        /// <summary>
        /// Initializes property bindings.
        /// </summary>
        public void InitializeBindings()
        {
            // Does nothing before MainView exists or after a successful run, so it can be called
            // repeatedly; the full-screen binding is created only when the lazy value implements
            // IImageEditViewModel.
            if (!this.isBindingsInitialized && this.MainView != null)
            {
                this.currentViewMode = new PropertyBinding<string>(this.MainView, "ViewMode");
                this.currentViewMode.ValueChanged += this.currentViewMode_ValueChanged;

                // bind annotation panel act width
                this.canvasHeight = new PropertyBinding<double>(this.annotationPanel, "ActualHeight");
                this.canvasHeight.ValueChanged += this.canvasHeight_ValueChanged;

                // Reading Value here forces creation of the image edit view model.
                var imageEditHosting = this.LazyImageEditViewModel.Value as IImageEditViewModel;
                if (imageEditHosting != null)
                {
                    this.isFullScreenWindowOpen = new PropertyBinding<bool>(imageEditHosting, "IsFullScreenWindowOpen");
                    this.isFullScreenWindowOpen.ValueChanged += this.isFullScreenWindowOpen_ValueChanged;
                }

            this.isBindingsInitialized = true;
            }
        }

        /// <summary>
        /// Clears property bindings.
        /// </summary>
        private void ClearBindings()
        {
            // Called from Dispose. Each binding is disposed and set to null, so a later
            // InitializeBindings or StartNameFace builds fresh ones.
            if (this.currentViewMode != null)
            {
                this.currentViewMode.Dispose();
                this.currentViewMode = null;
            }

            if (this.selectedItem != null)
            {
                this.selectedItem.ValueChanged -= this.SelectedItem_Changed;
                this.selectedItem.Dispose();
                this.selectedItem = null;
            }

            if (this.selectedItemHeight != null)
            {
                this.selectedItemHeight.ValueChanged -= this.selectedItemHeight_ValueChanged;
                this.selectedItemHeight.Dispose();
                this.selectedItemHeight = null;
            }

            if (this.canvasHeight != null)
            {
                this.canvasHeight.Dispose();
                this.canvasHeight = null;
            }

            if (this.isFullScreenWindowOpen != null)
            {
                this.isFullScreenWindowOpen.Dispose();
                this.isFullScreenWindowOpen = null;
            }

            if (this.visiblePanelRectBinding != null)
            {
                this.visiblePanelRectBinding.Dispose();
                this.visiblePanelRectBinding = null;
            }

            // Reset last so that InitializeBindings can build the bindings again.
            this.isBindingsInitialized = false;
        }

        private void ClearFaceFrames()
        {
            // Only the first LoadingIndicator found is kept; every other child, face frames and
            // the drawn control included, leaves the canvas.
            LoadingIndicator indicator = null;
            foreach (var item in annotationPanel.Children)
            {
                indicator = item as LoadingIndicator;
                if (indicator != null)
                {
                    break;
                }
            }

            // faceFrames is left untouched; callers that rebuild frames clear the list themselves,
            // while StartAddMissingFaceCommand relies on it surviving.
            this.annotationPanel.Children.Clear();

            if (indicator != null)
            {
                annotationPanel.Children.Add(indicator);
            }
        }

        private void SetIndicatorPosition()
        {
            // Centers the first LoadingIndicator on the canvas: for an 800 by 600 panel and a 200
            // by 50 indicator it goes to left 300 and top 275.
            foreach (var item in this.annotationPanel.Children)
            {
                var indicator = item as LoadingIndicator;
                if (indicator != null)
                {
                    Canvas.SetLeft(indicator, (this.annotationPanel.ActualWidth - indicator.ActualWidth) / 2);
                    Canvas.SetTop(indicator, (this.annotationPanel.ActualHeight - indicator.ActualHeight) / 2);
                    break;
                }
            }
        }

        private IAnnotationPanelHost GetAnnotationPanelHost()
        {
            // Reading Value creates the host if needed. The VisiblePanelRect binding is made once,
            // from whatever host the first call sees, and is reused afterwards.
            if (this.LazyImageEditViewModel != null)
            {
                var host = this.LazyImageEditViewModel.Value as IAnnotationPanelHost;
                if (this.visiblePanelRectBinding == null)
                {
                    this.visiblePanelRectBinding = new PropertyBinding<IAnnotationPanelRect>(host, "VisiblePanelRect");
                }

                return host;
            }

            return null;
        }

        private bool IsAnnotationPanelHostCreated
        {
            get
            {
                // Don't call LazyImageEditViewModel.Value, it will created the IAnnotationPanelHost
                return this.LazyImageEditViewModel.IsValueCreated;
            }
        }

        private void AddAnnotationPanel()
        {
            // The canvas is attached only when the host already exists and shows an item;
            // otherwise the call does nothing.
            if (this.IsAnnotationPanelHostCreated && this.GetAnnotationPanelHost().SelectedItem != null)
            {
                this.GetAnnotationPanelHost().AddAnnotationPanel(this.annotationPanel);
            }
        }

        private void RemoveAnnotationPanel()
        {
            // IsAnnotationPanelHostCreated keeps this from creating a host just to detach from it.
            if (this.IsAnnotationPanelHostCreated)
            {
                this.GetAnnotationPanelHost().RemoveAnnotationPanel(this.annotationPanel);
            }
        }

        private void GenerateFaceFrames()
        {
            // The list and the canvas are emptied before the early return, so no frames from the
            // previous photo stay visible when nothing is selected.
            this.faceFrames.Clear();
            this.ClearFaceFrames();

            if (this.selectedItem.Value == null)
            {
                return;
            }

            this.AddAnnotationPanel();
            // Faces are queried only when the file state is Downloaded; for any other state the
            // canvas is attached but stays empty.
            if (this.selectedImageState == FileStates.Downloaded)
            {
                // The query runs through the library's BeginInvoke. The finished list is posted
                // back to the dispatcher, because frames are UI elements and the canvas belongs to
                // the UI thread.
                MediaLibraries.LocalLibrary.BeginInvoke(new Action<MediaLibrary>(mediaLibrary =>
                {
                    // Only the four states that get a visible frame are loaded.
                    // selectedImageFileKey is read when ToList runs, not when the query is set up.
                    var query = from face in mediaLibrary.Entities.Face
                                where face.FKFile == this.selectedImageFileKey
                                    && (face.StateInternal == (int)FaceState.NewlyIdentified
                                        || face.StateInternal == (int)FaceState.SemiIdentified
                                        || face.StateInternal == (int)FaceState.Identified
                                        || face.StateInternal == (int)FaceState.Confirmed)
                                select new FaceFrame
                                {
                                    FaceKey = face.PKFace,
                                    Location = face.Location,
                                    PersonKey = face.FKPerson,
                                    State = face.StateInternal,
                                    FileKey = face.FKFile
                                };

                    var faces = query.ToList();

                    var faceKeyList = faces.Select(
                        face =>
                        {
                            return face.FaceKey;
                        })
                        .ToList();

                    // Try to fix the issue: without face name because face state is ignored.
                    var displayText = FaceRecognitionNameFaceViewModel.GetDisplayText(faceKeyList);
                    foreach (var face in faces)
                    {
                        // TryGetValue will return false if face.FaceKeys does not exist in displayText
                        var faceDisplayText = string.Empty;
                        if (displayText.TryGetValue(face.FaceKey, out faceDisplayText))
                        {
                            face.DisplayText = faceDisplayText;
                        }
                        else
                        {
                            face.DisplayText = string.Empty;
                        }
                    }

                    // AddFaceFrame checks each face's FileKey against the current key again, so a
                    // result that arrives after the selection changed adds no frames.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.AddFaceFrame(faces, true);
                    }));
                }));
            }
        }

        /// <summary>
        /// Maps each face key to its label: a suggestion text for SemiIdentified or Identified
        /// faces, the person's name for Confirmed faces, and an empty string otherwise.
        /// ToDictionary throws on a repeated key, so the input keys must be distinct.
        /// </summary>
        private static Dictionary<long, string> GetDisplayText(IEnumerable<long> faceKeyList)
        {
            // An empty input returns an empty dictionary without touching the library.
            if (!faceKeyList.Any())
            {
                return new Dictionary<long, string>();
            }

            // Sorting gives the smallest and largest key, which bound a range test placed in front
            // of the Contains test.
            var orderedFaceKey = faceKeyList.OrderBy(key => key).ToList();
            return MediaLibraries.LocalLibrary.Invoke(
                mediaLibrary =>
                {
                    long firstKey = orderedFaceKey.First();
                    long lastKey = orderedFaceKey.Last();
                    // Faces are joined to Person on FKPerson, so a face without a matching person
                    // row is absent from this dictionary and falls through to an empty label.
                    var list = (from face in mediaLibrary.Entities.Face
                                where face.PKFace >= firstKey
                                    && face.PKFace <= lastKey
                                    && orderedFaceKey.Contains(face.PKFace)
                                from person in mediaLibrary.Entities.Person
                                where face.FKPerson == person.PKPerson
                                select new
                                {
                                    person.PersonName,
                                    FaceKey = face.PKFace,
                                    FaceState = face.StateInternal
                                })
                                .ToDictionary(
                                    item =>
                                    {
                                        return item.FaceKey;
                                    });
                    // Built from the input list, not from the query, so every requested key gets
                    // an entry even when the library returned nothing for it.
                    return faceKeyList.ToDictionary(faceKey => faceKey, faceKey =>
                    {
                        if (list.ContainsKey(faceKey))
                        {
                            switch ((FaceState)list[faceKey].FaceState)
                            {
                                case FaceState.SemiIdentified:
                                case FaceState.Identified:
                                    // The suggestion format is filled with the person's name, for
                                    // example the name under a string such as "also suggested:
                                    // {0}", using the current culture.
                                    return string.Format(
                                            CultureInfo.CurrentCulture,
                                            Strings.IDS_PLUGIN_FACES_ALSOSUGGESTED,
                                            list[faceKey].PersonName);
                                case FaceState.Confirmed:
                                    return list[faceKey].PersonName;
                                default:
                                    return string.Empty;
                            }
                        }

                        return string.Empty;
                    });
                },
                DispatcherPriority.Normal);
        }

        private static string GetDisplayText(long faceKey)
        {
            // Wraps the batch overload for one key; TryGetValue always succeeds here because the
            // batch result has an entry for every requested key.
            var displayText = FaceRecognitionNameFaceViewModel.GetDisplayText(new List<long> { faceKey });
            string result = string.Empty;
            displayText.TryGetValue(faceKey, out result);
            return result;
        }

        private void SetFacePosition(FaceFrameControl faceFrame)
        {
            // Scales stored image-pixel coordinates onto the canvas. With zoom 0.2, a face at
            // (1000, 500) that is 401 by 300 goes to left 200 and top 100 and is drawn 80 by 60.
            double zoomFactor = this.ZoomFactor;

            double left = faceFrame.TopLeft.X * zoomFactor;
            double top = faceFrame.TopLeft.Y * zoomFactor;

            // Adding 0.5 before truncating rounds to the nearest pixel: 401 × 0.2 = 80.2 becomes
            // 80, and 80.6 would become 81.
            int width = (int)(faceFrame.OriginWidth * zoomFactor + 0.5);
            int height = (int)(faceFrame.OriginHeight * zoomFactor + 0.5);

            Canvas.SetLeft(faceFrame, left);
            Canvas.SetTop(faceFrame, top);

            faceFrame.FaceWidth = width;
            faceFrame.FaceHeight = height;
        }

        private void canvasHeight_ValueChanged(object sender, PropertyChangedEventArgs<double> e)
        {
            // When the canvas height changes, every frame is repositioned and its name editing is
            // cancelled. In add-missing-face mode the frames are off the canvas, so only the drawn
            // control's editing is ended.
            if (!this.IsAddMissingFaceMode)
            {
                foreach (var faceFrame in this.faceFrames)
                {
                    faceFrame.IsEditingName = false;
                    this.SetFacePosition(faceFrame);
                }
            }
            else
            {
                if (this.addMissingFaceControl != null)
                {
                    this.addMissingFaceControl.IsEditingName = false;
                }
            }

            // The indicator is recentered in both modes, because it stays on the canvas either
            // way.
            this.SetIndicatorPosition();
        }

        /// <summary>
        /// Save user name
        /// </summary>
        /// <param name="faceFrame">FaceFrame control</param>
        /// <param name="newName">New name of a face</param>
        /// <param name="isTabPressed">whether tab is pressed</param>
        /// <returns>True if all is OK; otherwise false</returns>
        public bool NameFace(
            FaceFrameControl faceFrame,
            string newName,
            bool isTabPressed)
        {
            // Returns false for a null frame, or when Tab is pressed with a blank name. A frame
            // not in faceFrames returns true without any change.
            if (faceFrame == null)
            {
                return false;
            }

            if (this.faceFrames.Contains(faceFrame))
            {
                // name next face
                if (isTabPressed)
                {
                    // Focus moves on before this face is saved; the move itself is posted to the
                    // dispatcher, so it runs after this method returns.
                    this.NameNextTabOrderFace(faceFrame);
                }

                if (string.IsNullOrWhiteSpace(newName))
                {
                    // Do not remove the face frame if tab is pressed
                    if (isTabPressed)
                    {
                        return false;
                    }

                    // When normal face remove a name, set the face Unconfirmed
                    if (!faceFrame.IsUnnamed)
                    {
                        // Clearing the name of a named or suggested face detaches it from its
                        // person and shows it as unnamed; a blank name on an already unnamed face
                        // changes nothing.
                        FaceOperations.RemoveFaceFromPerson(faceFrame.FaceKey);
                        faceFrame.IsUnnamed = true;
                        faceFrame.IsSuggested = false;
                    }

                    return true;
                }

                // A non-blank name confirms the face under that name, and the frame stops showing
                // it as unnamed or suggested.
                FaceOperations.ConfirmFace(faceFrame.FaceKey, newName);
                faceFrame.IsUnnamed = false;
                faceFrame.IsSuggested = false;
            }

            return true;
        }

        /// <summary>
        /// name next face frame
        /// </summary>
        /// <param name="faceFrame">FaceFrame control</param>
        private void NameNextTabOrderFace(FaceFrameControl faceFrame)
        {
            // Suggested frames and the current frame are never Tab targets.
            var query = this.faceFrames.Where(item => !item.IsSuggested && item.FaceKey != faceFrame.FaceKey);

            // same row and next one ordered by X
            var nextTabOrderFace =
                   query
                       .Where(
                           (face) =>
                           {
                               return face.Row == faceFrame.Row && face.TopLeft.X >= faceFrame.TopLeft.X;
                           })
                       .OrderBy(
                           (face) =>
                           {
                               return face.TopLeft.X;
                           })
                       .FirstOrDefault();

            // next row and first one ordered by X
            if (nextTabOrderFace == null)
            {
                nextTabOrderFace =
                    query
                        .Where(
                            (face) =>
                            {
                                return face.Row == faceFrame.Row + 1;
                            })
                        .OrderBy(
                            (face) =>
                            {
                                return face.TopLeft.X;
                            })
                        .FirstOrDefault();

                // first row and first one ordered by X
                if (nextTabOrderFace == null)
                {
                    nextTabOrderFace =
                        query
                            .Where(
                                (face) =>
                                {
                                    return face.Row == 1;
                                })
                            .OrderBy(
                                (face) =>
                                {
                                    return face.TopLeft.X;
                                })
                            .FirstOrDefault();
                }
            }

            if (nextTabOrderFace != null)
            {
                // Copy names before calling BeginInvoke as faceFrame.DisplayText may be reset
                // If the face is Unknown, DisplayText will be ""
                var faceName = nextTabOrderFace.DisplayText;

                // The following will cause the combo box to be expanded/collapsed
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // Every target enters editing, but only a named or suggested frame gets
                        // its copied text back and its name list closed.
                        nextTabOrderFace.IsEditingName = true;
                        if (!nextTabOrderFace.IsUnnamed)
                        {
                            nextTabOrderFace.DisplayText = faceName;
                            nextTabOrderFace.ForceCloseNameList();
                        }
                    }));
            }
        }

        /// <summary>
        /// Show or hide face frames
        /// </summary>
        /// <param name="faceFrame">FaceFrame control</param>
        /// <param name="isMouseOverOrEditing">true if mouse over the faceFrame or the faceFrame is in editing status</param>
        public void ProcessShowHideFaceFrames(FaceFrameControl faceFrame, bool isMouseOverOrEditing)
        {
            // Throws on null; a frame that is not in faceFrames is ignored.
            if (faceFrame == null)
            {
                throw new ArgumentNullException("faceFrame");
            }

            if (!this.faceFrames.Contains(faceFrame))
            {
                return;
            }

            // Item1 is the frame's total rectangle and Item2 its spare rectangle; both are passed
            // to CheckOverlapping.
            var rects = faceFrame.GetRects();
            var totalRect = rects.Item1;
            var spareRect = rects.Item2;

            // When a frame is hovered or edited, the frames it overlaps are hidden; when it is
            // left, the same test shows those frames again, so the two branches undo each other.
            if (isMouseOverOrEditing)
            {
                // Hide the overlapped face frames
                foreach (var frame in this.faceFrames)
                {
                    if (frame != faceFrame)
                    {
                        var rectsOfOtherFrame = frame.GetRects();
                        var totalRectOfOtherFrame = rectsOfOtherFrame.Item1;
                        var spareRectOfOtherFrame = rectsOfOtherFrame.Item2;

                        if (CheckOverlapping(totalRect, spareRect, totalRectOfOtherFrame, spareRectOfOtherFrame))
                        {
                            frame.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
            else
            {
                // Show the hidden face frames
                foreach (var frame in this.faceFrames)
                {
                    if (frame != faceFrame)
                    {
                        var rectsOfOtherFrame = frame.GetRects();
                        var totalRectOfOtherFrame = rectsOfOtherFrame.Item1;
                        var spareRectOfOtherFrame = rectsOfOtherFrame.Item2;

                        if (CheckOverlapping(totalRect, spareRect, totalRectOfOtherFrame, spareRectOfOtherFrame))
                        {
                            frame.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Return true if left.total overlap right.total and left.spare doesn't include the overlapped rect
        /// </summary>
        /// <param name="leftTotal">Total rect of left face</param>
        /// <param name="leftSpare">Spare rect of left face</param>
        /// <param name="rightTotal">Total rect of right face</param>
        /// <param name="rightSpare">Spare rect of right face</param>
        /// <returns>return true if the overlapped area need to be displayed</returns>
        private static bool CheckOverlapping(Rect leftTotal, Rect leftSpare, Rect rightTotal, Rect rightSpare)
        {
            // Returns true only when the total rectangles overlap with positive area and neither
            // spare rectangle covers the whole overlap. Example: totals (0,0,100,100) and
            // (50,50,100,100) overlap in (50,50,50,50); if one spare rectangle contains that
            // square, the result is false.
            var overlappedRect = Rect.Intersect(leftTotal, rightTotal);
            // Rect.Intersect of disjoint rectangles gives Rect.Empty, whose size is negative, and
            // rectangles that merely touch give a zero width or height; both cases count as no
            // overlap.
            if (overlappedRect.Width <= 0 || overlappedRect.Height <= 0)
            {
                return false;
            }

            // During the naming feature, the spare area of the failed-to-name face is sometimes as wide as the window.
            // This will cause all the faces overlapped by this face to be displayed. Possibly a WPF exception.
            // Check whether or not a spare area is larger than the width of the overlapping rect.
            if (Rect.Intersect(leftSpare, overlappedRect) == overlappedRect || Rect.Intersect(rightSpare, overlappedRect) == overlappedRect)
            {
                return false;
            }

            return true;
        }

        private void VisiblePanelRectBindingValueChanged(object sender, PropertyChangedEventArgs<IAnnotationPanelRect> e)
        {
            // Raised while StartNameFace's subscription is active, when the visible part of the
            // panel moves or resizes.
            this.UpdateAddMissingControlLayout();
        }

        private void UpdateAddMissingControlLayout()
        {
            var visibleBottom = this.CurrentVisibleBottom;
            if (visibleBottom < 0)
            {
                return;
            }

            if (this.addMissingFaceControl != null)
            {
                // The drawn control's name area follows the bottom of the visible area only while
                // add-missing-face mode is on.
                if (this.isAddMissingFaceMode)
                {
                    this.addMissingFaceControl.UpdateNameAreaPosition(visibleBottom);
                }
            }
        }

        /// <summary>
        /// Called when current view mode changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void currentViewMode_ValueChanged(object sender, PropertyChangedEventArgs<string> e)
        {
            // whenever user isn't in edit view, we have to deactivate the NameFace mode
            if (e.NewValue != "MainViewMode.ImageEdit")
            {
                // The mode name is compared as an exact string, so any other view mode, or a null
                // value, ends naming.
                this.StopNameFace();
            }
        }

        /// <summary>
        /// Called when selected item changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void SelectedItem_Changed(object sender, PropertyChangedEventArgs<IUIMediaItem> e)
        {
            // A null selection ends naming. A non-null one rebinds Height to the new item, saves
            // any drawn face, resolves the new key and rebuilds the frames.
            if (e.NewValue != null)
            {
                if (this.selectedItemHeight != null)
                {
                    this.selectedItemHeight.ValueChanged -= this.selectedItemHeight_ValueChanged;
                    this.selectedItemHeight.Dispose();
                    this.selectedItemHeight = null;
                }

                this.selectedItemHeight = new PropertyBinding<int>(e.NewValue, "Height");
                this.selectedItemHeight.ValueChanged += this.selectedItemHeight_ValueChanged;

                // This must run before RetrieveImageFileKey: it uses the previous item and
                // selectedImageFileKey, which still holds the key of the photo the face was drawn
                // on, and GenerateFaceFrames would discard the drawn control.
                if (this.IsAddMissingFaceMode)
                {
                    // Save the thumbnail and the DB record of the drawn face for previous file. Otherwise it will be lost because GenerateFaceFrames() will destroy it.
                    this.ProcessAddMissingFace(e.OldValue, this.selectedImageFileKey);
                }

                // Get image file key
                this.RetrieveImageFileKey();

                if (this.selectedImageFileKey == -1)
                {
                    return;
                }

                // Adding a missing face is available again for each new error-free item, even if
                // cropping failed on an earlier one.
                this.isAddMissingFaceAvailable = this.selectedItem.Value != null && this.selectedItem.Value.ErrorState == ErrorState.NoError;

                // Retrieve face list from DB     
                this.GenerateFaceFrames();
            }
            else
            {
                this.StopNameFace();
            }
        }

        /// <summary>
        /// Save the thumbnail and the DB record of the drawn face.
        /// </summary>
        /// <param name="processItem">The media item the face was drawn on</param>
        /// <param name="imageFileKey">The file key of the media item</param>
        private void ProcessAddMissingFace(IUIMediaItem processItem, long imageFileKey)
        {
            // Nothing is saved without a drawn control, without a positive key, or without an
            // item.
            if (this.addMissingFaceControl == null || imageFileKey <= 0 || processItem == null)
            {
                return;
            } 

            var normalizedRect = this.addMissingFaceControl.NormalizedRect;

            // The face was drawn on the processed item, which may no longer be the selected one: scale by its own height.
            var zoomFactor = processItem.Height == 0 ? 1.0 : annotationPanel.ActualHeight / processItem.Height;
            // Converts the drawn control from canvas coordinates back to image pixels. With zoom
            // 0.2, offsets 200 and 100 and a width of 80.2 give X 1000, Y 500 and width 401.
            var offloadedMissingFaceLocation = new FaceLocation
            {
                X = this.addMissingFaceControl.LeftOffset / zoomFactor,
                Y = this.addMissingFaceControl.TopOffset / zoomFactor,

                Width = (int)(this.addMissingFaceControl.FaceWidth / zoomFactor + 0.5),
                Height = (int)(this.addMissingFaceControl.FaceHeight / zoomFactor + 0.5)
            };

            // The rectangle, location and name are all read on the UI thread, before the control
            // is dropped and before the work is queued.
            var actualFaceName = this.addMissingFaceControl.ActualFaceName;

            CustomThreadPool.QueueUserWorkItem(new Action(() =>
            {
                // The thumbnail is stored under a new GUID first; the manual face record is added
                // with that GUID only when the crop and store succeeded.
                var faceGuid = MediaLibrary.GenerateGuid();
                if (this.GenerateMissingFace(processItem, normalizedRect, faceGuid))
            {
                FaceOperations.AddManualFace(imageFileKey, faceGuid, offloadedMissingFaceLocation.ToString(), actualFaceName);
            }
            }));

            // Runs at once without waiting for the background work: in add-missing-face mode it
            // leaves that mode and puts the face frames back on the canvas.
            this.ClosePromptDialog();
        }

        /// <summary>
        /// Called when the full screen window state changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void isFullScreenWindowOpen_ValueChanged(object sender, PropertyChangedEventArgs<bool> e)
        {
            // Copies the host's full-screen state into this object's property and raises a change
            // notification for it.
            this.IsFullScreenWindowOpen = e.NewValue;
            this.ReportPropertyChanged("IsFullScreenWindowOpen");
        }

        /// <summary>
        /// Start the name face mode
        /// </summary>
        /// <param name="viewModel">The image edit view model</param>
        private void StartNameFace(IImageEditViewModel viewModel)
        {
            // Starts only when naming is not already active and
            // ToolWindowHelper.TryCloseToolWindow returns true.
            if (this.nameFaceControl == null && ToolWindowHelper.TryCloseToolWindow())
            {
                if (this.selectedItem == null)
                {
                    // GetAnnotationPanelHost creates the host if needed, and on its first call the
                    // VisiblePanelRect binding that is subscribed further down.
                    this.selectedItem = new PropertyBinding<IUIMediaItem>(this.GetAnnotationPanelHost(), "SelectedItem");
                    this.selectedItem.ValueChanged += this.SelectedItem_Changed;

                    if (this.selectedItem.Value != null && this.selectedItemHeight == null)
                    {
                        this.selectedItemHeight = new PropertyBinding<int>(this.selectedItem.Value, "Height");
                        this.selectedItemHeight.ValueChanged += this.selectedItemHeight_ValueChanged;
                    }
                }

                // Get image file key
                this.RetrieveImageFileKey();

                if (this.selectedImageFileKey == -1)
                {
                    return;
                }

                // Subscriptions are made before nameFaceControl is assigned; StopNameFace removes
                // them only when that control exists, so this order must be kept together with
                // that check.
                FaceOperations.FaceChanged += this.FaceOperations_FaceChanged;
                this.GenerateFaceFrames();

                if (this.visiblePanelRectBinding != null)
                {
                    this.visiblePanelRectBinding.ValueChanged += this.VisiblePanelRectBindingValueChanged;
                }

                ToolWindowHelper.CloseToolWindow += this.ToolWindowHelper_CloseToolWindow;

                this.isAddMissingFaceAvailable = this.selectedItem.Value != null && this.selectedItem.Value.ErrorState == ErrorState.NoError;

                // The photo strip is disabled while naming and restored by StopNameFace.
                viewModel.SetIsPhotoStripeAllowed(false);

                // The sidebar control binds to this view model; the sidebar owns it once it is
                // added.
                this.nameFaceControl = new NameFaceControl { DataContext = this };
                var sidebarViewModel = this.LazyImageEditViewModel.Value as IAnnotationSidebar;
                if (sidebarViewModel != null)
                {
                    sidebarViewModel.AddCustomSidebar(this.nameFaceControl);
                }
            }
        }

        /// <summary>
        /// Called when selected item size or height changed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void selectedItemHeight_ValueChanged(object sender, PropertyChangedEventArgs<int> e)
        {
            // Get image file key
            this.RetrieveImageFileKey();

            // Retrieve face list from DB
            if (this.selectedImageFileKey == -1)
            {
                this.faceFrames.Clear();
                this.ClearFaceFrames();
                return;
            }

            this.isAddMissingFaceAvailable = this.selectedItem.Value != null && this.selectedItem.Value.ErrorState == ErrorState.NoError;

            this.GenerateFaceFrames();
        }

        private void RemoveFaceFrame(IEnumerable<long> removedFaceKeys)
        {
            // Matching frames are removed from the list and the canvas in one pass; ToList copies
            // the matches first, so the list is not enumerated while it is changed.
            var removedFaces = faceFrames.Where(item => removedFaceKeys.Contains(item.FaceKey)).ToList();
            foreach (var item in removedFaces)
            {
                this.faceFrames.Remove(item);
                this.annotationPanel.Children.Remove(item);
            }

            // Removed frames may have hidden overlapping frames on hover, so all remaining frames
            // are made visible again.
            if (removedFaces.Any())
            {
                foreach (var item in this.faceFrames)
                {
                    item.Visibility = Visibility.Visible;
                }
            }
        }

        private void AddFaceFrame(IEnumerable<FaceFrame> newFaces, bool isInitialize)
        {
            // Without a selected item no frames are created, since each frame needs the item's
            // Height.
            if (this.selectedItem == null || this.selectedItem.Value == null)
            {
                return;
            }

            List<FaceFrameControl> addedFaceFrames = new List<FaceFrameControl>();
            foreach (var face in newFaces)
            {
                // Faces for any other key are skipped, which drops results that arrive after the
                // selection changed.
                if (face.FileKey == this.selectedImageFileKey)
                {
                    // NewlyIdentified marks a frame unnamed; SemiIdentified or Identified with a
                    // person key other than -1 marks it suggested; Confirmed faces are neither.
                    var faceFrame = new FaceFrameControl(FaceLocation.Parse(face.Location))
                    {
                        DataContext = this,

                        IsUnnamed = face.State == (int)FaceState.NewlyIdentified,
                        IsSuggested =
                            face.PersonKey != -1
                            && (face.State == (int)FaceState.SemiIdentified || face.State == (int)FaceState.Identified),
                        DisplayText = face.DisplayText,
                        FaceKey = face.FaceKey,
                        ImageHeight = this.selectedItem.Value.Height
                    };

                    this.faceFrames.Add(faceFrame);

                    addedFaceFrames.Add(faceFrame);

                    // Clip selection is turned on for each frame added.
                    var imageEditViewModel = MainView.CurrentViewModel as IImageEditViewModel;
                    if (imageEditViewModel != null)
                    {
                        imageEditViewModel.IsClipSelectionActive = true;
                    }

                    // In add-missing-face mode the frame goes into the list but not onto the
                    // canvas; ClosePromptDialog places it later.
                    if (!isAddMissingFaceMode)
                    {
                        this.annotationPanel.Children.Add(faceFrame);
                        this.SetFacePosition(faceFrame);
                    }
                }
            }

            // A full load recomputes every row. Frames added by a face-change event are fitted
            // into the existing rows, with a full recompute as fallback.
            if (isInitialize)
            {
                this.InitializeFaceFramesTabOrder();
            }
            else
            {
                this.SetAddedFaceFramesTabOrder(addedFaceFrames);
            }
        }

        private void InitializeFaceFramesTabOrder()
        {
            // Numbering starts at 1; NameNextTabOrderFace wraps back to row 1.
            FindRow(faceFrames, 1);
        }

        /// <summary>
        /// Assigns rows by recursion: the frame with the smallest CenterY opens the row, and every
        /// frame whose top lies above that frame's CenterY plus a quarter of its OriginHeight joins
        /// the same row. For CenterY 100 and height 80 the cutoff is 120, so a frame with top 110
        /// joins and one with top 200 starts the next row. Frames with Row of 0 or less count as
        /// unassigned, and the result is true in every case.
        /// </summary>
        private static bool FindRow(IEnumerable<FaceFrameControl> frames, int rowNum)
        {
            // Find the top face frame and regard it as a first row
            var topFrame = frames.OrderBy(frame => frame.CenterY).FirstOrDefault();

            if (topFrame == null)
            {
                return true;
            }

            topFrame.Row = rowNum;
            var bottom = topFrame.CenterY + topFrame.OriginHeight / 4;

            // Take the faces above the bottom edge of the top face as a first row
            foreach (var frame in frames)
            {
                if (frame != topFrame)
                {
                    if (frame.TopLeft.Y < bottom)
                    {
                        frame.Row = rowNum;
                    }
                }
            }

            // The Where is lazy and filters on Row, so each level sees only frames that earlier
            // levels left unassigned; recursion ends when none remain.
            return FindRow(frames.Where(frame => frame.Row <= 0), ++rowNum);
        }

        private void SetAddedFaceFramesTabOrder(IEnumerable<FaceFrameControl> addedFaceFrames)
        {
            // Takes the topmost frame of each numbered row, ordered from top to bottom.
            var sortedCurrentFaceFrames = faceFrames.Where(frame => frame.Row > 0)
                .GroupBy(frame => frame.Row)
                .Select(group => group.OrderBy(frame => frame.CenterY).FirstOrDefault())
                .OrderBy(frame => frame.CenterY)
                .ToList();

            bool shouldReInitialize = false;
            foreach (var addedFaceFrame in addedFaceFrames)
            {
                // An added frame joins the first row whose cutoff, CenterY plus a quarter of
                // OriginHeight, lies below the frame's top. With cutoffs of 120 and 320, a top of
                // 250 joins row 2; a top of 400 matches no row.
                var rowFrame = sortedCurrentFaceFrames.Where(frame => addedFaceFrame.TopLeft.Y < frame.CenterY + frame.OriginHeight / 4).FirstOrDefault();

                if (rowFrame != null)
                {
                    addedFaceFrame.Row = rowFrame.Row;
                }
                else
                {
                    // One frame that fits no row is enough to discard the partial assignment and
                    // number every row again.
                    shouldReInitialize = true;
                    break;
                }
            }

            if (shouldReInitialize)
            {
                // Rows are set to 0 so that FindRow treats every frame as unassigned again.
                foreach (var frame in faceFrames)
                {
                    frame.Row = 0;
                }

                this.InitializeFaceFramesTabOrder();
            }
        }

        private void FaceOperations_FaceChanged(object sender, FaceDataChangedEventArgs e)
        {
            // The media item displayed in name face panel is not changed, so do nothing
            if (this.selectedImageFileKey == -1
                || !e.Faces.Any(item => item.FKFile == this.selectedImageFileKey))
            {
                return;
            }

            // Only faces of the selected photo are used. Removed and reset faces lose their
            // frames, while modified faces are replaced by frames with newly read data and labels.
            switch (e.ChangedType)
            {
                case FaceDataChangedType.FaceReset:
                case FaceDataChangedType.FaceDeleted:
                    // Keys are collected before posting, so the dispatcher action does not read
                    // the event arguments later.
                    var faceKeys = e.Faces.Where(item => item.FKFile == this.selectedImageFileKey).Select(item => item.PKFace).ToList();

                    Dispatcher.BeginInvoke(new Action(() => { this.RemoveFaceFrame(faceKeys); }));
                    break;

                case FaceDataChangedType.FaceModified:
                        var faces = e.Faces.Where(face => face.FKFile == this.selectedImageFileKey)
                        .Select(face => new FaceFrame { FaceKey = face.PKFace, Location = face.Location, PersonKey = face.FKPerson, State = face.StateInternal, FileKey = face.FKFile }).ToList();
                        // Labels are read on the thread that raised the event, before anything is
                        // posted to the dispatcher.
                        var displayText = FaceRecognitionNameFaceViewModel.GetDisplayText(faces.Select(face => face.FaceKey).ToList());
                        foreach (var face in faces)
                        {
                            // TryGetValue will return false if face.FaceKey does not exist in displayText
                            var faceDisplayText = string.Empty;
                            if (displayText.TryGetValue(face.FaceKey, out faceDisplayText))
                            {
                                face.DisplayText = faceDisplayText;
                            }
                            else
                            {
                                face.DisplayText = string.Empty;
                            }
                        }
                    
                    
                    // Removing before adding keeps a modified face from showing two frames; the
                    // added frames get their rows incrementally.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        RemoveFaceFrame(faces.Select(item => item.FaceKey));
                        AddFaceFrame(faces, false);
                    }));
                    break;
            }
        }

        private void ToolWindowHelper_CloseToolWindow(object sender, CloseToolWindowEventArgs e)
        {
            // The handler detaches itself before StopNameFace, which detaches it again; removing a
            // handler that is not attached does nothing.
            Elnolin.Sdk.Helper.ToolWindowHelper.CloseToolWindow -= ToolWindowHelper_CloseToolWindow;
            this.StopNameFace();
        }

        /// <summary>
        /// Clean up all members
        /// </summary>
        private void StopNameFace()
        {
            // Cleanup runs only while naming is active, so repeated calls and calls from several
            // triggers are harmless.
            if (this.nameFaceControl != null)
            {
                FaceOperations.FaceChanged -= this.FaceOperations_FaceChanged;
                ToolWindowHelper.CloseToolWindow -= this.ToolWindowHelper_CloseToolWindow;
                if (this.visiblePanelRectBinding != null)
                {
                    this.visiblePanelRectBinding.ValueChanged -= this.VisiblePanelRectBindingValueChanged;
                }

                var sidebarViewModel = this.LazyImageEditViewModel.Value as IAnnotationSidebar;
                if (sidebarViewModel != null)
                {
                    sidebarViewModel.RemoveCustomSidebar(this.nameFaceControl);
                    this.nameFaceControl = null;
                }

                // Leaving add-missing-face mode through the property also turns off clip selection
                // on the lazy view model.
                this.IsAddMissingFaceMode = false;
                var ivHosting = this.MainView.CurrentViewModel as IImageEditViewModel;
                if (ivHosting != null)
                {
                    // Undoes StartNameFace's change to the photo strip and turns clip selection
                    // off.
                    ivHosting.SetIsPhotoStripeAllowed(true);
                    ivHosting.IsClipSelectionActive = false;
                }

                // The item bindings are dropped, so the next StartNameFace binds SelectedItem
                // again.
                if (this.selectedItem != null)
                {
                    this.selectedItem.ValueChanged -= this.SelectedItem_Changed;
                    this.selectedItem.Dispose();
                    this.selectedItem = null;
                }

                if (this.selectedItemHeight != null)
                {
                    this.selectedItemHeight.ValueChanged -= this.selectedItemHeight_ValueChanged;
                    this.selectedItemHeight.Dispose();
                    this.selectedItemHeight = null;
                }

                // Should not replace faceFrames with new one. 
                // List.Clear should be performance well than creating new List
                this.faceFrames.Clear();
                if (this.isScanningFaces)
                {
                    this.isScanningFaces = false;
                }

                // Unlike ClearFaceFrames this also removes the indicator, since naming has ended.
                this.annotationPanel.Children.Clear();
                this.addMissingFaceControl = null;

                // The canvas is detached from the host last, after its children have been removed.
                this.RemoveAnnotationPanel();
            }
        }
        #region Methods

        /// <summary>
        /// Close the add missing face dialog
        /// </summary>
        /// <returns>If true, we should close the ImageEdit build-in sidebar; otherwise false</returns>
        public bool ClosePromptDialog()
        {
            // should go back to the name face dialog with face frames displayed 
            if (this.IsAddMissingFaceMode)
            {
                // Leaving add-missing-face mode returns to normal naming: the drawn control is
                // removed and every frame in faceFrames is put back and repositioned for the
                // current zoom.
                this.IsAddMissingFaceMode = false;

                if (this.addMissingFaceControl != null)
                {
                    this.annotationPanel.Children.Remove(this.addMissingFaceControl);
                    this.addMissingFaceControl = null;
                }

                foreach (var faceFrame in this.faceFrames)
                {
                    this.annotationPanel.Children.Add(faceFrame);
                    this.SetFacePosition(faceFrame);
                }

                return false;
            }
            else
            {
                // close the add missing face dialog
                this.StopNameFace();
                // Outside add-missing-face mode this ends naming altogether, and true tells the
                // caller to close the sidebar as well.
                return true;
            }
        }

        /// <summary>
        /// Retrieve the current image file key
        /// </summary>
        private void RetrieveImageFileKey()
        {
            // The key and state are reset first, so any early return leaves the key at -1; the
            // indicator belongs to the previous key and is removed.
            this.selectedImageState = FileStates.UnKnown;
            this.selectedImageFileKey = -1;

            this.isScanningFaces = false;
            if (this.annotationPanel != null && this.annotationPanel.Children.Contains(this.loadingIndicator))
            {
                this.annotationPanel.Children.Remove(this.loadingIndicator);
            }

            // Parse the file path
            var path = this.selectedItem.Value.Uri.LocalPath;
            // Splits the local path into the parts stored in the library. For
            // C:\Photos\Trip\img01.jpg this gives drive "C:", folder "\Photos\Trip\" with both
            // backslashes, name "img01" and extension ".jpg".
            var driveNameEnd = path.IndexOf(':');
            var fileExtStart = path.LastIndexOf('.');
            var folderNameEnd = path.LastIndexOf('\\');

            // A path without a drive colon, dot or backslash, or whose last dot comes before the
            // last backslash, is not looked up.
            if (driveNameEnd < 0 || fileExtStart < 0 || folderNameEnd < 0 || fileExtStart < folderNameEnd)
            {
                return;
            }

            var driveName      = path.Substring(0, driveNameEnd + 1);
            var folderName     = path.Substring(driveNameEnd + 1, folderNameEnd - driveNameEnd);
            var fileName       = path.Substring(folderNameEnd + 1, fileExtStart - folderNameEnd - 1);
            var fileExtension  = path.Substring(fileExtStart);
            var mediaKindString = MediaKind.Still.ToString();
            // Invoke returns only after the lambda has run, so both fields are set when the key
            // check below runs.
            MediaLibraries.LocalLibrary.Invoke(
               mediaLibrary =>
               {
                   this.selectedImageState = (from file in mediaLibrary.Entities.File
                                                  where file.MediaKindString == mediaKindString
                                                     && file.FileName  == fileName
                                                     && file.Extension == fileExtension
                                                     && file.Folder.FolderName == folderName
                                                     && file.Folder.Volume.VolumeName == driveName
                                              select file.FileState).FirstOrDefault();

                   this.selectedImageFileKey = (from file in mediaLibrary.Entities.File
                                                    where file.MediaKindString == mediaKindString
                                                       && file.FileName  == fileName
                                                       && file.Extension == fileExtension
                                                       && file.Folder.FolderName == folderName
                                                       && file.Folder.Volume.VolumeName == driveName
                                                select file.PKFile).FirstOrDefault();
               }, 
               DispatcherPriority.Normal);

            // Detection is started only for a positive key, whatever the file state; its progress
            // comes back through FaceRecognitionController_ForceDetectingStateChanged.
            if (this.selectedImageFileKey > 0)
            {
                // Should detect the face even the picture is an online one
                // Force detecting and writing sqlite DB should be in background
                FaceRecognitionController.Instance.ForceDetectFace(this.selectedImageFileKey);
            }
        }

        /// <summary>
        /// Runs on a worker thread queued by ProcessAddMissingFace. It crops the drawn area from
        /// the image file into a thumbnail stored under itemGuid, and returns false when the item
        /// is not a local file or anything fails.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool GenerateMissingFace(IUIMediaItem item, Rect location, string itemGuid)
        {
            if (item == null || !item.Uri.IsFile)
            {
                return false;
            }

            try
            {
                using (MemoryStream missingFaceStream = new MemoryStream())
                {
                    CropOperation.CropImageFromSource(item.Uri.LocalPath, location, missingFaceStream);
                    // The crop leaves the stream positioned at its end, so it is rewound before
                    // the provider reads it.
                    missingFaceStream.Seek(0, SeekOrigin.Begin);

                    // The add happens inside the DeferFlush scope, which ends before the stream is
                    // disposed.
                    using (FaceThumbnailProvider.Instance.DeferFlush())
                    {
                        FaceThumbnailProvider.Instance.AddFaceStream(itemGuid, missingFaceStream, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is traced, and the UI is updated through the dispatcher because this
                // code runs off the UI thread.
                MHStackTrace.Instance.Trace(ex);

                Trace.TraceError("Failed to generate the face image for :" + item.FileName);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Disables adding further faces for this item until a new selection or height
                    // change sets the flag again.
                    this.isAddMissingFaceAvailable = false;
                    HandleException(ex, item);
                }));
                return false;
            }

            return true;
        }

        private static void HandleException(Exception ex, IMediaItem item)
        {
            // Read-only files get their own message first; security and access errors also mark
            // the item NoWriteAccess; any other error shows the general message. A null item shows
            // nothing.
            if (item != null)
            {
                if (FileOperations.IsReadOnly(item.Uri))
                {
                    UXMessageBox.Show(Strings.IDS_PLUGIN_FACES_ERROR_CROP_FACE_READ_ONLY);
                    return;
                }
                else if (ex is SecurityException || ex is UnauthorizedAccessException)
                {
                    item.SetErrorState(Nero.Framework.SmmContracts.MediaLibrary.ErrorState.NoWriteAccess);
                    UXMessageBox.Show(Strings.IDS_PLUGIN_FACES_ERROR_CROP_FACE_WRITE_ACCESS);
                    return;
                }
                else
                {
                    UXMessageBox.Show(Strings.IDS_PLUGIN_FACES_ERROR_CROP_FACE__WRITE_GENERAL);
                    return;
                }
            }
        }

        /// <summary>
        /// Accepts only local file URIs that FileOperations.OpenRead can open; any exception means
        /// the item cannot be named.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static bool CheckSelectedItem(IUIMediaItem mediaItem)
        {
            if (mediaItem == null || mediaItem.Uri == null || !mediaItem.Uri.IsFile)
            {
                return false;
            }

            try
            {
                FileOperations.OpenRead(mediaItem.Uri.LocalPath);
            }
            catch (Exception ex)
            {
                MHStackTrace.Instance.Trace(ex);
                Trace.TraceInformation("Invalid file: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks whether naming face command can be executed.
        /// </summary>
        /// <returns>True if it can.</returns>
        private bool CanExecuteNamingFace()
        {
            // Naming needs the bindings from InitializeBindings and a face recognition license.
            if (!this.isBindingsInitialized || !FaceLicenseHelper.IsFaceRecognitionLicensed)
            {
                return false;
            }

            IAnnotationPanelHost host = this.GetAnnotationPanelHost();
            if (host != null)
            {
                IUIMediaItem currentItem = host.SelectedItem;
                // CanExecute is queried repeatedly, so the file check runs only when the host's
                // selected item differs from the last one checked.
                if (this.previewSelectedItem != currentItem)
                {
                    this.isNameFaceButtonEnabled = CheckSelectedItem(currentItem);
                    this.previewSelectedItem = currentItem;
                }

                return this.isNameFaceButtonEnabled;
            }

            return false;
        }

        /// <summary>
        /// Starts naming for the current image edit view model. Whether or not one is found,
        /// automatic detection is turned back on if it was disabled.
        /// </summary>
        public void ExecuteNamingFace()
        {
            var viewModel = this.MainView.CurrentViewModel as IImageEditViewModel;
            if (viewModel != null)
            {
                // StartNameFace runs as the callback given to EnsureFileIsInLibrary.
                viewModel.EnsureFileIsInLibrary(() =>
                {
                    StartNameFace(viewModel);
                    // nameFaceControl is owned and also disposed by sidebar
                });
            }

            if (FaceRecognitionController.Instance.IsDisableAutoDetection)
            {
                FaceRecognitionController.Instance.IsDisableAutoDetection = false;
            }
        }

        #endregion

        #region commands
        /// <summary>
        /// Gets StartNamingFaceCommand command.
        /// </summary>
        public ICommand StartNamingFaceCommand
        {
            // Each read returns a new command object.
            get
            {
                return new GenericCommand()
                {
                    CanExecuteCallback = (_) =>
                    {
                        var viewModel = this.MainView.CurrentViewModel as IImageEditViewModel;
                        // Besides answering, CanExecute registers ExecuteNamingFace as the view
                        // model's StartupAction while naming is possible and removes it when it is
                        // not; an existing StartupAction is left alone.
                        if (CanExecuteNamingFace())
                        {
                            if (viewModel != null && viewModel.StartupAction == null) 
                            {
                                viewModel.StartupAction = () => ExecuteNamingFace();
                            }

                            return true;
                        }
                        else 
                        {
                            if (viewModel != null && viewModel.StartupAction != null)
                            {
                                viewModel.StartupAction = null;
                            }

                            return false;
                        }
                    },
                    ExecuteCallback = (_) =>
                    {
                        // Execute works as a toggle: it starts naming when no sidebar control
                        // exists and stops it otherwise.
                        if (this.nameFaceControl == null)
                        {
                            ExecuteNamingFace();
                        }
                        else
                        {
                            this.StopNameFace();
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Gets StopNamingFaceCommand command.
        /// </summary>
        public ICommand StopNamingFaceCommand
        {
            get
            {
                // Each read returns a new command that ends naming when executed.
                return new GenericCommand()
                {
                    ExecuteCallback = (_) =>
                    {
                        this.StopNameFace();
                    }
                };
            }
        }

        /// <summary>
        /// Gets HandleFaceIgnoreCommand command.
        /// </summary>
        public ICommand IgnoreFaceCommand
        {
            get
            {
                return new GenericCommand()
                {
                    ExecuteCallback = (parameter) =>
                    {
                        // The parameter must be a FaceFrameControl or null; null does nothing, and
                        // any other type makes the cast throw.
                        var faceFrame = (FaceFrameControl)parameter;
                        if (faceFrame == null)
                        {
                            return;
                        }

                        Trace.WriteLine(this.ToString());
                        // Frames not in faceFrames are ignored. An ignored face is marked in the
                        // library and its frame disappears from the list and the canvas.
                        if (this.faceFrames.Contains(faceFrame))
                        {
                            faceFrame.IsEditingName = false;
                            FaceOperations.IgnoreFace(faceFrame.FaceKey);
                            this.faceFrames.Remove(faceFrame);
                            this.annotationPanel.Children.Remove(faceFrame);
                            // Frames that the ignored frame had hidden on hover become visible
                            // again.
                            foreach (var item in this.faceFrames)
                            {
                                item.Visibility = Visibility.Visible;
                            }

                            var imageEditViewModel = this.LazyImageEditViewModel.Value as IImageEditViewModel;
                            if (imageEditViewModel != null)
                            {
                                // Clip selection stays on only while at least one frame remains.
                                imageEditViewModel.IsClipSelectionActive = this.faceFrames.Any();
                            }
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Gets ConfirmSuggestedFaceCommand command.
        /// </summary>
        public ICommand ConfirmSuggestedFaceCommand
        {
            get
            {
                return new GenericCommand()
                {
                    ExecuteCallback = (parameter) =>
                    {
                        var faceFrame = (FaceFrameControl)parameter;
                        if (faceFrame == null)
                        {
                            return;
                        }

                        // Only suggested frames are confirmed; the label is then read back from
                        // the library for this single face.
                        if (this.faceFrames.Contains(faceFrame) && faceFrame.IsSuggested)
                        {
                            FaceOperations.ConfirmFace(faceFrame.FaceKey);
                            faceFrame.IsUnnamed = false;
                            faceFrame.IsSuggested = false;
                            faceFrame.IsEditingName = false;
                            faceFrame.DisplayText = FaceRecognitionNameFaceViewModel.GetDisplayText(faceFrame.FaceKey);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Gets CancelSuggestedFaceCommand command.
        /// </summary>
        public ICommand CancelSuggestedFaceCommand
        {
            get
            {
                return new GenericCommand()
                {
                    ExecuteCallback = (parameter) =>
                    {
                        var faceFrame = (FaceFrameControl)parameter;
                        if (faceFrame == null)
                        {
                            return;
                        }

                        // Detaches the face from its suggested person, and the frame shows as
                        // unnamed with an empty label.
                        if (this.faceFrames.Contains(faceFrame))
                        {
                            FaceOperations.RemoveFaceFromPerson(faceFrame.FaceKey);
                            faceFrame.IsSuggested = false;
                            faceFrame.IsUnnamed = true;
                            faceFrame.IsEditingName = false;
                            faceFrame.DisplayText = string.Empty;
                        }
                    }
                };
            }
        }

        public ICommand StartAddMissingFaceCommand
        {
            get
            {
                return new GenericCommand()
                {
                    CanExecuteCallback = (_) =>
                    {
                        // The image must be larger than ImageValidWidthHeight in both dimensions.
                        var isItemValid = this.selectedItem != null && 
                            this.selectedItem.Value != null && 
                            this.selectedItem.Value.Width > ImageValidWidthHeight && 
                            this.selectedItem.Value.Height > ImageValidWidthHeight;

                        // Disabled while a scan runs, after a crop failure or error state, while
                        // the mode is already on, or when the image is too small.
                        return !this.isScanningFaces && this.isAddMissingFaceAvailable && !this.IsAddMissingFaceMode && isItemValid;
                    },
                    ExecuteCallback = (_) =>
                    {
                        if (this.selectedItem == null)
                        {
                            return;
                        }

            var host = this.GetAnnotationPanelHost();
            if (host == null)
            {
                Trace.TraceWarning("The panel host is not successfully created.");
            }

            // Entering the mode turns on clip selection through the property setter;
            // ClearFaceFrames then removes the frames from the canvas but keeps them in
            // faceFrames.
            this.IsAddMissingFaceMode = true;

            this.ClearFaceFrames();

            double defaultFaceWidth = 0;
            double defaultFaceHeight = 0;
            // The drawn rectangle starts at a quarter of the visible width and height and is
            // centered in the visible area: for an 800 by 600 area at the origin it is 200 by 150
            // with offsets 300 and 225.
            defaultFaceWidth = host.VisiblePanelRect.ToPanelCoordinates().Width * AddMissingFaceRectDefaultFactor;
            defaultFaceHeight = host.VisiblePanelRect.ToPanelCoordinates().Height * AddMissingFaceRectDefaultFactor;

            this.addMissingFaceControl = new AddMissingFaceControl(this.annotationPanel)
            {
                FaceWidth = defaultFaceWidth,
                FaceHeight = defaultFaceHeight,
                DataContext = this
            };

            // The control is added to the canvas before its offsets are set.
            this.annotationPanel.Children.Add(addMissingFaceControl);
            addMissingFaceControl.LeftOffset = host.VisiblePanelRect.ToPanelCoordinates().Left + (host.VisiblePanelRect.ToPanelCoordinates().Width - this.addMissingFaceControl.FaceWidth) / 2;
            addMissingFaceControl.TopOffset = host.VisiblePanelRect.ToPanelCoordinates().Top + (host.VisiblePanelRect.ToPanelCoordinates().Height - this.addMissingFaceControl.FaceHeight) / 2;
                    }
                };
            }
        }

        public ICommand AddMissingFaceCommand
        {
            get
            {
                return new GenericCommand()
                {
                    ExecuteCallback = (_) =>
                    {
                        // Saves the drawn face for the current item and key, then returns to
                        // normal naming through ClosePromptDialog.
                        if (this.selectedItem != null)
                        {
                            this.ProcessAddMissingFace(this.selectedItem.Value, this.selectedImageFileKey);
                        }
                    }
                };
            }
        }
        #endregion

        #region dispose interface
        /// <summary>
        /// The work is done only when disposing is true, and the class defines no finalizer. The
        /// detection handler is detached and the bindings are cleared.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                FaceRecognitionController.Instance.ForceDetectingStateChanged -= this.FaceRecognitionController_ForceDetectingStateChanged;
                this.ClearBindings();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Called from the Application.Exit handler.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
