/*
 * A start-page task view that activates its MainViewModelBase DataContext on load and deactivates
 * it on unload. Left presses on the thumbnail are timed against the system double-click interval.
 * A double press with a current person stores that person's key in FacesBrowsingViewModel and
 * switches the main view to face browsing within the image and video library.
 * SwitchToFacesViewCommand performs the same view switch without choosing a person.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Nero.Library;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    /// <summary>
    /// Interaction logic for FacesStartPageTaskControl.xaml
    /// </summary>
    [ExportView(FacesStartPageTaskViewModel.ContractName)]
    public partial class FacesStartPageTaskControl
    {
        public FacesStartPageTaskControl()
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(this.self_Loaded);
            this.Unloaded += new RoutedEventHandler(this.self_Unloaded);
        }

        /// <summary>
        /// The system double-click interval in milliseconds, read once for all instances when the
        /// type initialises.
        /// </summary>
        private static TimeSpan doubleClickTime = TimeSpan.FromMilliseconds(NativeMethods.GetDoubleClickTime());
        /// <summary>
        /// Starting at MinValue means the first press can never count as the second half of a
        /// double click.
        /// </summary>
        private DateTime lastClickTime = DateTime.MinValue;

        public MainViewModelBase ViewModel
        {
            // Null when DataContext is not a MainViewModelBase, in which case load and unload skip
            // activation and deactivation.
            get { return this.DataContext as MainViewModelBase; }
        }

        private void self_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.Activate(String.Empty);
            }

            this.thumbnail.PreviewMouseLeftButtonDown += this.thumbnail_PreviewMouseLeftButtonDown;
        }

        private void self_Unloaded(object sender, RoutedEventArgs e)
        {
            this.thumbnail.PreviewMouseLeftButtonDown -= this.thumbnail_PreviewMouseLeftButtonDown;
            if (this.ViewModel != null)
            {
                this.ViewModel.Deactivate();
            }
        }

        private void thumbnail_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var now = DateTime.Now;
            var model = CompositionHelper.Default.Container.GetExportedValue<FacesStartPageTaskViewModel>();
            // A press counts as a double click when it arrives within the interval after the
            // previous press: with a 500 ms interval, presses at 10.0 s and 10.3 s qualify.
            // Nothing happens unless the container supplies the task view model and it has a
            // current person.
            if ((lastClickTime + doubleClickTime >= now) && (model != null) && (model.CurrentPerson != null))
            {
                var facesBrowsingModel = CompositionHelper.Default.Container.GetExportedValue<FacesBrowsingViewModel>();

                if (facesBrowsingModel != null)
                {
                    if (String.IsNullOrEmpty(model.CurrentPerson.PersonName))
                    {
                        // An unnamed person is passed as the bitwise complement of its key, so key
                        // 5 becomes -6.
                        facesBrowsingModel.FaceThumbnailPersonKey = ~model.CurrentPerson.PersonKey;
                    }
                    else
                    {
                        facesBrowsingModel.FaceThumbnailPersonKey = model.CurrentPerson.PersonKey;
                    }
                    
                    var mainViewModel = CompositionHelper.Default.Container.GetExportedValue<IMainViewModel>();
                    // The content view mode and item context change only when the library overview
                    // could be selected.
                    if (mainViewModel.TrySelectOverview("MainViewMode.ImageVideoLibrary"))
                    {
                        mainViewModel.CurrentViewModel.ContentViewMode = "MainViewMode.FaceBrowsing";
                        mainViewModel.CurrentContentViewModel.ItemContext = FaceItemViewMode.FaceMainBrowsing;
                    }
                }
            }

            // Recorded on every press, including one that completed a double click, so a third
            // quick press also pairs with the second.
            lastClickTime = now;
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Used in XAML.")]
        public ICommand SwitchToFacesViewCommand
        {
            get 
            {
                // Each get builds a new command, whose callback looks up the main view model only
                // when it executes.
                return new GenericCommand
                {
                    ExecuteCallback = e =>
                    {
                        var mainViewModel = CompositionHelper.Default.Container.GetExportedValue<IMainViewModel>();
                        if (mainViewModel.TrySelectOverview("MainViewMode.ImageVideoLibrary"))
                        {
                            mainViewModel.CurrentViewModel.ContentViewMode = "MainViewMode.FaceBrowsing";
                            mainViewModel.CurrentContentViewModel.ItemContext = FaceItemViewMode.FaceMainBrowsing;
                        }
                    }
                };
            }
        }
    }
}
