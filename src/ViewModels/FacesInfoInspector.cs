/*
 * Fills the Faces field of the photo info panel with the confirmed, named people on the selected
 * files, and tells the panel which files to refresh when faces or persons change. Inspect2 takes
 * file keys, or the files of the selected faces when the face-browsing view is active. It checks
 * the license and the first file, queries the local media library in batches of 200 keys, and
 * turns the names into ItemsInfo rows with per-name counts. InspectItem builds a name list for
 * each local photo item and passes it to a caller-supplied callback. The constructor subscribes to
 * static FaceOperations events, and Dispose unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nero;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.Library.Extensions;
using Nero.MediaLibrary;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.Views;
using Elnolin.Sdk;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.ViewModels;
using System.Windows;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
	[ExportItemInfoInspector(
		MediaInfoFields.Faces, 
		MediaKind.PHOTO)]
	public sealed class FacesInfoInspector : ItemInfoInspector, IFaceInspector, IDisposable
    {
        /// <summary>
        /// Null until Reset runs, and Inspect2 appends to it and groups it without a null check, so
        /// Reset must come first. Names pile up across Inspect2 calls until the next Reset.
        /// </summary>
        private List<string> personNames;

		/// <summary>
		/// Resolved from the composition container only on first use of Value, which Inspect2 does
		/// on the UI dispatcher.
		/// </summary>
		private Lazy<FacesBrowsingViewModel> lazyFacesBrowsingViewModel = 
			CompositionHelper.Default.Container.GetExport<FacesBrowsingViewModel>();

		public FacesInfoInspector()
		{
			// FaceOperations events are static, so they hold a reference to this instance until
			// Dispose removes both handlers.
			FaceOperations.FaceChanged += FaceOperations_FaceChanged;
            FaceOperations.PersonChanged += FaceOperations_PersonChanged;
		}

        private void FaceOperations_PersonChanged(object sender, PersonDataChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // BeginInvoke queues the query on the library and returns at once, so the change
            // report arrives later, not within the event call.
            MediaLibraries.LocalLibrary.BeginInvoke(mediaLibrary =>
            {
                // Every file holding any face of the changed person is reported. There is no
                // Distinct, so a photo with two faces of that person appears twice.
                var fileKeys = mediaLibrary.Entities.Face.Where(
                    face => face.FKPerson == e.Person.PKPerson)
                        .Select(face => face.FKFile).ToList();

                this.ReportItemInfoChanged(new ItemInfoChangedExEventArgs
                {
                    MediaInfoField = MediaInfoFields.Faces,
                    ModifiedItems = fileKeys
                });
            });

        }

        private void FaceOperations_FaceChanged(
            object sender, 
            FaceDataChangedEventArgs e)
		{
			if (e == null)
			{
				return;
			}

			// Only these three change types trigger a refresh; any other type is ignored.
			if (e.ChangedType == FaceDataChangedType.FaceModified ||
				e.ChangedType == FaceDataChangedType.FaceConfirmed ||
				e.ChangedType == FaceDataChangedType.FaceDeleted)
			{
                MediaLibraries.LocalLibrary.BeginInvoke(mediaLibrary =>
				{
					var entities = mediaLibrary.Entities;
					var fileKeys = e.Faces.Select(face => face.FKFile).ToList();

                    this.ReportItemInfoChanged(new ItemInfoChangedExEventArgs
                    {
                        MediaInfoField = MediaInfoFields.Faces,
                        ModifiedItems = fileKeys
                    });
                });
			}
        }

        public override void Reset()
        {
            personNames = new List<string>();
        }

        /// <summary>
        /// The untyped overload never fills anything; all the work is done by Inspect2 on file
        /// keys.
        /// </summary>
        public override bool Inspect(IEnumerable items)
        {
            return false;
        }

        public override bool Inspect2(IEnumerable<long> fileKeys)
        {
            // Cleared first, so every early false return leaves the field empty rather than
            // showing the previous selection.
            ItemsInfo.Clear();

            if (!FaceLicenseHelper.IsFaceRecognitionLicensed)
            {
                return false;
            }

            if (Application.Current == null || Application.Current.Dispatcher == null)
            {
                return false;
            }

            // IsActive is read on the UI dispatcher, which is also where the lazy view model is
            // created on first access.
            var isActive = Application.Current.Dispatcher.Invoke(() =>
            {
                return lazyFacesBrowsingViewModel.Value.IsActive;
            });

            if (isActive)
            {
                var items = this.lazyFacesBrowsingViewModel.Value.SelectedFaceItems;
                if (items.IsNullOrEmpty())
                {
                    return false;
                }

                // While the face-browsing view is active, the keys passed in are replaced by the
                // files of the selected faces. Distinct makes a photo with two selected faces
                // count once.
                fileKeys = items.OfType<FaceItemViewModel>()
                    .Select(item => item.FileKey)
                    .Distinct()
                    .ToList();
            }

            if (fileKeys.IsNullOrEmpty())
            {
                return false;
            }

            // Only the first key is checked, and that one result decides for the whole selection.
            if (!IsAvailableFile(fileKeys.First()))
            {
                return false;
            }

            IEnumerable<long> keys = fileKeys.ToList();
            // A batch of exactly 200 means more may follow, so the rest is skipped ahead; a
            // shorter batch ends the loop by setting keys to null. For 450 keys the batches are
            // 200, 200 and 50. For 400 keys the third Skip yields an empty sequence, which also
            // stops the loop.
            while (!keys.IsNullOrEmpty())
            {
                var batchKeys = keys.Take(200);
                keys = batchKeys.Count() == 200 ? keys.Skip(200) : null;

                var personNames = GetFacesFromMediaItem(batchKeys).ToList();
                if (!personNames.IsNullOrEmpty())
                {
                    this.personNames.AddRange(personNames);
                }
            }

            // Identical names are grouped, and the count is the number of confirmed faces, not
            // files, so "Anna" found three times becomes "Anna (3)".
            foreach (var personFace in this.personNames.GroupBy(personName => personName))
            {
                if (string.IsNullOrEmpty(personFace.Key))
                {
                    continue;
                }

                var name = personFace.Key;
                var count = personFace.Count();
                if (count > 1)
                {
                    name = name + " (" + count + ")";
                }

                ItemsInfo.Add(new KeyValuePair<string, string>(name, null));
            }

            // With no names, a blank row is added and true is still returned, so the field shows
            // an empty entry instead of being hidden.
            if (!ItemsInfo.Any())
            {
                ItemsInfo.Add(new KeyValuePair<string, string>("  ", null));
            }

            return true;
        }


       

        /// <summary>
        /// Only the first item is checked for being a local file. The callback then runs once per
        /// photo item with its list of names, which may be empty.
        /// </summary>
        public override bool InspectItem(
            IEnumerable items,
            Action<object, IList<string>> func)
        {
            if (items.IsNullOrEmpty())
            {
                return false;
            }

            if (!FaceLicenseHelper.IsFaceRecognitionLicensed)
            {
                return false;
            }

            var photoItems = items.OfType<LibraryItemViewModel>().ToList();

            var photoItem = photoItems.FirstOrDefault();
            if (null == photoItem)
            {
                return false;
            }

            if (!photoItem.IsLocalFile)
            {
                return false;
            }

            MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
            {
                var entities = mediaLibrary.Entities;
                foreach (var photo in photoItems)
                {
                    // Faces with FKPerson of -1, unconfirmed faces and persons without a name are
                    // left out, matching the filter in GetFacesFromMediaItem.
                    var personNames = (from face in entities.Face
                                       where photo.FileKey == face.FKFile && face.FKPerson != -1
                                       join person in entities.Person on face.FKPerson equals person.PKPerson
                                       where face.StateInternal == (int)FaceState.Confirmed && !string.IsNullOrEmpty(person.PersonName)
                                       select person.PersonName)
                                       .ToList();

                    func(photo, personNames);
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
            return true;
        }

		/// <summary>
		/// Runs the query through Invoke and returns its list, so the caller gets the names of one
		/// batch when the call completes.
		/// </summary>
		private static IList<string> GetFacesFromMediaItem(
			IEnumerable<long> fileKeys)
		{
			return MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
			{
				var entities = mediaLibrary.Entities;
				var personNames = (from face in entities.Face
                                    where face.StateInternal == (int)FaceState.Confirmed &&
						            face.FKPerson != -1 && fileKeys.Contains(face.FKFile)
								   join person in entities.Person on face.FKPerson equals person.PKPerson
                                   where !string.IsNullOrEmpty(person.PersonName)
                                    select person.PersonName).ToList();

				return (IList<string>)personNames;
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}

		/// <summary>
		/// True only when the file row exists and joins to both its folder and that folder's drive.
		/// A missing folder or drive row gives false.
		/// </summary>
		public static bool IsAvailableFile(long fileKey)
		{
			return MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
			{
					var entities = mediaLibrary.Entities;

					return entities.File.Where(file => file.PKFile == fileKey)
                        .Join(entities.Folder, 
                            file => file.FKFolder, 
                            folder => folder.PKFolder, 
                            (file, folder) => new { file, folder })
                        .Join(entities.Drive, 
                            fileAndfolder => fileAndfolder.folder.FKDrive, 
                            drive => drive.PKDrive, 
                            (fileAndfolder, drive) => fileAndfolder.file.PKFile)
                        .Any();
			}, System.Windows.Threading.DispatcherPriority.Normal);
		}

		public bool IsFaceGroup
		{
			get { return InspectorHelper.IsFaceGroupView; }
		}

		/// <summary>
		/// Each read builds a new wrapper over the persons currently selected in InspectorHelper.
		/// </summary>
		public INameFace NameFace
		{
			get { return new InternalNameFace(InspectorHelper.SelectedPersons); }
		}

        public IEnumerable<PersonItemInfo> PersonItems(string searchName)
        {
            if(string.IsNullOrEmpty(searchName))
            {
                return new List<PersonItemInfo>();
            }

            // The upper-cased search text is a prefix match against each upper-cased person name,
            // so "an" matches "Anna". An empty or null search returns an empty list at once.
            var searchText = searchName.ToUpperInvariant();
            List<FaceItemViewModel> results = null;
            MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
            {
                // Each person is paired with the face row of its key face. Persons whose key face
                // has no row drop out of the results.
                var personItems = from person in mediaLibrary.Entities.Person
                                  where person.PersonName.ToUpper().StartsWith(searchText)
                                  from face in mediaLibrary.Entities.Face
                                  where person.FKKeyFace == face.PKFace
                                  select new FaceItemViewModel
                                  {
                                      FaceKey = person.FKKeyFace,
                                      FaceGuid =  face.Guid,
                                      PersonName = person.PersonName
                                  };
                results = personItems.OrderBy(item => item.PersonName).ToList();
            }, System.Windows.Threading.DispatcherPriority.Normal);
            // results is assigned inside the Invoke callback, so this relies on the callback
            // having run by the time Invoke returns.
            if (results.Any())
            {
                return results.Select(item => new PersonItemInfo
                {
                    PersonName = item.PersonName,
                    Thumbnail = item.FaceThumbnail,
                }).ToList();
            }
            else
            {
                return new List<PersonItemInfo>();
            }
        }


        #region IDisposable

        /// <summary>
        /// Only event handlers need releasing, so only the disposing path does work.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
				FaceOperations.FaceChanged -= FaceOperations_FaceChanged;
				FaceOperations.PersonChanged -= FaceOperations_PersonChanged;
            }
        }

        public void Dispose()
        {
            // Ne pas changer ce code. Placez le code de nettoyage dans la méthode 'Dispose(bool disposing)'
            Dispose(true);
			GC.SuppressFinalize(this);
        }

        #endregion

		private class InternalNameFace : INameFace
		{
			private IEnumerable<CollectionViewGroupWrapper> persons;

            public InternalNameFace(IEnumerable<CollectionViewGroupWrapper> persons)
			{
				this.persons = persons;
			}

			public bool CanRename
			{
				get
				{
                    // With no selected groups, nothing can be renamed.
                    if (persons.IsNullOrEmpty())
					{
						return false;
					}

					// Renaming is offered when at least one selected group is an unnamed person.
					return persons.Any(p => p.GroupingKind == FacePersonGroupingKind.UnnamedPerson);
				}
			}

			public bool RenamePerson(string name)
			{
				// The rename is passed to InspectorHelper with the same group list that CanRename
				// checked.
				return InspectorHelper.RenamePersons(this.persons, name);
			}
		}
    }
}
