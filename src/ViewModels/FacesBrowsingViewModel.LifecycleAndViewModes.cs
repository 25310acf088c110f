/*
 * Keeps the face-browsing view model in step with its host, the media library and its own child
 * view models, and picks which face view to show. Rename, drop, mark and face events from group,
 * person and face items update the library, then patch the cached person and stack lists.
 * Lifecycle overrides subscribe to and release static events, start a timer that trims the
 * thumbnail cache, and force requeries. View selection runs a library query first, then returns to
 * the dispatcher to set FaceItemViewMode from the previous mode and from which collections are
 * empty. The mode fields previousFaceItemViewMode and FaceThumbnailPersonKey, which these steps
 * share, are read once and then reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Nero.Framework.MediaLibrary;
using Nero.Library.Extensions;
using Nero.MediaLibrary;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.Properties;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.Dialogs;
using Elnolin.Sdk.Features.LastView;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Properties;
using Elnolin.Sdk.ViewModels;
using SdkResources = Elnolin.Sdk.Resources.Strings;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public partial class FacesBrowsingViewModel : FacesBrowsingViewModelBase, IQuickSlideshowPlayer, ISendMailer, IEditImageItemsProvider, ILastViewSupport
    {
        #region Event Handlers

        /// <summary>
        /// Handles the two group actions this view model reacts to. A rename is checked for a
        /// clash, written to the library, re-raised to this view model's own listeners, and the
        /// group sidebar category is rebuilt. A drop adds persons to the target group and refreshes
        /// its face count. Other actions are ignored.
        /// </summary>
        private void FacesGroupViewModel_GroupChanged(object sender, FacesGroupEventArgs e)
        {
            if (e.GroupAction == FacesGroupAction.Rename)
            {
                // The renamed item already carries its new name, so a count above one means at
                // least two groups in the list now share it. The sender is then told to restore
                // its old name and nothing is written to the library.
                if (this.faceGroupList.Where(item => item.GroupName == e.GroupItem.GroupName).Count() > 1)
                {
                    ((FacesGroupViewModel)sender).SetOldName();
                    UXMessageBox.Show(Strings.IDS_PLUGIN_FACES_CREATEGROUP_EXIST);
                    return;
                }

                // The library rename runs before the change is re-raised and the category rebuilt,
                // so both of those see the new name.
                FaceOperations.RenameFaceGroup(e.GroupItem.GroupKey, e.GroupItem.GroupName);
                OnFacesGroupChange(new FacesGroupEventArgs(e.GroupItem, e.GroupAction));
                this.CreateGroupCategory();
            }
            else if (e.GroupAction == FacesGroupAction.Drop)
            {
                this.AddPersonsToGroup(e.GroupItem.GroupKey);

                // Runs after the persons are added, so the count covers the persons just dropped
                // on the group.
                this.UpdatePersonGroupFaceCount(e.GroupItem.GroupKey, e.GroupItem.PersonKeys);
            }
        }

        /// <summary>
        /// On a person rename the new name goes to the library first, then to every stack item and
        /// person view model with the same PersonKey, so the UI matches without a requery. Other
        /// person actions are ignored.
        /// </summary>
        private void FacesPersonViewModel_PersonChanged(object sender, PersonActionEventArgs e)
        {
            if (e.Action == PersonAction.Rename)
            {
                FaceOperations.RenamePerson(e.Person.PersonKey, e.Person.PersonName);

                if (!this.StackCollection.IsNullOrEmpty())
                {
                    foreach (var item in this.StackCollection.Where(item => item.Person.PersonKey == e.Person.PersonKey))
                    {
                        item.PersonName = e.Person.PersonName;
                    }
                }

                // This query is lazy, so the foreach and the Any check each walk facePersonList
                // again. Any is true only if at least one person view model matched the key.
                var itemViewModels = this.facePersonList.Where(item => item.PersonKey == e.Person.PersonKey);
                foreach (var itemPersonViewModel in itemViewModels)
                {
                    itemPersonViewModel.PersonName = e.Person.PersonName;
                }

                if (itemViewModels.Any())
                {
                    // Disposes and drops the cached person collection so it is rebuilt with the
                    // new name.
                    this.ResetFacePersonCollection();

                    // Runs only when the person had no previous name, that is, when a face is
                    // named for the first time. The person is then scrolled into view.
                    if (string.IsNullOrEmpty(e.OldPersonName))
                    {
                        // Deferred through the dispatcher because the person collection was just
                        // reset, so the lookup happens after bindings have had a chance to rebuild
                        // it. A missing collection or person is skipped.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            var personItem = this.PersonCollection == null ? null : this.PersonCollection.Where(item => item.Person.PersonKey == e.Person.PersonKey).FirstOrDefault();
                            if (personItem != null)
                            {
                                personItem.BringIntoView();
                            }
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Turns a single face's action into the list-based operations used for multi-selection.
        /// Removed and Canceled both remove the face. Moved and unknown actions do nothing. A
        /// sender that is not a FaceItemViewModel is ignored.
        /// </summary>
        private void FaceItemViewModel_FaceChanged(object sender, FaceActionEventArgs e)
        {
            var item = sender as FaceItemViewModel;
            if (item == null)
            {
                return;
            }

            var selItems = new List<FaceItemViewModel>();
            selItems.Add(item);
            switch (e.Action)
            {
                case FaceAction.Confirmed:
                    this.ConfirmFaces(selItems, item.PersonKey);
                    break;
                case FaceAction.Ignored:
                    IgnoreUnnamedFace(item);
                    break;
                case FaceAction.Removed:
                case FaceAction.Canceled:
                    RemoveFaces(selItems);
                    break;
                case FaceAction.Moved:
                default:
                    break;
            }
        }

        /// <summary>
        /// On application exit the active group's sorting mode is saved only while this view is
        /// active. The settings are saved in every case, so changes made elsewhere in this class
        /// are written too.
        /// </summary>
        private void App_Exit(object sender, ExitEventArgs e)
        {
            if (this.IsActive)
            {
                SaveCurrentFaceGroupSortingMode(this.ItemContext);
            }

            Settings.Default.Save();
        }

        /// <summary>
        /// Subscribed to the static FaceItemViewModel.IsMarkedChanged only while this view is
        /// active (see OnActivated and OnDeactivated). It works only in the face stack view, where
        /// it tells the person's group wrapper to re-read IsMarked so the group check state follows
        /// its faces.
        /// </summary>
        private void FaceItemViewModel_IsMarkedChanged(object sender, EventArgs e)
        {
            if (!this.IsActive || !IsFaceStackView)
            {
                return;
            }

            FaceItemViewModel itemVMFromEvent = (FaceItemViewModel)sender;
            // The person key is read now, on the calling thread, so the deferred lambda does not
            // depend on the sender's later state.
            long itemPersonKeyFromEvent = itemVMFromEvent.Person.PersonKey;

            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                if (!this.PersonCollection.IsNullOrEmpty())
                {
                    CollectionViewGroupWrapper personCVG = this.PersonCollection.FirstOrDefault(item => item.PersonKey == itemPersonKeyFromEvent);
                    if (personCVG != null)
                    {
                        personCVG.ReportPropertyChanged("IsMarked");
                    }
                }
            }));
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// When the library changes while active, the forced requery runs at once and the flag is
        /// cleared. When inactive, the flag is left as the base class sets it, and OnActivated
        /// performs the forced requery on the next activation.
        /// </summary>
        protected override void OnExternalMediaLibraryChanged(object sender, EventArgs e)
        {
            base.OnExternalMediaLibraryChanged(sender, e);

            if (this.IsActive)
            {
                this.IsExternalMediaLibraryChanged = false;

                this.Dispatcher.BeginInvoke(new Action(() => this.BeginUpdateQuery(UpdateQueryMode.Force)));
            }
        }

        /// <summary>
        /// Tells bindings that IsCompleteSelectionMarked may have changed after marking completes.
        /// </summary>
        protected override void OnCompleteMarked()
        {
            this.ReportPropertyChanged("IsCompleteSelectionMarked");
        }

        /// <summary>
        /// Saves the new thumbnail size under the image and video face view key so it is kept for
        /// later sessions, and tells bindings FaceItemSize changed.
        /// </summary>
        protected override void OnThumbnailSizeChanged(int newValue)
        {
            this.ReportPropertyChanged("FaceItemSize");
            FaceViewHelper.Instance.Settings.SetThumbnailSize("Plugin.ImageVideoFaceView", newValue);
        }

        /// <summary>
        /// In a group detail view the current selection is stored on the selected group before the
        /// base class raises its notifications, so the group keeps its own selection across
        /// collection updates.
        /// </summary>
        protected override void OnSelectedItemsChanged()
        {
            if (this.IsGroupDetailView && this.currentSelectedGroup != null)
            {
                this.currentSelectedGroup.SetSelectedItems(this.InternalSelectedItems.ToList());
            }

            base.OnSelectedItemsChanged();
        }

        /// <summary>
        /// Chooses the view after ItemContext changes, checking in a fixed order: upgrade in
        /// progress, then missing license, then a view-mode context, then a pending thumbnail
        /// person. Each earlier check returns before the later ones.
        /// </summary>
        protected override void OnItemContextChanged(object oldValue, object newValue)
        {
            base.OnItemContextChanged(oldValue, newValue);

            if (this.IsFaceUpgrading)
            {
                this.FaceItemViewMode = FaceItemViewMode.FaceUpgrading;
                return;
            }

            if (!FaceLicenseHelper.IsFaceRecognitionLicensed)
            {
                // -1 marks that no person was chosen from the start page.
                this.InternalSelectedPersonFromStartPage = -1;
                this.GoToFaceLicenseView();

                return;
            }

            // A group context being replaced by the main-browsing mode means the user left a
            // group, which sends the view back to the person stacks.
            bool isPreviousGroupView = oldValue is FacesGroupViewModel;

            if (newValue is FaceItemViewMode)
            {
                FaceItemViewMode viewMode = (FaceItemViewMode)newValue;
                if (viewMode == FaceItemViewMode.FaceMainBrowsing)
                {
                    if (isPreviousGroupView)
                    {
                        this.FaceItemViewMode = FaceItemViewMode.FaceStack;

                        this.ResetFaceStackView();

                        if (this.StackCollection == null)
                        {
                            // The stack view is built only when ResetFaceStackView left no
                            // StackCollection.
                            this.GoToFaceStackView();
                        }

                        this.SaveAsLastView();
                        return;
                    }
                    else
                    {
                        // On a return to main browsing from anywhere but a group, a scan restart
                        // is tried. If the view is already a main-browsing mode and no thumbnail
                        // person is pending, the current view is kept.
                        FaceRecognitionController.Instance.TryRestartScan();
                        if (FacesBrowsingViewModelBase.CheckIsMainFaceBrowsingMode(this.FaceItemViewMode) && this.FaceThumbnailPersonKey == 0)
                        {
                            if (this.IsFaceStackView)
                            {
                                // The first arrival in the stack view runs full view selection
                                // once. Later arrivals only check, when not loading, whether the
                                // empty-state description should be shown.
                                if (isFirstStackView)
                                {
                                    this.isFirstStackView = false;
                                    this.InternalSelectedPersonFromStartPage = -1;
                                    this.GoToCorrectView();
                                }
                                else if (!this.IsLoading)
                                {
                                    this.GoToFaceDescriptionView();
                                }
                            }

                            return;
                        }
                    }
                }
                else if (viewMode == FaceItemViewMode.Undefined)
                {
                    // An Undefined mode means no view change was requested.
                    return;
                }
            }

            // FaceThumbnailPersonKey is read and cleared at once, so a pending person request is
            // consumed only once.
            long thumbnailPersonKey = this.FaceThumbnailPersonKey;

            this.FaceThumbnailPersonKey = 0;
            if (thumbnailPersonKey != 0)
            {
                // The current mode is saved so the detail view can later return to it through
                // SetViewMode.
                this.previousFaceItemViewMode = this.FaceItemViewMode;
                this.FaceItemViewMode = this.IsFullPhotoView ? FaceItemViewMode.FacePhotos : FaceItemViewMode.FaceThumbnail;
                // A negative key is stored as its bitwise complement and decoded here, so -5 gives
                // ~(-5) = 4. A positive key is used as it is. InternalBuildFaceDetailView still
                // receives the raw signed key.
                this.InternalSelectedPersonFromStartPage = thumbnailPersonKey > 0 ? thumbnailPersonKey : ~thumbnailPersonKey;
                this.InternalBuildFaceDetailView(thumbnailPersonKey);
            }
            else
            {
                // With no pending person, previousFaceItemViewMode is cleared so GoToCorrectView
                // may open a group detail view for a group context. The sorting mode of the
                // context being left is saved.
                this.previousFaceItemViewMode = FaceItemViewMode.Undefined;
                this.InternalSelectedPersonFromStartPage = -1;
                this.GoToCorrectView();

                SaveCurrentFaceGroupSortingMode(oldValue);
            }
        }

        /// <summary>
        /// Saves a group's sorting mode. Any context that is not a FacesGroupViewModel, including
        /// null or a view-mode value, is ignored.
        /// </summary>
        private static void SaveCurrentFaceGroupSortingMode(object context)
        {
            var groupContext = context as FacesGroupViewModel;

            if (groupContext != null)
            {
                groupContext.SaveCurrentSortingMode();
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // Subscribed here and removed in OnDeactivated, so the static event holds this
            // instance only while it is active.
            FaceItemViewModel.IsMarkedChanged += this.FaceItemViewModel_IsMarkedChanged;

            // Stopping the timer cancels a pending thumbnail cache trim from a recent
            // deactivation.
            this.deactivatedTimer.Stop();
            if (this.IsExternalMediaLibraryChanged)
            {
                this.IsExternalMediaLibraryChanged = false;

                this.Dispatcher.BeginInvoke(new Action(() => this.BeginUpdateQuery(UpdateQueryMode.Force)));
            }

            // The event is tracked only when no group category in the faces sidebar is selected.
            var pluginSidebarItem = CompositionHelper.Default.Container.GetExportedValue<FacesSidebarCategory>();

            var groupSidebarItems = pluginSidebarItem.Items.OfType<FacesGroupCategory>();

            // Manage Photos in Face view
            if (!groupSidebarItems.Any(item => item.IsSelected))
            {
                GAnalyticsHelper.TrackEvent("Face View", "General", "Manage Photo", "Browsing photo in Face");
            }
        }

        /// <summary>
        /// Leaving a group context sets ItemContext back to main browsing after saving the group's
        /// sorting mode, so the next activation starts from the person stacks.
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            FaceItemViewModel.IsMarkedChanged -= this.FaceItemViewModel_IsMarkedChanged;

            if (this.ItemContext is FacesGroupViewModel)
            {
                SaveCurrentFaceGroupSortingMode(this.ItemContext);
                this.ItemContext = FaceItemViewMode.FaceMainBrowsing;
            }

            // The thumbnail cache is trimmed one timer interval after deactivation unless
            // OnActivated stops the timer first.
            this.deactivatedTimer.Start();
        }

        /// <summary>
        /// Runs once per deactivation: trims the shared thumbnail cache to the reserved percentage
        /// from settings, then stops the timer so the tick does not repeat.
        /// </summary>
        private void Deactivated_Tick(object sender, EventArgs e)
        {
            FaceItemViewModel.CutDownThumbnailCache(Settings.Default.ReservedPercentForCutDown);
            this.deactivatedTimer.Stop();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Settings are upgraded once, with SettingsUpgraded set as the guard. When auto
            // detection is not disabled, the face instruction is marked as shown in the common
            // settings.
            if (!Settings.Default.SettingsUpgraded)
            {
                Settings.Default.Upgrade();
                Settings.Default.SettingsUpgraded = true;

                if (!Settings.Default.IsDisableAutoDetection)
                {
                    CommonSettings.Instance.IsFaceInstructionDisplayed = true;
                    CommonSettings.Instance.Save();
                }
            }

            // While the demo wizard shows, auto detection is turned on and the main view is
            // watched so cleanup can run when the wizard closes.
            if (this.MainView.IsShowDemoWizard)
            {
                var mainViewModelBase = this.MainView as INotifyPropertyChanged;
                if (mainViewModelBase != null)
                {
                    mainViewModelBase.PropertyChanged += this.MainView_PropertyChanged;
                }

                FaceRecognitionController.Instance.IsDisableAutoDetection = false;
            }

            // Added on each load. App_Exit saves the sorting mode and settings.
            Application.Current.Exit += App_Exit;
        }

        /// <summary>
        /// When IsShowDemoWizard becomes false the handler unsubscribes itself, so the cleanup
        /// below runs once per wizard session. ShowDemoView is raised whenever the wizard flag
        /// changes.
        /// </summary>
        private void MainView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsShowDemoWizard")
            {
                if (!this.MainView.IsShowDemoWizard)
                {
                    var mainViewModelBase = this.MainView as INotifyPropertyChanged;
                    if (mainViewModelBase != null)
                    {
                        mainViewModelBase.PropertyChanged -= this.MainView_PropertyChanged;
                    }

                    // Auto detection is turned off again if the wizard left no named persons.
                    if (this.NamedPersonCollectionView == null || this.NamedPersonCollectionView.IsEmpty)
                    {
                        FaceRecognitionController.Instance.IsDisableAutoDetection = true;
                    }

                    this.FaceItemViewMode = FaceItemViewMode.Description;
                    // Runs on the local library's worker and deletes every Person, Face, FaceGroup
                    // and FaceGroupPerson entity, clearing the face data the wizard worked with.
                    // Each entity set is copied with ToList before objects are deleted.
                    MediaLibraries.LocalLibrary.BeginInvoke((library) =>
                    {
                        library.Entities.Person.ToList().ForEach(item => library.Entities.Person.DeleteObject(item));
                        library.Entities.Face.ToList().ForEach(item => library.Entities.Face.DeleteObject(item));
                        library.Entities.FaceGroup.ToList().ForEach(item => library.Entities.FaceGroup.DeleteObject(item));
                        library.Entities.FaceGroupPerson.ToList().ForEach(item => library.Entities.FaceGroupPerson.DeleteObject(item));
                    });
                }

                this.ReportPropertyChanged("ShowDemoView");
            }
        }

        /// <summary>
        /// Throws for a null collection. Otherwise the base class stores the collection, each face
        /// is linked to a person view model, the person list is loaded or refreshed, and a group's
        /// stored selection is moved onto the new item instances.
        /// </summary>
        protected override void UpdateCollection(IEnumerable<FaceItemViewModel> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            base.UpdateCollection(collection);

            this.GeneratePersons(collection.OfType<FaceItemViewModel>());
            // The stack view refreshes key faces on each update. Other views load the named person
            // list only once, with isPersonListReceived as the guard.
            if (this.IsFaceStackView)
            {
                this.isPersonListReceived = true;
                this.UpdatePersonKeyFace();
            }
            else if (!this.isPersonListReceived)
            {
                this.isPersonListReceived = true;
                this.ReceivePersonList();
            }

            // Items in the new collection are new instances, so the group's stored selection is
            // matched to them by FaceKey. Example: stored keys 7 and 9, new collection holds 7, so
            // 7 becomes the new instance and 9 keeps its old instance.
            if (this.IsGroupDetailView && this.currentSelectedGroup != null)
            {
                var selectedItems = (this.currentSelectedGroup.SelectedItems ?? new List<IUIMediaItem>()).OfType<FaceItemViewModel>().ToList();
                HashSet<long> groupSelectedItemFaceKeys = new HashSet<long>(selectedItems.Select(item => item.FaceKey).Distinct());

                // Relies on FaceKey being unique within the collection, since ToDictionary throws
                // on duplicate keys.
                var newSelectedItems = collection.Where(item => groupSelectedItemFaceKeys.Contains(item.FaceKey)).ToDictionary(item => item.FaceKey);

                this.currentSelectedGroup.SetSelectedItems(selectedItems.Select(item =>
                                                                                                   {
                                                                                                       FaceItemViewModel newItem = null;
                                                                                                       if (newSelectedItems.TryGetValue(item.FaceKey, out newItem))
                                                                                                       {
                                                                                                           return newItem;
                                                                                                       }

                                                                                                       return item;
                                                                                                   }).ToList());
            }
        }

        /// <summary>
        /// Loads the key face of each named person so persons with no face in the current query
        /// still get a view model. Only persons with a name, a positive key and a positive key-face
        /// key count, ordered by key-face key.
        /// </summary>
        private void ReceivePersonList()
        {
            if (!LibraryAdapter.IsLibraryAvailable)
            {
                return;
            }

            // Does nothing when the library is unavailable. The query runs on the library adapter,
            // and person generation and the collection reset are sent back to the dispatcher.
            LibraryAdapter.BeginInvoke(
                mediaLibrary =>
                {
                    var personKeys =
                        mediaLibrary.Entities.Person.Where(
                            person =>
                            !string.IsNullOrEmpty(person.PersonName) && person.PKPerson > 0 && person.FKKeyFace > 0)
                            .OrderBy(person => person.FKKeyFace)
                            .Select(person => person.FKKeyFace)
                            .ToList();
                    if (personKeys.Any())
                    {
                        var collection = FacesQuery(mediaLibrary.Entities, false, personKeys);
                        var internalCollection = new ObservableCollection<FaceItemViewModel>();
                        foreach (var faceItem in collection)
                        {
                            // The photo-view mode is read on the library thread, at the time each
                            // item is built.
                            if (this.FaceItemViewMode == FaceItemViewMode.FacePhotos || this.FaceItemViewMode == FaceItemViewMode.FacesGroupPhoto)
                            {
                                faceItem.IsPhotoView = true;
                            }

                            internalCollection.Add(faceItem);
                        }

                        this.Dispatcher.BeginInvoke(new Action(() =>
                                                                   {
                                                                       this.GeneratePersons(internalCollection);
                                                                       this.ResetFacePersonCollection();
                                                                   }));
                    }
                });
        }

        #endregion Protected Methods

        #region Public methods

        /// <summary>
        /// After the base class marks the items, IsCompleteSelectionMarked is raised so the
        /// select-all state updates.
        /// </summary>
        public override void BeginSetMarked(IEnumerable<IUIMediaItem> items, bool value)
        {
            Action action = () =>
            {
                this.ReportPropertyChanged("IsCompleteSelectionMarked");
            };
            base.BeginSetMarked(items, value, action);
        }

        /// <summary>
        /// Throws for null arguments. When HideOfflineFiles changes, every person view model takes
        /// the new value and refreshes its faces, and every group's person and face counts are read
        /// again from the library.
        /// </summary>
        protected override void OnCoreSettingsValueChanged(PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            base.OnCoreSettingsValueChanged(e);

            if (e.PropertyName == "HideOfflineFiles")
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(
                                                          () =>
                                                              {
                                                                  this.facePersonList.ForEach(person =>
                                                                                                  {
                                                                                                      person.HideOfflineFiles = this.HideOfflineFiles;
                                                                                                      person.ReportFaceChanged();
                                                                                                  });

                                                                  // For each group, its persons are read on the
                                                                  // library adapter and the counts are updated back on
                                                                  // the dispatcher at Background priority.
                                                                  // currentGroup is declared inside the foreach, so
                                                                  // each lambda keeps its own group.
                                                                  foreach (var currentGroup in this.faceGroupList)
                                                                  {
                                                                      LibraryAdapter.BeginInvoke(mediaLibrary =>
                                                                      {
                                                                          var personKeys =
                                                                              GetGroupPersons(mediaLibrary.Entities,
                                                                                                   currentGroup.GroupKey)
                                                                                  .ToArray();

                                                                          this.Dispatcher.BeginInvoke(
                                                                              DispatcherPriority.Background, new Action(() =>
                                                                              {
                                                                                  currentGroup.UpdatePersonCount(personKeys);

                                                                                  this.UpdatePersonGroupFaceCount(
                                                                                      currentGroup.GroupKey,
                                                                                      personKeys);
                                                                              }));
                                                                      });
                                                                  }
                                                              }));
            }
        }
        #endregion

        #region GoToView

        /// <summary>
        /// Never returns null. It returns the shared empty list when no group is selected or the
        /// group has no stored selection.
        /// </summary>
        public override IEnumerable<IUIMediaItem> GroupSelectedItems
        {
            get { return this.CurrentSelectedGroup == null ? MainViewModelBase.EmptyItemsList : (this.CurrentSelectedGroup.SelectedItems ?? MainViewModelBase.EmptyItemsList); }
        }

        /// <summary>
        /// Shows the header, then opens the selected group's detail view only when the context is a
        /// group, no return mode is pending and isForceStackView is false. Otherwise SetViewMode
        /// picks a face view. IsZoomVisible is raised in both cases.
        /// </summary>
        private void GoToCorrectView(bool isForceStackView = false)
        {
            this.IsHeaderVisible = true;
            this.ReportPropertyChanged("IsHeaderVisible");

            var groupItem = this.ItemContext as FacesGroupViewModel;
            if (!isForceStackView && groupItem != null && this.previousFaceItemViewMode == FaceItemViewMode.Undefined)
            {
                // The query is marked as started before the library call and finished in the
                // dispatcher callback, after the group's detail collection is built and the view
                // saved as last view.
                this.QueryStarted();
                this.LibraryAdapter.BeginInvoke(
                    mediaLibrary => this.Dispatcher.BeginInvoke(new Action(() => 
                    {       
                        this.CurrentSelectedGroup = groupItem;
                        this.BuildGroupDetailCollectionView(groupItem.GroupKey, groupItem.GroupingMode);
                        this.QueryFinished();
                        this.SaveAsLastView();
                    })));
            }
            else
            {
                this.SetViewMode();
            }

            this.ReportPropertyChanged("IsZoomVisible");
        }

        /// <summary>
        /// First does library work on the adapter: in recognize mode the face status is refreshed,
        /// otherwise hasNameFaces records whether any excluded face carries a confirmed or Facebook
        /// person tag. Then, on the dispatcher, the view is chosen from previousFaceItemViewMode.
        /// </summary>
        private void SetViewMode()
        {
            this.QueryStarted();
            // Set on the library thread and read only in the dispatcher callback that the same
            // library action queues afterward.
            bool hasNameFaces = false;
            this.LibraryAdapter.BeginInvoke(
                mediaLibrary =>
                {
                    if (FaceRecognitionController.Instance.IsEnableRecognizeMode)
                    {
                        FaceRecognitionController.Instance.RefreshFaceStatus();
                    }
                    else
                    {
                        hasNameFaces =
                            mediaLibrary.Entities.Face.Any(
                                face => (face.FK_Filter_FaceType == Sdk.Filter.FilterType.Exclude && (face.FK_Filter_PersonTagSource == Sdk.Filter.TagSourceType.ConfirmedTag || face.FK_Filter_PersonTagSource == Sdk.Filter.TagSourceType.FacebookTag)));
                    }

                    this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            bool actionResult = false;
                            switch (this.previousFaceItemViewMode)
                            {
                                // After the license message, the view goes to the person stacks,
                                // built only if the reset left no stack collection.
                                case FaceItemViewMode.FaceLicenseMessage:
                                    this.FaceItemViewMode = FaceItemViewMode.FaceStack;
                                    this.ResetFaceStackView();
                                    if (this.StackCollection == null)
                                    {
                                        this.GoToFaceStackView();
                                    }
                                    break;
                                // Both photo modes resume as FacePhotos, and the detail view is
                                // built only if no detail collection exists.
                                case FaceItemViewMode.FacePhotos:
                                case FaceItemViewMode.FacesGroupPhoto:
                                    this.FaceItemViewMode = FaceItemViewMode.FacePhotos;
                                    if (this.DetailCollection == null)
                                    {
                                        this.InternalBuildFaceDetailView();
                                    }
                                    break;
                                // Thumbnail modes keep the mode saved earlier. The stack view is
                                // reset if there is no populated person collection.
                                case FaceItemViewMode.FaceThumbnail:
                                case FaceItemViewMode.FacesGroupThumbnail:
                                    this.FaceItemViewMode = this.previousFaceItemViewMode;
                                    actionResult = this.PersonCollection != null && !this.PersonCollection.IsNullOrEmpty();
                                    if (!actionResult)
                                    {
                                        this.ResetFaceStackView();
                                    }
                                    break;
                                case FaceItemViewMode.FaceStack:
                                default:
                                    // With known persons the stack view is used, and it is reset
                                    // when the collection for the current show mode (person or
                                    // stack) is missing or empty.
                                    if (this.facePersonList.Any())
                                    {
                                        this.FaceItemViewMode = FaceItemViewMode.FaceStack;

                                        actionResult = this.FaceThumbnailShowMode == FaceThumbnailShowMode.PersonView
                                                            ? this.PersonCollection != null && !this.PersonCollection.IsNullOrEmpty()
                                                            : this.StackCollection != null && !this.StackCollection.IsNullOrEmpty();

                                        if (!actionResult)
                                        {
                                            if (this.FaceThumbnailShowMode == FaceThumbnailShowMode.PersonView)
                                            {
                                                this.ResetFaceStackView();
                                            }
                                            else
                                            {
                                                this.ResetFaceStackView();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no persons but named faces in the library, the
                                        // stack view is used and reset if its unnamed collection
                                        // is missing.
                                        if (hasNameFaces)
                                        {
                                            this.FaceItemViewMode = FaceItemViewMode.FaceStack;
                                            if (this.UnnamedPersonCollectionView == null)
                                            {
                                                this.ResetFaceStackView();
                                            }
                                        }
                                        else
                                        {
                                            // Nothing queried yet: the library decides between the person stacks and the description.
                                            this._queryDataHandler_Finished(this, EventArgs.Empty);
                                            // Returning here skips QueryFinished and
                                            // SaveAsLastView below, leaving the query completion
                                            // to the finished handler just called.
                                            return;
                                        }
                                    }
                                    break;
                            }

                            this.QueryFinished();
                            this.SaveAsLastView();
                        }));
                });
        }

        /// <summary>
        /// After any query finishes in the stack view, the empty-state check may switch to the
        /// description view.
        /// </summary>
        protected override void OnQueryFinished()
        {
            base.OnQueryFinished();
            if (this.IsFaceStackView)
            {
                this.GoToFaceDescriptionView();
            }
        }

        /// <summary>
        /// Clears isFirstStackView, so later returns to main browsing in OnItemContextChanged only
        /// run the empty-state check. Builds the stack view, refreshes key faces and raises Title.
        /// </summary>
        private void GoToFaceStackView()
        {
            this.isFirstStackView = false;
            this.BuildFaceStackCollectionView();
            this.UpdatePersonKeyFace();

            this.ReportPropertyChanged("Title");
        }

        /// <summary>
        /// An empty stack view outside the demo wizard switches to the description view with
        /// filters hidden and IsForceUpdated set. An empty face detail view clears the return mode
        /// and selects a view again. An empty group detail view only hides its filter and grouping
        /// controls.
        /// </summary>
        private void GoToFaceDescriptionView()
        {
            if (this.IsFaceStackView && this.StackCollection != null && !this.StackCollection.Any() && !this.MainView.IsShowDemoWizard)
            {
                this.IsFilterVisible = false;
                this.IsGroupingVisible = false;
                this.IsPersonFilterVisible = false;

                this.FaceItemViewMode = FaceItemViewMode.Description;
                this.ReportPropertyChanged("Title");
                this.IsForceUpdated = true;
            }
            else if ((this.IsFaceDetailView || this.IsGroupDetailView) && this.DetailCollection != null && !this.DetailCollection.Any())
            {
                this.IsFilterVisible = false;
                this.IsGroupingVisible = false;

                if (this.IsFaceDetailView)
                {
                    this.previousFaceItemViewMode = FaceItemViewMode.Undefined;
                    this.GoToCorrectView();
                }
            }
        }

        /// <summary>
        /// Shows the unlicensed state: filters, grouping and the header are hidden, limited
        /// functionality is set and Title is raised.
        /// </summary>
        private void GoToFaceLicenseView()
        {
            this.IsFilterVisible = false;
            this.IsGroupingVisible = false;

            this.FaceItemViewMode = FaceItemViewMode.FaceLicenseMessage;
            this.IsLimitedFunctionality = true;
            this.ReportPropertyChanged("Title");
            this.IsHeaderVisible = false;
            this.ReportPropertyChanged("IsHeaderVisible");
        }

        /// <summary>
        /// Public counterpart of the end of OnItemContextChanged. It consumes a pending thumbnail
        /// person key and, when licensed, always saves the current mode as the return mode.
        /// Unlicensed, it clears the start-page person and shows the license view.
        /// </summary>
        public void SwitchToCorrectView()
        {
            long thumbnailPersonKey = this.FaceThumbnailPersonKey;

            this.FaceThumbnailPersonKey = 0;

            if (FaceLicenseHelper.IsFaceRecognitionLicensed)
            {
                this.previousFaceItemViewMode = this.FaceItemViewMode;
                if (thumbnailPersonKey != 0)
                {
                    this.FaceItemViewMode = this.IsFullPhotoView ? FaceItemViewMode.FacePhotos : FaceItemViewMode.FaceThumbnail;
                    // Uses the same complement decoding as OnItemContextChanged: a key of -5
                    // selects person 4.
                    this.InternalSelectedPersonFromStartPage = thumbnailPersonKey > 0 ? thumbnailPersonKey : ~thumbnailPersonKey;
                    this.InternalBuildFaceDetailView(thumbnailPersonKey);
                }
                else
                {
                    this.InternalSelectedPersonFromStartPage = -1;
                    this.GoToCorrectView();
                }
            }
            else
            {
                this.InternalSelectedPersonFromStartPage = -1;
                this.GoToFaceLicenseView();
            }
        }

        /// <summary>
        /// Opens the image view only when ViewImageCommand allows it. Otherwise nothing happens.
        /// </summary>
        public void GoToEditImageView()
        {
            if (this.ViewImageCommand.CanExecute(null))
            {
                this.ViewImageCommand.Execute(null);
            }
        }

        /// <summary>
        /// Removes selected face items that are not in DetailCollection, and clears the selection
        /// when the detail collection is empty. SetSelectedItems is called only if at least one
        /// item was dropped. Example: selected faces A and B with only A present leaves A selected.
        /// Non-face items are also dropped.
        /// </summary>
        public void ValidateDetailSelection()
        {
            if (this.SelectedFaceItems == null || !this.SelectedFaceItems.Any())
            {
                return;
            }

            var currentSelectedItems = this.SelectedFaceItems;

            if (this.DetailCollection == null || !this.DetailCollection.Any())
            {
                this.SetSelectedItems(null);
                return;
            }

            var newSelectedItems = new List<IUIMediaItem>();
            bool actionResult = false;
            foreach (var item in currentSelectedItems)
            {
                var faceItem = item as FaceItemViewModel;
                if (faceItem != null && this.DetailCollection.Contains(faceItem))
                {
                    newSelectedItems.Add(item);
                }
                else
                {
                    actionResult = true;
                }
            }

            if (actionResult)
            {
                this.SetSelectedItems(newSelectedItems.ToArray());
            }
        }

        /// <summary>
        /// Disposes each person item before the field is set to null, then raises
        /// FacePersonCollection so bindings read the property again. Callers use this after person
        /// names or lists change.
        /// </summary>
        private void ResetFacePersonCollection()
        {
            if (!facePersonCollection.IsNullOrEmpty())
            {
                foreach (FacesPersonItem personItem in facePersonCollection)
                {
                    personItem.Dispose();
                }
            }

            this.facePersonCollection = null;
            this.ReportPropertyChanged("FacePersonCollection");
        }

        /// <summary>
        /// Links each face to exactly one FacesPersonViewModel per PersonKey, reusing one already
        /// in facePersonList or creating and adding a new one. Example: faces with keys 3, 3 and 8
        /// against an empty list create two person view models, one holding two faces. Null or
        /// empty input is ignored.
        /// </summary>
        private void GeneratePersons(IEnumerable<FaceItemViewModel> faces)
        {
            if (faces.IsNullOrEmpty())
            {
                return;
            }

            foreach (var face in faces)
            {
                if (this.facePersonList.Any(item => item.PersonKey == face.PersonKey))
                {
                    face.Person = this.facePersonList.Where(item => item.PersonKey == face.PersonKey).First();
                    face.Person.AddFace(face);
                }
                else
                {
                    FacesPersonViewModel personViewModel = new FacesPersonViewModel()
                    {
                        PersonKey = face.PersonKey,
                        PersonName = face.PersonName,
                        PersonKeyFaceKey = face.PersonKeyFace,
                        HideOfflineFiles = this.HideOfflineFiles
                    };

                    face.Person = personViewModel;
                    face.Person.AddFace(face);
                    this.facePersonList.Add(personViewModel);
                }
            }
        }

        #endregion GoToView
    }
}
