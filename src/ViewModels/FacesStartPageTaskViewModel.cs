/*
 * Shows one person at a time from the local media library on a start page, cycling through unnamed
 * people first and through named people once none is left unnamed, and lets the user rename the
 * shown person. Library change events and the hide-offline setting lead into Refresh or
 * BeginUpdateQuery, which delay work with dispatcher timers, run the person query on a worker
 * thread inside the library's dispatcher, and hand the results back to this view model's
 * dispatcher. NextPerson, PreviousPerson and GotoPerson pick an index in
 * currentPersonInformationList, and ResetPerson schedules UpdatePersonTimer_Tick, which loads the
 * face entity off the UI thread and assigns CurrentPerson. The CurrentPerson setter binds to the
 * face item's thumbnail and copies it into FaceThumbnail. The display mode, person key and index
 * are saved to settings on deactivation and disposal and read back in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.Library;
using Nero.Library.Extensions;
using Nero.Library.Helper;
using Nero.MediaLibrary;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.Properties;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.Dialogs;
using Elnolin.Sdk.ViewModels;
using File = Nero.Framework.MediaLibrary.File;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>
    /// The face in start page ViewModel.
    /// </summary>
    [Export]
    [ExportViewModel(FacesStartPageTaskViewModel.ContractName)]
    public partial class FacesStartPageTaskViewModel : MainViewModelBase
    {
        /// <summary>
        /// The name of the contract.
        /// </summary>
        public const string ContractName = "FaceRecognitionPlugin.FacesStartPageTask";

        /// <summary>
        /// The Lazy CoreSettings
        /// </summary>
        private readonly Lazy<ICoreSettings> lazyCoreSettings =
            CompositionHelper.Default.Container.GetExport<ICoreSettings>();

        /// <summary>
        /// The Empty List<PersonInformation>
        /// </summary>
        private List<PersonInformation> emptyInformationList = new List<PersonInformation>();

        /// <summary>
        /// The CurrentPerson list (default is emptyInformationList, mean update person again)
        /// </summary>
        private List<PersonInformation> currentPersonInformationList;

        /// <summary>
        /// The unname person list (default is emptyInformationList, mean update person again)
        /// </summary>
        private List<PersonInformation> unnamedPersonInformationList;

        /// <summary>
        /// The named person list (default is emptyInformationList, mean update person again)
        /// </summary>
        private List<PersonInformation> namedPersonInformationList;

        /// <summary>
        /// The person name list
        /// </summary>
        private List<string> personNameList = new List<string>();

        /// <summary>
        /// The all removed file keys
        /// </summary>
        private HashSet<long> allRemovedFileKeys;

        /// <summary>
        /// is hide offline files?
        /// </summary>
        private bool hideOfflineFiles;

        /// <summary>
        /// if isDisplayUnnamePerson is true, mean display unname person,
        /// else display named person
        /// </summary>
        private bool isDisplayUnnamePerson = true;

        /// <summary>
        /// the person information waiting to be displayed
        /// </summary>
        private PersonInformation updatingPersonInformation;

        /// <summary>
        /// the current displaying person key
        /// </summary>
        private long displayPersonKey = -1;

        /// <summary>
        /// the current displaying person index
        /// </summary>
        private int displayPersonIndex = -1;

        /// <summary>
        /// The person update delay
        /// </summary>
        private TimeSpan lazyUpdatePersonSkip = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// The database query delay
        /// </summary>
        private TimeSpan lazyUpdateCollectionSkip = TimeSpan.FromSeconds(2);

        /// <summary>
        /// The dummy image delay
        /// </summary>
        private TimeSpan lazyDummySkip = TimeSpan.FromSeconds(1);

        /// <summary>
        /// The PropertyBinding of FaceThumbnail
        /// </summary>
        private PropertyBinding<ImageSource> bindingFaceThumbnail;

        /// <summary>
        /// The person update delay timer
        /// </summary>
        private DispatcherTimer lazyUpdatePersonTimer;

        /// <summary>
        /// The database query delay timer
        /// </summary>
        private DispatcherTimer lazyUpdateCollectionTimer;

        /// <summary>
        /// The lazy dummy timer
        /// </summary>
        private DispatcherTimer lazyDummyTimer;

        /// <summary>
        /// The dependency property for face thumbnail
        /// </summary>
        public static readonly DependencyProperty FaceThumbnailProperty = DependencyProperty.Register("FaceThumbnail",
            typeof(ImageSource), typeof(FacesStartPageTaskViewModel));

        /// <summary>
        /// The last query time
        /// </summary>
        private DateTime lastQueryTime = DateTime.MinValue;

        /// <summary>
        /// The current person
        /// </summary>
        private FaceItemViewModel currentPerson;

        /// <summary>
        /// The percent of named person 
        /// </summary>
        private double namedPersonPercent;

        /// <summary>
        /// The dummy image
        /// </summary>
        private ImageSource dummy;

        /// <summary>
        /// Determines whether the person name is edited
        /// </summary>
        private bool isPersonNameEdited;

        /// <summary>
        /// The real display person name
        /// </summary>
        private string displayPersonName;

        /// <summary>
        /// if value of IsEditingPersonName is true, mean user is editing person name
        /// </summary>
        private bool isEditingPersonName;

        /// <summary>
        /// The query is force by timer
        /// </summary>
        private bool isForceUpdate = true;

        /// <summary>
        /// The query is running
        /// </summary>
        private long queryRunning;

        /// <summary>
        /// Initializes a new instance of the <see cref="FacesStartPageTaskViewModel"/> class.
        /// </summary>
        public FacesStartPageTaskViewModel()
        {
            // The shared empty list marks "nothing loaded": the navigation methods and
            // OnPersonRename compare against it by reference, not by count, so it must never have
            // entries added to it.
            currentPersonInformationList = emptyInformationList;
            // Caching the current value lets CoreSettingsValue_PropertyChanged ignore
            // notifications that do not actually change it.
            hideOfflineFiles = lazyCoreSettings.Value.HideOfflineFiles;
            lazyCoreSettings.Value.PropertyChanged += CoreSettingsValue_PropertyChanged;
            // Restores the mode, key and index saved by OnDeactivated or Dispose. On the first
            // activation isForceUpdate is true, so BeginUpdateQuery(true) advances from the
            // restored index instead of going back to the restored key: with index 2 in a list of
            // five, index 3 is shown.
            isDisplayUnnamePerson = Settings.Default.StartPage_IsDisplayUnnamePerson;
            displayPersonKey = Settings.Default.StartPage_CurrentPersonKey;
            displayPersonIndex = Settings.Default.StartPage_CurrentPersonIndex;
            // These three subscriptions and the settings subscription above are removed again in
            // Dispose.
            MediaLibraries.LocalLibrary.PersonChanged += LibraryAdapter_PersonChanged;
            MediaLibraries.LocalLibrary.FaceChanged += LibraryAdapter_FaceChanged;
            MediaLibraries.LocalLibrary.FilesChanged += LibraryAdapter_FilesChanged;
        }

        /// <summary>
        /// Raises the <see cref="AppStore.SerialNumberActivated"/> event.
        /// </summary>
        /// <param name="e">
        /// An <see cref="ActivationEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnAppStoreSerialNumberActivated(ActivationEventArgs e)
        {
            base.OnAppStoreSerialNumberActivated(e);
        }

        /// <summary>
        /// Raises the <see cref="AppStore.SerialNumberInactivated"/> event.
        /// </summary>
        /// <param name="e">
        /// An <see cref="ActivationEventArgs"/> that contains the event data.
        /// </param>
        protected override void OnAppStoreSerialNumberInactivated(ActivationEventArgs e)
        {
            base.OnAppStoreSerialNumberInactivated(e);
        }

        /// <summary>
        /// Called when loading of the plugins is completed.
        /// </summary>
        protected override void OnPluginsLoadingCompleted()
        {
            base.OnPluginsLoadingCompleted();
        }

        /// <summary>
        /// core settings value property changed
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">the event param</param>
        private void CoreSettingsValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a real change of HideOfflineFiles triggers a query. It passes false so that,
            // when the shown person is still in the result, GotoPerson keeps that person on
            // screen.
            if (e.PropertyName == @"HideOfflineFiles" && hideOfflineFiles != lazyCoreSettings.Value.HideOfflineFiles)
            {
                hideOfflineFiles = lazyCoreSettings.Value.HideOfflineFiles;
                BeginUpdateQuery(false);
            }
        }

        /// <summary>
        /// Library files changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event params</param>
        private void LibraryAdapter_FilesChanged(object sender, MediaLibraryFilesChangedEventArgs e)
        {
            // Both filters keep image files whose StateInternal changed and whose removed state
            // flipped. The first list holds keys whose Removed bit is now clear, meaning files
            // that are back in the library. The second list holds keys whose Removed bit is now
            // set.
            string mediaKindString = MediaKind.Image.ToString();
            List<long> allAddedFileKeys = e.Modified.Where(file => string.Compare(file.MediaKindString, mediaKindString, StringComparison.CurrentCultureIgnoreCase) == 0 && file.ChangedProperties != null && file.ChangedProperties.Contains("StateInternal") && file.IsRemovedChanged)
                .Where(file => (file.StateInternal & (int)FileState.Removed) == 0)
                .Select(item => item.PKFile).Distinct().ToList();
            List<long> modifiedAddedFileKeys = e.Modified.Where(file => string.Compare(file.MediaKindString, mediaKindString, StringComparison.CurrentCultureIgnoreCase) == 0 && file.ChangedProperties != null && file.ChangedProperties.Contains("StateInternal") && file.IsRemovedChanged)
                .Where(file => (file.StateInternal & (int)FileState.Removed) != 0)
                .Select(item => item.PKFile).Distinct().ToList();
            // Keys that were tracked as removed and have just come back are dropped from the set.
            // For example, if key 42 is in the set and the event reports 42 without the Removed
            // bit, removedFileKeys becomes [42] and the set loses 42. The first read of
            // AllRemovedFileKeys blocks while the set is built on the library thread.
            List<long> removedFileKeys = allAddedFileKeys.Where(key => AllRemovedFileKeys.Contains(key)).ToList();
            foreach (long removed in removedFileKeys)
            {
                AllRemovedFileKeys.Remove(removed);
            }

            // Newly removed keys that are already tracked are skipped, so a repeated event for the
            // same file leaves both lists empty and causes no refresh.
            List<long> addedFileKeys = modifiedAddedFileKeys.Where(key => !AllRemovedFileKeys.Contains(key)).ToList();
            foreach (long added in addedFileKeys)
            {
                AllRemovedFileKeys.Add(added);
            }

            if (removedFileKeys.Any() || addedFileKeys.Any())
            {
                // Refresh only when some files are removed from or added to library.
                Refresh();
            }
        }

        /// <summary>
        /// Library face changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event params</param>
        private void LibraryAdapter_FaceChanged(object sender, FaceChangedEventArgs e)
        {
            // Any face change goes through Refresh, which drops events caused by this view model's
            // own query and delays the rest.
            Refresh();
        }

        /// <summary>
        /// Library person changed
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event params</param>
        private void LibraryAdapter_PersonChanged(object sender, PersonChangedEventArgs e)
        {
            // Person changes are handled the same way as face changes.
            Refresh();
        }

        /// <summary>
        /// Refresh when my collection changed.
        /// </summary>
        private void Refresh()
        {
            // lastQueryTime is written by BeginUpdateQuery on the library thread when a query
            // starts. An event whose current time is not later than that value returns here before
            // any dispatcher work is queued.
            if (DateTime.Now <= lastQueryTime)
            {
                // this change is called by self's query, ignored
                return;
            }

            // The timer below is created with Dispatcher.CurrentDispatcher, so creating it inside
            // this BeginInvoke ties it to the view model's dispatcher, the same one that reads
            // IsActive and the timer fields.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // While the page is inactive no query runs. The flag makes OnActivated run a full
                // query instead.
                if (!IsActive)
                {
                    isForceUpdate = true;
                    return;
                }

                // The timer is reused while it exists, so several changes inside the two-second
                // window lead to one query in UpdateCollection_Tick, which stops and discards the
                // timer.
                if (lazyUpdateCollectionTimer == null)
                {
                    lazyUpdateCollectionTimer = new DispatcherTimer(lazyUpdateCollectionSkip, DispatcherPriority.Background, UpdateCollection_Tick, Dispatcher.CurrentDispatcher);
                }

                lazyUpdateCollectionTimer.Start();
            }));
        }

        /// <summary>
        /// Gets the ContentType of the object.
        /// </summary>
        protected override string ContentType
        {
            get { return @"ContentType.ImageVideo"; }
        }

        /// <inheritdoc />
        public override bool IsBrowsingView
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the library adapter the ViewModel is bound to.
        /// </summary>
        protected override LibraryAdapter LibraryAdapter
        {
            // Returns the same library whose events the constructor subscribes to, so queries and
            // change notifications refer to the same data.
            get { return MediaLibraries.LocalLibrary; }
        }

        /// <summary>
        /// Gets or sets TaskTitle to display on the taskHUB task block.
        /// </summary>
        public override string Title
        {
            get { return null; }
        }

        /// <summary>
        /// Called when the view model is activated.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();

            // A pending forced update discards any queued person and queries again. Passing true
            // makes the display step forward rather than return to the remembered key.
            if (isForceUpdate)
            {
                updatingPersonInformation = null;
                isForceUpdate = false;
                BeginUpdateQuery(true);
            }
            else if (updatingPersonInformation != null)
            {
                // A person was chosen while the page was inactive, and OnDeactivated stopped its
                // timer, so a new timer is created to show that person after the usual delay.
                lazyUpdatePersonTimer = new DispatcherTimer(lazyUpdatePersonSkip, DispatcherPriority.Background, UpdatePersonTimer_Tick, Dispatcher.CurrentDispatcher);
                lazyUpdatePersonTimer.Start();
            }
            else if (!IsLoading)
            {
                // With nothing pending, each activation moves to the next person. This is skipped
                // while a query is running, because that query picks a person when it completes.
                NextPerson();
            }
        }

        /// <summary>
        /// Called when the view model is deactivated.
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            // Stopping a pending collection timer drops the query it would have run, so
            // isForceUpdate makes the next activation run it.
            if (lazyUpdateCollectionTimer != null)
            {
                isForceUpdate = true;
                lazyUpdateCollectionTimer.Stop();
                lazyUpdateCollectionTimer = null;
            }

            if (lazyUpdatePersonTimer != null)
            {
                lazyUpdatePersonTimer.Stop();
                lazyUpdatePersonTimer = null;
            }

            // Settings are written and saved only when one of the three values differs from what
            // is stored, which avoids a save on every deactivation.
            if (Settings.Default.StartPage_IsDisplayUnnamePerson != isDisplayUnnamePerson ||
                Settings.Default.StartPage_CurrentPersonKey != displayPersonKey ||
                Settings.Default.StartPage_CurrentPersonIndex != displayPersonIndex)
            {
                Settings.Default.StartPage_IsDisplayUnnamePerson = isDisplayUnnamePerson;
                Settings.Default.StartPage_CurrentPersonKey = displayPersonKey;
                Settings.Default.StartPage_CurrentPersonIndex = displayPersonIndex;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Releases the resources in the view model.
        /// </summary>
        /// <param name="disposing">Indicates whether disposing or finalizing.</param>
        protected override void Dispose(bool disposing)
        {
            // Stops every timer, removes the library and settings handlers so those sources stop
            // calling into this instance, releases the current face item and its thumbnail
            // binding, and saves the display state in the same way as OnDeactivated.
            base.Dispose(disposing);
            if (disposing)
            {
                if (lazyDummyTimer != null)
                {
                    lazyDummyTimer.Stop();
                    lazyDummyTimer = null;
                }

                if (lazyUpdatePersonTimer != null)
                {
                    lazyUpdatePersonTimer.Stop();
                    lazyUpdatePersonTimer = null;
                }

                if (lazyUpdateCollectionTimer != null)
                {
                    lazyUpdateCollectionTimer.Stop();
                    lazyUpdateCollectionTimer = null;
                }

                MediaLibraries.LocalLibrary.PersonChanged -= LibraryAdapter_PersonChanged;
                MediaLibraries.LocalLibrary.FaceChanged -= LibraryAdapter_FaceChanged;
                MediaLibraries.LocalLibrary.FilesChanged -= LibraryAdapter_FilesChanged;
                lazyCoreSettings.Value.PropertyChanged -= CoreSettingsValue_PropertyChanged;
                if (currentPerson != null)
                {
                    // Pairs with the RenderingStarted call made when the item was assigned in the
                    // CurrentPerson setter.
                    currentPerson.RenderingStopped(null);
                    currentPerson = null;
                }

                if (bindingFaceThumbnail != null)
                {
                    bindingFaceThumbnail.ValueChanged -= bindingFaceThumbnail_ValueChanged;
                    bindingFaceThumbnail.Dispose();
                    bindingFaceThumbnail = null;
                }

                if (Settings.Default.StartPage_IsDisplayUnnamePerson != isDisplayUnnamePerson ||
                    Settings.Default.StartPage_CurrentPersonKey != displayPersonKey ||
                    Settings.Default.StartPage_CurrentPersonIndex != displayPersonIndex)
                {
                    Settings.Default.StartPage_IsDisplayUnnamePerson = isDisplayUnnamePerson;
                    Settings.Default.StartPage_CurrentPersonKey = displayPersonKey;
                    Settings.Default.StartPage_CurrentPersonIndex = displayPersonIndex;
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Gets or sets the face thumbnail.
        /// </summary>
        public ImageSource FaceThumbnail
        {
            get
            {
                // The value lives in a dependency property, so it is read and written on this
                // object's dispatcher thread. Every setter call here is made from a dispatcher
                // callback or a timer.
                return (ImageSource)GetValue(FaceThumbnailProperty);
            }

            protected set
            {
                SetValue(FaceThumbnailProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the current person view model.
        /// </summary>
        public FaceItemViewModel CurrentPerson
        {
            get
            {
                return currentPerson;
            }

            private set
            {
                // isPersonNameEdited is cleared first. Otherwise the DisplayPersonName assignment
                // below would be treated as a user edit and would rename the newly shown person.
                if (value != currentPerson)
                {
                    isPersonNameEdited = false;
                    if (currentPerson != null)
                    {
                        currentPerson.RenderingStopped(null);
                    }

                    currentPerson = value;
                    // The old binding is removed before a new one is attached, so thumbnail
                    // updates from the previous item no longer reach FaceThumbnail.
                    if (bindingFaceThumbnail != null)
                    {
                        bindingFaceThumbnail.ValueChanged -= bindingFaceThumbnail_ValueChanged;
                        bindingFaceThumbnail.Dispose();
                        bindingFaceThumbnail = null;
                    }

                    if (value != null)
                    {
                        value.RenderingStarted(null);
                        DisplayPersonName = value.PersonName;
                        // For a real face the thumbnail may arrive later, and the binding passes
                        // each new value along. The default placeholder is skipped, so the
                        // previous image stays visible until the real one is ready. An empty face
                        // has its thumbnail copied once.
                        if (!value.IsEmptyFace)
                        {
                            bindingFaceThumbnail = new PropertyBinding<ImageSource>(value, System.Windows.Data.BindingMode.OneWay, "FaceThumbnail");
                            bindingFaceThumbnail.ValueChanged += bindingFaceThumbnail_ValueChanged;
                            if (FaceItemViewModel.DefaultFaceThumbnail != bindingFaceThumbnail.Value)
                            {
                                FaceThumbnail = bindingFaceThumbnail.Value;
                            }
                        }
                        else
                        {
                            FaceThumbnail = value.FaceThumbnail;
                        }
                    }
                    else
                    {
                        // Clearing the person clears the name but leaves FaceThumbnail unchanged.
                        // In the empty state the dummy timer replaces the image after its delay.
                        DisplayPersonName = string.Empty;
                    }

                    ReportPropertyChanged("CurrentPerson");
                }
            }
        }

        /// <summary>
        /// the FaceThumbnail changed event
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event param</param>
        private void bindingFaceThumbnail_ValueChanged(object sender, PropertyChangedEventArgs<ImageSource> e)
        {
            // Applies the same placeholder filter as the CurrentPerson setter, so late thumbnail
            // loads replace the image only with a real thumbnail.
            if (FaceItemViewModel.DefaultFaceThumbnail != bindingFaceThumbnail.Value)
            {
                FaceThumbnail = bindingFaceThumbnail.Value;
            }
        }

        /// <summary>
        /// Gets or sets the NamedPersonPercent
        /// </summary>
        public double NamedPersonPercent
        {
            get
            {
                return namedPersonPercent;
            }

            private set
            {
                // IsAllPersonNamed is raised on every assignment, even when the percent did not
                // change.
                if (namedPersonPercent != value)
                {
                    namedPersonPercent = value;
                    ReportPropertyChanged("NamedPersonPercent");
                }

                ReportPropertyChanged("IsAllPersonNamed");
            }
        }

        /// <summary>
        /// Gets whether IsAllPersonNamed is true or false
        /// </summary>
        public bool IsAllPersonNamed
        {
            // Exact comparison works because BeginUpdateQuery divides two equal integer counts in
            // that case: for example, 4 named out of 4 gives exactly 1.0.
            get { return namedPersonPercent == 1; }
        }

        /// <summary>
        /// Gets the Dummy image
        /// </summary>
        public ImageSource Dummy
        {
            // The image is created on first read and cached for later reads.
            get { return dummy ?? (dummy = ImageProvider.CreateImageSource(new Uri(@"pack://application:,,,/FaceRecognition;Component/Resources/Images/no_persons.png"), false)); }
        }

        /// <summary>
        /// Gets the removed file keys
        /// </summary>
        private HashSet<long> AllRemovedFileKeys
        {
            get
            {
                // The null check is repeated inside the library invocation because the set is
                // assigned there. The caller blocks until that operation completes or the
                // application starts closing. During shutdown an empty set is assigned, so callers
                // get a usable set.
                if (allRemovedFileKeys == null)
                {
                    SimpleTaskThreadPool.WaitDispatchOperationOrAppClosing(LibraryAdapter.BeginInvoke(mediaLibrary =>
                    {
                        if (allRemovedFileKeys == null)
                        {
                            allRemovedFileKeys = new HashSet<long>(mediaLibrary.Entities.File.Where(item => (item.StateInternal & (int)FileState.Removed) != 0).Select(item => item.PKFile));
                        }
                    }));
                    if (SimpleTaskThreadPool.IsApplicationClosing)
                    {
                        allRemovedFileKeys = new HashSet<long>();
                    }
                }

                return allRemovedFileKeys;
            }
        }

        /// <summary>
        /// Gets the previous person command presentation model.
        /// </summary>
        public ICommand PreviousPersonCommand
        {
            get
            {
                // A new command is built on each read. Both directions need a shown person and at
                // least two entries, because a single entry would only show itself again.
                return new GenericCommand
                {
                    CanExecuteCallback = e => CurrentPerson != null && currentPersonInformationList.Count() > 1,
                    ExecuteCallback = e =>
                    {
                        PreviousPerson();
                    }
                };
            }
        }

        /// <summary>
        /// Gets the next person command presentation model.
        /// </summary>
        public ICommand NextPersonCommand
        {
            get
            {
                return new GenericCommand
                {
                    CanExecuteCallback = e => CurrentPerson != null && currentPersonInformationList.Count() > 1,
                    ExecuteCallback = e =>
                    {
                        NextPerson();
                    }
                };
            }
        }

        /// <summary>
        /// Gets or sets the real display person name
        /// post the properyt changed notification.
        /// </summary>
        public string DisplayPersonName
        {
            get { return displayPersonName; }

            set
            {
                // When IsEditingPersonName has set the edit flag, the next distinct value counts
                // as a user rename. The flag is cleared, and a blank or whitespace name is
                // discarded without storing or notifying. Otherwise the name is stored and
                // OnPersonRename persists it. Without the flag, the value is only stored and
                // announced.
                if (displayPersonName != value)
                {
                    if (isPersonNameEdited)
                    {
                        isPersonNameEdited = false;
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            displayPersonName = value;
                            ReportPropertyChanged("DisplayPersonName");
                            OnPersonRename(displayPersonName);
                        }
                    }
                    else
                    {
                        displayPersonName = value;
                        ReportPropertyChanged("DisplayPersonName");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the person edited flag
        /// </summary>
        public bool IsEditingPersonName
        {
            get { return isEditingPersonName; }

            set
            {
                // Setting this back to false leaves isPersonNameEdited set. The flag stays until
                // DisplayPersonName uses it or CurrentPerson changes.
                if (value != isEditingPersonName)
                {
                    isEditingPersonName = value;
                    if (value)
                    {
                        isPersonNameEdited = true;
                    }
                }
            }
        }

        /// <summary>
        /// The query start
        /// </summary>
        private void QueryStarted()
        {
            // The counter keeps IsLoading true while queries overlap. With two queries, the first
            // increment sets IsLoading and the second does nothing. The decrements then go to 1
            // and then to 0, and only the last one clears IsLoading.
            if (Interlocked.Increment(ref queryRunning) == 1)
            {
                IsLoading = true;
            }
        }

        /// <summary>
        /// The query finished
        /// </summary>
        private void QueryFinished()
        {
            if (Interlocked.Decrement(ref queryRunning) == 0)
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// The previous person
        /// </summary>
        private void PreviousPerson()
        {
            // This is a reference check against the shared empty list. Nothing is loaded, so the
            // display is cleared.
            if (currentPersonInformationList == emptyInformationList)
            {
                CurrentPerson = null;
                return;
            }

            if (displayPersonIndex < 0)
            {
                // do not switch previous person on loading page
                return;
            }

            // Navigation wraps backwards. In a list of three, index 0 goes to 2, and an index left
            // beyond the end after the list shrank also goes to the last entry.
            if (displayPersonIndex == 0 || displayPersonIndex >= currentPersonInformationList.Count())
            {
                displayPersonIndex = currentPersonInformationList.Count() - 1;
            }
            else
            {
                displayPersonIndex--;
            }

            ResetPerson(currentPersonInformationList[displayPersonIndex]);
        }

        /// <summary>
        /// switch to the next person
        /// </summary>
        private void NextPerson(bool immediately = false)
        {
            if (currentPersonInformationList == emptyInformationList)
            {
                CurrentPerson = null;
                return;
            }

            // Forward navigation. An unset or out-of-range index starts at 0, otherwise the index
            // advances with wrap-around: with three entries, 0 goes to 1, 1 goes to 2, and 2 goes
            // to 0.
            if (displayPersonIndex < 0 || displayPersonIndex >= currentPersonInformationList.Count())
            {
                displayPersonIndex = 0;
            }
            else if (displayPersonIndex < currentPersonInformationList.Count() - 1)
            {
                displayPersonIndex++;
            }
            else if (displayPersonIndex == currentPersonInformationList.Count() - 1)
            {
                displayPersonIndex = 0;
            }

            // When immediately is true the 100 ms person timer is skipped and the face is loaded
            // at once.
            ResetPerson(currentPersonInformationList[displayPersonIndex], immediately);
        }

        /// <summary>
        /// switch to the person with the given key
        /// </summary>
        private void GotoPerson(long personKey)
        {
            // Looks up the remembered key in the new list. If that person is gone, NextPerson
            // advances from the stored index, which was kept from the previous list.
            int personIndex = currentPersonInformationList.FindIndex(person => person.PersonKey == personKey);
            if (personIndex >= 0)
            {
                displayPersonIndex = personIndex;
                ResetPerson(currentPersonInformationList[personIndex]);
            }
            else
            {
                NextPerson();
            }
        }

        /// <summary>
        /// reset person information
        /// </summary>
        private void ResetPerson(PersonInformation newValue, bool immediately = false)
        {
            // A selection with the same key as the one already pending is ignored.
            // displayPersonKey is updated at once, so the choice is saved even if the page is
            // deactivated before the person is shown.
            if (updatingPersonInformation == null || updatingPersonInformation.PersonKey != newValue.PersonKey)
            {
                updatingPersonInformation = newValue;
                displayPersonKey = newValue.PersonKey;
                if (immediately)
                {
                    // The tick handler is called directly so that the display updates without
                    // waiting for the person timer.
                    UpdatePersonTimer_Tick(Dispatcher.CurrentDispatcher, EventArgs.Empty);
                }
                else
                {
                    if (lazyUpdatePersonTimer == null)
                    {
                        lazyUpdatePersonTimer = new DispatcherTimer(lazyUpdatePersonSkip, DispatcherPriority.Background, UpdatePersonTimer_Tick, Dispatcher.CurrentDispatcher);
                    }

                    // The tick reads updatingPersonInformation only when it fires, so fast
                    // clicking within the delay shows only the last selection.
                    lazyUpdatePersonTimer.Restart();
                }
            }
        }

        /// <summary>
        /// The update person
        /// </summary>
        private void UpdatePersonTimer_Tick(object sender, EventArgs e)
        {
            // The timer works as a one-shot: it is stopped and released on the first tick, which
            // also covers the direct call made by ResetPerson.
            if (lazyUpdatePersonTimer != null)
            {
                lazyUpdatePersonTimer.Stop();
                lazyUpdatePersonTimer = null;
            }

            PersonInformation personInformation = updatingPersonInformation;
            if (personInformation != null)
            {
                updatingPersonInformation = null;
                // The face is reloaded only if nothing is shown, the key or key face changed, or
                // the name changed while the user is not editing it. This keeps a refresh from
                // overwriting a name being typed.
                if (currentPerson == null || personInformation.PersonKey != currentPerson.PersonKey ||
                    personInformation.KeyFace != currentPerson.PersonKeyFace ||
                    (personInformation.PersonName != currentPerson.PersonName && !IsEditingPersonName))
                {
                    // The entity lookup runs on a worker thread inside the library dispatcher. The
                    // result is posted back because CurrentPerson writes a dependency property. If
                    // the face is not found, null is posted and the display is cleared.
                    CustomThreadPool.QueueUserWorkItem(() =>
                    {
                        LibraryAdapter.Invoke(mediaLibrary =>
                        {
                            FaceItemViewModel faceItem = null;
                            var face = Face.GetFace(mediaLibrary.Entities, personInformation.KeyFace);
                            if (face != null)
                            {
                                // Confirmed faces get a matching score of 1; other faces keep
                                // their stored score.
                                faceItem = new FaceItemViewModel
                                {
                                    FaceKey = face.PKFace,
                                    FaceGuid = face.Guid,
                                    FaceLocation = face.Location,
                                    MatchedFaceKey = face.FKMatchingFace,
                                    MatchingScore = face.StateInternal == (int)FaceState.Confirmed ? 1 : face.MatchingScore,
                                    FaceKindAsNumber = face.StateInternal,
                                    PersonKey = face.FKPerson,
                                    PersonName = personInformation.PersonName,
                                    PersonKeyFace = personInformation.KeyFace
                                };
                            }

                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                CurrentPerson = faceItem;
                            }));
                        }, DispatcherPriority.Normal);
                    });
                }
            }
        }

        /// <summary>
        /// The update collection
        /// </summary>
        private void UpdateCollection_Tick(object sender, EventArgs e)
        {
            // Stops and releases the timer, then queries with isSkipToNext false, so the person on
            // screen stays there when the result still contains that person.
            if (lazyUpdateCollectionTimer != null)
            {
                lazyUpdateCollectionTimer.Stop();
                lazyUpdateCollectionTimer = null;
            }

            BeginUpdateQuery(false);
        }

        /// <summary>
        /// The dummy time for the empty state
        /// </summary>
        private void Dummy_Tick(object sender, EventArgs e)
        {
            // The dummy image appears only after its one-second delay in the empty state. A query
            // that finds people stops this timer first.
            if (lazyDummyTimer != null)
            {
                lazyDummyTimer.Stop();
                lazyDummyTimer = null;
            }

            FaceThumbnail = Dummy;
        }

        /// <summary>
        /// return when old person rename to the new value
        /// </summary>
        /// <param name="newName">the new person name</param>
        private void OnPersonRename(string newName)
        {
            // Renames only when there is a current person and the new name differs from its
            // current name.
            if (currentPerson != null)
            {
                if (newName != currentPerson.PersonName)
                {
                    // A person who already has a name may not take another person's name. The
                    // message is shown and the old name is put back through BeginInvoke, which
                    // runs after the current setter returns. Because the edit flag is already
                    // cleared, putting the name back does not start another rename.
                    if (!string.IsNullOrEmpty(currentPerson.PersonName))
                    {
                        if (personNameList.Any(name => name == newName))
                        {
                            UXMessageBox.Show(Strings.IDS_PLUGIN_FACES_CREATEPERSON_EXIST);
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                DisplayPersonName = currentPerson.PersonName;
                            }));
                            return;
                        }
                        else
                        {
                            // The old name is replaced in the cached name list, so a later rename
                            // compares against the current names.
                            personNameList.Remove(currentPerson.PersonName);
                            personNameList.Add(newName);
                        }
                    }
                    else if (!personNameList.Any(name => name == newName))
                    {
                        personNameList.Add(newName);
                    }

                    // The view model is updated first, then FaceOperations.RenamePerson stores the
                    // new name for the person's key.
                    currentPerson.PersonName = newName;
                    FaceOperations.RenamePerson(currentPerson.PersonKey, newName);
                    // In unnamed mode the renamed person leaves the unnamed list. If a named entry
                    // with the same name exists, the face counts are added together into it,
                    // otherwise the entry itself moves to the named list.
                    if (isDisplayUnnamePerson)
                    {
                        PersonInformation oldPerson = currentPersonInformationList
                            .FirstOrDefault(person => person.PersonKey == currentPerson.PersonKey);
                        if (oldPerson != null)
                        {
                            currentPersonInformationList.Remove(oldPerson);
                            // Worked example: unnamed list [A,B,C] with index 1 (B) renamed
                            // becomes [A,C] with index 0, and NextPerson(true) then shows index 1,
                            // which is C.
                            displayPersonIndex--; // the next person has moved into the removed one's place
                            // A fresh list replaces the shared empty list before entries are
                            // added, so the reference checks elsewhere still hold.
                            if (namedPersonInformationList == emptyInformationList)
                            {
                                namedPersonInformationList = new List<PersonInformation>();
                            }

                            PersonInformation newPerson =
                                namedPersonInformationList.FirstOrDefault(item => item.PersonName == newName);
                            if (newPerson != null)
                            {
                                newPerson.FaceCount += oldPerson.FaceCount;
                            }
                            else
                            {
                                namedPersonInformationList.Add(oldPerson);
                            }

                            // If the last unnamed person was renamed, the view switches to named
                            // mode. The named list is sorted like the query: face count
                            // descending, then key ascending. For counts 5, 3, 3 with keys 9, 2, 7
                            // the order is 9, 2, 7. Key and index are reset so NextPerson starts
                            // at entry 0.
                            if (currentPersonInformationList.Count() == 0)
                            {
                                namedPersonInformationList.Sort((left, right) =>
                                                                {
                                                                    if (left == right)
                                                                    {
                                                                        return 0;
                                                                    }

                                                                    int result = right.FaceCount - left.FaceCount;
                                                                    if (result != 0)
                                                                    {
                                                                        return result;
                                                                    }

                                                                    return left.PersonKey > right.PersonKey ? 1 : -1;
                                                                });
                                currentPersonInformationList = namedPersonInformationList;
                                isDisplayUnnamePerson = false;
                                displayPersonIndex = -1;
                                displayPersonKey = -1;
                            }

                            NextPerson(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The query person information from library,
        /// then recalculate named person percent,
        /// and display unname person, in empty state display dummy image
        /// </summary>
        /// <param name="isSkipToNext">whether to move to the next person instead of the remembered one</param>
        private void BeginUpdateQuery(bool isSkipToNext)
        {
            // The loading counter goes up before any work is queued. A pending person timer is
            // stopped so that an outdated selection is not shown before the new results arrive.
            QueryStarted();
            if (lazyUpdatePersonTimer != null)
            {
                lazyUpdatePersonTimer.Stop();
                lazyUpdatePersonTimer = null;
            }

            // The worker thread posts the query to the library dispatcher, where lastQueryTime is
            // recorded before the entities are read.
            CustomThreadPool.QueueUserWorkItem(() =>
            {
                LibraryAdapter.BeginInvoke(mediaLibrary =>
                {
                    lastQueryTime = DateTime.Now;
                    // Same ordering as the named-list sort in OnPersonRename: most faces first,
                    // with ties broken by ascending key.
                    List<PersonInformation> allPerson = BuildQuery(mediaLibrary.Entities).OrderByDescending(pi => pi.FaceCount).ThenBy(pi => pi.PersonKey).ToList();
                    List<long> personKeys = allPerson.Select(item => item.PersonKey).ToList();
                    // Counts only people that have a key face and appear in the query result. For
                    // example, with ten such people of whom seven have a non-empty name, the
                    // percent is 0.7.
                    List<string> allPersonName = mediaLibrary.Entities.Person.Where(person => person.FKKeyFace != -1)
                    .Where(person => personKeys.Contains(person.PKPerson)).Select(person => person.PersonName).ToList();
                    // The names and the percent are handed to the UI thread, which reads and renames them.
                    List<string> names;
                    double percent;
                    if (allPersonName.Any())
                    {
                        names = allPersonName.Where(name => !string.IsNullOrEmpty(name)).Select(name => name).ToList();
                        int allCount = allPersonName.Count();
                        int namedCount = names.Count();
                        percent = (double)namedCount / allCount;
                    }
                    else
                    {
                        names = new List<string>();
                        percent = 0;
                    }

                    // All list and display state is changed on the view model's dispatcher.
                    // QueryFinished at the end of this callback pairs with the QueryStarted call
                    // above.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        personNameList = names;
                        NamedPersonPercent = percent;
                        if (allPerson.Any())
                        {
                            // People were found, so any pending dummy image is cancelled.
                            if (lazyDummyTimer != null)
                            {
                                lazyDummyTimer.Stop();
                                lazyDummyTimer = null;
                            }

                            // When there are unnamed people they are shown; the named list is
                            // either built from the rest or set to the shared empty list.
                            List<PersonInformation> unnamedPerson = allPerson.Where(person => string.IsNullOrEmpty(person.PersonName)).ToList();
                            if (unnamedPerson.Any())
                            {
                                unnamedPersonInformationList = unnamedPerson;
                                if (unnamedPerson.Count() == allPerson.Count())
                                {
                                    // all person unname, 
                                    namedPersonInformationList = emptyInformationList;
                                }
                                else
                                {
                                    var namedPerson = allPerson.Where(person => !string.IsNullOrEmpty(person.PersonName));
                                    namedPersonInformationList = namedPerson.ToList();
                                }

                                currentPersonInformationList = unnamedPersonInformationList;
                                // A switch from named to unnamed mode resets the key and index and
                                // starts at the first entry. Otherwise the remembered key is
                                // restored when not skipping and the key is positive, or the
                                // display advances.
                                if (!isDisplayUnnamePerson)
                                {
                                    isDisplayUnnamePerson = true;
                                    displayPersonKey = -1;
                                    displayPersonIndex = -1;
                                    NextPerson();
                                }
                                else if (!isSkipToNext && displayPersonKey > 0)
                                {
                                    GotoPerson(displayPersonKey);
                                }
                                else
                                {
                                    NextPerson();
                                }
                            }
                            else
                            {
                                // Every person has a name, so the full sorted result becomes the
                                // shown list in named mode, with the same switch, restore or
                                // advance choice as in the unnamed branch.
                                unnamedPersonInformationList = emptyInformationList;

                                // no unname person
                                currentPersonInformationList = allPerson;

                                if (isDisplayUnnamePerson)
                                {
                                    isDisplayUnnamePerson = false;
                                    displayPersonKey = -1;
                                    displayPersonIndex = -1;
                                    NextPerson();
                                }
                                else if (!isSkipToNext && displayPersonKey > 0)
                                {
                                    GotoPerson(displayPersonKey);
                                }
                                else
                                {
                                    NextPerson();
                                }
                            }
                        }
                        else
                        {
                            // Empty state: all lists point to the shared empty list, NextPerson
                            // clears CurrentPerson, and the dummy image follows after its
                            // one-second delay.
                            unnamedPersonInformationList = emptyInformationList;

                            // empty state
                            namedPersonInformationList = emptyInformationList;
                            currentPersonInformationList = emptyInformationList;
                            isDisplayUnnamePerson = true;
                            displayPersonKey = -1;
                            displayPersonIndex = -1;
                            NextPerson();
                            // An existing dummy timer is reused rather than replaced.
                            if (lazyDummyTimer == null)
                            {
                                lazyDummyTimer = new DispatcherTimer(lazyDummySkip, DispatcherPriority.Background, Dummy_Tick, Dispatcher.CurrentDispatcher);
                            }

                            lazyDummyTimer.Start();
                        }

                        QueryFinished();
                    }));
                });
            });
        }
    }
}
