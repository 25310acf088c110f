// Stand-in for the host SDK's drag visual: shows the thumbnails of the first dragged items.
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
        private const int ShownItems = 3;

        /// <summary>The library items being dragged.</summary>
        public IList<LibraryItemViewModel> MediaItems
        {
            get { return GetItems(ItemsSource == null ? new object[0] : ItemsSource.Cast<object>()).OfType<LibraryItemViewModel>().ToList(); }
        }

        /// <summary>Shows the thumbnails of the first dragged items.</summary>
        public void ShowThumbnails()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var count = System.Math.Min(ShownItems, GetItems(ItemsSource.Cast<object>()).Count());
            for (var index = 0; index < count; index++)
            {
                panel.Children.Add(new Image { Source = GetItemThumbnail(index), Width = 64, Height = 64 });
            }

            Template = null;
            AddChild(panel);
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
