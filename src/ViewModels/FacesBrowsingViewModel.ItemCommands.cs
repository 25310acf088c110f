/*
 * Supplies the item-level commands of the faces browser: marking, the info panel, opening folders,
 * removing from the library, deleting, renaming, tagging, printing, places and assigning faces to
 * persons. Each command property builds a new GenericCommand on every read. Its can-execute check
 * and action read SelectedFaceItems when they run, so they act on the selection as it is at that
 * moment. Several commands hand the work to shared view models taken from the composition
 * container, or pass MainView's own commands through. The part also supplies the image editor's
 * item list, the last-view lookup, a static group-change event and the disposal of the face group
 * and person collections.
 */
using Elnolin.Plugins.FaceRecognition.Helpers;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.Library;
using Nero.Library.Extensions;
using Nero.MediaItems;
using Nero.MediaLibrary;
using Elnolin.Plugins.FaceRecognition.Views;
using Elnolin.Sdk;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.Features;
using Elnolin.Sdk.Features.LastView;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Properties;
using Elnolin.Sdk.Services;
using Elnolin.Sdk.ViewModels;
using Elnolin.Sdk.ViewModels.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public partial class FacesBrowsingViewModel : FacesBrowsingViewModelBase, IQuickSlideshowPlayer, ISendMailer, IEditImageItemsProvider, ILastViewSupport
    {
        /// <summary>
        /// Marking wins over unmarking: if any item in ToggleMarkedItems is unmarked, only those
        /// items get marked; all items are unmarked only when every one is already marked. For
        /// example, with three items of which one is marked, the other two are marked; with all
        /// three marked, all three are unmarked. Enablement checks SelectedFaceItems, while the
        /// action works on ToggleMarkedItems.
        /// </summary>
        public ICommand ToggleMarkedCommand => new GenericCommand()
        {
            CanExecuteCallback = _ => !SelectedFaceItems.IsNullOrEmpty(),
            ExecuteCallback = _ =>
            {
                var items = ToggleMarkedItems;
                if (items.IsNullOrEmpty())
                {
                    return;
                }
                // Materialized so that Any and the later OfType do not each run the filter again.
                var unflaggedItems = items.Where(s => !s.IsMarked).ToList();
                if (unflaggedItems.Any())
                {
                    // OfType drops any item that is not a Nero.MediaLibrary.IUIMediaItem before it
                    // is handed to BeginSetMarked.
                    BeginSetMarked(unflaggedItems.OfType<Nero.MediaLibrary.IUIMediaItem>(), true);
                    return;
                }
                var flaggedItems = items.ToList();
                BeginSetMarked(flaggedItems.OfType<Nero.MediaLibrary.IUIMediaItem>(), false);
            }
        };

        public ICommand ShowItemInfoCommand => new GenericCommand()
        {
            CanExecuteCallback = _ => IsItemInfoEnabled,
            ExecuteCallback = _ => IsItemInfoVisible = !IsItemInfoVisible,
        };

        /// <summary>
        /// The can-execute check also has a side effect: it shows or hides the Explorer entry in
        /// MainView depending on selection size. It enables the command when at least one selected
        /// item is online.
        /// </summary>
        public ICommand OpenInWindowsExplorerCommand => new GenericCommand()
        {
            CanExecuteCallback = _ =>
            {
                if (SelectedFaceItems.IsNullOrEmpty())
                {
                    return false;
                }

                // The entry is visible only while the selection has no more than
                // ShowWindowsExplorerCount items, and this is recomputed on every can-execute
                // query.
                MainView.IsOpenInWindowsExplorerVisible = SelectedFaceItems.Count() <= MainView.ShowWindowsExplorerCount;
                return SelectedFaceItems.Any(item => !item.IsFileOffline);
            },
            ExecuteCallback = _ =>
            {
                // Pairs each online item that has a Uri with the folder that holds its local file;
                // the pairs are built lazily as the loop below reads them.
                IEnumerable<(Nero.MediaLibrary.IUIMediaItem ITEM, string PATH)> items = SelectedFaceItems
                    .Where(item => !item.IsFileOffline && item != null && item.Uri != null)
                    .Select(item => (ITEM: item, PATH: new FileInfo(item.Uri.LocalPath).DirectoryName));
                IList<string> directories = new List<string>();
                // Opens Explorer once per distinct folder, through the first item found in it, and
                // stops after OpenWindowsExplorerCount folders. For example, with a limit of 2 and
                // items in folders A, A, B, C, it opens A and then B, and returns before reaching
                // C.
                foreach (var (ITEM, PATH) in items)
                {
                    if (!directories.Contains(PATH))
                    {
                        directories.Add(PATH);
                        ITEM.OpenInWindowsExplorer();
                    }

                    if (directories.Count >= MainView.OpenWindowsExplorerCount)
                    {
                        return;
                    }
                }
            }
        };

        /// <summary>
        /// Flags library file records as removed in batches of 200. Each batch runs in its own
        /// LibraryAdapter.BeginInvoke callback and then recurses with the rest of the keys. For
        /// example, 450 keys run as batches of 200, 200 and 50, and a final call with an empty list
        /// returns at the guard.
        /// </summary>
        private void RemoveItemsFromLibrary(IEnumerable<long> fileKeys)
        {
            if (fileKeys.IsNullOrEmpty())
            {
                return;
            }
            LibraryAdapter.BeginInvoke(mediaLibrary =>
            {
                // fileKeys is read inside the callback, after this method has returned; the
                // command passes a list it has already built, so the keys are fixed by then.
                var firstPart = fileKeys.Take(200).ToList();
                var remainder = fileKeys.Skip(200).ToList();
                // Keys already in AllRemovedFileKeys are skipped, so a batch whose keys are all
                // already removed triggers no Save.
                var itemsToRemove = firstPart.Where(it => !AllRemovedFileKeys.Contains(it));
                if (!itemsToRemove.IsNullOrEmpty())
                {
                    foreach (var item in mediaLibrary.Entities.File.Where(i => itemsToRemove.Contains(i.PKFile)))
                    {
                        item.IsRemoved = true;
                    }
                    // Each batch is saved before the next batch is queued.
                    mediaLibrary.Save(true);
                }
                RemoveItemsFromLibrary(remainder);
            });
        }
        public ICommand RemoveFromLibraryCommand => new GenericCommand()
        {
            CanExecuteCallback = _ => !SelectedFaceItems.IsNullOrEmpty(),
            ExecuteCallback = _ =>
            {
                // Only selected items that are LibraryItemViewModel contribute a FileKey; any
                // other selected items are ignored.
                RemoveItemsFromLibrary(SelectedFaceItems.OfType<LibraryItemViewModel>().Select(item => item.FileKey).ToList());
            }
        };
        /// <summary>
        /// Disabled while RecycleBin.IsRecycling is set, and also when any selected item is
        /// offline. This is stricter than the Explorer command, which needs only one online item.
        /// The two delete commands differ only in the bool passed to DeleteItems.
        /// </summary>
        public ICommand DeleteItemCommand => new GenericCommand()
        {
            CanExecuteCallback = _ =>
            {
                if (RecycleBin.IsRecycling)
                {
                    return false;
                }
                var items = SelectedFaceItems;
                if (items.IsNullOrEmpty())
                {
                    return false;
                }

                return !items.Any(item => item.IsFileOffline);
            },
            ExecuteCallback = _ =>
            {
                var items = SelectedFaceItems;
                if (items.IsNullOrEmpty())
                {
                    return;
                }

                DeleteHelperBase.Instance.DeleteItems(items, true);
            }
        };
        public ICommand PermanentDeleteItemCommand => new GenericCommand()
        {
            CanExecuteCallback = _ =>
            {
                if (RecycleBin.IsRecycling)
                {
                    return false;
                }
                var items = SelectedFaceItems;
                if (items.IsNullOrEmpty())
                {
                    return false;
                }

                return !items.Any(item => item.IsFileOffline);
            },
            ExecuteCallback = _ =>
            {
                var items = SelectedFaceItems;
                if (items.IsNullOrEmpty())
                {
                    return;
                }

                DeleteHelperBase.Instance.DeleteItems(items, false);
            }
        };

        /// <summary>
        /// Enabled only for exactly one online item; Skip(1).Any() finds a second item without
        /// counting the whole sequence.
        /// </summary>
        public ICommand RenameItemCommand => new GenericCommand()
        {
            CanExecuteCallback = _ =>
            {
                var items = SelectedFaceItems;
                if (items.IsNullOrEmpty() || items.Skip(1).Any())
                {
                    return false;
                }

                return !items.Any(item => item.IsFileOffline);
            },
            ExecuteCallback = _ =>
            {
                var mediaInfoViewModel = CompositionHelper.Default.Container.GetExportedValue<IMediaInfoViewModel>();
                if (mediaInfoViewModel is null)
                {
                    Trace.TraceError("Can't get MediaInfoViewModel");
                    return;
                }
                var item = SelectedFaceItems.FirstOrDefault();
                // The rename is done by the shared media-info command, and its own can-execute
                // check is respected.
                if (mediaInfoViewModel.RenameItemCommand.CanExecute(item))
                {
                    mediaInfoViewModel.RenameItemCommand.Execute(item);
                }
            }
        };
        public ICommand AddTagCommand => new GenericCommand()
        {
            CanExecuteCallback = _ => !SelectedFaceItems.IsNullOrEmpty(),
            ExecuteCallback = _ =>
            {
                // The whole selection is passed to the shared media-info view model to start
                // tag-name editing.
                CompositionHelper.Default.Container.GetExport<IMediaInfoViewModel>().Value.StartEditingTagName(SelectedFaceItems);
            }
        };
        public ICommand PrintItemCommand => new GenericCommand()
        {
            CanExecuteCallback = parameter => !SelectedFaceItems.IsNullOrEmpty() && SelectedFaceItems.Count() == 1 && SelectedFaceItems.First().IsMediaItemInLibrary() && SelectedFaceItems.All(item => !item.IsFileOffline),
            ExecuteCallback = parameter =>
            {
                SelectedFaceItems.First().PrintItem();
            }
        };
        /// <summary>
        /// These pass MainView's command instances through unchanged, so they share its enablement
        /// and state.
        /// </summary>
        public ICommand CreateVirtualAlbumCommand => MainView.CreateVirtualAlbumCommand;
        public ICommand ChangeDateAndTimeCommand => MainView.ChangeDateAndTimeCommand;
        public ICommand OpenFileDialogCommand => MainView.OpenFileDialogCommand;
        public ICommand AddPlaceCommand => new GenericCommand()
        {
            CanExecuteCallback = _ => OSMServices.Instance.IsLicenced && SelectedFaceItems.Any(item => !item.IsFileOffline),
            ExecuteCallback = _ =>
            {
                var item = CompositionHelper.Default.Container.GetExport<IRightSidebarViewModel>();
                item?.Value.OpenSelectedTab(TabType.PlaceInfo);
            }
        };

        /// <summary>
        /// Builds the list the image editor steps through. In face-stack mode the list is the
        /// selected faces. In detail views with one selected face, it is every face in
        /// DetailCollectionView, positioned on the face with the same FileKey. In detail views with
        /// several selected faces, it is those faces. The list is de-duplicated with
        /// FaceItemComparer and sorted by PersonName and then FileName. It is returned as the
        /// default collection view of a new collection, with its current item set. The result is
        /// null when nothing qualifies, including in any other view mode or when DetailCollection
        /// is empty.
        /// </summary>
        IEnumerable IEditImageItemsProvider.Items
        {
            get
            {
                if (SelectedFaceItems.IsNullOrEmpty())
                {
                    return null;
                }
                FaceItemViewModel? selectedItem = null;
                IEnumerable<FaceItemViewModel> filteredItems = null;
                if (IsFaceStackView)
                {
                    filteredItems = SelectedFaceItems.OfType<FaceItemViewModel>();
                    selectedItem = filteredItems.FirstOrDefault();
                }
                else if (IsFaceDetailView || IsGroupDetailView)
                {
                    if (!DetailCollection.IsNullOrEmpty())
                    {
                        if (SelectedFaceItems.Count() == 1)
                        {
                            filteredItems = DetailCollectionView.OfType<FaceItemViewModel>();
                            var fileKey = SelectedFaceItems.OfType<FaceItemViewModel>().First().FileKey;
                            selectedItem = filteredItems.FirstOrDefault(item=> item.FileKey == fileKey);
                        }
                        else
                        {
                            filteredItems = SelectedFaceItems.OfType<FaceItemViewModel>();
                            selectedItem = filteredItems.FirstOrDefault();
                        }
                    }
                }
                if (filteredItems.IsNullOrEmpty())
                {
                    return null;
                }
                filteredItems = filteredItems.Distinct(new FaceItemComparer())
                    .OrderBy(item => item.PersonName)
                    .ThenBy(item => item.FileName);
                var resultingCollection = new ObservableCollection<FaceItemViewModel>(filteredItems);
                var view = CollectionViewSource.GetDefaultView(resultingCollection);
                // Sets the view's current item so the editor opens on the selected face.
                view.MoveCurrentTo(selectedItem);
                return view;
            }
        }

        ImageEditMode IEditImageItemsProvider.ImageEditMode => ImageEditMode.Normal;
        GroupDescription? IEditImageItemsProvider.EffectiveGroupDescription => null;
        /// <summary>
        /// The event is static, so its handlers receive group changes from every instance, with the
        /// raising instance as sender.
        /// </summary>
        public static event EventHandler<FacesGroupEventArgs>? FacesGroupChanged;

        private void OnFacesGroupChange(FacesGroupEventArgs e)
        {
            FacesGroupChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Base disposal runs first. Then, on explicit disposal only, each face group and person is
        /// disposed and both collections are cleared; the person collection is touched only when
        /// its IsNullOrEmpty check fails.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                foreach (var item in faceGroupCollection)
                {
                    item.Dispose();
                }
                faceGroupCollection.Clear();
               
                if (!facePersonCollection.IsNullOrEmpty())
                {
                    foreach (var item in facePersonCollection)
                    {
                        item.Dispose();
                    }
                    facePersonCollection.Clear();
                }
            }
        }
        /// <summary>
        /// Wraps the dependency property registered below. It has no explicit metadata, so it
        /// starts as false.
        /// </summary>
        public bool IsLimitedFunctionality
        {
            get => (bool)GetValue(IsLimitedFunctionalityProperty);
            set => SetValue(IsLimitedFunctionalityProperty, value);
        }

        /// <summary>
        /// Face and face-stack modes return the shared "ImageVideo.Faces" last view. The two group
        /// modes return the keyed "ImageVideo.FaceGroup" last view with its Key set to
        /// CurrentGroupKey, or null when that key is negative. Every other mode returns null.
        /// </summary>
        ILastView ILastViewSupport.LastView
        {
            get
            {
                switch (FaceItemViewMode)
                {
                    case FaceItemViewMode.Description:
                    case FaceItemViewMode.FaceStack:
                        return CompositionHelper.Default.Container.GetExportedValue<ILastView>("ImageVideo.Faces");
                    case FaceItemViewMode.FacesGroupThumbnail:
                    case FaceItemViewMode.FacesGroupPhoto:
                        if (CurrentGroupKey < 0)
                        {
                            return null;
                        }
                        var keyedLastView = CompositionHelper.Default.Container.GetExportedValue<IKeyedLastView>("ImageVideo.FaceGroup");
                        keyedLastView.Key = CurrentGroupKey;
                        return keyedLastView;
                    default:
                        return null;
                }
            }
        }

        static double sizeFactor = double.NaN;
        static double heightToWidthFactor = double.NaN;
        public static readonly DependencyProperty IsLimitedFunctionalityProperty = DependencyProperty.Register(nameof(IsLimitedFunctionality), typeof(bool), typeof(FacesBrowsingViewModel));

        void ClearSelectedItems()
        {
            // Passing null to SetSelectedItems empties the selection.
            SetSelectedItems(null);
        }

        void ForceUpdateQuery()
        {
            BeginUpdateQuery(UpdateQueryMode.Force);
        }

        /// <summary>Assigns the selected faces to the person whose key is the parameter.</summary>
        public ICommand AssignToPersonCommand => new GenericCommand(CanAssignToPerson, AssignToPerson);

        /// <summary>
        /// The parameter must be a boxed long, because the cast throws for any other type. A value
        /// of -1 enables the command for any non-empty selection. Any other key enables it only if
        /// some selected face belongs to a different person. For example, with faces of persons 5,
        /// 5 and 7, key 5 is enabled because of the face of person 7; with all faces on person 5,
        /// it is not.
        /// </summary>
        bool CanAssignToPerson(object parameter)
        {
            if (parameter is not null && !SelectedFaceItems.IsNullOrEmpty())
            {
                var personKey = (long)parameter;
                return personKey == -1 ? !SelectedFaceItems.IsNullOrEmpty() : SelectedFaceItems.OfType<FaceItemViewModel>().Any(item => !Equals(item.PersonKey, personKey));
            }
            return false;
        }

        /// <summary>
        /// The first selected item decides the path. If it is an unnamed face, only selected faces
        /// sharing its PersonKey are merged into the target person. Otherwise each selected face
        /// not already on the target person is confirmed to it one by one.
        /// </summary>
        void AssignToPerson(object parameter)
        {
            if (parameter is not null)
            {
                var personKey = (long)parameter;

                var item = SelectedFaceItems.FirstOrDefault() as FaceItemViewModel;
                if (item is null)
                {
                    return;
                }

                if (item.FaceKind == FaceState.Unnamed)
                {
                    var oldPersonKey = item.PersonKey;
                    // For example, with selected faces f1 and f2 on unnamed person A and f3 on
                    // person B, where f1 is first, A is merged with the keys of f1 and f2, and f3
                    // is left unchanged. The list holds FaceKey values despite its name.
                    var fileKeys = SelectedFaceItems.Where(it => it is FaceItemViewModel faceItem && Equals(faceItem.PersonKey, oldPersonKey))
                        .Select(it => ((FaceItemViewModel)it).FaceKey).ToList();
                    FaceOperations.MergeUnnamedPersonToPerson(item.PersonKey, personKey, fileKeys);
                    return;
                }

                // Faces already on the target person are skipped, so ConfirmFace runs only for
                // faces that actually change person.
                foreach (var faceItem in SelectedFaceItems.OfType<FaceItemViewModel>().Where(it => !Equals(it.PersonKey, personKey)))
                {
                    FaceOperations.ConfirmFace(faceItem.FaceKey, personKey);
                }
            }
        }
    }
}
