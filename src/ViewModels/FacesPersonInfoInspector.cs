/*
 * Builds the info rows for the persons behind the currently selected face items: a name or a
 * person count, then summed confirmed and suggested face counts. Reset rebuilds the distinct
 * person list from the faces browsing view model, and Inspect turns that list into rows. Person
 * and face change events that touch a listed person restart a half-second background timer, so a
 * burst of changes yields one GeneralInfo refresh report. On application exit the static event
 * subscriptions are removed and the timer is stopped.
 */
using Nero.Library.Extensions;
using Nero.MediaLibrary;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    [ExportItemInfoInspector("GeneralInfo", Nero.Framework.SmmContracts.MediaLibrary.MediaKind.Pictures)]
    public sealed class FacesPersonInfoInspector : ItemInfoInspector
    {
        private DispatcherTimer lazyRefreshTimer;
        /// <summary>
        /// Resolved from the composition container on first use; only Reset reads its Value.
        /// </summary>
        private Lazy<FacesBrowsingViewModel> lazyFacesBrowsingViewModel = CompositionHelper.Default.Container.GetExport<FacesBrowsingViewModel>();

        private List<FacesPersonViewModel> personList = new List<FacesPersonViewModel>();
        private TimeSpan lazyRefreshInterval = TimeSpan.FromMilliseconds(500);

        public FacesPersonInfoInspector()
        {
            FaceOperations.PersonChanged += FaceOperations_PersonChanged;
            FaceOperations.FaceChanged += FaceOperations_FaceChanged;
            Application.Current.Exit += Current_Exit;
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            if (Application.Current != null) Application.Current.Exit -= Current_Exit;
            FaceOperations.PersonChanged -= FaceOperations_PersonChanged;
            FaceOperations.FaceChanged -= FaceOperations_FaceChanged;
            Stop();
        }

        private void FaceOperations_FaceChanged(object sender, FaceDataChangedEventArgs e)
        {
            if (personList.IsNullOrEmpty())
            {
                return;
            }

            // A deletion restarts the timer whatever persons the faces belong to; other changes do
            // so only when a changed face's FKPerson matches a listed person's key.
            if (e.ChangedType == FaceDataChangedType.FaceDeleted || personList.Any(person => e.Faces.Any(face => face.FKPerson == person.PersonKey)))
            {
                //Uid could be changed frequently, add delay operation
                Restart();
            }
        }

        private void FaceOperations_PersonChanged(object sender, PersonDataChangedEventArgs e)
        {
            if (e == null) return;

            if (personList.IsNullOrEmpty())
            {
                return;
            }

            if (personList.Any(person => person.PersonKey == e.Person.PKPerson))
            {
                //Uid could be changed frequently, add delay operation
                Restart();
            }
        }

        private void Restart()
        {
            Stop();
            // Each restart drops the pending timer and creates a new one, which this constructor
            // starts at once. The report therefore comes 500 ms after the last qualifying change:
            // changes at 0, 200 and 400 ms give one report near 900 ms.
            lazyRefreshTimer = new DispatcherTimer(lazyRefreshInterval, DispatcherPriority.Background, lazyRefreshTimer_Tick, Dispatcher.CurrentDispatcher);
        }

        private void Stop()
        {
            if (lazyRefreshTimer != null)
            {
                lazyRefreshTimer.Stop();
                lazyRefreshTimer = null;
            }
        }

        private void lazyRefreshTimer_Tick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes the timer one-shot; a DispatcherTimer otherwise
            // keeps firing every interval.
            Stop();
            ReportItemInfoChanged(new ItemInfoChangedEventArgs() { MediaInfoField = "GeneralInfo" });

        }

        public override void Reset()
        {

            IEnumerable<IUIMediaItem> selectedFaceItems = lazyFacesBrowsingViewModel.Value.SelectedFaceItems;
            if (selectedFaceItems.IsNullOrEmpty())
            {
                personList = new List<FacesPersonViewModel>();
                return;
            }
            // Every selected item must be a FaceItemViewModel or Cast throws. Distinct merges
            // faces of the same person, so three faces of two persons give two entries.
            personList = selectedFaceItems.Cast<FaceItemViewModel>().Select(item => item.Person).Distinct().ToList();
        }

        public override bool IsSpecifiedInspector
        {
            get
            {

                return InspectorHelper.IsFaceStackMode;
            }
        }

        public override bool Inspect(IEnumerable items)
        {
            if (items.IsNullOrEmpty())
            {
                return false;
            }

            int countAll = items.OfType<object>().Count();
            Trace.TraceInformation(" Items not contains unname persons and named persons at the same time:" + countAll);


            // The rows come from the person list that Reset built. Items is used only for the
            // emptiness check and the traced count.
            if (personList.IsNullOrEmpty())
            {
                return false;
            }

            int confirmedSum = 0;
            int suggestedSum = 0;
            foreach (FacesPersonViewModel person in personList)
            {
                confirmedSum += person.ConfirmedFaceCount;
                suggestedSum += person.SuggestedFaceCount;
            }
            ItemsInfo.Clear();


            // One person gives a name row. Several give a count header such as "3" followed by the
            // faces-selected text, and then a blank separator row.
            if (personList.Count() == 1)
            {
                AddItemInfo(ItemsInfo, Elnolin.Sdk.Resources.Strings.IDS_NAME, personList.FirstOrDefault().DisplayPersonName);
            }
            else
            {
                AddItemInfo(ItemsInfo, string.Format(CultureInfo.CurrentCulture, "{0} {1}", personList.Count(), Strings.IDS_MEDIA_INFO_FACES_SELECTED), null);
            }

            if (personList.Count() > 1)
            {
                AddItemInfo(ItemsInfo, null, null);
            }
            // The sums cover all listed persons: persons with 2 and 5 confirmed faces show 7.
            AddItemInfo(ItemsInfo, Strings.IDS_MEDIA_INFO_CONFIRMED, confirmedSum.ToString(CultureInfo.CurrentCulture));
            AddItemInfo(ItemsInfo, Strings.IDS_MEDIA_INFO_SUGGESTED, suggestedSum.ToString(CultureInfo.CurrentCulture));

            return true;
        }
    }
}
