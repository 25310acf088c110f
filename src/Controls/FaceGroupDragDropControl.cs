/*
 * A drag-and-drop control that takes each dragged item's thumbnail from RealThumbnail in
 * MediaItems, returning null when that list is empty.
 */
using System.Linq;
using System.Windows.Media;
using Elnolin.Sdk.Controls;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    public class FaceGroupDragDropControl : DragDropControl
    {
        protected override ImageSource GetItemThumbnail(int index)
        {
            if (this.MediaItems.Any())
            {
                return this.MediaItems[index].RealThumbnail;
            }

            return null;
        }
    }
}
