using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows;

namespace FaceRecognition.Example
{
    /// <summary>Does the host's part: composes the plug-in's parts, starts them and shows a window.</summary>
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
                // The host creates the observers of its main view model at start-up; the plug-in starts with them.
                container.GetExportedValues<object>("Core.MainViewModel.Observer");

                var window = new Window { Title = "Faces", Width = 1024, Height = 768 };
                application.Run(window);
            }
        }
    }
}
