/*
 * Code-behind for a tool window defined wholly in its markup; the constructor only loads that
 * markup.
 */
using Nero.Framework.UXLibrary.Controls;

namespace Elnolin.Plugins.FaceRecognition.Dialogs
{
   /// <summary>
   /// Interaction logic for DemoDialog.xaml
   /// </summary>
   public partial class DemoDialog : ToolWindow
   {
      #region Constructors;

      public DemoDialog()
      {
         InitializeComponent();
      }

      #endregion;
   }
}
