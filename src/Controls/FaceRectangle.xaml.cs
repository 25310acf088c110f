/*
 * Code-behind for a XAML-defined user control; the constructor only loads the markup through
 * InitializeComponent and adds no behaviour.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    /// <summary>
    /// Interaction logic for FaceRectangle.xaml
    /// </summary>
    public partial class FaceRectangle : UserControl
    {
        public FaceRectangle()
        {
            this.InitializeComponent();
        }
    }
}
