/*
 * Photo item-info inspector exported as "PhotoExtension" whose specified and ignored flags both
 * follow InspectorHelper.IsFaceStackMode, so it is both specified and ignored exactly while the
 * faces view shows face stacks.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    using System.Collections;
    using Nero.Framework.SmmContracts.MediaLibrary;
    using Nero.Library.Extensions;
    using Elnolin.Sdk.Attributes;
    using Elnolin.Sdk.ViewModels;

    [ExportItemInfoInspector("PhotoExtension", MediaKind.Photo)]
    public sealed class PhotoExtensionInspector : ItemInfoInspector
    {
        public override bool IsSpecifiedInspector
        {
            get { return InspectorHelper.IsFaceStackMode; }
        }

        public override bool IsIgnoredInspector
        {
            get { return InspectorHelper.IsFaceStackMode; }
        }

        /// <summary>
        /// Accepts any non-null, non-empty collection without looking at the items themselves.
        /// </summary>
        public override bool Inspect(IEnumerable items)
        {
            if (items == null || items.IsNullOrEmpty())
                return false;

            return true;
        }
    }
}
