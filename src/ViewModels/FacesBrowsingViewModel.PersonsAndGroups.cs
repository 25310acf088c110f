/*
 * Handles persons and face groups for the faces browsing view model. It reorders each person's
 * stack so the key face leads, renames and merges persons, loads groups with their person counts,
 * adds and removes persons in groups, creates groups through a dialog, and reacts when image files
 * are removed or restored in the media library. Database work runs on the library adapter through
 * LibraryAdapter.BeginInvoke or Invoke, while UI-bound collections are changed on the dispatcher
 * thread, so results come back through Dispatcher.BeginInvoke. faceGroupList is the shared list of
 * group view models, faceGroupCollection holds categories rebuilt from it by CreateGroupCategory,
 * and facePersonList holds the person view models that renames and face removals update.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Threading;

    using Nero.Framework.MediaLibrary;
    using Nero.Library.Extensions;
    using Nero.Library.Helper;

    using Elnolin.Plugins.FaceRecognition.Helpers;
    using Elnolin.Plugins.FaceRecognition.Views;
    using Elnolin.Sdk;
    using Elnolin.Sdk.Attributes;
    using Elnolin.Sdk.Dialogs;
    using Elnolin.Sdk.Features.LastView;
    using Elnolin.Sdk.ViewModels;

    using MediaKind = Nero.Framework.SmmContracts.MediaLibrary.MediaKind;
    using FileState = Nero.Framework.SmmContracts.MediaLibrary.FileState;

    using MessageBoxResult = System.Windows.MessageBoxResult;

    using Strings = Elnolin.Plugins.FaceRecognition.Resources.Strings;

    /// <summary>
    /// Face detail view data context
    /// </summary>
    /// <remarks>
    /// view: <see cref="FacesBrowsingView"/>
    /// view-model: <see cref="FacesBrowsingViewModel"/>
    /// </remarks>
    public partial class FacesBrowsingViewModel : FacesBrowsingViewModelBase, IQuickSlideshowPlayer, ISendMailer, IEditImageItemsProvider, ILastViewSupport
    {
        /// <summary>
        /// Picks a new person key face.
        /// </summary>
        private void UpdatePersonKeyFace()
        {
            // Without a grouped stack view there are no person groups to reorder.
            if (StackCollectionView == null)
            {
                return;
            }

            // Each person view model is told its faces changed before any stack is reordered.
            foreach (FacesPersonViewModel facesPersonViewModel in facePersonList)
            {
                facesPersonViewModel.ReportFaceChanged();
            }

            // The loop treats the first face of each group as the leading face and compares it
            // with that person's PersonKeyFaceKey.
            int npersons = StackCollectionView.Groups.Count;
            for (int i = 0; i < npersons; ++i)
            {
                var faceItems =
                    ((CollectionViewGroup)StackCollectionView.Groups[i]).Items.OfType<FaceItemViewModel>().ToList();

                if (faceItems.IsNullOrEmpty())
                {
                    continue;
                }

                // The list is known to be non-empty here, so index 0 is the face currently leading
                // the group.
                FaceItemViewModel faceItem = faceItems[0];

                long personKeyFaceKey = faceItem.Person.PersonKeyFaceKey;
                if (personKeyFaceKey != faceItem.FaceKey)
                {
                    // The key face may be absent from this group, in which case the order is left
                    // as it is.
                    FaceItemViewModel selectedFaceItem = faceItems.FirstOrDefault(
                        item => (item.FaceKey == personKeyFaceKey));

                    if (selectedFaceItem != null)
                    {
                        // The local list is reordered with the key face first, then each face is
                        // removed from StackCollection and re-added in that order, so within the
                        // group the source collection follows the new order; for example faces A,
                        // B, K with key K become K, A, B.
                        faceItems.Remove(selectedFaceItem);
                        faceItems.Insert(0, selectedFaceItem);

                        foreach (var item in faceItems)
                        {
                            StackCollection.Remove(item);
                            StackCollection.Add(item);
                        }
                    }
                }
            }

            // The person collection is refreshed once, after all groups have been reordered.
            UpdatePersonCollection();
        }

        /// <summary>
        /// Removes a face from the person view model whose PersonKey matches the face's; a null
        /// face, or a face whose person is not in facePersonList, is ignored.
        /// </summary>
        private void RemovePersonFace(FaceItemViewModel faceItem)
        {
            if (faceItem == null)
            {
                return;
            }

            FacesPersonViewModel personViewModel = facePersonList.Where(item => item.PersonKey == faceItem.PersonKey).FirstOrDefault();
            if (personViewModel != null)
            {
                // As in UpdatePersonKeyFace, the person is told its faces changed after the
                // removal.
                personViewModel.RemoveFace(faceItem);
                personViewModel.ReportFaceChanged();
            }

        }

        /// <summary>
        /// Renames the persons.
        /// </summary>
        /// <param name="persons">
        /// The persons.
        /// </param>
        /// <param name="name">The name.</param>
        /// <returns>
        /// updated or not
        /// </returns>
        public bool RenamePersons(IEnumerable<CollectionViewGroupWrapper> persons, string name)
        {
            // An empty selection or an empty name renames nothing and returns false.
            if (persons.IsNullOrEmpty() || string.IsNullOrEmpty(name))
            {
                return false;
            }

            // In the stack view, two or more selected persons are merged under one name; otherwise
            // the else branch renames the person of the first entry of SelectedPersons, not of the
            // persons argument.
            if (IsFaceStackView && persons.Count() >= 2)
            {
                // Merge persons
                List<long> personIDs = persons.Select(item => item.PersonKey).Distinct().ToList();
                // Keys are made distinct, and the surviving key is chosen in order: the first
                // person in facePersonList among the selection; failing that, the named selected
                // person with the fewest faces among those with more than one; failing that, the
                // first distinct key. Example: if none is in facePersonList and named persons have
                // 1, 3 and 5 faces, the one with 3 is kept.
                long personKey = -1L;
                var personKeyFace = facePersonList.FirstOrDefault(item => personIDs.Contains(item.PersonKey));
                if (personKeyFace == null)
                {
                    var personCollection = persons.Where(item => !string.IsNullOrEmpty(item.PersonName)).OrderBy(item => item.FaceCount);
                    var namedPerson = personCollection.FirstOrDefault(item => item.FaceCount > 1);
                    if (namedPerson == null)
                    {
                        personKey = personIDs.First();
                    }
                    else
                    {
                        personKey = namedPerson.PersonKey;
                    }
                }
                else
                {
                    personKey = personKeyFace.PersonKey;
                }

                // The merge and rename are written through FaceOperations before the in-memory
                // view models are changed to match.
                FaceOperations.RenamePersons(personIDs, name, personKey);

                if (!StackCollection.IsNullOrEmpty())
                {
                    // Every stack face of any merged person gets the new name, both on the item
                    // and on its person model.
                    foreach (var faceItem in StackCollection.Where(item => personIDs.Contains(item.Person.PersonKey)))
                    {
                        faceItem.PersonName = name;
                        faceItem.Person.SetPersonName(name);
                    }

                    // Only the first NamedPerson entry of PersonCollection gets a PersonName
                    // change notification.
                    var selectedPerson = PersonCollection.FirstOrDefault(item => item.GroupingKind == FacePersonGroupingKind.NamedPerson);
                    if (selectedPerson != null)
                    {
                        selectedPerson.ReportPropertyChanged("PersonName");
                    }
                }

                // Person view models of all merged keys take the new name, and the person
                // collection is reset once, only if any of them matched.
                var selectedFacePersons = facePersonList.Where(item => personIDs.Contains(item.PersonKey));
                if (selectedFacePersons.Any())
                {
                    foreach (var person in selectedFacePersons)
                    {
                        person.PersonName = name;
                    }

                    ResetFacePersonCollection();
                }
            }
            else
            {
                // Face detail view
                var person = facePersonList.FirstOrDefault(item => item.PersonKey == SelectedPersons.FirstOrDefault().PersonKey);
                // Returns false when the first selected person is not in facePersonList.
                if (person == null)
                {
                    return false;
                }

                // In this branch the rename is handed to the person view model itself.
                person.RenamePersonName(name);
            }

            // True means a rename was issued, even if no view model matched the merged keys.
            return true;
        }

        /// <summary>
        /// Gets the selected persons.
        /// </summary>
        /// <value>
        /// The selected persons.
        /// </value>
        public IEnumerable<CollectionViewGroupWrapper> SelectedPersons
        {
            get
            {
                // Only the stack and face detail views have a selection; elsewhere, or when
                // SelectedGroups is null, null is returned, and each call copies SelectedGroups
                // into a new list.
                if (IsFaceStackView || IsFaceDetailView)
                {
                    return SelectedGroups == null ? null : SelectedGroups.ToList();
                }

                return null;
            }
        }

        #region Internal Methods

        /// <summary>
        /// Gets the face groups.
        /// </summary>
        /// <value>
        /// The face groups.
        /// </value>
        internal IEnumerable<FacesGroupViewModel> FaceGroups
        {
            get
            {
                // Exposes the live list, so callers see groups appended by AddCreatedGroups and
                // GenerateEmptyGroup.
                return faceGroupList;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the groups have already been loaded once.
        /// </summary>
        /// <value>
        ///     <c>true</c> if <see cref="LoadGroup"/> has been called; otherwise, <c>false</c>.
        /// </value>
        internal bool IsLoadGroupCalledOnce
        {
            get
            {
                // Set by the first LoadGroup call and never reset here.
                return this.isLoadGroupCalledOnce;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Initializes the view model from model.
        /// </summary>
        public void LoadGroup()
        {
            // Only the first call loads; later calls return at once, so the DeviceChanged handler
            // is attached once.
            if (isLoadGroupCalledOnce)
            {
                return;
            }

            isLoadGroupCalledOnce = true;

            LibraryAdapter.DeviceChanged += MediaLibraryAdapter_DeviceChanged;

            // QueryStarted is queued on the UI thread before the query is queued on the library
            // adapter.
            Dispatcher.BeginInvoke(QueryStarted);
            // The group query and person lookups run inside the adapter callback; only the
            // dispatched calls touch UI state.
            LibraryAdapter.BeginInvoke(
                mediaLibrary =>
                {
                    IQueryable<FacesGroupViewModel> query = GroupQuery(mediaLibrary.Entities);
                    AddItemsToGroupView(query.GetEnumerator(), mediaLibrary.Entities);

                    // Queued at Background priority after AddItemsToGroupView has queued
                    // AddCreatedGroups at the same priority, so GroupsLoaded handlers run after
                    // the groups are in faceGroupList; if AddItemsToGroupView throws, this is not
                    // reached.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, () => GroupsLoaded.Invoke(this, EventArgs.Empty));
                });
        }

        /// <summary>
        /// Reads the person counts of the groups and adds the groups to the view.
        /// </summary>
        private void AddItemsToGroupView(IEnumerator<FacesGroupViewModel> enumerator, Entities entities)
        {
            // Runs on the adapter thread: every group's persons are read first, then the whole
            // batch is handed to the UI thread in a single call.
            try
            {
                var cache = new List<FacesGroupViewModel>();
                while (enumerator.MoveNext())
                {
                    // GetGroupPersons is queried once per group, and its keys set the group's
                    // person count before the group is shown.
                    long[] persons = GetGroupPersons(entities, enumerator.Current.GroupKey).ToArray();
                    enumerator.Current.UpdatePersonCount(persons);
                    cache.Add(enumerator.Current);
                }

                // update the UI on the UI thread
                Dispatcher.BeginInvoke(DispatcherPriority.Background, () => AddCreatedGroups(cache.GetEnumerator()));
            }
            finally
            {
                // The finally disposes the query enumerator and queues QueryFinished even when
                // reading a group throws, in which case no groups reach the UI.
                enumerator.Dispose();
                Dispatcher.BeginInvoke(DispatcherPriority.Background, QueryFinished);
            }
        }

        // This function is executed on the UI thread
        private void AddCreatedGroups(IEnumerator<FacesGroupViewModel> groups)
        {
            if (groups == null)
            {
                return;
            }

            // Each group is appended, announced through OnFacesGroupChange with the Add action,
            // and has its person-group face counts updated, one group at a time.
            while (groups.MoveNext())
            {
                faceGroupList.Add(groups.Current);
                OnFacesGroupChange(new FacesGroupEventArgs(groups.Current, FacesGroupAction.Add));
                UpdatePersonGroupFaceCount(groups.Current.GroupKey, groups.Current.PersonKeys);
            }

            // Categories are rebuilt once, after the whole batch.
            CreateGroupCategory();
        }

        private void CreateGroupCategory()
        {
            // Old categories are disposed before the collection is cleared, then one category is
            // made for each entry of faceGroupList, in list order, from its GroupName and model.
            foreach (var category in faceGroupCollection)
            {
                category.Dispose();
            }

            faceGroupCollection.Clear();
            foreach (var faceGroup in faceGroupList)
            {
                var faceCategory = new FacesGroupCategory(faceGroup.GroupName, faceGroup);
                faceGroupCollection.Add(faceCategory);
            }
        }

        /// <summary>
        /// Builds a group view model from a FaceGroup record and appends it to faceGroupList; a
        /// null record throws ArgumentNullException, and no person count is set here.
        /// </summary>
        private FacesGroupViewModel GenerateEmptyGroup(FaceGroup groupData)
        {
            if (groupData == null)
            {
                throw new ArgumentNullException("groupData");
            }

            var groupViewModel = new FacesGroupViewModel(
                groupData.PKGroup,
                groupData.GroupName,
                groupData.FaceGroupSortingMode);
            faceGroupList.Add(groupViewModel);
            return groupViewModel;
        }

        private void UpdateGroupPersonCount(long groupKey)
        {
            // The person lookup runs on the adapter thread and the count update on the UI thread,
            // where the group is looked up again by key, so a group no longer in faceGroupList is
            // skipped.
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                long[] persons = GetGroupPersons(
                        mediaLibrary.Entities,
                        groupKey).ToArray();
                Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
                {
                    FacesGroupViewModel faceGroup = faceGroupList.FirstOrDefault(
                   item => item.GroupKey == groupKey);
                    if (faceGroup != null)
                    {
                        faceGroup.UpdatePersonCount(persons);
                    }
                });
            });
        }

        /// <summary>
        /// Remove a person from the current selected group.
        /// </summary>
        /// <param name="personKey">
        /// Person keys
        /// </param>
        public bool RemovePersonFromCurrentGroup(long personKey)
        {
            // Returns false when no group is current or the key is not positive, before any prompt
            // is shown.
            if (this.CurrentGroupKey <= 0 || personKey <= 0)
            {
                return false;
            }

            return this.RemovePersonFromGroup(this.CurrentGroupKey, personKey);
        }

        /// <summary>
        /// Remove a person from a group.
        /// </summary>
        /// <param name="groupKey">
        /// The group PK.
        /// </param>
        /// <param name="personKey">
        /// The person key.
        /// </param>
        /// <returns>
        /// removed a person or not
        /// </returns>
        public bool RemovePersonFromGroup(long groupKey, long personKey)
        {
            // The prompt uses the name of the first person view model with this key; the key must
            // be in facePersonList, as First throws otherwise.
            string delPersonName = 
                facePersonList.Where(item => item.PersonKey == personKey).Select(item => item.DisplayPersonName).First();

            // Answering No cancels and returns false; any other result goes on with the removal.
            if (UXMessageBox.Show(
                string.Format(
                    CultureInfo.CurrentCulture, Strings.IDS_PLUGIN_FACES_REMOVE_PERSON_QUESTION, delPersonName),
                Strings.IDS_PLUGIN_FACES_REMOVE_PERSON, MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return false;
            }

            // The person is removed from the group in the database, then the group's count is
            // refreshed asynchronously.
            FaceOperations.RemoveFaceGroupPerson(groupKey, personKey);
            UpdateGroupPersonCount(groupKey);

            // The detail list is pruned only when the group detail view shows this same group;
            // otherwise true is returned here.
            if (!IsGroupDetailView || DetailCollection == null)
            {
                return true;
            }

            if (currentSelectedGroup == null || currentSelectedGroup.GroupKey != groupKey)
            {
                return true;
            }

            // remove person from current selected group
            var detailFaceItems = DetailCollection.Where(item => item.PersonKey == personKey).ToList();

            // All faces of the removed person leave DetailCollection in one RemoveRange call.
            DetailCollection.RemoveRange(detailFaceItems);
            return true;
        }

        /// <summary>
        /// Lazily builds the set of keys of files whose state has the Removed flag; the first read
        /// blocks until the adapter thread fills it or the application starts closing.
        /// </summary>
        private HashSet<long> AllRemovedFileKeys
        {
            get
            {
                if (allRemovedFileKeys == null)
                {
                    SimpleTaskThreadPool.WaitDispatchOperationOrAppClosing(
                        this.LibraryAdapter.BeginInvoke(mediaLibrary =>
                        {
                            // The null check is repeated on the adapter thread, so a set filled by
                            // an earlier queued call is not replaced.
                            if (allRemovedFileKeys == null)
                            {
                                allRemovedFileKeys =
                                    new HashSet<long>(
                                        mediaLibrary.Entities.File.Where(item => (item.StateInternal & (int)FileState.Removed) != 0).Select(
                                            item => item.PKFile));
                            }
                        }));

                    // When the wait ended because the application is closing, an empty set is
                    // assigned so callers still get a non-null set.
                    if (SimpleTaskThreadPool.IsApplicationClosing)
                    {
                        allRemovedFileKeys = new HashSet<long>();
                    }
                }

                return allRemovedFileKeys;
            }
        }

        /// <inheritdoc />
        protected override void OnFilesChanged(MediaLibrary sender, MediaLibraryFilesChangedEventArgs e)
        {
            // Both arguments are checked before the base handler runs.
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            base.OnFilesChanged(sender, e);


            // Only image files whose StateInternal changed and whose removed state changed are
            // considered, matching the kind by name while ignoring case.
            string mediaKindString = MediaKind.Image.ToString();
            var modified = e.Modified.Where(
                item => string.Compare(item.MediaKindString, mediaKindString, StringComparison.CurrentCultureIgnoreCase) == 0
                        && item.ChangedProperties != null
                        && item.ChangedProperties.Contains("StateInternal")
                        && item.IsRemovedChanged).ToList();

            // A file counts as removed when its Removed bit is set and it is not yet in the set,
            // and as recovered when the bit is clear and it is in the set, so a repeated notice of
            // the same state is ignored; a file already in the set reporting Removed again lands
            // in neither list.
            var removedFileKeys = modified.Where(item => (item.StateInternal & (int)FileState.Removed) != 0 && !this.AllRemovedFileKeys.Contains(item.PKFile)).Select(item => item.PKFile).ToList();
            var recoveredFileKeys = modified.Where(item => (item.StateInternal & (int)FileState.Removed) == 0 && this.AllRemovedFileKeys.Contains(item.PKFile)).Select(item => item.PKFile).ToList();

            // The cached set is updated at once, so later notifications compare against the new
            // state.
            foreach (long key in removedFileKeys)
            {
                this.AllRemovedFileKeys.Add(key);
            }
            foreach (long key in recoveredFileKeys)
            {
                this.AllRemovedFileKeys.Remove(key);
            }

            // Nothing more happens when no file changed its removed state.
            if (recoveredFileKeys.IsNullOrEmpty() && removedFileKeys.IsNullOrEmpty())
            {
                return;
            }

            // Only faces in one of the four confirmed states are affected by a file's removal or
            // recovery.
            Func<IQueryable<Face>, IQueryable<Face>> makeConfirmed =
                faces => faces.Where(face => face.StateInternal == (int)FaceState.Confirmed ||
                                        face.StateInternal == (int)FaceState.ConfirmedFacesGroup ||
                                        face.StateInternal == (int)FaceState.ConfirmedPersonsGroup ||
                                        face.StateInternal == (int)FaceState.ConfirmedPersons);

            var removedFaceKeys = makeConfirmed(
                sender.Entities.Face.Where(item => removedFileKeys.Contains(item.FKFile))).Select(item => item.PKFace).ToList();
            // Recovered face keys are sorted ascending before they reach GenerateFaceItems.
            var recoveredFaceKeys = makeConfirmed(
                sender.Entities.Face.Where(item => recoveredFileKeys.Contains(item.FKFile))).Select(item => item.PKFace).OrderBy(key => key).ToList();

            if (removedFaceKeys.Any() || recoveredFileKeys.Any())
            {
                // The rest runs on the UI thread and does nothing if face recognition is not
                // licensed at that time.
                Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                            {
                                if (!FaceLicenseHelper.IsFaceRecognitionLicensed)
                                {
                                    return;
                                }

                                // More than 200 affected faces are not handled one by one; in the
                                // detail, stack or description views the view is forced to rebuild
                                // through SwitchToCorrectView, and nothing else is done. Example:
                                // 150 removed plus 60 recovered is 210.
                                if (removedFaceKeys.Count() + recoveredFaceKeys.Count() > 200)
                                {
                                    if (this.IsGroupDetailView || this.IsFaceStackView || this.IsFaceDetailView ||
                                        FaceItemViewMode == FaceItemViewMode.Description)
                                    {
                                        this.IsForceUpdated = true;
                                        this.SwitchToCorrectView();
                                    }

                                    return;
                                }

                                if (recoveredFaceKeys.Any() || removedFaceKeys.Any())
                                {
                                    // Any change refreshes the person count of every loaded group.
                                    foreach (FacesGroupViewModel faceGroup in faceGroupList)
                                    {
                                        UpdateGroupPersonCount(faceGroup.GroupKey);
                                    }
                                }

                                if (recoveredFaceKeys.Any())
                                {
                                    // In the description view, recovered faces cause a full
                                    // rebuild; in the detail and stack views, they are added as
                                    // items instead.
                                    if (FaceItemViewMode == FaceItemViewMode.Description)
                                    {
                                        IsForceUpdated = true;
                                        SwitchToCorrectView();
                                    }
                                    else if (IsGroupDetailView || IsFaceStackView || IsFaceDetailView)
                                    {
                                        this.GenerateFaceItems(recoveredFaceKeys);
                                    }
                                }

                                if (removedFaceKeys.Any())
                                {
                                    // Removed faces leave both the stack and the detail
                                    // collections, and when nothing was recovered the view then
                                    // returns to the face description view.
                                    if (IsGroupDetailView || IsFaceStackView || IsFaceDetailView)
                                    {
                                        RemoveFaceFromCollection(removedFaceKeys);
                                        RemoveFaceFromDetailCollection(removedFaceKeys);

                                        if (!recoveredFaceKeys.Any())
                                        {
                                            this.GoToFaceDescriptionView();
                                        }
                                    }
                                }
                            }));
            }
        }

        /// <summary>
        ///     Add persons to a group.
        /// </summary>
        /// <param name="groupKey">
        /// The group Pk.
        /// </param>
        private void AddPersonsToGroup(long groupKey, IEnumerable<long> personKeys)
        {
            // Persons are added to the group in the database one at a time, and the group's count
            // is refreshed once afterwards.
            foreach (var personKey in personKeys)
            {
                FaceOperations.AddFaceGroupPerson(groupKey, personKey);                
            }

            this.UpdateGroupPersonCount(groupKey);
        }

        private void AddPersonsToGroup(long groupKey)
        {
            // Uses the distinct person keys of the selected named-person items.
            var personKeys = SelectedNamedPersonItems.Select(item => item.PersonKey).Distinct();
            AddPersonsToGroup(groupKey, personKeys);
        }

        #endregion

        /// <summary>
        /// Name of the generate group.
        /// </summary>
        /// <param name="existingSNames">
        /// The existing group name collection.
        /// </param>
        /// <returns>
        /// Generated group name.
        /// </returns>
        private static string GenerateGroupName(IEnumerable<string> existingSNames)
        {
            // Names are the default name, a space and a number counting from 1, and the first one
            // not in existingSNames is returned; with default 1 and default 2 taken it returns
            // default 3, even if default 5 exists.
            string name = Strings.IDS_PLUGIN_FACES_CREATEGROUP_DEFAULTNAME + " ";
            int groupNO = 0;

            string groupName;
            do
            {
                groupName = name + (++groupNO).ToString(CultureInfo.CurrentCulture);
            }
            while (existingSNames.Contains(groupName));

            return groupName;
        }

        private void CreateFaceGroup(bool createEmptyGroup)
        {
            // Distinct keys are read through each item's Person model.
            var personKeys = SelectedNamedPersonItems.Select(item => item.Person.PersonKey).Distinct();
            CreateFaceGroup(createEmptyGroup, personKeys);
        }

        private void CreateFaceGroup(bool createEmptyGroup, IEnumerable<long> personKeys)
        {
            // The dialog is shown again when the entered name is empty or already used; OK with a
            // valid name, or any other result, ends the loop.
            bool trying = true;
            while (trying)
            {
                // Each round synchronously reads existing names starting with the default name on
                // the adapter thread, so the suggested name skips ones already stored.
                var groupNames = this.LibraryAdapter.Invoke((mediaLibrary => mediaLibrary.Entities.FaceGroup.Where(item => item.GroupName.StartsWith(Strings.IDS_PLUGIN_FACES_CREATEGROUP_DEFAULTNAME)).Select(item => item.GroupName).ToArray()), DispatcherPriority.Normal);
                string autoGenerateName = GenerateGroupName(groupNames);

                var dialog = new Dialogs.CreateGroupDialog
                {
                    Owner = (Application.Current.FindActiveWindow()),
                    GroupName = autoGenerateName
                };

                dialog.ShowDialog();
                if (dialog.Result == MessageBoxResult.OK)
                {
                    if (string.IsNullOrEmpty(dialog.GroupName))
                    {
                        continue;
                    }

                    // Duplicates are checked against faceGroupList with an exact, case-sensitive
                    // comparison.
                    if (faceGroupList.Where(item => item.GroupName == dialog.GroupName).Any())
                    {
                        UXMessageBox.Show(Strings.IDS_PLUGIN_FACES_CREATEGROUP_EXIST);
                        continue;
                    }

                    // The group is created in the database before persons are added to it.
                    FaceGroup groupData = FaceOperations.AddFaceGroup(dialog.GroupName);

                    // Persons are added only when the group is not meant to be empty and keys were
                    // given.
                    if (!createEmptyGroup && !personKeys.IsNullOrEmpty())
                    {
                        foreach (var personKey in personKeys)
                        {
                            FaceOperations.AddFaceGroupPerson(groupData.PKGroup, personKey);
                        }
                    }

                    // GenerateEmptyGroup appends the model to faceGroupList before the Add event
                    // is raised.
                    this.OnFacesGroupChange(new FacesGroupEventArgs(this.GenerateEmptyGroup(groupData), FacesGroupAction.Add));

                    if (!createEmptyGroup)
                    {
                        // The count refresh is skipped for an empty group.
                        this.UpdateGroupPersonCount(groupData.PKGroup);
                    }

                    // Categories are rebuilt so the new group has one before the sidebar is
                    // searched.
                    this.CreateGroupCategory();

                    // The sidebar category comes from the composition container, and the entry
                    // whose group has the new name is selected; if none matches, nothing is
                    // selected.
                    var sidebar = CompositionHelper.Default.Container.GetExportedValue<FacesSidebarCategory>();
                    var items = sidebar.Items.OfType<FacesGroupCategory>();
                    var item = items.FirstOrDefault(
                        it =>
                            {
                                var viewModel = it.ItemContext as FacesGroupViewModel;
                                if (viewModel != null)
                                {
                                    return viewModel.GroupName == dialog.GroupName;
                                }
                                return false;
                            });

                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }

                // Reached after a group is created or the dialog is not confirmed; the continue
                // statements skip it so that invalid names ask again.
                trying = false;
            }
        }
    }
}
