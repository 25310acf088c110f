/*
 * Keeps the face browser's stack and detail collections and its per-group person face counts in
 * step with changes to faces, and exposes the group and view-switching commands. A face change
 * first removes the affected items from StackCollection and DetailCollection. The affected face
 * keys are then re-queried from the media library through LibraryAdapter in batches of 200, and
 * the results are merged back on the Dispatcher. Group count refreshes are batched:
 * UpdatePersonGroupFaceCount gathers group and person keys in changedGroupPersons and restarts
 * faceCountUpdateTimer, whose tick hands the batch to a CustomThreadPool worker. That worker
 * queries the counts and writes them onto the group person items on the Dispatcher. Each command
 * property builds a new GenericCommand on every read, enabled by the license helper and the
 * current view state.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Nero.Framework.MediaLibrary;
using Nero.Library;
using Nero.Library.Extensions;
using Nero.Library.Helper;
using Nero.License;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.Dialogs;
using Elnolin.Sdk.Features.LastView;
using Elnolin.Sdk.ViewModels;
using System.ComponentModel.Composition;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public partial class FacesBrowsingViewModel : FacesBrowsingViewModelBase, IQuickSlideshowPlayer, ISendMailer, IEditImageItemsProvider, ILastViewSupport
    {
        #region update item count timer

        /// <summary>
        /// update person's group face count
        /// </summary>
        /// <param name="groupKey"></param>
        /// <param name="personKeys"></param>
        private void UpdatePersonGroupFaceCount(long groupKey, IEnumerable<long> personKeys)
        {
            // Merges rather than overwrites, so repeated changes to one group before the timer
            // fires collect into one entry. For example, calls with (5, [1,2]) and then (5, [2,3])
            // leave group 5 mapped to [1,2,3].
            if (changedGroupPersons.Any(item => item.Key == groupKey))
            {
                changedGroupPersons[groupKey] = changedGroupPersons[groupKey].Concat(personKeys).Distinct().ToList();
            }
            else
            {
                changedGroupPersons.Add(groupKey, personKeys.ToList());
            }

            // Nothing is counted here; the restart defers the work to faceCountUpdateTimer_Tick,
            // which flushes everything gathered in changedGroupPersons.
            faceCountUpdateTimer.Restart();
        }

        void faceCountUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (faceCountUpdateTimer != null)
            {
                // Stopping first makes the tick handle one batch; a later
                // UpdatePersonGroupFaceCount call restarts the timer for the next batch.
                faceCountUpdateTimer.Stop();
            }

            if (changedGroupPersons.IsNullOrEmpty())
                return;

            // The batch is passed to the worker as a list snapshot, and each group is recounted
            // off the UI thread.
            CustomThreadPool.QueueUserWorkItem(groupPersons =>
            {
                foreach (var g in groupPersons as List<KeyValuePair<long, IEnumerable<long>>>)
                {
                    UpdateItemCountInGroup(g.Key, g.Value);
                }
            },
                               changedGroupPersons.ToList());

            // A fresh dictionary starts the next batch, so changes arriving after this tick are
            // not lost or counted twice.
            changedGroupPersons = new Dictionary<long, IEnumerable<long>>();
        }

        /// <summary>
        /// Recounts faces for the persons of one group and writes the totals onto the matching
        /// items in GroupPersonItemCollection. Counts are computed for every person in the group,
        /// but only the persons in personKeys are updated.
        /// </summary>
        private void UpdateItemCountInGroup(long groupKey, IEnumerable<long> personKeys)
        {
            //当前界面显示的所有should分组中
            var groupPersonKeys =
                faceGroupList.SelectMany(g => g.PersonKeys) //获取should分组中所有的人物
                             .Distinct() //去重
                             .Where(pk => faceGroupList.Any(item => item.GroupKey == groupKey && item.PersonKeys.Contains(pk))) //不同分组有可能有相同的人，需确保只更新指定分组中的人员
                             .ToList();

            // The library query runs through LibraryAdapter; groupPersonKeys is computed
            // beforehand and captured by the lambda.
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                // Restricts the counting queries below to faces whose person belongs to the group.
                var groupFaceKeys = mediaLibrary.Entities.Face.Where(face => groupPersonKeys.Contains(face.FKPerson)).Select(face => face.PKFace).ToList();
                // Three counts per person are built from the same face keys: all faces, Confirmed
                // only and Suggested only. Each one is grouped by PersonKey into a dictionary of
                // counts.
                var groupFaceCounts = FacesQuery(mediaLibrary.Entities, HideOfflineFiles, groupFaceKeys)
                                            .GroupBy(f => f.PersonKey)
                                            .ToDictionary(
                                                g => g.Key,
                                                g => g.Count());

                var confirmedFaceCounts = FacesQuery(
                                               mediaLibrary.Entities,
                                               HideOfflineFiles,
                                               groupFaceKeys,
                                               FaceItemFilterMode.Confirmed)
                                           .GroupBy(f => f.PersonKey)
                                           .ToDictionary(
                                               g => g.Key,
                                               g => g.Count());

                var suggestedFaceCounts = FacesQuery(
                                               mediaLibrary.Entities,
                                               HideOfflineFiles,
                                               groupFaceKeys,
                                               FaceItemFilterMode.Suggested)
                                           .GroupBy(f => f.PersonKey)
                                           .ToDictionary(
                                               g => g.Key,
                                               g => g.Count());

                // Item properties are bound to the UI, so the writes are marshalled to the
                // Dispatcher.
                this.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // Looks up the entries of GroupPersonItemCollection whose Key is groupKey,
                        // flattens them, and picks the person items whose PersonKey is in
                        // personKeys. If the collection is null or has no entry for the group,
                        // nothing is updated.
                        foreach (var p in personKeys
                                          .Where(p => this.GroupPersonItemCollection != null &&
                                                      this.GroupPersonItemCollection.Any(it => it.Key == groupKey))
                                          .SelectMany(p => this.GroupPersonItemCollection.Where(it => it.Key == groupKey).SelectMany(l => l).Where(it => it.PersonKey == p)))
                        {
                            // A person with no faces left is absent from the dictionaries and is
                            // set to 0 instead of keeping a stale count. For example, a person
                            // with 3 faces, 2 confirmed and 1 suggested, gets ItemCount 3,
                            // Confirmed 2 and Suggested 1.
                            if (groupFaceCounts.ContainsKey(p.PersonKey))
                            {
                                p.ItemCount = groupFaceCounts[p.PersonKey];
                            }
                            else
                            {
                                p.ItemCount = 0;
                            }

                            if (confirmedFaceCounts.ContainsKey(p.PersonKey))
                            {
                                p.Confirmed = confirmedFaceCounts[p.PersonKey];
                            }
                            else
                            {
                                p.Confirmed = 0;
                            }

                            if (suggestedFaceCounts.ContainsKey(p.PersonKey))
                            {
                                p.Suggested = suggestedFaceCounts[p.PersonKey];
                            }
                            else
                            {
                                p.Suggested = 0;
                            }
                        }
                    }));
            });
        }

        #endregion

        /// <summary>
        /// update face if person has changed
        /// </summary>
        /// <param name="facesMetadata"></param>
        private void UpdateFaces(IEnumerable<FaceChangedMetadata> facesMetadata)
        {
            // A null or empty batch only logs a warning.
            if (facesMetadata.IsNullOrEmpty())
            {
                Trace.TraceWarning("No face for Update!");
                return;
            }
            // allNewFaceKeys collects the faces to re-query and re-add under their new state.
            // changedFace collects the removed items, whose PersonKey is still the old person, so
            // their counts can be refreshed.
            List<long> allNewFaceKeys = new List<long>();
            List<FaceItemViewModel> changedFace = new List<FaceItemViewModel>();

            if (StackCollection != null)
            {
                foreach (var face in facesMetadata)
                {
                    // Each changed face is taken out of the stack view and its person. It is
                    // re-queried if another stack item already has the new person, or if the new
                    // PersonKey is not -1.
                    var faceItem = StackCollection.Where(item => item.FaceKey == face.FaceKey).FirstOrDefault();
                    if (faceItem != null)
                    {
                        if  (StackCollection.Where(item => item.PersonKey == face.PersonKey).FirstOrDefault() != null)
                        {
                            //remove in stack collection
                            RemoveFromStackCollection(faceItem);
                            //remove person's face
                            RemovePersonFace(faceItem);
                            //add to changed face
                            changedFace.Add(faceItem);
                            //add session collection
                            allNewFaceKeys.Add(face.FaceKey);
                        }
                        else
                        {
                            //remove in stack collection
                            RemoveFromStackCollection(faceItem);
                            //remove person's face
                            RemovePersonFace(faceItem);
                            //add to changed face
                            changedFace.Add(faceItem);
                            if (face.PersonKey != -1)
                            {
                                //add session collection
                                allNewFaceKeys.Add(face.FaceKey);
                            }
                        }
                    }
                    else
                    {
                        // A face that is not shown yet is still queued when its new PersonKey is
                        // not -1, so it appears under that person.
                        if (face.PersonKey != -1)
                            //add session collection
                            allNewFaceKeys.Add(face.FaceKey);
                    }
                }
            }

            // The detail collection is updated only while a face or group detail view is shown.
            if ((IsFaceDetailView || IsGroupDetailView) && DetailCollection != null)
            {
                List<FaceItemViewModel> removingItems = new List<FaceItemViewModel>();
                foreach (var face in facesMetadata)
                {
                    var faceItem = DetailCollection.Where(item => item.FaceKey == face.FaceKey).FirstOrDefault();
                    if (faceItem != null)
                    {
                        var matchItem = DetailCollection.Where(item => item.PersonKey == face.PersonKey).FirstOrDefault();
                        // Listeners are told about each removal before RemovePersonFace runs and
                        // before the item leaves DetailCollection.
                        ReportDetailCollectionItemRemoving(
                            new DetailCollectionItemRemovingEventArgs()
                            {
                                RemovingItem = faceItem,
                            });
                        RemovePersonFace(faceItem);
                        changedFace.Add(faceItem);
                        removingItems.Add(faceItem);
                        // Same re-query rule as the stack pass, except that the match is searched
                        // in DetailCollection.
                        if (matchItem != null || face.PersonKey != -1)
                        {
                            //add session collection
                            allNewFaceKeys.Add(face.FaceKey);
                        }
                    }
                    else
                    {
                        if (face.PersonKey != -1)
                            //add session collection
                            allNewFaceKeys.Add(face.FaceKey);
                    }
                }
                if (removingItems.Any())
                {
                    // Removed in one RemoveRange call after the loop, not one item at a time.
                    DetailCollection.RemoveRange(removingItems);
                }
            }
            // Uses the old person keys of the removed items, so the persons that lost faces get
            // their counts refreshed.
            OnPersonFacesCountChanged(changedFace.Select(face => face.PersonKey).Distinct().ToList());
            // The stack pass and the detail pass can queue the same key, so duplicates are
            // dropped; the keys are sorted ascending before the query.
            allNewFaceKeys = allNewFaceKeys.Distinct().OrderBy(item => item).ToList();
            if (allNewFaceKeys.Any())
                GenerateFaceItems(allNewFaceKeys);
        }

        /// <summary>
        /// generate face items
        /// </summary>
        /// <param name="faces"></param>
        private void GenerateFaceItems(IEnumerable<long> faces)
        {
            // Queries up to 200 face keys per call on the library adapter and schedules the next
            // batch after this one has been merged on the Dispatcher. For example, 450 keys run as
            // 200, 200 and then 50. Because the last batch has fewer than 200, remainingItems
            // becomes null there and the chain ends.
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                var queryFaces = faces.Take(200).ToList();
                // With exactly 400 keys, the second batch is full, so Skip(200) yields an empty
                // sequence; the IsNullOrEmpty check below then ends the chain.
                var remainingItems = queryFaces.Count() == 200 ? faces.Skip(200) : null;
                var query = FacesQuery(mediaLibrary.Entities, HideOfflineFiles, queryFaces);
                var faceItems = new ObservableCollection<FaceItemViewModel>();

                foreach (var faceItem in query)
                {
                    // Items are flagged for photo display when the view mode shows photos rather
                    // than face thumbnails.
                    if (FaceItemViewMode == FaceItemViewMode.FacePhotos ||FaceItemViewMode == FaceItemViewMode.FacesGroupPhoto)
                    {
                        faceItem.IsPhotoView = true;
                    }

                    faceItems.Add(faceItem);
                }
                // Background priority keeps the merging of large batches behind input and
                // rendering work.
                Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new Action<IEnumerable<long>>(
                        toProcessItems =>
                        {
                            // Persons are generated before the faces are added, so the person
                            // entries exist when the collections receive the faces.
                            GeneratePersons(faceItems);
                            AddFaceToCollection(faceItems);
                            AddFaceToDetailCollection(faceItems);
                            if (!toProcessItems.IsNullOrEmpty())
                            {
                                GenerateFaceItems(toProcessItems);
                            }
                        }),
                    remainingItems);
            });
        }

        /// <summary>
        /// Adds the faces that are not yet in StackCollection and works out the suggested-match
        /// state of Suggested faces. Counts and key faces are refreshed only if at least one face
        /// was actually added.
        /// </summary>
        private void AddFaceToCollection(IList<FaceItemViewModel> faces)
        {
            if (StackCollection == null || faces.IsNullOrEmpty())
            {
                return;
            }

            bool isAnyFaceAdded = false;
            var persons = new List<long>();
            foreach (var face in faces)
            {
                // The person keys are gathered for every incoming face, including faces skipped
                // below as duplicates.
                if (!persons.Any(key => key == face.PersonKey))
                {
                    persons.Add(face.PersonKey);
                }

                //add more face state
                if (face.FaceKind == FaceState.Suggested)
                {
                    // A MatchedFaceKey of -1 is computed with no matched face. Otherwise the
                    // matched face must already be in StackCollection, or the state is left
                    // uncomputed.
                    if (face.MatchedFaceKey == -1)
                    {
                        face.CalculateUnnamedFaceState(true, null);
                    }
                    else
                    {
                        //find matched face
                        var matchedFace = StackCollection.FirstOrDefault(item => item.FaceKey == face.MatchedFaceKey);
                        if (matchedFace != null)
                        {
                            face.CalculateUnnamedFaceState(false, matchedFace);
                        }
                    }
                }
                // Faces are matched by FaceKey, so a repeated key is ignored.
                if (StackCollection.FirstOrDefault(item => item.FaceKey == face.FaceKey) == null)
                {
                    StackCollection.Add(face);
                    isAnyFaceAdded = true;
                }
            }
            if (isAnyFaceAdded)
            {
                OnPersonFacesCountChanged(persons);
                UpdatePersonKeyFace();
            }
        }

        /// <summary>
        /// remove face
        /// </summary>
        /// <param name="faceKeys">face keys</param>
        private void RemoveFaceFromCollection(List<long> faceKeys)
        {
            if (StackCollection == null || faceKeys.IsNullOrEmpty())
            {
                return;
            }
            List<FaceItemViewModel> removeItems = StackCollection.Where(item => faceKeys.Contains(item.FaceKey)).ToList();
            foreach (var face in removeItems)
            {
                FaceItemViewModel findItem = StackCollection.Where(item => item.FaceKey == face.FaceKey).FirstOrDefault();
                RemoveFromStackCollection(findItem);
                RemovePersonFace(face);
            }

            OnPersonFacesCountChanged(removeItems.Select(face => face.PersonKey).Distinct().ToList());

            UpdatePersonKeyFace();
        }

        /// <summary>
        /// Adds incoming faces to DetailCollection when their person is one the current detail view
        /// targets. In group detail view only Confirmed faces are added; the other views add every
        /// kind.
        /// </summary>
        private void AddFaceToDetailCollection(IList<FaceItemViewModel> faces)
        {
            if (DetailCollection == null || faces.IsNullOrEmpty())
            {
                return;
            }

            IEnumerable<long> targetPersons = null;
            var needCalUnnamedFaceState = false;
            if (IsGroupDetailView)
            {
                // Group detail view clears any person chosen from the start page, so a later
                // switch to a face view does not reuse it.
                InternalSelectedPersonFromStartPage = -1;
                if (CurrentSelectedGroup != null)
                    targetPersons = CurrentSelectedGroup.PersonKeys; 
            }
            else
            {
                // A person chosen from the start page is honoured only in the FaceThumbnail and
                // FacePhotos modes. In the other modes it is reset to -1, targetPersons stays null
                // and nothing is added.
                if (InternalSelectedPersonFromStartPage > 0)
                {
                    if (FaceItemViewMode == FaceItemViewMode.FaceThumbnail || FaceItemViewMode == FaceItemViewMode.FacePhotos)
                    {
                        targetPersons = new List<long> { InternalSelectedPersonFromStartPage };
                        needCalUnnamedFaceState = true;
                    }
                    else
                    {
                        InternalSelectedPersonFromStartPage = -1;
                    }
                }
                else if (SelectedGroups != null)
                {
                    // Otherwise the target is the persons of the selected stack entries; when
                    // nothing applies, targetPersons stays null and the method returns.
                    targetPersons = SelectedGroups.Select(item => item.PersonKey).Distinct();
                }
            }
            if (targetPersons == null)
            {
                return;
            }
            foreach (var face in faces)
            {
                if (targetPersons.Contains(face.PersonKey) && !DetailCollection.Any(item => item.FaceKey == face.FaceKey))
                {
                    // This overrides any IsPhotoView set in GenerateFaceItems, so detail items
                    // follow the full-photo toggle.
                    face.IsPhotoView = IsFullPhotoView;

                    //add more face state
                    if (IsGroupDetailView)
                    {
                        if (face.FaceKind == FaceState.Confirmed)
                        {
                            DetailCollection.AddRange(new List<FaceItemViewModel> { face });
                        }
                    }
                    else
                    {
                        if (face.FaceKind == FaceState.Suggested)
                        {
                            // The state is computed only for the start-page person, and only when
                            // the matched face is already in DetailCollection.
                            if (needCalUnnamedFaceState)
                            {
                                //find matched face
                                var matchedFace = DetailCollection.FirstOrDefault(item => item.FaceKey == face.MatchedFaceKey);
                                if (matchedFace != null)
                                {
                                    face.CalculateUnnamedFaceState(false, matchedFace);
                                }
                            }
                        }

                        DetailCollection.AddRange(new List<FaceItemViewModel> { face });

                    }
                }
            }
        }
        /// <summary>
        /// Removes from DetailCollection the items whose FaceKey is listed; a null or empty key
        /// list does nothing.
        /// </summary>
        private void RemoveFaceFromDetailCollection(IList<long> faceKeys)
        {
            if (DetailCollection == null || faceKeys.IsNullOrEmpty())
            {
                return;
            }
            List<FaceItemViewModel> removeItems = DetailCollection.Where(item => faceKeys.Contains(item.FaceKey)).ToList();
            if (removeItems.Any())
            {
                DetailCollection.RemoveRange(removeItems);
            }
        }

        /// <summary>
        /// Detaches each face from its person through FaceOperations; the view collections are left
        /// as they are.
        /// </summary>
        private static void RemoveFaces(IEnumerable<FaceItemViewModel> faceItems)
        {
            if (faceItems == null)
            {
                return;
            }

            foreach (FaceItemViewModel faceItem in faceItems)
            {
                FaceOperations.RemoveFaceFromPerson(faceItem.FaceKey);
            }
        }

        /// <summary>
        /// Only Suggested faces can be ignored; faces of any other kind return without a call.
        /// </summary>
        private static void IgnoreUnnamedFace(FaceItemViewModel faceItem)
        {
            if (faceItem.FaceKind != FaceState.Suggested)
            {
                return;
            }

            FaceOperations.IgnoreFace(faceItem.FaceKey);
        }

        #region Commands

        /// <summary>
        /// Resolves IAppStore from the composition container on each run and navigates to the
        /// BuyNow link. If no store is exported, the command does nothing.
        /// </summary>
        public static ICommand OpenLicenseSetupCommand
        {
            get
            {
                return new GenericCommand() 
                { 
                    ExecuteCallback = o => 
                    {
                        var store = Elnolin.Sdk.CompositionHelper.Default.Container.GetExportedValueOrDefault<IAppStore>();
                        if (store != null)
                        {
                            store.NavigateTo(WebLinkId.BuyNow, false);
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Enabled only in face detail view. It moves to the stack view first and then to the
        /// description view.
        /// </summary>
        public override ICommand OverviewCommand
        {
            get
            {
                return new GenericCommand(
                    e => IsFaceDetailView,
                    e =>
                    {
                        GoToFaceStackView();
                        GoToFaceDescriptionView();
                    });
            }
        }

        /// <summary>
        /// Enabled in face detail view, or in group detail view once DetailCollection has items; it
        /// switches the detail items to face thumbnails.
        /// </summary>
        public ICommand ToggleFaceOnlyCommand
        {
            get
            {
                return new GenericCommand(
                               e => IsFaceDetailView || (IsGroupDetailView && !DetailCollection.IsNullOrEmpty()),
                               e => IsFullPhotoView = false);
            }
        }

        /// <summary>
        /// Enabled under the same condition as ToggleFaceOnlyCommand, but switches the detail items
        /// to full photos.
        /// </summary>
        public ICommand ToggleFullPhotoCommand
        {
            get
            {
                return new GenericCommand(
                               e => IsFaceDetailView || (IsGroupDetailView && !DetailCollection.IsNullOrEmpty()) ,
                               e => IsFullPhotoView = true);
            }
        }

        [PropertyDependency("SelectedFaceItems")]
        public bool IsSingleGroupSelection
        {
            // True when every selected face has the same PersonKey as the first one. A null or
            // empty selection gives false.
            get
            {
                if (SelectedFaceItems.IsNullOrEmpty())
                {
                    return false;
                }

                var firstItem = (FaceItemViewModel)this.SelectedFaceItems.First();
                return this.SelectedFaceItems.All(item => ((FaceItemViewModel)item).PersonKey == firstItem.PersonKey);
            }
        }

        [PropertyDependency("SelectedFaceItems")]
        public bool IsThereNamedFaceSelected
        {
            get
            {
                // The null check on SelectedFaceItems comes before SelectedNamedPersonItems is
                // enumerated.
                return SelectedFaceItems != null && this.SelectedNamedPersonItems.Any();
            }
        }
        [PropertyDependency("SelectedFaceItems")]
        public bool IsAnyUnconfirmedSelection
        {
            get
            {
                if (SelectedFaceItems != null)
                {
                    return
                        this.SelectedFaceItems.OfType<FaceItemViewModel>().Any(
                            item => item.FaceKind == FaceState.Unconfirmed);
                }
                return false;
            }
        }
        [PropertyDependency("SelectedFaceItems")]
        public bool IsAnyConfirmedSelection
        {
            get
            {
                if (SelectedFaceItems != null)
                {
                    return
                        this.SelectedFaceItems.OfType<FaceItemViewModel>().Any(
                            item => item.FaceKind == FaceState.Confirmed);
                }
                return false;
            }
        }
        [PropertyDependency("IsAnyConfirmedSelection", "IsAnyUnconfirmedSelection")]
        public bool IsMixedSelection
        {
            // True only when Confirmed and Unconfirmed faces are selected together; Suggested
            // faces count toward neither.
            get { return IsAnyConfirmedSelection && IsAnyUnconfirmedSelection; }
        }
       

        public ICommand SwitchToFaceDetailViewCommand
        {
            get
            {
                // Opening the detail view requires the stack view and a selection that belongs to
                // one person.
                return new GenericCommand(
                    e => IsFaceStackView && IsSingleGroupSelection,
                    e => BuildFaceDetailView());
            }
        }

        public ICommand CreateFaceGroupCommand
        {
            get
            {
                // Needs a license and at least one named person selected. It creates a group with
                // CreateFaceGroup(false) and then records an analytics event.
                return new GenericCommand(
                    e => Helpers.FaceLicenseHelper.IsFaceRecognitionLicensed && this.SelectedNamedPersonItems.Any(),  
                    e =>
                    {
                        CreateFaceGroup(false);
                        Elnolin.Sdk.Helper.GAnalyticsHelper.TrackEvent("Happend Screen", new[]
                            {
                                "General", "Manage Photo&Video", "Manage photo&video in Group"
                            });
                    });
            }
        }

        public ICommand CreateNewGroupCommand
        {
            get
            {
                return new GenericCommand(
                    e => Helpers.FaceLicenseHelper.IsFaceRecognitionLicensed,
                    e =>
                    {
                        // When another content view is active, it delegates to
                        // CreateEmptyFaceGroupCommand. In face detail view it builds a group from
                        // the distinct persons in DetailCollection. Otherwise the group is created
                        // empty only when group detail view is shown.
                        if (MainView.CurrentContentViewModel != null
                            && MainView.CurrentContentViewModel != this)
                        {
                            CreateEmptyFaceGroupCommand.Execute(null);
                        }
                        else if (IsFaceDetailView)
                        {
                            if (DetailCollection == null)
                            {
                                // Returning here also skips the analytics event below.
                                return;
                            }
                            CreateFaceGroup(false, this.DetailCollection.Select(item => item.PersonKey).Distinct());
                        }
                        else
                        {
                            CreateFaceGroup(IsGroupDetailView);
                        }
                        Elnolin.Sdk.Helper.GAnalyticsHelper.TrackEvent("Happend Screen", new[]
                            {
                                "General", "Manage Photo&Video", "Manage photo&video in Group"
                            });
                    });
            }
        }

        public ICommand CreateEmptyFaceGroupCommand
        {
            get
            {
                return new GenericCommand(
                    e => Helpers.FaceLicenseHelper.IsFaceRecognitionLicensed,
                    e => 
                    {
                        CreateFaceGroup(true);
                    });
            }
        }

        public ICommand DeleteFaceGroupCommand
        {
            get
            {
                // The parameter must be a FacesGroupViewModel; anything else does nothing. The
                // group is deleted only after the user does not answer No to the confirmation box.
                return new GenericCommand(
                    parameter => Helpers.FaceLicenseHelper.IsFaceRecognitionLicensed,
                    parameter =>
                    {
                        FacesGroupViewModel faceGroup = parameter as FacesGroupViewModel;
                        if (faceGroup != null)
                        {
                            if (UXMessageBox.Show(
                                       string.Format(CultureInfo.CurrentCulture,
                                       Resources.Strings.IDS_PLUGIN_FACES_DELETE_GROUP_QUESTION, faceGroup.GroupName),
                                       Resources.Strings.IDS_PLUGIN_FACES_DELETE_GROUP, MessageBoxButton.YesNo) == MessageBoxResult.No)
                            {
                                return;
                            }

                            // Order matters: the group is deleted in the library first, then
                            // listeners are told, then the local list is updated and the category
                            // list is rebuilt from it.
                            FaceOperations.DeleteGroup(faceGroup.GroupKey);
                            OnFacesGroupChange(new FacesGroupEventArgs(faceGroup, FacesGroupAction.Remove));
                            faceGroupList.Remove(faceGroup);
                            CreateGroupCategory();
                        }
                    });
            }
        }

        public ICommand RenameFaceGroupCommand
        {
            get
            {
                return new GenericCommand(
                    parameter => true,
                    parameter =>
                    {
                        FacesGroupViewModel faceGroup = parameter as FacesGroupViewModel;
                        // Only groups present in faceGroupList are put into name-editing mode; the
                        // command itself is always enabled.
                        if (faceGroupList.Contains(faceGroup) && faceGroup != null)
                        {
                            faceGroup.IsEditingName = true;
                        }
                    });
            }
        }

        public ICommand RemoveGroupPersonCommand
        {
            get
            {
                return new GenericCommand(
                    e =>
                    {
                        // Disabled only in group detail view while DetailCollection is null or
                        // empty; a parameter that is not a FacesPersonViewModel is ignored.
                        if (IsGroupDetailView && DetailCollection.IsNullOrEmpty())
                            return false;

                        return true;
                    },
                    e =>
                    {
                        var person = e as FacesPersonViewModel;
                        if (person != null)
                        {
                            RemovePersonFromCurrentGroup(person.PersonKey);
                        }
                    });
            }
        }

        #endregion
    }
}
