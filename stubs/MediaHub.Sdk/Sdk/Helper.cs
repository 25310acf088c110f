// Stand-in for the host SDK's view settings.
using System.Collections.Generic;

namespace Elnolin.Sdk.Helper
{
    /// <summary>The settings a group of views keeps, such as their thumbnail size.</summary>
    public class ViewSettingCollection
    {
        public ViewSettingCollection(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public double DefaultThumbnailSize { get; set; }

        private readonly Dictionary<string, double> thumbnailSizes = new Dictionary<string, double>();
        private readonly Dictionary<string, ItemSortMode> sortModes = new Dictionary<string, ItemSortMode>();

        public double GetThumbnailSize(string viewName)
        {
            double size;
            return thumbnailSizes.TryGetValue(viewName, out size) ? size : DefaultThumbnailSize;
        }

        public void SetThumbnailSize(string viewName, double size)
        {
            thumbnailSizes[viewName] = size;
        }

        internal ItemSortMode GetSortMode(string viewName)
        {
            ItemSortMode mode;
            return sortModes.TryGetValue(viewName, out mode) ? mode : ItemSortMode.TimelineSort;
        }

        internal void SetSortMode(string viewName, ItemSortMode mode)
        {
            sortModes[viewName] = mode;
        }
    }
}

namespace Elnolin.Sdk.Helper
{
    public enum MediaItemDisplayMode
    {
        Thumbnail,
        SingleLine,
        Details,
    }

    public enum ItemSortMode
    {
        [Elnolin.Sdk.Resources.LocalizableDescription("IDS_DATE")]
        TimelineSort,

        [Elnolin.Sdk.Resources.LocalizableDescription("IDS_NAME")]
        AlphabeticalSort,
    }
}
