using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Elnolin.Sdk;
using Elnolin.Sdk.ViewModels;

namespace FaceRecognition.Example
{
    /// <summary>Does the host's part: composes the plug-in's parts, starts them and shows the faces view in a window.</summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(Path.Combine(folder, "FaceRecognition.dll")),
                new AssemblyCatalog(Path.Combine(folder, "MediaHub.Sdk.dll")));
            using (var container = new CompositionContainer(catalog))
            {
                CompositionHelper.Default.Container = container;

                // The host creates the observers of its main view model at start-up; the plug-in starts with them.
                container.GetExportedValues<object>("Core.MainViewModel.Observer");

                var mainView = container.GetExportedValue<IMainViewModel>();
                mainView.TrySelectView("MainViewMode.FaceBrowsing", null);
                var facesViewModel = mainView.CurrentContentViewModel;

                // The host pairs the view model with the view exported for the same view mode.
                var facesView = container.GetExportedValue<FrameworkElement>("MainViewMode.FaceBrowsing");
                // The host's search box and zoom slider: the search goes to the view shown, the zoom to the main view model.
                var search = new TextBox { Width = 200, Margin = new Thickness(4) };
                search.SetBinding(TextBox.TextProperty, new Binding("SearchQuery") { Source = facesViewModel, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                var zoom = new Slider { Width = 200, Margin = new Thickness(4), Minimum = 50, Maximum = 300 };
                zoom.SetBinding(RangeBase.ValueProperty, new Binding("ThumbnailSize") { Source = mainView, Mode = BindingMode.TwoWay });
                var hostBar = new StackPanel { Orientation = Orientation.Horizontal, Children = { search, zoom } };
                DockPanel.SetDock(hostBar, Dock.Top);

                var window = new Window { Title = facesViewModel.Title, Width = 1024, Height = 768, Content = new DockPanel { Children = { hostBar, facesView } }, DataContext = facesViewModel };
                application.Run(window);
            }
        }
    }
}
