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
    }
}
