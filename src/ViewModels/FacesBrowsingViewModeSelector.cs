/*
 * Adds a Faces entry to the image and video library's view-mode choices. Clicking it fetches the
 * face-browsing view model from the composition container and runs its overview command.
 */
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.Composition;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    [ExportViewModeSelector("MainViewMode.ImageVideoLibrary", 1.0)]
    public class FacesBrowsingViewModeSelector : IClickableViewModeSelector
    {
        public string Title { get { return Strings.IDS_PLUGIN_FACES_FACES; } }
        public object ViewMode { get { return "MainViewMode.FaceBrowsing"; } }
        public object ItemContext { get { return FaceItemViewMode.FaceMainBrowsing; } }
        public bool IsEnabled { get { return true; } }

        public void HandleSelectorClicked()
        {
            var facesBrowsingViewModel = CompositionHelper.Default.Container.GetExportedValueOrDefault<FacesBrowsingViewModel>();
            // Does nothing when no view model is exported or the command cannot run right now.
            if (facesBrowsingViewModel != null && facesBrowsingViewModel.OverviewCommand.CanExecute(null))
            {
                facesBrowsingViewModel.OverviewCommand.Execute(null);
            }
        }
    }
}
