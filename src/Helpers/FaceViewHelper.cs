/*
 * Holds one shared settings collection for the faces view, reached through Instance, with a
 * default thumbnail size of 100, plus the names of two plugin views.
 */
using Elnolin.Sdk.Helper;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
   public sealed class FaceViewHelper
   {
      #region Fields

      private static readonly FaceViewHelper instance = new FaceViewHelper();

      private ViewSettingCollection settings = new ViewSettingCollection("FacesView")
      {
         DefaultThumbnailSize = 100
      };

      #endregion

      #region Constructors

      /// <summary>
      /// The constructor is public, so any separately built object gets its own settings
      /// collection, apart from the one Instance returns.
      /// </summary>
      public FaceViewHelper()
      {
      }

      #endregion

      #region Instance

      public static FaceViewHelper Instance
      {
         get { return instance; }
      }

      #endregion

      #region Public Properties

      public ViewSettingCollection Settings
      {
         get { return settings; }
      }

      #endregion

      #region Constants

      public const string ImageVideoFaceView = "Plugin.ImageVideoFaceView";
      public const string ImageVideoFaceGroupView = "Plugin.ImageVideoFaceGroupView";

      #endregion
   }
}
