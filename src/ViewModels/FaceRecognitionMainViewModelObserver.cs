/*
 * MEF exports this observer under a contract name, fills a lazy image-edit view model import, then
 * hands that reference to the shared name-face view model before initializing its bindings.
 */
using System;
using System.ComponentModel.Composition;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    [Export("Core.MainViewModel.Observer", typeof(Object))]
    public sealed class FaceRecognitionMainViewModelObserver : IPartImportsSatisfiedNotification
    {
        [Import("MainViewMode.ImageEdit")]
        Lazy<Elnolin.Sdk.ViewModels.ViewModelBase> lazyImageEditViewModel;

        public void OnImportsSatisfied()
        {
            if (lazyImageEditViewModel != null)
            {
                // The reference is stored before InitializeBindings runs.
                FaceRecognitionNameFaceViewModel.Instance.LazyImageEditViewModel = lazyImageEditViewModel;
                FaceRecognitionNameFaceViewModel.Instance.InitializeBindings();
            }
        }
    }
}
