/*
 * Supplies the face-browsing view model's commands. Each property getter builds a new
 * GenericCommand. Its CanExecute callback reads the current mode (face stack, face detail or group
 * detail) and the current selection, and its Execute callback acts on that same state. Person
 * edits go to static FaceOperations calls or to class members such as RenamePersons,
 * AddPersonsToGroup and ConfirmFaces. Slideshow, mail, edit and publish actions are passed on to
 * MainView or to exports fetched from CompositionHelper's container. Nothing is cached, so a
 * command's enabled state reflects the view model at the moment it is queried.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    using Nero.Framework.MediaLibrary;
    using Nero.Library;
    using Nero.Library.Extensions;
    using Nero.Library.Helper;
    using Nero.MediaLibrary;
    using Elnolin.Plugins.FaceRecognition.Dialogs;
    using Elnolin.Plugins.FaceRecognition.Helpers;
    using Elnolin.Sdk;
    using Elnolin.Sdk.Attributes;
    using Elnolin.Sdk.Features.LastView;
    using Elnolin.Sdk.Helper;
    using Elnolin.Sdk.ViewModels;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    public partial class FacesBrowsingViewModel : FacesBrowsingViewModelBase, IQuickSlideshowPlayer, ISendMailer, IEditImageItemsProvider, ILastViewSupport
    {
        /// <summary>
        /// Renames one person by starting inline name editing, or renames several selected person
        /// groups at once with a name taken from the parameter or a dialog. A new command is built
        /// on each read.
        /// </summary>
        public ICommand RenamePersonCommand
        {
            get
            {
                var command = new GenericCommand
                {
                    CanExecuteCallback = parameter =>
                   {
                       // Enabled with exactly one selected group in any view, or with two or more
                       // only in the face stack view. There must also be a selected face or a
                       // non-empty detail collection to act on. For example, three groups selected
                       // in stack view with one face selected is enabled, but three groups
                       // selected in detail view is not.
                       if (!this.SelectedGroups.IsNullOrEmpty())
                       {
                           if ((this.IsFaceStackView && this.SelectedGroups.Count >= 2) ||
                        this.SelectedGroups.Count == 1)
                           {
                               return !this.SelectedFaceItems.IsNullOrEmpty() ||
                                      !this.DetailCollection.IsNullOrEmpty();
                           }
                       }

                       return false;
                   },
                    ExecuteCallback = parameter =>
                   {

                       // Multi-group rename. A string parameter supplies the new name directly,
                       // and a null or empty parameter falls back to asking the user in a modal
                       // dialog.
                       if (this.IsFaceStackView && this.SelectedGroups.Count >= 2)
                       {
                           var name = parameter as string;
                           if (string.IsNullOrEmpty(name))
                           {
                               //show dialog to rename the person
                               var dialog = new RenamePersonDialog();
                               dialog.Owner = Application.Current.FindActiveWindow(); ;
                               dialog.ShowDialog();
                               // Cancelling the dialog ends the command with nothing renamed.
                               if (dialog.Result != MessageBoxResult.OK)
                                   return;

                               name = dialog.PersonName;
                           }

                           // An OK result with an empty name fails this check, and the command
                           // ends without renaming anything.
                           if (!string.IsNullOrEmpty(name))
                           {
                               this.RenamePersons(this.SelectedGroups, name);
                               return;
                           }
                       }
                       else
                       {
                           // Single-person rename. The first selected face decides which person is
                           // edited. In face detail view with no face selected, the first item of
                           // the detail collection is used instead, and with neither available
                           // nothing happens.
                           FaceItemViewModel item =
                               this.SelectedFaceItems.OfType<FaceItemViewModel>().FirstOrDefault();

                           if (item == null)
                           {
                               if (this.IsFaceDetailView && this.DetailCollection != null)
                               {
                                   item = this.DetailCollection.FirstOrDefault();
                               }

                               if (item == null)
                                   return;
                           }

                           // Raises RenamingPerson with null event args before editing begins. The
                           // handler is read into a local once, so the null check and the call use
                           // the same delegate.
                           var handler = this.RenamingPerson;
                           if (handler != null)
                               handler(this, null);

                           // The half-second wait runs on a pool thread, so the UI thread stays
                           // free during it. StartEditPersonName is then posted through
                           // BeginInvoke so that it runs on the dispatcher thread.
                           CustomThreadPool.QueueUserWorkItem(() =>
                           {
                               Thread.Sleep(500);
                               this.Dispatcher.BeginInvoke(new Action(() => item.Person.StartEditPersonName()));
                           });
                       }
                   }
                };

                return command;
            }

        }

        /// <summary>
        /// Deletes the people behind the selected groups and then empties the selection.
        /// </summary>
        public ICommand RemovePersonCommand
        {
            get
            {
                var cmd = new GenericCommand
                {
                    CanExecuteCallback =
                        e =>
                        {
                            // In the face stack view a face must be selected, while in the face
                            // detail view no selection is needed. Any other mode leaves it
                            // disabled, and SelectedGroups must also be non-null.
                            var isContinued = (this.IsFaceStackView && !this.SelectedFaceItems.IsNullOrEmpty()) ||
                                              this.IsFaceDetailView;

                            return this.SelectedGroups != null && isContinued;
                        },
                    ExecuteCallback =
                        e =>
                        {
                            // The selection is reset to an empty array only after the deletes have
                            // been issued for every selected group.
                            DeletePersons(this.SelectedGroups);
                            this.SetSelectedItems(new IUIMediaItem[0]);
                        }
                };

                return cmd;
            }
        }

        /// <summary>
        /// Deletes the person behind each group, using the PersonKey of the group's key face.
        /// Groups whose key item is an empty face are skipped, and a null sequence does nothing.
        /// Being static, it reads no instance state.
        /// </summary>
        public static void DeletePersons(IEnumerable<CollectionViewGroupWrapper> groups)
        {
            if (groups != null)
            {
                foreach (var group in groups)
                {
                    FaceItemViewModel singleFace = group.KeyItem;
                    if (!singleFace.IsEmptyFace)
                    {
                        FaceOperations.DeletePerson(singleFace.Person.PersonKey);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the people behind the selected faces to the group whose key arrives as the command
        /// parameter. It is enabled whenever any face is selected.
        /// </summary>
        public ICommand AddPersonToGroupCommand
        {
            get
            {
                var cmd = new GenericCommand
                {
                    CanExecuteCallback = e =>
                        !this.SelectedFaceItems.IsNullOrEmpty(),
                    ExecuteCallback = parameter =>
                    {
                        // A null parameter skips the add, but the analytics event below is still
                        // recorded. A non-null parameter must be a boxed long, because unboxing
                        // any other type, including int, throws.
                        if (parameter != null)
                        {
                            var groupKey = (long)parameter;
                            this.AddPersonsToGroup(groupKey);
                        }

                        GAnalyticsHelper.TrackEvent("Happend Screen", "General", "Manage Photo&Video",
                    "Manage photo&video in Group");
                    }
                };

                return cmd;
            }
        }

        /// <summary>
        /// Like AddPersonToGroupCommand, except that it is enabled by IsThereSelectedPerson. With
        /// no face selected in face detail view, it adds every person found in the detail
        /// collection.
        /// </summary>
        public ICommand AddToGroupCommand
        {
            get
            {
                var command = new GenericCommand
                {
                    CanExecuteCallback = e => this.IsThereSelectedPerson,
                    ExecuteCallback = parameter =>
                    {
                        if (parameter != null)
                        {
                            var groupKey = (long)parameter;

                            if (this.SelectedFaceItems.Any())
                            {
                                this.AddPersonsToGroup(groupKey);
                            }
                            else
                            {
                                if (this.IsFaceDetailView && this.DetailCollection != null)
                                {
                                    // Only positive PersonKey values are kept, so faces without a
                                    // person are left out. Distinct stops a person with many faces
                                    // from being added more than once: for example, keys 5, 5, 0,
                                    // 7 yield 5 and 7.
                                    var personKeys = this.DetailCollection.Where(item => item.PersonKey > 0)
                                        .Select(item => item.PersonKey).Distinct();

                                    this.AddPersonsToGroup(groupKey, personKeys);
                                }
                            }
                            // Unlike AddPersonToGroupCommand, the event is recorded only when a
                            // group key was passed.
                            GAnalyticsHelper.TrackEvent("Happend Screen", "General", "Manage Photo&Video",
                   "Manage photo&video in Group");
                        }
                    }
                };

                return command;

            }
        }

        /// <summary>
        /// Overrides the base command to decide, for each menu item, whether its taskbar popup may
        /// open. Any parameter that is not a MenuItem disables it.
        /// </summary>
        public override ICommand ShowTaskbarPopupWindowCommand
        {
            get
            {
                var cmd = new GenericCommand
                {
                    CanExecuteCallback =
                        param =>
                        {
                            var menuItem = param as MenuItem;
                            if (menuItem != null)
                            {
                                // The add-to-group menu needs at least one face group to exist.
                                // Outside the face detail view it also needs a named face
                                // selected. In the face detail view it needs at least one detail
                                // item that has a person name.
                                if (String.CompareOrdinal(menuItem.Name, "addToGroupMenuItem") == 0)
                                {
                                    if (this.CurrentFaceGroupCollection.IsNullOrEmpty())
                                        return false;

                                    if (!this.IsFaceDetailView)
                                        return this.IsThereNamedFaceSelected;

                                    return (!this.DetailCollection.IsNullOrEmpty() &&
                                            this.DetailCollection.Any(faceItem => !String.IsNullOrEmpty(faceItem.PersonName)));
                                }

                                // For every other menu item, the face detail view with nothing
                                // selected disables the popup.
                                if (this.IsFaceDetailView && this.SelectedFaceItems.IsNullOrEmpty() &&
                                    String.CompareOrdinal(menuItem.Name, "addToGroupMenuItem") != 0)
                                {
                                    return false;
                                }

                                // All remaining cases defer to the base class's own command.
                                // Calling it through base keeps this override from calling itself.
                                return base.ShowTaskbarPopupWindowCommand.CanExecute(param);
                            }

                            return false;
                        },
                    ExecuteCallback = param =>
                    {
                        // The cast yields null for a parameter that is not a MenuItem, and that
                        // null is passed to ShowTaskbarPopupWindow as is.
                        this.ShowTaskbarPopupWindow(param as MenuItem);
                    }
                };

                return cmd;
            }
        }

        /// <summary>
        /// Detaches the selected faces from their person through RemoveFaces.
        /// </summary>
        public ICommand RemoveFaceFromPersonCommand
        {
            get
            {
                var cmd = new GenericCommand
                {

                    CanExecuteCallback = e =>
                    {
                        // Enabled only in face or group detail view, when no selected face is an
                        // unnamed face and all selected faces share one person. For example, keys
                        // 3, 3, 3 allow it, while 3, 3, 8 do not. Every selected item must be a
                        // FaceItemViewModel, or the casts throw.
                        if (this.IsFaceDetailView || this.IsGroupDetailView)
                        {
                            if (!this.SelectedFaceItems.IsNullOrEmpty())
                            {
                                if (!this.SelectedFaceItems.Any(item => ((FaceItemViewModel)item).FaceKind == FaceState.UnnamedFace))
                                {
                                    return this.SelectedFaceItems.Select(item => ((FaceItemViewModel)item).PersonKey)
                                                .Distinct()
                                                .Count() == 1;
                                }
                            }
                        }

                        return false;
                    },

                    ExecuteCallback = e =>
                    {
                        // OfType filters the selection down to face items before RemoveFaces
                        // receives them.
                        RemoveFaces(this.SelectedFaceItems.OfType<FaceItemViewModel>());
                    }
                };

                return cmd;

            }
        }

        /// <summary>
        /// Names a selected empty face through the dialog, then refills the detail list from the
        /// stack of the matching person group.
        /// </summary>
        public ICommand MoveFaceToPersonCommand
        {
            get
            {
                var cmd = new GenericCommand
                {
                    CanExecuteCallback = po =>
                    {
                        // Enabled in face or group detail view when no selected face is an unnamed
                        // face and at least one is an empty face. The loop returns true at the
                        // first empty face it finds.
                        if (this.IsFaceDetailView || this.IsGroupDetailView)
                        {
                            if (!this.SelectedFaceItems.IsNullOrEmpty())
                            {
                                if (!this.SelectedFaceItems.Any(item => ((FaceItemViewModel)item).FaceKind == FaceState.UnnamedFace))
                                {
                                    foreach (FaceItemViewModel singleFace in this.SelectedFaceItems)
                                    {
                                        if (singleFace.FaceKind == FaceState.EmptyFace)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }

                        return false;
                    },

                    ExecuteCallback = pp =>
                    {
                        // Only the first selected face is confirmed under the new name.
                        FaceItemViewModel srcFaceItem = (FaceItemViewModel)this.SelectedFaceItems.FirstOrDefault();

                        RenamePersonDialog dialog = new RenamePersonDialog();
                        dialog.Owner = Application.Current.FindActiveWindow(); ;
                        dialog.ShowDialog();
                        if (dialog.Result == MessageBoxResult.OK)
                        {
                            string personName = dialog.PersonName;

                            // Confirms the face under the typed name. Matching groups are then
                            // found by the source face's person key.
                            FaceOperations.ConfirmFace(srcFaceItem.FaceKey, personName);

                            // The current category must be a FacesGroupCategory, or this cast
                            // throws.
                            FacesGroupCategory fgc = (FacesGroupCategory)this.CurrentViewCategory;
                            var groups = from faceGroup in fgc.FacesGroupCollection
                                         where faceGroup.FaceGroup.PersonKey == srcFaceItem.Person.PersonKey
                                         select faceGroup;

                            // Only when a matching group exists and is showing its detail view is
                            // the detail collection rebuilt, and the first match is used.
                            if (groups.Count() > 0)
                            {
                                FacesGroupViewModel group = groups.First();

                                if (group.IsDetailView)
                                {
                                    // Invoke waits until the refill has run on the dispatcher
                                    // thread. BeginLoadingData and EndLoadingData bracket the
                                    // refill, and the finally block ends loading even if an add
                                    // throws. Faces are added oldest FileDate first.
                                    this.Dispatcher.Invoke(delegate ()
                                    {
                                        // The group's first stack entry must be a StackItem, or
                                        // the cast throws.
                                        Elnolin.Plugins.FaceRecognition.ViewModels.StackItem stack = (Elnolin.Plugins.FaceRecognition.ViewModels.StackItem)group.StackCollection.GetItemAt(0);
                                        IUIMediaCollection detailCollection = this.DetailCollection;
                                        detailCollection.BeginLoadingData();
                                        try
                                        {
                                            detailCollection.Clear();
                                            foreach (FaceItemViewModel faceItem in stack.Collection.OfType<FaceItemViewModel>().OrderBy(item => item.FileDate))
                                            {
                                                detailCollection.Add(faceItem);
                                            }
                                        }
                                        finally
                                        {
                                            detailCollection.EndLoadingData(false);
                                        }
                                    });
                                }
                            }
                        }
                    }
                };

                return cmd;
            }
        }

        /// <summary>
        /// Makes the single selected face the key face of its person.
        /// </summary>
        public ICommand ChangePersonPhotoCommand
        {
            get
            {
                var cmd = new GenericCommand
                    {
                        CanExecuteCallback = e =>
                            {
                                // Needs exactly one selected item, and that face must be a
                                // confirmed known face, an unconfirmed known face or a confirmed
                                // unnamed face. When its FaceKey already equals the person's
                                // PersonKeyFace, the command stays disabled.
                                if (!this.SelectedFaceItems.IsNullOrEmpty() && this.SelectedFaceItems.Count() == 1)
                                {
                                    var singleFace = this.SelectedFaceItems.OfType<FaceItemViewModel>().First();
                                    if (singleFace.FaceKind != FaceState.KnownFaceConfirmed &&
                                        singleFace.FaceKind != FaceState.KnownFaceUnconfirmed &&
                                        singleFace.FaceKind != FaceState.UnnamedFaceConfirmed)
                                    {
                                        return false;
                                    }

                                    if (singleFace.PersonKeyFace != singleFace.FaceKey)
                                        return true;
                                }

                                return false;
                            },
                        ExecuteCallback = e =>
                            {
                                var singleFace = this.SelectedFaceItems.OfType<FaceItemViewModel>().FirstOrDefault();
                                if (singleFace != null)
                                {
                                    // The face kind is passed along with the person key and the
                                    // face key.
                                    FaceOperations.SetPersonKeyFace(
                                        singleFace.Person.PersonKey,
                                        singleFace.FaceKey,
                                        singleFace.FaceKind);
                                }
                            }
                    };

                return cmd;
            }
        }

        /// <summary>
        /// Confirms every unconfirmed known face in the face detail view under one person key.
        /// </summary>
        public ICommand ConfirmAllFaceCommand
        {
            get
            {
                var cmd = new GenericCommand
                {
                    CanExecuteCallback = e =>
                        {
                            return this.IsFaceDetailView && this.DetailCollection != null && this.DetailCollection.Any(item => item.FaceKind == FaceState.KnownFaceUnconfirmed);
                        },
                    ExecuteCallback = e =>
                        {
                            if (this.IsFaceDetailView && this.DetailCollection != null)
                            {
                                // The person key comes from the first unconfirmed face and is used
                                // for all of them. This query is lazy and is handed to
                                // ConfirmFaces as is, so it is evaluated again when ConfirmFaces
                                // enumerates it. ConfirmFaceCommand differs here because it builds
                                // a list first.
                                var unconfirmedFaceItems =
                                    this.DetailCollection.Where(item => item.FaceKind == FaceState.KnownFaceUnconfirmed);
                                
                                var faceItem = unconfirmedFaceItems.FirstOrDefault();
                                if (faceItem != null)
                                {
                                    this.ConfirmFaces(unconfirmedFaceItems, faceItem.PersonKey);
                                }
                            }
                        }
                };

                return cmd;
            }
        }

        /// <summary>
        /// Confirms only the selected faces that are unconfirmed known faces, under the person key
        /// of the first of them.
        /// </summary>
        public ICommand ConfirmFaceCommand
        {
            get
            {
                var cmd = new GenericCommand
                    {
                        CanExecuteCallback = e =>
                            !this.SelectedFaceItems.IsNullOrEmpty() &&
                            this.SelectedFaceItems.OfType<FaceItemViewModel>().Any(item => item.FaceKind == FaceState.KnownFaceUnconfirmed),
                        ExecuteCallback = e =>
                            {
                                // The command can be enabled in any view with such a face
                                // selected, but Execute acts only in the face detail view. ToList
                                // fixes the set before ConfirmFaces runs.
                                if (this.IsFaceDetailView)
                                {
                                    var unconfirmedFaceItems =
                                        this.SelectedFaceItems.OfType<FaceItemViewModel>().Where(
                                            item => item.FaceKind == FaceState.KnownFaceUnconfirmed).ToList();
                                    var faceItem = unconfirmedFaceItems.FirstOrDefault();
                                    if (faceItem != null)
                                    {
                                        this.ConfirmFaces(unconfirmedFaceItems, faceItem.PersonKey);
                                    }
                                }
                            }
                    };

                return cmd;
            }
        }

        /// <summary>
        /// Enabled only while automatic detection is switched off on the shared
        /// FaceRecognitionController instance. Executing switches detection back on and records the
        /// event.
        /// </summary>
        public ICommand EnableFaceDetectionCommand
        {
            get
            {
                var cmd = new GenericCommand
                       {
                           CanExecuteCallback =
                               e =>
                               FaceRecognitionController.Instance.IsDisableAutoDetection,
                           ExecuteCallback =
                               e =>
                               {
                                   FaceRecognitionController.Instance.IsDisableAutoDetection = false;
                                   GAnalyticsHelper.TrackEvent("Face View", "General", "Manage Photo",
                                       "Switch on Face Detection");
                               }
                       };

                return cmd;
            }
        }

        /// <summary>
        /// Always enabled. Shows DemoDialog modally, owned by the active window.
        /// </summary>
        public ICommand ShowInstructionCommand
        {
            get
            {
                var cmd = new GenericCommand
                          {
                              CanExecuteCallback = e => true,
                              ExecuteCallback = e =>
                                                {
                                                    Window window = new DemoDialog();
                                                    window.Owner = Application.Current.FindActiveWindow(); ;
                                                    window.ShowDialog();
                                                }
                          };

                return cmd;
            }
        }


        /// <summary>
        /// Returns MainView's slideshow command object unchanged, so its enablement and behaviour
        /// are MainView's.
        /// </summary>
        public ICommand CreateSlideshowCommand
        {
            get
            {
                return this.MainView.CreateSlideshowCommand;
            }
        }

        /// <summary>
        /// Looks up a factory exported under the contract name CreateSendToTargets and calls it
        /// with this view model as the selection provider. It returns null when the container has
        /// no such export.
        /// </summary>
        public IEnumerable SendToTargets
        {
            get
            {
                var wrapper = CompositionHelper.Default.Container.GetExportedValueOrDefault<Func<ISelectionProvider, IEnumerable>>("CreateSendToTargets");
                if (wrapper != null)
                {
                    return wrapper(this);
                }
                return null;
            }
        }

        /// <summary>
        /// Starts a quick slideshow from the current view, ordered around the selection.
        /// </summary>
        public ICommand QuickSlideshowCommand
        {
            get
            {
                var cmd = new GenericCommand
                              {
                                  CanExecuteCallback = e =>
                                                       {
                                                           // Disabled when the collection of the current view
                                                           // is empty. Otherwise it is enabled when nothing is
                                                           // selected, or when at least one selected file is
                                                           // online.
                                                           if (this.IsFaceStackView && this.StackCollection.IsNullOrEmpty())
                                                           {
                                                               return false;
                                                           }
                                                           if (this.IsFaceDetailView || this.IsGroupDetailView)
                                                           {
                                                               if (this.DetailCollection.IsNullOrEmpty())
                                                               {
                                                                   return false;
                                                               }
                                                           }
                                                           
                                                           return this.SelectedFaceItems.IsNullOrEmpty() ||
                                                                  this.SelectedFaceItems.Any(item => item.IsFileOffline == false);
                                                       },
                                  ExecuteCallback = parameter =>
                                      {
                                          // items stays null when no branch matches, and the
                                          // emptiness check below then ends the command.
                                          IEnumerable<FaceItemViewModel> items = null;

                                          // A group parameter in group detail view plays only the
                                          // confirmed known faces, in the view's current sort
                                          // order.
                                          if ((parameter is FacesGroupViewModel) &&
                                              this.IsGroupDetailView &&
                                              !this.DetailCollection.IsNullOrEmpty())
                                          {
                                              items = this.DetailCollectionView.OfType<FaceItemViewModel>().Where(
                                                  item => item.FaceKind == FaceState.KnownFaceConfirmed);
                                          }
                                          else if (this.IsFaceStackView && !this.StackCollection.IsNullOrEmpty())
                                          {
                                              // With at most one face selected in stack view,
                                              // confirmed known faces come first and confirmed
                                              // unnamed faces follow. When there are no confirmed
                                              // known faces, every stack face is used.
                                              if (this.SelectedFaceItems.IsNullOrEmpty() || this.SelectedFaceItems.Count() <= 1)
                                              {
                                                  IEnumerable<FaceItemViewModel> viewDatas = this.StackCollectionView.OfType<FaceItemViewModel>();
                                                  
                                                  items = viewDatas.Where(item => item.FaceKind == FaceState.KnownFaceConfirmed);

                                                  if (items.Any())
                                                  {
                                                      items =
                                                          items.Concat(
                                                              viewDatas.Where(
                                                                  item =>
                                                                  item.FaceKind == FaceState.UnnamedFace &&
                                                                  item.UnnamedFaceState ==
                                                                  UnnamedFaceState.Confirmed));
                                                  }
                                                  else
                                                  {
                                                      items = viewDatas;
                                                  }

                                                  var selectedItem =
                                                      this.SelectedFaceItems.FirstOrDefault() as FaceItemViewModel;
                                                  if (selectedItem != null)
                                                  {
                                                      // The selected face is moved to the front. For
                                                      // example, stack faces A (confirmed known), B
                                                      // (confirmed unnamed) and C (confirmed known), with
                                                      // C selected, give C, A, B.
                                                      items =
                                                          new List<FaceItemViewModel> { selectedItem }.Concat(
                                                              items.Where(item => !item.Equals(selectedItem)));
                                                  }
                                              }
                                              else
                                              {
                                                  // With several faces selected,
                                                  // FaceStackSelectedItems is played sorted by person
                                                  // name and then by file name.
                                                  items =
                                                      this.FaceStackSelectedItems.OrderBy(item => item.PersonName).
                                                          ThenBy(item => item.FileName);
                                              }
                                          }

                                          else if (this.IsFaceDetailView || this.IsGroupDetailView)
                                          {
                                              if (!this.DetailCollection.IsNullOrEmpty())
                                              {
                                                  if (this.SelectedFaceItems.IsNullOrEmpty() || this.SelectedFaceItems.Count() <= 1)
                                                  {
                                                      var selectedItem =
                                                      this.SelectedFaceItems.FirstOrDefault() as FaceItemViewModel;
                                                      if (selectedItem != null)
                                                      {
                                                          var faceItems = this.DetailCollectionView.OfType<FaceItemViewModel>();
                                                          // Rotates the detail list so it starts at the
                                                          // selected face and wraps around. For A, B, C, D
                                                          // with C selected, the order is C, D, A, B. If the
                                                          // selected face is absent, SkipWhile yields nothing
                                                          // and TakeWhile yields the whole list, so the order
                                                          // is unchanged.
                                                          items = faceItems.SkipWhile(item => !item.Equals(selectedItem))
                                                              .Concat(faceItems.
                                                                          TakeWhile(item => !item.Equals(selectedItem)));
                                                      }
                                                      else
                                                      {
                                                          items = this.DetailCollectionView.OfType<FaceItemViewModel>();
                                                      }
                                                  }
                                                  else
                                                  {
                                                      // Several selected faces are played in selection
                                                      // order rather than view order.
                                                      items = this.SelectedFaceItems.OfType<FaceItemViewModel>();
                                                  }
                                              }
                                          }

                                          if (!items.IsNullOrEmpty())
                                          {
                                              // Distinct with FaceItemComparer drops items that
                                              // the comparer treats as equal, keeping the first,
                                              // so the chosen front item keeps its place.
                                              var datas = items.Distinct(new FaceItemComparer()).ToList();
                                              if (datas.Count <= 0)
                                                  return;

                                              // Offline files are removed only here. If all of
                                              // them are offline the view is empty, and the
                                              // player's CanExecute decides what happens.
                                              var dataView =
                                                  CollectionViewSource.GetDefaultView(
                                                      datas.Where(item => !item.IsFileOffline));

                                              // The player is resolved from the composition
                                              // container rather than from this instance. A null
                                              // result is logged and ends the command.
                                              var iface =
                                                  CompositionHelper.Default.Container.GetExportedValue<IQuickSlideshowPlayer>();
                                              if (iface == null)
                                              {
                                                  Trace.TraceError("Can't get quick slideshow interface");
                                                  return;
                                              }

                                              ICommand slideshowCommand = iface.QuickSlideshowCommand;
                                              if (slideshowCommand != null)
                                              {
                                                  if (slideshowCommand.CanExecute(dataView))
                                                  {
                                                      slideshowCommand.Execute(dataView);
                                                  }
                                              }
                                          }
                                      }
                              };

                return cmd;
            }
        }

        /// <summary>
        /// Returns MainView's publish command unchanged.
        /// </summary>
        public ICommand PublishCommand
        {
            get
            {
                return this.MainView.PublishCommand;
            }
        }

        /// <summary>
        /// Returns MainView's upload command unchanged.
        /// </summary>
        public ICommand UploadCommand
        {
            get
            {
                return this.MainView.UploadCommand;
            }
        }

        /// <summary>
        /// Opens MainView's image editing with a null parameter. EditImageCommand is the same
        /// except that it passes ShowModificationDialog.
        /// </summary>
        public ICommand ViewImageCommand
        {
            get
            {
                var cmd = new GenericCommand
                              {
                                  CanExecuteCallback =
                                      parameter =>
                                      this.CanSwitchToImageEditView(parameter as FacesGroupViewModel),
                                  ExecuteCallback =
                                      parameter =>
                                          {
                                              // The MainView command's own CanExecute is checked
                                              // again at run time, so Execute can still do
                                              // nothing.
                                              var command = this.MainView.EditImageCommand;
                                              if (command.CanExecute(null))
                                              {
                                                  command.Execute(null);
                                              }
                                          }
                              };
                return cmd;
            }
        }

        public ICommand EditImageCommand
        {
            get
            {
                var cmd = new GenericCommand
                    {
                        CanExecuteCallback =
                            parameter =>
                            this.CanSwitchToImageEditView(parameter as FacesGroupViewModel),
                        ExecuteCallback = parameter =>
                        {
                            var command = this.MainView.EditImageCommand;
                            if (command.CanExecute(null))
                            {
                                // CanExecute is asked with null while Execute gets
                                // ShowModificationDialog, so enablement is judged without the
                                // mode.
                                command.Execute(ImageEditMode.ShowModificationDialog);
                            }
                        }
                    };
                return cmd;
            }
        }

        /// <summary>
        /// Routes by view. The stack view deletes persons through RemovePersonCommand, and the
        /// detail views delete items through DeleteItemCommand. CanExecute and Execute use the same
        /// routing, so the enabled state matches the action that runs.
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                var cmd = new GenericCommand
                          {
                              CanExecuteCallback =
                                  p =>
                                      {
                                          if (this.IsFaceStackView)
                                          {
                                              return this.RemovePersonCommand.CanExecute(null);
                                          }

                                          return (this.IsFaceDetailView || this.IsGroupDetailView) && this.DeleteItemCommand.CanExecute(null);
                                      },
                              ExecuteCallback =
                                  p =>
                                      {
                                          if (this.IsFaceStackView)
                                          {
                                              this.RemovePersonCommand.Execute(null);
                                          }
                                          else if (this.IsFaceDetailView || this.IsGroupDetailView)
                                          {
                                              this.DeleteItemCommand.Execute(null);
                                          }
                                      }
                          };
                return cmd;
            }
        }
        /// <summary>
        /// A group parameter in group detail view with detail items is enough on its own. Otherwise
        /// the current view needs both a selection and a non-empty collection, and any selection
        /// must contain at least one online file. In a view that is none of the three, an empty
        /// selection returns true.
        /// </summary>
        private bool CanSwitchToImageEditView(FacesGroupViewModel groupViewModel)
        {
            if (groupViewModel != null && this.IsGroupDetailView && !this.DetailCollection.IsNullOrEmpty())
            {
                return true;
            }

            if (this.IsFaceStackView)
            {
                if (this.SelectedFaceItems.IsNullOrEmpty() || this.StackCollection.IsNullOrEmpty())
                {
                    return false;
                }
            }

            if (this.IsFaceDetailView || this.IsGroupDetailView)
            {
                if (this.SelectedFaceItems.IsNullOrEmpty() || this.DetailCollection.IsNullOrEmpty())
                {
                    return false;
                }
            }

            if (!this.SelectedFaceItems.IsNullOrEmpty())
            {
                return this.SelectedFaceItems.Any(item => item.IsFileOffline == false);
            }

            return true;
        }
        /// <summary>
        /// Enabled when the first selected item is in the library and at least one selected file is
        /// online.
        /// </summary>
        public ICommand SendByMailCommand
        {
            get
            {
                var cmd = new GenericCommand
                {
                    CanExecuteCallback = (e) =>
                    {
                        return !this.SelectedFaceItems.IsNullOrEmpty() && this.SelectedFaceItems.First().IsInLibrary && this.SelectedFaceItems.Any(item => item.IsFileOffline == false);
                    },
                    ExecuteCallback = (e) =>
                    {
                        // The stack view mails FaceStackSelectedItems and the detail views mail
                        // the selected face items. Both are copied into a new list.
                        List<FaceItemViewModel> datas = null;
                        if (this.IsFaceStackView)
                        {
                            datas = new List<FaceItemViewModel>(this.FaceStackSelectedItems);
                        }
                        else if (this.IsFaceDetailView || this.IsGroupDetailView)
                        {
                            datas = this.SelectedFaceItems.OfType<FaceItemViewModel>().ToList();
                        }

                        var iface = CompositionHelper.Default.Container.GetExportedValue<IMailHelper>();
                        if (iface == null)
                        {
                            Trace.TraceError("Can't get mail helper interface");
                            return;
                        }

                        // Offline files are dropped, and the remaining faces are passed to the
                        // mail helper as media items.
                        var items = (from item in datas where item.IsFileOffline == false select item);
                        iface.SendMail(items.Cast<IUIMediaItem>());
                    }
                };
                return cmd;
            }
        }
    }
}
