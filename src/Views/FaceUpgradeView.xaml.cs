using System.Windows.Controls;

namespace Elnolin.Plugins.FaceRecognition.Views
{
    /// <summary>
    /// Interaction logic for FaceUpgradeView.xaml
    /// </summary>
    public partial class FaceUpgradeView : UserControl
    {
        public FaceUpgradeView()
        {
            // Loads the XAML markup; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
