/*
 * WPF binding converters that turn a numeric bound value into layout sizes for the faces view.
 * They produce a size shrunk by a fixed margin, a stack item size, a zoomed thumbnail Size, and an
 * offset-and-scale value with its inverse. All inputs are parsed with the invariant culture. Two
 * of the converters read their scale factors from FacesBrowsingViewModel, and one also asks the
 * composition container for the live view model to choose its display mode.
 */
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elnolin.Plugins.FaceRecognition.Converters
{
   public class DecreasedSizeConverter : IValueConverter
   {
      #region IValueConverter Members

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         try
         {
            if (value == null)
            {
               return 0.0;
            }

            // Subtracts a fixed 12 and clamps at zero, so 30 gives 18 and 8 gives 0 rather than a
            // negative size.
            double result = System.Convert.ToDouble(value, CultureInfo.InvariantCulture) - 12.0;
            return result > 0.0 ? result : 0.0;
         }
         catch (InvalidCastException) { }
         return 0.0;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }

      #endregion
   }

   public class ThumbnailSizeToStackItemSizeConverter : IValueConverter
   {
      #region IValueConverter Members

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // A null value converts to 0, so the result is then just the 18 offset.
         return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * FacesBrowsingViewModel.ThumbnailSizeFactor + 18.0;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }

      #endregion
   }

   public class ZoomSizeToSizeConverter : IValueConverter
   {
      #region IValueConverter Members

      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         double thumbnailSize = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
         double extra = 0.0;

         // The converter parameter, when given, is an extra amount added to the bound size before
         // scaling; without it nothing is added.
         if (parameter != null)
         {
            extra = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
         }

         double width = (thumbnailSize + extra) * FacesBrowsingViewModel.ThumbnailSizeFactor;
         double height = width * FacesBrowsingViewModel.ThumbnailHeightToWidthFactor;

         var viewModel = CompositionHelper.Default.Container.GetExportedValue<FacesBrowsingViewModel>();
         // In single-line display mode the width is returned as infinite and only the height is
         // kept. The view model is fetched from the container on every conversion, so a mode
         // change shows up only when the binding re-evaluates.
         if (viewModel != null && viewModel.MediaItemDisplayMode == Elnolin.Sdk.Helper.MediaItemDisplayMode.SingleLine)
         {
            return new Size(double.PositiveInfinity, height);
         }

         return new Size(width, height);
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }

      #endregion
   }

   public class AddValueMultiplyConverter : IValueConverter
   {
      public static double AddValue { get; set; }

      public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         try
         {
            if (value == null || parameter == null)
            {
               return 0;
            }

            // Adds 28 to the bound value and multiplies the sum by the parameter: value 100 with
            // parameter 2 gives 256.
            return (System.Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) + 28) * System.Convert.ToDouble(parameter, System.Globalization.CultureInfo.InvariantCulture);
         }
         catch (InvalidCastException) { }
         return 0;
      }

      public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         try
         {
            if (value == null || parameter == null)
            {
               return 0;
            }

            // Inverse of Convert: 256 with parameter 2 gives 256 / 2 - 28 = 100; a null value or
            // parameter yields 0.
            return System.Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) / System.Convert.ToDouble(parameter, System.Globalization.CultureInfo.InvariantCulture) - 28;
         }
         catch (InvalidCastException) { }
         return 0;
      }
   }
}
