/*
 * Republishes left mouse button presses from the application's windows through one event on a
 * single shared instance. The private constructor registers a class handler for every Window's
 * Loaded event, so while monitoring is on, each window that loads is hooked too. StartMonitorEvent
 * and StopMonitorEvent attach or detach the hook on the windows already open.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Nero.Library.Diagnostics;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
   using System.Diagnostics.CodeAnalysis;

   public class WindowEventHelper
   {
      #region Static Constructors;

      static WindowEventHelper()
      {
         Trace.SetMark(typeof(WindowEventHelper).FullName + " (.cctor)");
      }

      #endregion;

      #region Constructors;

      private WindowEventHelper()
      {
         Trace.SetMark(GetType().FullName + " (.ctor)");

         EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent, (RoutedEventHandler)Window_Loaded);
      }

      #endregion;

      #region Instance;

      /// <summary>
      /// Field initializers run before the static constructor body, so the instance and its class
      /// handler exist before the .cctor trace mark is written.
      /// </summary>
      private static WindowEventHelper instance = new WindowEventHelper();

      public static WindowEventHelper Instance
      {
         get { return instance; }
      }

      #endregion;

      #region Methods;

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         if (isMonitorEvent)
         {
            var window = sender as Window;
            if (window != null)
            {
               // Removing the handler before adding it leaves one subscription per window, even if
               // the window loads again or was already hooked by StartMonitorEvent.
               window.PreviewMouseLeftButtonDown -= Window_PreviewMouseLeftButtonDown;
               window.PreviewMouseLeftButtonDown += Window_PreviewMouseLeftButtonDown;
            }
         }
      }

      [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Ignore.")]
      private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // The handler is copied first, so a subscriber leaving between the check and the call
         // cannot cause a null invocation.
         var handler = PreviewMouseLeftButtonDown;
         if (handler != null)
         {
            handler(sender, e);
         }
      }

      public void StartMonitorEvent()
      {
         isMonitorEvent = true;

         // Needs Application.Current to be set; windows loaded after this call are hooked by
         // Window_Loaded instead.
         foreach (Window currentWindow in Application.Current.Windows)
         {
            currentWindow.PreviewMouseLeftButtonDown -= Window_PreviewMouseLeftButtonDown;
            currentWindow.PreviewMouseLeftButtonDown += Window_PreviewMouseLeftButtonDown;
         }
      }

      public void StopMonitorEvent()
      {
         isMonitorEvent = false;

         foreach (Window currentWindow in Application.Current.Windows)
         {
            currentWindow.PreviewMouseLeftButtonDown -= Window_PreviewMouseLeftButtonDown;
         }
      }

      #endregion;

      #region Fields;

      private bool isMonitorEvent;
      public event EventHandler<MouseButtonEventArgs> PreviewMouseLeftButtonDown;

      #endregion;
   }
}
