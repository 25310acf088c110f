/*
 * Keeps the face browsing view in step with media library changes: faces moved to a person, a
 * person group edited, and a finished data query. Each handler reads entities inside a library
 * operation (HookOperate or PersonGroupManager.Operate) and then posts its view changes through
 * Dispatcher.BeginInvoke, so bound collections are changed on the dispatcher thread.
 * OnPersonUpdated moves face items inside StackCollection and then calls
 * OnPersonFacesCountChanged, which recounts group faces and trims group selections to faces that
 * are still present. The query-finished handler picks description mode or the face stack view,
 * depending on whether any named face in a non-removed file exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Nero.Framework.Dynamite.Managers;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;
using Elnolin.Sdk;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.Features.LastView;
using Elnolin.Sdk.ViewModels;
using FileState = Nero.Framework.SmmContracts.MediaLibrary.FileState;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public partial class FacesBrowsingViewModel
        : FacesBrowsingViewModelBase,
          IQuickSlideshowPlayer,
          ISendMailer,
          IEditImageItemsProvider,
          ILastViewSupport
    {
        #region UpdateNamedFace Functions
        /// <summary>
        /// Rebuilds the view after faces were assigned to the person with personKey. If that person
        /// row no longer exists, nothing in the view changes.
        /// </summary>
        public void OnPersonUpdated(long personKey, IEnumerable<FaceChangedMetadata> facesMetadata)
        {
            HookOperate(delegate (Nero.Framework.MediaLibrary.MediaLibrary mediaLibrary)
            {
                var person = mediaLibrary.Entities.Person.FirstOrDefault(item => item.PKPerson == personKey);
                if (person == null)
                    return;
                // The key face and the name are copied into locals while the library is open, so
                // the posted action does not read the entity later.
                long personKeyFaceKey = person.FKKeyFace;
                var newPersonName = person.PersonName;

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Without a stack collection, the whole update is skipped, including removal
                    // of the person entry.
                    if (StackCollection == null)
                        return;

                    // remove original person
                    var targetPerson = facePersonList.FirstOrDefault(item => item.PersonKey == personKey);
                    if (targetPerson != null)
                        facePersonList.Remove(targetPerson);

                    // remove face
                    List<FaceItemViewModel> movedFaceItems = new List<FaceItemViewModel>();
                    // Collects each distinct person key whose face count changed: owners taken
                    // from items before the move, and owners read again after GeneratePersons.
                    List<long> personsToUpdateGroup = new List<long>();
                    foreach (FaceChangedMetadata face in facesMetadata)
                    {
                        // Faces that are not loaded in StackCollection are skipped. For example,
                        // with three metadata entries of which two are loaded, only two items
                        // move.
                        var itemToRemove = StackCollection.Where(item => item.FaceKey == face.FaceKey).FirstOrDefault();
                        if (itemToRemove != null)
                        {
                            if (!personsToUpdateGroup.Contains(itemToRemove.PersonKey))
                                personsToUpdateGroup.Add(itemToRemove.PersonKey);

                            // remove from current person
                            RemoveFromStackCollection(itemToRemove);

                            // update 'UnnamedFace' property
                            UpdateUnnamedFaceProperty(itemToRemove, face, newPersonName);

                            // add item in moved list
                            movedFaceItems.Add(itemToRemove);
                        }
                    }

                    // generate persons
                    GeneratePersons(movedFaceItems);
                    // Moves the person's key face to the front so that it is added to the stack
                    // first. For example, with moved items [A, B, C] and key face C, the list
                    // becomes [C, A, B].
                    var firstFaceItem = movedFaceItems.FirstOrDefault(item => item.FaceKey == personKeyFaceKey);
                    if(firstFaceItem != null)
                    {
                        movedFaceItems.Remove(firstFaceItem);
                        movedFaceItems.Insert(0, firstFaceItem);
                    }

                    // add new face
                    foreach (FaceItemViewModel faceItem in movedFaceItems)
                    {
                        StackCollection.Add(faceItem);

                        // PersonKey is checked again here, so a key assigned during
                        // GeneratePersons is also reported.
                        if (!personsToUpdateGroup.Contains(faceItem.PersonKey))
                            personsToUpdateGroup.Add(faceItem.PersonKey);
                    }

                    // Runs only after every moved item is back in the stack, so counts and group
                    // selections see the final state.
                    OnPersonFacesCountChanged(personsToUpdateGroup);

                    DirectUpdatePersonCollection();
                    ResetFaceDetailView(personKey);

                }));
            });
        }

        /// <summary>
        /// Refreshes one group after its membership changed. The group's person keys are read from
        /// the library first; the view changes follow at Background priority.
        /// </summary>
        public void OnGroupUpdated(long groupKey)
        {
            using (PersonGroupManager pgm = new PersonGroupManager())
            {
                pgm.Operate(delegate (Nero.Framework.MediaLibrary.MediaLibrary mediaLibrary)
                {
                    long[] personKeys = GetGroupPersons(mediaLibrary.Entities, groupKey).ToArray();

                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        // update person count
                        faceGroupList.Where(item => item.GroupKey == groupKey).First().UpdatePersonCount(personKeys);
                        // The category may not be present in faceGroupCollection, and in that case
                        // its previews are not refreshed.
                        FacesGroupCategory currentGroup = faceGroupCollection.Where(item => item.GroupKey == groupKey).FirstOrDefault();
                        if (currentGroup != null)
                            currentGroup.UpdateFacePreviews();

                        UpdatePersonGroupFaceCount(groupKey, personKeys);
                    }));
                });
            }
        }

        /// <summary>
        /// Raises count notifications for the given persons, then recomputes face sets for groups
        /// tied to the current group and drops selected faces that are no longer in those sets.
        /// </summary>
        private void OnPersonFacesCountChanged(IEnumerable<long> personKeys)
        {
            if (PersonCollection != null)
            {
                foreach (var person in PersonCollection.Where(p => personKeys.Contains(p.PersonKey)))
                {
                    person.ReportPropertyChanged("ItemCount", "Confirmed", "Suggested");
                }
            }
            List<long> groupPersonKeys = new List<long>();
            // The current group key is captured before the library operation, so both branches
            // below use the same key.
            long groupKey = CurrentGroupKey;
            using (PersonGroupManager pgm = new PersonGroupManager())
            {
                pgm.Operate(delegate (Nero.Framework.MediaLibrary.MediaLibrary mediaLibrary)
                {
                    using (MediaLibraryScope mediaLibraryContext = MediaLibraryScope.Create(mediaLibrary.Entities))
                    {
                        groupPersonKeys = GetGroupPersons(mediaLibrary.Entities, groupKey).ToList();
                    }

                    // When the current group has no persons and its key is non-negative, only that
                    // group is recounted, using the persons passed in.
                    if (!groupPersonKeys.Any() && groupKey > -1)
                    {
                        FacesGroupViewModel personGroup = faceGroupList.FirstOrDefault(item => item.GroupKey == groupKey);
                        if (personGroup == null)
                            return;

                        // The HashSet removes duplicate face keys, so FacesCount counts distinct
                        // faces.
                        var faces = new HashSet<long>(GetFaceCount(mediaLibrary, personKeys));
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            personGroup.FacesCount = faces.Count();
                            // A null selection is treated as empty. Only selected faces whose key
                            // is still in the set are kept.
                            var selectedItems = (personGroup.SelectedItems ?? EmptyItemsList).OfType<FaceItemViewModel>().Where(item => faces.Contains(item.FaceKey)).ToList();
                            personGroup.SetSelectedItems(selectedItems);
                            // The selection notification is raised only while this group is open
                            // in the group detail view.
                            if (IsGroupDetailView && CurrentSelectedGroup == personGroup)
                            {
                                ReportPropertyChanged("InternalSelectedItems");
                            }
                        }));
                    }
                    else
                    {
                        // Every group that shares at least one person with the current group is
                        // recounted from all of its own persons. For example, if the current group
                        // has persons {5, 7} and group X has {7, 9}, then X gets the faces of
                        // persons 7 and 9.
                        var groupDictionary = new Dictionary<long, HashSet<long>>();
                        // Iterates over a snapshot of faceGroupList.
                        foreach (FacesGroupViewModel group in faceGroupList.ToList())
                        {
                            if (groupPersonKeys.Any(personKey => group.PersonKeys.Contains(personKey)))
                            {
                                HashSet<long> faces = new HashSet<long>(GetFaceCount(mediaLibrary, group.PersonKeys));

                                groupDictionary.Add(group.GroupKey, faces);
                            }
                        }
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // If no group shares a person, nothing is posted back to the view.
                            if (groupDictionary.Any())
                            {
                                foreach (FacesGroupViewModel g in faceGroupList.Where(g => groupDictionary.Keys.Contains(g.GroupKey)))
                                {
                                    var faces = groupDictionary[g.GroupKey];
                                    g.FacesCount = faces.Count();
                                    var selectedItems = (g.SelectedItems ?? EmptyItemsList).OfType<FaceItemViewModel>().Where(item => faces.Contains(item.FaceKey)).ToList();
                                    g.SetSelectedItems(selectedItems);
                                    if (IsGroupDetailView && CurrentSelectedGroup == g)
                                    {
                                        ReportPropertyChanged("InternalSelectedItems");
                                    }
                                }
                            }
                        }));
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Runs when a data query ends. It decides the view mode from whether named faces exist,
        /// then finishes the query and saves the last view.
        /// </summary>
        private void _queryDataHandler_Finished(object sender, EventArgs e)
        {
            bool hasNameFaces = false;
            HookOperate(delegate (Nero.Framework.MediaLibrary.MediaLibrary mediaLibrary)
            {
                // A face counts as named only when FKPerson and StateInternal are both not -1 and
                // its file exists with the Removed flag clear.
                var nonBlockedFaces = mediaLibrary.Entities.Face.Where(item => item.FKPerson != -1 && item.StateInternal != -1
                                                                               && mediaLibrary.Entities.File.Any(
                                                                                   file => file.PKFile == item.FKFile && (file.StateInternal & (int)FileState.Removed) == 0));
                hasNameFaces = nonBlockedFaces.Any();

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // With no named faces and no demo wizard, the filter and grouping bars are
                    // hidden and the description mode is shown.
                    if (!hasNameFaces && !MainView.IsShowDemoWizard)
                    {
                        IsFilterVisible = false;
                        IsGroupingVisible = false;
                        IsPersonFilterVisible = false;
                        FaceItemViewMode = FaceItemViewMode.Description;
                        ReportPropertyChanged("Title");
                    }
                    else if (previousFaceItemViewMode == FaceItemViewMode.Undefined
                        || previousFaceItemViewMode == FaceItemViewMode.Description
                        || previousFaceItemViewMode == FaceItemViewMode.FaceLicenseMessage
                        || previousFaceItemViewMode == FaceItemViewMode.FaceUpgrading
                        || MainView.IsShowDemoWizard)
                    {
                        // The stack view is entered when the previous mode was undefined or a
                        // message/description mode, or when the demo wizard is shown.
                        GoToFaceStackView();
                    }
                    else if (IsForceUpdated)
                    {
                        // The forced query is posted again, so it starts after this action
                        // completes. The flag is cleared at once so the request is made only once.
                        Dispatcher.BeginInvoke(new Action(() => BeginUpdateQuery(UpdateQueryMode.Force)));
                        IsForceUpdated = false;
                    }

                    // The selected group is cleared unless the group detail view is open.
                    if (!IsGroupDetailView)
                        CurrentSelectedGroup = null;

                    // These two calls run in every branch, after the view mode has been chosen.
                    QueryFinished();
                    SaveAsLastView();
                }));
            });
        }
    }
}
