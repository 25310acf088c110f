/*
 * Gives item-info inspectors static access to the faces browsing view, but only while it is the
 * main view's current content. Every member looks the view up again, so results follow whatever
 * view is current; when the faces view is not current, the flags give false and the other members
 * give false or null.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    using System.Collections.Generic;
    using Sdk;
    using Elnolin.Sdk.ViewModels;

    public static class InspectorHelper
    {
        /// <summary>
        /// Null when there is no main view, no current view model, or the current content is not a
        /// FacesBrowsingViewModel.
        /// </summary>
        private static FacesBrowsingViewModel FaceViewModel
        {
            get
            {
                if (mainView == null || mainView.CurrentViewModel == null)
                {
                    return null;
                }
                return mainView.CurrentViewModel.ContentViewModel as FacesBrowsingViewModel;
            }
        }

        public static bool IsFaceStackMode
        {
            get
            {
                if (FaceViewModel == null)
                    return false;

                // Face-stack mode only; the grouped photo and thumbnail modes are covered by
                // IsFaceGroupView.
                return FaceViewModel.FaceItemViewMode == FaceItemViewMode.FaceStack;
            }
        }

        public static bool IsFaceGroupView
        {
            get
            {
                if (FaceViewModel == null)
                {
                    return false;
                }

                return FaceViewModel.FaceItemViewMode == FaceItemViewMode.FacesGroupPhoto ||
                    FaceViewModel.FaceItemViewMode == FaceItemViewMode.FacesGroupThumbnail;
            }
        }


        /// <summary>
        /// Returns false without a faces view; otherwise the faces view does the renaming and
        /// decides the result.
        /// </summary>
        public static bool RenamePersons(IEnumerable<CollectionViewGroupWrapper> persons, string name)
        {
            if (FaceViewModel == null)
            {
                return false;
            }

            return FaceViewModel.RenamePersons(persons, name);
        }

        /// <summary>
        /// Gives null, not an empty sequence, without a faces view, so callers must check for null.
        /// </summary>
        public static IEnumerable<CollectionViewGroupWrapper> SelectedPersons
        {
            get
            {
                if (FaceViewModel == null)
                {
                    return null;
                }

                return FaceViewModel.SelectedPersons;
            }
        }

        /// <summary>
        /// Resolved once from the composition container when the type is initialized, so the
        /// IMainViewModel export must already be available then.
        /// </summary>
        private static readonly IMainViewModel mainView = CompositionHelper.Default.Container.GetExportedValue<IMainViewModel>();
    }
}
