// Stand-in for the host SDK's drag visual: the dragged items and their thumbnails, as the host's drag adorner reads them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Elnolin.Sdk.ViewModels;
using Nero.MediaLibrary;

namespace Elnolin.Sdk.Controls
{
    public class DragDropControl : ItemsControl
    {
        /// <summary>The library items being dragged.</summary>
        public IList<LibraryItemViewModel> MediaItems
        {
            get { return GetItems(ItemsSource == null ? new object[0] : ItemsSource.Cast<object>()).OfType<LibraryItemViewModel>().ToList(); }
        }

        protected virtual IEnumerable<IUIMediaItem> GetItems(IEnumerable<object> items)
        {
            return items.OfType<IUIMediaItem>();
        }

        protected virtual ImageSource GetItemThumbnail(int index)
        {
            return MediaItems[index].RealThumbnail;
        }
    }
}
