/*
 * Attached properties that scale an element's margin with a zoom level: the margin becomes
 * BaseMargin multiplied by ZoomSize / BaseSize. Changing BaseSize or ZoomSize recomputes the
 * margin. BaseMargin has no change callback, so it must be in place before either of the other two
 * is set for the scaling to use it.
 */
using System;
using System.Windows;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
   using System.Diagnostics.CodeAnalysis;

   public static class MarginZoomHelper
   {
      #region Fields;

      public static readonly DependencyProperty BaseMarginProperty = DependencyProperty.RegisterAttached("BaseMargin", typeof(Thickness), typeof(MarginZoomHelper), new FrameworkPropertyMetadata());

      public static readonly DependencyProperty BaseSizeProperty = DependencyProperty.RegisterAttached("BaseSize", typeof(int), typeof(MarginZoomHelper), new FrameworkPropertyMetadata(BaseSize_Changed));

      public static readonly DependencyProperty ZoomSizeProperty = DependencyProperty.RegisterAttached("ZoomSize", typeof(int), typeof(MarginZoomHelper), new FrameworkPropertyMetadata(ZoomSize_Changed));

      #endregion;

      #region Public Methods;

      public static Thickness GetBaseMargin(DependencyObject target)
      {
         if (target == null)
         {
            throw new ArgumentNullException("target");
         }
         return (Thickness)target.GetValue(BaseMarginProperty);
      }

      public static void SetBaseMargin(DependencyObject target, Thickness value)
      {
         if (target == null)
         {
            throw new ArgumentNullException("target");
         }
         target.SetValue(BaseMarginProperty, value);
      }

      public static int GetBaseSize(DependencyObject target)
      {
         if (target == null)
         {
            throw new ArgumentNullException("target");
         }
         return (int)target.GetValue(BaseSizeProperty);
      }

      public static void SetBaseSize(DependencyObject target, int value)
      {
         if (target == null)
         {
            throw new ArgumentNullException("target");
         }
         target.SetValue(BaseSizeProperty, value);
      }

      public static int GetZoomSize(DependencyObject target)
      {
         if (target == null)
         {
            throw new ArgumentNullException("target");
         }
         return (int)target.GetValue(ZoomSizeProperty);
      }

      public static void SetZoomSize(DependencyObject target, int value)
      {
         if (target == null)
         {
            throw new ArgumentNullException("target");
         }
         target.SetValue(ZoomSizeProperty, value);
      }

      #endregion;

      #region Private Methods;

      /// <summary>
      /// Either size changing runs the same recomputation, so the margin follows whichever of the
      /// two was set last.
      /// </summary>
      private static void ZoomSize_Changed(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         UpdateMargin(source);
      }

      [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Satisfied w/ FrameworkElement.")]
      private static void BaseSize_Changed(DependencyObject source, DependencyPropertyChangedEventArgs e)
      {
         UpdateMargin(source);
      }

      private static void UpdateMargin(DependencyObject source)
      {
         var element = source as FrameworkElement;
         if (element == null)
         {
            return;
         }

         // A zero or negative base size is skipped, which also avoids dividing by zero while
         // BaseSize still has its default of 0.
         if (GetBaseSize(element) <= 0)
         {
            return;
         }

         // The cast forces floating-point division; with integers, 150 / 100 would give 1 instead
         // of 1.5.
         var ratio = (double)GetZoomSize(element) / GetBaseSize(element);
         var margin = GetBaseMargin(element);

         // A zoom of 0 or below leaves the previous margin as it is rather than collapsing it.
         if (ratio > 0)
         {
            // Example: BaseMargin 10,4,10,4 with BaseSize 100 and ZoomSize 150 gives a margin of
            // 15,6,15,6. The element's own Margin is overwritten each time this runs.
            element.Margin = new Thickness(margin.Left * ratio, margin.Top * ratio, margin.Right * ratio, margin.Bottom * ratio);
         }
      }

      #endregion;
   }
}
