/*
 * Keeps the face-browsing view model in step with face and person changes raised elsewhere, and
 * exposes the group, person, selection and menu-header properties the view binds to. The
 * constructor subscribes to static change events. Each handler copies the event data it needs and
 * queues the real work on the view model's dispatcher, so collection edits run there. Face changes
 * are sorted into removals, in-place updates, naming of unnamed faces and confirmations; person
 * changes are sorted into add, delete, modify, rename and merge. Most person paths end in
 * UpdatePersonCollection, which is also queued on the dispatcher and is skipped while the face
 * stack view is being built.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
	using Nero.Library.Extensions;
	using Nero.MediaLibrary;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel.Composition;
	using System.Globalization;
	using System.Linq;
	using System.Windows.Threading;

	using Nero.Framework.MediaLibrary;

	using Elnolin.Sdk.Attributes;
	using Elnolin.Sdk.Features.LastView;
	using Elnolin.Sdk.Helper;
	using Elnolin.Sdk.ViewModels;
	using Elnolin.Plugins.FaceRecognition.Helpers;
	using Elnolin.Plugins.FaceRecognition.Properties;

	[Export]
	[ExportViewModel("MainViewMode.FaceBrowsing")]
	[ExportViewModel(FacesBrowsingViewModel.ContractName)]
	public partial class FacesBrowsingViewModel : FacesBrowsingViewModelBase, IQuickSlideshowPlayer, ISendMailer, IEditImageItemsProvider, ILastViewSupport
	{
		/// <summary>
		/// VM旗下的ContractName常數.
		/// </summary>
		public const string ContractName = "FaceRecognitionPlugin.FacesBrowsingViewModel";

		/// <summary>
		/// Threshold for the confirmed-face path: above this many changed detail items the detail
		/// view is refreshed once instead of getting per-item notices. For example, 25 changed
		/// faces cause one Refresh, while 20 take the per-item path.
		/// </summary>
		const int MassItemsCount = 20;

		/// <summary>
		/// Cached, name-sorted wrappers for named persons; null means not yet built, and
		/// FacePersonCollection builds it on first read.
		/// </summary>
		List<FacesPersonItem> facePersonCollection;
		/// <summary>
		/// Created disabled; its interval comes from the DelaySecondsForCutDownCache setting and it
		/// ticks on this view model's dispatcher.
		/// </summary>
		DispatcherTimer deactivatedTimer;
		/// <summary>
		/// One-second background timer, also created disabled, bound to the dispatcher of the
		/// thread that runs the constructor.
		/// </summary>
		DispatcherTimer faceCountUpdateTimer;
		/// <summary>
		/// Volatile, so reads on other threads see the latest written value without a lock.
		/// </summary>
		volatile bool isLoadGroupCalledOnce;
		HashSet<long> allRemovedFileKeys;

		/// <summary>
		/// Readonly, so the reference behind FaceGroupCollection cannot change and bindings to it
		/// stay attached; only its contents change.
		/// </summary>
		readonly ObservableCollection<FacesGroupCategory> faceGroupCollection = new ObservableCollection<FacesGroupCategory>();
		List<FacesGroupViewModel> faceGroupList = new List<FacesGroupViewModel>();
		/// <summary>
		/// Searched by PersonKey when faces change, pruned when a person is deleted or becomes
		/// unnamed, and the source of FacePersonCollection.
		/// </summary>
		List<FacesPersonViewModel> facePersonList = new List<FacesPersonViewModel>();
		bool isFirstStackView = true;
		/// <summary>
		/// Group information has already be loaded?
		/// </summary>
		public event EventHandler GroupsLoaded = (o, s) => { };

		Dictionary<long, IEnumerable<long>> changedGroupPersons = new Dictionary<long, IEnumerable<long>>();

		public FacesBrowsingViewModel()
		{
			// These are static events, so the subscriptions keep this instance reachable for as
			// long as the handlers stay attached.
			FaceOperations.PersonChanged += FaceOperations_PersonChanged;
			FaceOperations.FaceChanged += FaceOperations_FaceChanged;
			FacesPersonViewModel.PersonChanged += FacesPersonViewModel_PersonChanged;
			FacesGroupViewModel.GroupChanged += FacesGroupViewModel_GroupChanged;
			FaceItemViewModel.FaceChanged += FaceItemViewModel_FaceChanged;

			// Sets the value from face view setting.
			ThumbnailSize = (int)FaceViewHelper.Instance.Settings.GetThumbnailSize("Plugin.ImageVideoFaceView");

			// Both timers start with IsEnabled false, so nothing ticks until it is enabled.
			deactivatedTimer = new DispatcherTimer(TimeSpan.FromSeconds(Settings.Default.DelaySecondsForCutDownCache), DispatcherPriority.Background, this.Deactivated_Tick, this.Dispatcher) { IsEnabled = false };
			faceCountUpdateTimer = new DispatcherTimer(TimeSpan.FromSeconds(1.0f), DispatcherPriority.Background, this.faceCountUpdateTimer_Tick, Dispatcher.CurrentDispatcher) { IsEnabled = false };
		}
		/// <summary>
		/// Gets the groups of face.
		/// </summary>
		public IList<FacesGroupCategory> FaceGroupCollection => faceGroupCollection;

		/// <summary>
		/// Gets the groups of face. These doesn't include the ItemContext.
		/// </summary>
		public IEnumerable<FacesGroupCategory> CurrentFaceGroupCollection
		{
			get
			{
				if (IsGroupDetailView)
				{
					FacesGroupViewModel groupItem = ItemContext as FacesGroupViewModel;
					if (groupItem != null)
					{
						// In the group detail view the open group is filtered out by GroupKey:
						// with groups 1, 2 and 3 and group 2 open, the result is 1 and 3. The
						// filter is lazy, so it reflects the collection at enumeration time.
						return faceGroupCollection.Where(item => item.GroupKey != groupItem.GroupKey);
					}
				}

				return faceGroupCollection;
			}
		}

		/// <summary>
		/// Gets the persons of face.
		/// </summary>
		public IEnumerable<FacesPersonItem> FacePersonCollection
		{
			get
			{
				if (facePersonCollection == null)
				{
					// Only named persons are wrapped, and they are sorted by name. The result is
					// cached, so later edits to facePersonList appear only after this field is
					// reset to null.
					facePersonCollection = facePersonList.Where(person => person.PersonKind == FacePersonGroupingKind.NamedPerson).Select(person => new FacesPersonItem(person)).OrderBy(person => person.PersonName).ToList();
				}
				return facePersonCollection;
			}
		}

		[ViewModelBase.PropertyDependency("InternalSelectedItems")]
		public bool IsCompleteSelectionMarked
		{
			get
			{
				if (ToggleMarkedItems.IsNullOrEmpty())
					return false;

				// True only when every toggle-marked face is marked; with no selection,
				// ToggleMarkedItems returns null and the result is false.
				return !ToggleMarkedItems.Any(s => !s.IsMarked);
			}
		}

		[ViewModelBase.PropertyDependency("InternalSelectedItems")]
		public string IsThisPerson => String.Format(CultureInfo.CurrentCulture, "{0} {1}", Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_NOTPERSONFACE, SelectedPersonName);

		[ViewModelBase.PropertyDependency("InternalSelectedItems")]
		public string SelectedPersonName
		{
			get
			{
				// Takes the name of the first selected face. If there is none, or it has no name,
				// the name falls back to the first detail face, and then to an empty string when
				// the detail collection is empty.
				string personName = SelectedFaceItems.IsNullOrEmpty() ? "" : SelectedFaceItems.OfType<FaceItemViewModel>().First().PersonName;

				if (string.IsNullOrEmpty(personName))
				{
					personName = DetailCollection.IsNullOrEmpty() ? "" : DetailCollection.First().PersonName;
				}

				return personName;
			}
		}

		[ViewModelBase.PropertyDependency("SelectedItems")]
		public bool IsThereSelectedPerson
		{
			get
			{
				if (!IsFaceDetailView)
				{
					return SelectedItems.Any();
				}

				if (DetailCollection.IsNullOrEmpty())
				{
					return false;
				}

				// Outside the face detail view any selection counts. In the detail view the result
				// is true when every detail face has a name or when something is selected; for
				// example, one unnamed face with no selection gives false.
				return !DetailCollection.Any(item => string.IsNullOrEmpty(item.PersonName)) || SelectedItems.Any();
			}
		}

		IEnumerable<FaceItemViewModel> ToggleMarkedItems
		{
			get
			{
				if (SelectedFaceItems.IsNullOrEmpty())
					return null;

				// The stack view takes its marked faces from its own selection list rather than
				// from SelectedFaceItems.
				if (IsFaceStackView)
				{
					return FaceStackSelectedItems;
				}

				return SelectedFaceItems.OfType<FaceItemViewModel>();
			}
		}

		public bool IsHeaderVisible { get; set; }

		FacesGroupViewModel currentSelectedGroup;
		public FacesGroupViewModel CurrentSelectedGroup
		{
			get
			{
				return currentSelectedGroup;
			}
			set
			{
				// Change notification is raised only when the value differs, but any non-null
				// assignment records a tracking event, even a repeated one.
				if (value != currentSelectedGroup)
				{
					currentSelectedGroup = value;
					ReportPropertyChanged("CurrentSelectedGroup");
				}

				if (value != null)
				{
					GAnalyticsHelper.TrackEvent("Group View", "General", "Manage Photo", "Browsing photos in Group");
				}
			}
		}

		FaceItemViewMode previousFaceItemViewMode;

		#region Face Thumbnail
		public static double ThumbnailSizeFactor
		{
			get
			{
				// NaN marks the factor as not yet read. The setting is read on first access, and
				// values outside 0 to 1 fall back to 1: 1.5 becomes 1, while 0.8 stays.
				if (double.IsNaN(sizeFactor))
				{
					sizeFactor = Settings.Default.ThumbnailSizeFactor;
					if (sizeFactor < 0 || sizeFactor > 1)
					{
						sizeFactor = 1;
					}
				}
				return sizeFactor;
			}
		}

		public static double ThumbnailHeightToWidthFactor
		{
			get
			{
				// Same lazy read as ThumbnailSizeFactor, but only negative values are replaced by
				// 1, and there is no upper bound.
				if (double.IsNaN(heightToWidthFactor))
				{
					heightToWidthFactor = Settings.Default.ThumbnailHeightToWidthFactor;
					if (heightToWidthFactor < 0)
					{
						heightToWidthFactor = 1;
					}
				}
				return heightToWidthFactor;
			}
		}

		public static double MixedFactor
		{
			get
			{
				// Product of both factors; for example, 0.8 and 1.25 give 1.0.
				return ThumbnailSizeFactor * ThumbnailHeightToWidthFactor;
			}
		}
		#endregion

		#region Context Menu
		/// <summary>
		/// The menu headers choose a singular or plural resource string; the attribute names the
		/// property each header depends on.
		/// </summary>
		[ViewModelBase.PropertyDependency("IsSingleSelection")]
		public string RenameFileMenuHeader
		{
			get
			{
				if (IsSingleSelection)
				{
					return Elnolin.Sdk.Resources.Strings.IDS_RENAME_FILE;
				}

				return Elnolin.Sdk.Resources.Strings.IDS_RENAME_FILES;
			}
		}

		[ViewModelBase.PropertyDependency("IsSingleGroupSelection")]
		public string DeletePersonsMenuHeader
		{
			get
			{
				if (IsSingleGroupSelection)
				{
					return Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_DELETE_PERSON;
				}

				return Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_DELETE_PERSONS;
			}
		}

		[ViewModelBase.PropertyDependency("IsSingleGroupSelection")]
		public string AddToGroupMenuHeader
		{
			get
			{
				if (IsSingleGroupSelection)
				{
					return Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_ADDTO_GROUP;
				}

				return Elnolin.Plugins.FaceRecognition.Resources.Strings.IDS_PLUGIN_FACES_ADDTO_GROUP_MANY;
			}
		}

		[ViewModelBase.PropertyDependency("IsSingleSelection")]
		public string ViewImageHeader
		{
			get
			{
				if (IsSingleSelection)
				{
					return Elnolin.Sdk.Resources.Strings.IDS_VIEW_PHOTO;
				}

				return Elnolin.Sdk.Resources.Strings.IDS_VIEW_PHOTOS;
			}
		}
		#endregion

		#region Merge
        bool isPersonListReceived = false;
        #endregion

		#region Remove Photo
		public event EventHandler<EventArgs> RenamingPerson;

		public event EventHandler<DetailCollectionItemRemovingEventArgs> DetailCollectionItemRemoving;
		void ReportDetailCollectionItemRemoving(DetailCollectionItemRemovingEventArgs args)
		{
			// Copies the handler to a local before the null check, so a concurrent unsubscribe
			// cannot null it between the check and the call. The sender passed is null, not this
			// view model.
			var ev = DetailCollectionItemRemoving;
			if (ev != null)
			{
				ev(null, args);
			}
		}
		#endregion

		[ViewModelBase.PropertyDependency("HasUnnamedPerson")]
		public bool ShowSmallLink
		{
			get
			{
				// ShowSmallLink and ShowLargeLink are exact complements: the small link shows only
				// when the named-person view exists and its source has items.
				return (NamedPersonCollectionView != null && !NamedPersonCollectionView.SourceCollection.IsNullOrEmpty());
			}
		}

		[ViewModelBase.PropertyDependency("HasUnnamedPerson")]
		public bool ShowLargeLink
		{
			get
			{
				return (NamedPersonCollectionView == null || NamedPersonCollectionView.SourceCollection.IsNullOrEmpty());
			}
		}

		void MediaLibraryAdapter_DeviceChanged(object sender, MediaLibraryDeviceChangedEventArgs e)
		{
			// Queues a forced query update; IsForceUpdated is set right after the update is
			// queued, not inside the queued action.
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				this.BeginUpdateQuery(UpdateQueryMode.Force);
			}));

			IsForceUpdated = true;
		}

		#region Handle event from Face operations
		void FaceOperations_FaceChanged(object sender, FaceDataChangedEventArgs e)
		{
			FaceDataChangedType type = e.ChangedType;
			// Copies each face's fields into plain metadata objects on the raising thread, so the
			// queued work reads only these copies and oldPersonList.
			List<FaceChangedMetadata> facesMetadata = e.Faces.Select(face => new FaceChangedMetadata()
			{
				FaceKey = face.PKFace,
				PersonKey = face.FKPerson,
				FileKey = face.FKFile,
				FaceKind = face.State,
				FaceGuid = face.Guid,
				MatchedFaceKey = face.FKMatchingFace,
				MatchingScore = face.MatchingScore
			}).ToList();
			List<long> oldPersonList = new List<long>();
			if (!e.PersonChangedFaces.IsNullOrEmpty())
			{
				// Keys of PersonChangedFaces are taken as the previous person keys, so both old
				// and new persons get their counts updated.
				oldPersonList = e.PersonChangedFaces.Select(item => item.Key).ToList();
			}

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				this.FaceOperations_FaceChanged(type, facesMetadata);

				// New and old person keys are merged and deduplicated: two faces moved from person
				// 5 to person 7 give the list 7, 5.
				this.UpdatePersonGroupFaceCount(-1, facesMetadata.Select(face => face.PersonKey).Concat(oldPersonList).Distinct().ToList());

				// Views are switched only for a modification that arrives while this view model is
				// active in description mode.
				if (type == FaceDataChangedType.FaceModified && this.FaceItemViewMode == FaceItemViewMode.Description && IsActive)
				{
					SwitchToCorrectView();
				}
			}));
		}

		/// <summary>
		/// Update the properties of face.
		/// </summary>
		/// <returns>Is person key changed?</returns>
		bool UpdateFaceProperties(FaceItemViewModel oldFace, FaceChangedMetadata faceMetadata)
		{
			// Returns false without touching anything when either argument is null or the face
			// keys differ.
			if (oldFace == null || faceMetadata == null || oldFace.FaceKey != faceMetadata.FaceKey)
				return false;

		    // Computed before FaceKind is overwritten below. It is true only for a transition into
		    // FaceStateConfirmed from another state, not for confirmed to confirmed.
		    bool personKeyChanged = oldFace.FaceKind != faceMetadata.FaceKind && faceMetadata.FaceKind == FaceState.FaceStateConfirmed;
            oldFace.PersonKey = faceMetadata.PersonKey;
            oldFace.FaceKind = faceMetadata.FaceKind;
            oldFace.FaceGuid = faceMetadata.FaceGuid;
            oldFace.MatchedFaceKey = faceMetadata.MatchedFaceKey;
            oldFace.MatchingScore = faceMetadata.MatchingScore;

            // Non-positive person keys skip the person view-model update.
            if (oldFace.PersonKey > 0)
            {
                var personViewModel = facePersonList.FirstOrDefault(person => person.PersonKey == oldFace.PersonKey);
                if (personViewModel != null)
                {
                    personViewModel.UpdateFace(oldFace);
                }
            }

            return personKeyChanged;
        }

		/// <summary>
		/// Event after face data has been changed.
		/// (Called by <see cref="FaceOperations.FaceChanged"/>)
		/// </summary>
		/// <param name="type">Modified type.</param>
		void FaceOperations_FaceChanged(FaceDataChangedType type, IEnumerable<FaceChangedMetadata> facesMetadata)
		{
			// Empty input returns before any case runs.
			if (facesMetadata.IsNullOrEmpty())
				return;

			switch (type)
			{
				// Reset and delete are handled alike: faces are removed by key from both
				// collections, then the view returns to the description view.
				case FaceDataChangedType.FaceReset:
				case FaceDataChangedType.FaceDeleted:
					{
						List<long> faceKeys = facesMetadata.Select(item => item.FaceKey).ToList();
						RemoveFaceFromCollection(faceKeys);
						RemoveFaceFromDetailCollection(faceKeys);
						GoToFaceDescriptionView();
					}
					break;

				case FaceDataChangedType.FaceModified:
					{
						UpdateFaces(facesMetadata);
						GoToFaceDescriptionView();
					}
					break;

				case FaceDataChangedType.UnnamedFaceNamed: // Unnamed -> Named
					ProcessUnnamedFaceNamed(facesMetadata);
					break;

				case FaceDataChangedType.FaceConfirmed: // Face had already confirmed.
					{
						// Each changed face is looked up by key in the stack. When its state has
						// just become confirmed and it is also in the detail collection, the
						// detail item is collected.
						if (this.StackCollection != null)
						{
							List<FaceItemViewModel> faceInUI = new List<FaceItemViewModel>();

							bool personKeyChanged = false;
							foreach (var face in facesMetadata)
							{
								var detailFace = StackCollection.Where(item => item.FaceKey == face.FaceKey).FirstOrDefault();
								personKeyChanged = UpdateFaceProperties(detailFace, face);

								if ((detailFace != null) && personKeyChanged && (DetailCollection != null))
								{
									var detailItem = DetailCollection.FirstOrDefault(item => item.FaceKey == face.FaceKey);
									if ((detailItem != null) && personKeyChanged)
									{
										faceInUI.Add(detailItem);
									}
								}
							}

							// Many changes are shown with one refresh. Fewer changes are announced
							// item by item as removals, followed by a Replace notification that
							// lists the same items as both new and old.
							if (faceInUI.Count() > MassItemsCount)
							{
								if (DetailCollectionView != null)
								{
									DetailCollectionView.Refresh();
								}
							}
							else
							{
								foreach (var i in faceInUI)
								{
									this.ReportDetailCollectionItemRemoving(new DetailCollectionItemRemovingEventArgs() { RemovingItem = i });
								}
								if (this.DetailCollection != null)
								{
									this.DetailCollection.ReportCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, faceInUI, faceInUI));
								}
							}
						}
					}
					break;
			}
		}

		void ProcessUnnamedFaceNamed(IEnumerable<FaceChangedMetadata> facesMetadata)
		{
			if (facesMetadata.IsNullOrEmpty())
				return;
			// The person key of the first face is used for the whole batch.
			long personKey = facesMetadata.First().PersonKey;
			// The work runs in the library adapter's callback, which supplies the library used for
			// the existence check and the name lookups; if the person no longer exists, nothing
			// changes.
			LibraryAdapter.BeginInvoke((lib) =>
			{
				if (lib.Person.IsPersonExist(personKey))
				{
					//> Those faces has not change person key, so we can find it by face IDs.
					foreach (var face in facesMetadata)
					{
						FaceItemViewModel item = StackCollection.Where(i => i.FaceKey == face.FaceKey).FirstOrDefault();
						if (item != null)
						{
							UpdateUnnamedFaceProperty(item, face, lib.Person.GetPersonNameByKey(personKey));
						}
						item = DetailCollection.Where(i => i.FaceKey == face.FaceKey).FirstOrDefault();
						if (item != null)
						{
							UpdateUnnamedFaceProperty(item, face, lib.Person.GetPersonNameByKey(personKey));
						}
					}
					// Saves the current row index of the person list's default view and later
					// moves back to the item at that index. A negative index means there is no
					// current item, and no move is made.
					var personCollectionView = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(PersonCollection);
					var selectedFaceIndex = personCollectionView.CurrentPosition;
					UpdatePersonCollection();
					if (selectedFaceIndex >= 0)
					{
						personCollectionView.MoveCurrentTo(personCollectionView.GetItemAt(selectedFaceIndex));
					}
					// Mappings are rebuilt with duplicates combined, then replaced from the
					// library.
					FaceKeyMappingList.ReplaceCollection(new SequenceCreator().CombineDuplicateWithItems(LibraryAdapter, faceKeyPersonKeyMappingList, true));
					ReplaceFaceKeyPersonMappingFromLibrary(lib, FaceKeyMappingList);
				}
			}
			);
		}

		/// <summary>
		/// Only kind, name and GUID are copied; PersonKey is left unchanged.
		/// </summary>
		static void UpdateUnnamedFaceProperty(FaceItemViewModel oldFace, FaceChangedMetadata faceMetaData, string newPersonName)
		{
			oldFace.FaceKind = faceMetaData.FaceKind;
			oldFace.PersonName = newPersonName;
			oldFace.FaceGuid = faceMetaData.FaceGuid;
		}

		/// <summary>
		/// Event after person data has been changed.
		/// (Called by <see cref="FaceOperations.PersonChanged"/>)
		/// </summary>
		/// <param name="type">Modified type.</param>
		void FaceOperations_PersonChanged(object sender, PersonDataChangedEventArgs e)
		{
			// Reads the key, the key-face key and the name before queuing, and the queued call
			// works only from these values.
			FaceDataChangedType type = e.ChangedType;
			long personKey = e.Person.PKPerson;
			long personKeyFaceKey = e.Person.FKKeyFace;
			string personName = e.Person.PersonName;

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				FaceOperations_PersonChanged(type, personKey, personKeyFaceKey, personName);
			}));
		}

		void FaceOperations_PersonChanged(FaceDataChangedType type, long personKey, long personKeyFaceKey, string personName)
		{
			switch (type)
			{
				case FaceDataChangedType.PersonAdded:
					{
						UpdatePersonCollection();
					}
					break;

				case FaceDataChangedType.PersonDeleted:
					{
						// Remove faces from collection and detail collection.
						if (!StackCollection.IsNullOrEmpty())
						{
							// Faces of the deleted person are removed from the stack, and the
							// people list is refreshed, only when the stack has items. The detail
							// collection is cleaned separately below.
							var list = StackCollection.Where(item => item.PersonKey == personKey).Select(item => item.FaceKey).ToList();
							RemoveFaceFromCollection(list);
							UpdatePersonCollection();
						}
						if (!DetailCollection.IsNullOrEmpty())
						{
							var list = DetailCollection.Where(item => item.PersonKey == personKey).Select(item => item.FaceKey).ToList();
							RemoveFaceFromDetailCollection(list);
						}

						var facePerson = facePersonList.Where(person => person.PersonKey == personKey).FirstOrDefault();
						if (facePerson != null)
						{
							facePersonList.Remove(facePerson);
						}
						// Every group recounts its persons, since the deleted person may have
						// belonged to any of them.
						foreach (var group in faceGroupList)
						{
							UpdateGroupPersonCount(group.GroupKey);
						}

						GoToFaceDescriptionView();
					}
					break;

				case FaceDataChangedType.PersonModified: // Include Person.FKKeyFace
					{
						// A negative key-face key on a positive person key is treated as the
						// person becoming unnamed, so the person is dropped and the list
						// refreshed. Otherwise each stack face of that person gets the new key
						// face, and the person row is notified so its key item updates.
						if (personKeyFaceKey < 0 && personKey > 0)// Person changed to unnamed
						{
							var facePerson = facePersonList.Where(person => person.PersonKey == personKey).FirstOrDefault();
							if (facePerson != null)
							{
								facePersonList.Remove(facePerson);
								UpdatePersonCollection();
							}
						}
						else if (!StackCollection.IsNullOrEmpty())
						{
							foreach (FaceItemViewModel item in StackCollection.OfType<FaceItemViewModel>().Where(item => item.PersonKey == personKey))
							{
								item.PersonKeyFace = personKeyFaceKey;
								item.Person.PersonKeyFaceKey = personKeyFaceKey;
							}

							var person = PersonCollection.FirstOrDefault(item => item.PersonKey == personKey);
							if (person != null)
							{
								person.ReportPropertyChanged("KeyItem");
							}
						}
					}
					break;

				case FaceDataChangedType.PersonRenamed:
					{
						if (!StackCollection.IsNullOrEmpty() && (PersonCollection != null))
						{
							var person = PersonCollection.FirstOrDefault(item => item.PersonKey == personKey);
							// Skipped when the name is unchanged. ToList takes a snapshot of the
							// matching faces before their names are edited.
							if (person != null && person.PersonName != personName)
							{
								foreach (FaceItemViewModel item in StackCollection.OfType<FaceItemViewModel>().Where(item => item.PersonKey == personKey).ToList())
								{
									item.PersonName = personName;
									item.Person.SetPersonName(personName);
								}

								person.ReportPropertyChanged("PersonName");
							}
						}
					}
					break;

				case FaceDataChangedType.PersonMerged:
					{
						// Reset Face Detail View
						ResetFaceDetailView(personKey);
						UpdatePersonCollection();
					}
					break;
			}
		}

		void UpdatePersonCollection()
		{
			// Skipped while the face stack view is being built; otherwise both refreshes are
			// queued on the dispatcher rather than run inline.
			if (this.IsBuildingFaceStackView) return;

			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				DirectUpdatePersonCollection(); // People List
				ResetFacePersonCollection(); // Person Detail Collection.
			}));
		}

		/// <summary>
		/// ResetFaceDetailView if necessary.
		/// </summary>
		void ResetFaceDetailView(long targetPersonKey)
		{
			if (IsFaceDetailView && PersonCollection != null)
			{
				// Rebuilds only in the face detail view, and only when the detail list is empty or
				// shows the target person. For example, after a merge into person 9 while person
				// 9's details are open, person 9 is selected again and the detail view is rebuilt.
				if (DetailCollection.IsNullOrEmpty() || DetailCollection.First().PersonKey == targetPersonKey)
				{
					var selectedGroup = PersonCollection.Where(item => item.PersonKey == targetPersonKey);
					if (selectedGroup.Any())
					{
						this.SetSelectedGroups(selectedGroup);
						this.InternalBuildFaceDetailView();
					}
				}
			}
		}
		#endregion
	}
}
