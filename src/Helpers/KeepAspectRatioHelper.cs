/*
 * Attached property that keeps an element's width tied to its rendered height. Once AspectRatio is
 * set on a FrameworkElement, each height change sets Width to ActualHeight times the ratio.
 */
using System;
using System.Windows;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
   using System.Diagnostics.CodeAnalysis;

   public static class KeepAspectRatioHelper
   {
      #region Fields;

      /// <summary>
      /// Defaults to 0; the change callback runs only when the value actually changes, and that is
      /// when the element gets hooked.
      /// </summary>
      public static readonly DependencyProperty AspectRatioProperty = DependencyProperty.RegisterAttached("AspectRatio", typeof(double), typeof(KeepAspectRatioHelper), new FrameworkPropertyMetadata(AspectRatio_Changed));

      #endregion;

      #region Public Methods;

      public static double GetAspectRatio(DependencyObject target)
      {
         if (target == null)
         {
            throw new ArgumentNullException("target");
         }
         return (double)target.GetValue(AspectRatioProperty);
      }

      public static void SetAspectRatio(DependencyObject target, double value)
      {
         if (target == null)
         {
            throw new ArgumentNullException("target");
         }
         target.SetValue(AspectRatioProperty, value);
      }

      #endregion;

      #region Private Methods;

      [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Satisfied w/ FrameworkElement.")]
      private static void AspectRatio_Changed(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         var image = source as FrameworkElement;
         if (image != null)
         {
            // Removing the handler before adding it keeps exactly one subscription when the ratio
            // is set more than once.
            image.SizeChanged -= Element_SizeChanged;
            image.SizeChanged += Element_SizeChanged;
         }
      }

      [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Ignore.")]
      [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Not yet.")]
      private static void Element_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         // Only height changes are handled, so the SizeChanged raised by setting Width below is
         // ignored unless the height moved too.
         if (e == null || !e.HeightChanged)
         {
            return;
         }

         FrameworkElement imageBorder = sender as FrameworkElement;

         if (imageBorder != null)
         {
            var ratio = GetAspectRatio(imageBorder);
            // A ratio of zero (the default) or below leaves the width alone; a height of 90 with
            // ratio 1.5 gives a width of 135.
            if (ratio > 0)
            {
               imageBorder.Width = imageBorder.ActualHeight * ratio;
            }
         }
      }

      #endregion;
   }
}
