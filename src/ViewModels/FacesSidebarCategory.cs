using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>The plug-in's part of the host's sidebar: the person groups.</summary>
    [Export]
    public class FacesSidebarCategory
    {
        /// <summary>
        /// Filled in by composition. Items can be read only after the import is satisfied.
        /// </summary>
        [Import]
        private Lazy<FacesBrowsingViewModel> lazyFacesBrowsingViewModel = null;

        public IEnumerable<FacesGroupCategory> Items
        {
            get { return lazyFacesBrowsingViewModel.Value.FaceGroupCollection; }
        }
    }
}
