/*
 * A drag-and-drop control whose items are face view models flattened out of grouped entries.
 * GetItems caches that list so GetItemThumbnail can return each face's FaceThumbnail by index.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Nero.MediaLibrary;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk.Controls;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    public class FaceStackDragDropControl : DragDropControl
    {
        private List<FaceItemViewModel> faceItems;

        protected override IEnumerable<IUIMediaItem> GetItems(IEnumerable<object> items)
        {
            // Ignores the items argument and requires ItemsSource to be a List<object>. Each
            // CollectionViewGroupWrapper's Items are unwrapped and only FaceItemViewModel entries
            // are kept.
            this.faceItems = ((List<object>)this.ItemsSource).OfType<CollectionViewGroupWrapper>().SelectMany(item => item.Items).OfType<FaceItemViewModel>().ToList();

            return this.faceItems;
        }

        protected override ImageSource GetItemThumbnail(int index)
        {
            if (faceItems.Any())
            {
                return this.faceItems[index].FaceThumbnail;
            }

            return null;
        }
    }
}
