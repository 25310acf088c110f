/*
 * Exports this control as a non-shared view for the face-browsing main view mode, so each import
 * gets its own instance.
 */
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition;
using Elnolin.Sdk.Attributes;

namespace Elnolin.Plugins.FaceRecognition.Views
{
    [ExportView("MainViewMode.FaceBrowsing")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class FacesBrowsingView : UserControl
    {
        public FacesBrowsingView()
        {
            InitializeComponent();
        }
    }
}
