/*
 * Code-behind for a naming prompt. It closes the prompt through its
 * FaceRecognitionNameFaceViewModel when the cancel button is pressed or the control unloads; with
 * any other DataContext, both paths do nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elnolin.Plugins.FaceRecognition.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    /// <summary>
    /// Interaction logic for NameFaceControl.xaml
    /// </summary>
    public partial class NameFaceControl
    {
        public NameFaceControl()
        {
            InitializeComponent();

            this.Unloaded += new RoutedEventHandler(this.Self_Unloaded);
        }

        void Self_Unloaded(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as FaceRecognitionNameFaceViewModel;
            if (viewModel != null)
            {
                // The view model is captured now, and the dialog is closed later through the
                // dispatcher, after unloading has finished.
                this.Dispatcher.BeginInvoke(new Action(() => viewModel.ClosePromptDialog()));
            }
        }

        private void CancelButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ClosePromptDialog();
        }

        private void ClosePromptDialog()
        {
            var viewModel = this.DataContext as FaceRecognitionNameFaceViewModel;
            if (viewModel != null)
            {
                viewModel.ClosePromptDialog();
            }
        }
    }
}
