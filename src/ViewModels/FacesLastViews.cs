/*
 * Exports a last-view entry under the Faces contract that returns the library to face browsing. A
 * static property lazily gets a ContentLastView from the composition container and sets its name,
 * needed plugins, target view and modes. Later reads return that same instance. The nested
 * ContentLastView subclass is exported so the container can create it with the main view model
 * injected.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.Composition;
using Elnolin.Sdk.Features.LastView;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    internal static class FacesLastViews
    {
        public const string FacesContractName = "ImageVideo.Faces";
        private static ContentLastView facesLastView;

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode",
            Justification = "Used via MEF.")]
        [Export(FacesContractName, typeof (ILastView))]
        internal static ILastView Faces
        {
            get
            {
                // Built on the first read only; later reads get the cached instance with the
                // settings made here.
                if (facesLastView == null)
                {
                    facesLastView = CompositionHelper.Default.Container.GetExportedValue<ContentLastView>();
                    facesLastView.Name = FacesContractName;
                    facesLastView.NeededPlugins = new[] { "AppStore.Plugin", "FaceRecognition.Plugin" };
                    // The as cast yields null if the exported library view is not a
                    // MainViewModelBase.
                    facesLastView.TargetView = CompositionHelper.Default.Container.GetExportedValue<ViewModelBase>("MainViewMode.ImageVideoLibrary") as MainViewModelBase;
                    facesLastView.ViewMode = "MainViewMode.ImageVideoLibrary";
                    facesLastView.ItemContext = FaceItemViewMode.FaceMainBrowsing;
                    facesLastView.ContentViewMode = "MainViewMode.FaceBrowsing";
                }

                return facesLastView;
            }
        }
    }

    /// <summary>
    /// LastView for Faces (General) with selectedItem support.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
        Justification = "Used via MEF.")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    class ContentLastView : Elnolin.Sdk.Features.LastView.ContentLastView
    {
        [ImportingConstructor]
        public ContentLastView(IMainViewModel mainView)
            : base(mainView)
        {
        }
    }
}
