/*
 * Picks the item-info inspector registered in the composition container under a given contract
 * name for a media kind. It prefers one marked as specified, then one marked preferential, then
 * the first match.
 */
using Nero.Framework.SmmContracts.MediaLibrary;
using Elnolin.Sdk;
using Elnolin.Sdk.Attributes;
using Elnolin.Sdk.ViewModels;
using System;
using System.Linq;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
   public static class MediaInfoHelper
   {
      public static ItemInfoInspector GetItemInfoInspector(string itemInfoGroup, MediaKind mediaKind)
      {
         var inspectors = CompositionHelper.Default.Container.GetExports<ItemInfoInspector, IMultipleExportItemInfoInspectorMetadata>(itemInfoGroup)
            .Where(lazyItemInfoInspector => lazyItemInfoInspector.Metadata.MediaKind.Contains(mediaKind))
            .Select(lazyItemInfoInspector => lazyItemInfoInspector.Value);

         // The query is deferred, so each FirstOrDefault enumerates the exports again; the lazy
         // exports hand back the same instance every time.
         var inspector = inspectors.Where(item => item.IsSpecifiedInspector).FirstOrDefault();
         if (inspector == null)
         {
            inspector = inspectors.Where(item => item.IsPreferentialInspector).FirstOrDefault();
            if (inspector == null)
            {
               inspector = inspectors.FirstOrDefault();
            }
         }

         if (inspector != null)
         {
            // An ignored inspector yields null, the same as when nothing matched; only a returned
            // inspector gets its extra data loaded from the view model.
            if (inspector.IsIgnoredInspector)
            {
               return null;
            }

            else
            {
               inspector.GetExtraDataFromViewModel();
            }
         }

         return inspector;
      }
   }
}
