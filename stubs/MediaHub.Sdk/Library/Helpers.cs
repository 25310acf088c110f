// Stand-in for the host's basic library helpers: extensions, tracing, the worker pool, file access and profiling.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Nero.Library
{
    public sealed class MHStackTrace
    {
        private static readonly MHStackTrace instance = new MHStackTrace();

        public static MHStackTrace Instance
        {
            get { return instance; }
        }

        public void Trace(Exception exception)
        {
            System.Diagnostics.Trace.TraceError(exception.ToString());
        }
    }
}

namespace Nero.Library
{
    public static class FileOperations
    {
        public static FileStream OpenRead(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public static bool IsReadOnly(Uri uri)
        {
            return uri != null && uri.IsFile && System.IO.File.Exists(uri.LocalPath) &&
                   (System.IO.File.GetAttributes(uri.LocalPath) & FileAttributes.ReadOnly) != 0;
        }
    }
}

namespace Nero.Library.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static bool IsNullOrEmpty(this System.Collections.IEnumerable items)
        {
            return items == null || !items.GetEnumerator().MoveNext();
        }

        /// <summary>Starts the timer's interval anew.</summary>
        public static void Restart(this System.Windows.Threading.DispatcherTimer timer)
        {
            timer.Stop();
            timer.Start();
        }
    }
}

namespace Nero.Library.Diagnostics
{
    public static class Trace
    {
        /// <summary>Marks a point of the start-up in the trace.</summary>
        public static void SetMark(string mark)
        {
            System.Diagnostics.Trace.WriteLine(mark);
        }
    }
}

namespace Nero.Library.Helper
{
    public static class CustomThreadPool
    {
        public static void QueueUserWorkItem(Action action)
        {
            ThreadPool.QueueUserWorkItem(state => action());
        }

        public static void QueueUserWorkItem(Action<object> action, object state)
        {
            ThreadPool.QueueUserWorkItem(item => action(item), state);
        }
    }

    /// <summary>Waits for library work without blocking the application's shutdown.</summary>
    public static class SimpleTaskThreadPool
    {
        public static bool IsApplicationClosing { get; set; }

        public static void WaitDispatchOperationOrAppClosing(Nero.Framework.MediaLibrary.LibraryOperation operation)
        {
            if (!IsApplicationClosing)
            {
                operation.Wait();
            }
        }
    }
}

namespace Nero.Framework.SmmBasics
{
    public static class Profiler
    {
        /// <summary>Times the work done until the sample is disposed.</summary>
        public static IDisposable CreateSample(string name)
        {
            return new Sample(name);
        }

        private sealed class Sample : IDisposable
        {
            private readonly string name;
            private readonly System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

            public Sample(string name)
            {
                this.name = name;
            }

            public void Dispose()
            {
                System.Diagnostics.Trace.WriteLine(name + ": " + watch.ElapsedMilliseconds + " ms");
            }
        }
    }
}

namespace Nero.Framework.SmmBasics.Extensions
{
    public static class FileInfoExtensions
    {
        /// <summary>The file's last write time, or DateTime.MinValue where it cannot be read.</summary>
        public static DateTime SafeLastWriteTimeUtc(this FileInfo info)
        {
            try
            {
                return info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
            }
            catch (IOException)
            {
                return DateTime.MinValue;
            }
        }
    }
}

namespace Nero.Framework.MediaLibrary.Helper
{
    public static class MetadataComparer
    {
        /// <summary>Compares two file times; tolerant allows the two seconds that some file systems round to.</summary>
        public static bool AreEqual(DateTime left, DateTime right, bool tolerant)
        {
            return tolerant ? Math.Abs((left - right).TotalSeconds) < 2 : left == right;
        }
    }
}

namespace Nero.Library
{
    using System.Windows.Media.Imaging;

    /// <summary>A background thread that runs the actions handed to it one after the other.</summary>
    public sealed class BackgroundThreadWithDispatcher
    {
        private readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new System.Collections.Concurrent.BlockingCollection<Action>();

        public BackgroundThreadWithDispatcher(string name, ApartmentState apartmentState)
        {
            var thread = new Thread(() =>
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true, Name = name };
            thread.SetApartmentState(apartmentState);
            thread.Start();
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        public void Close()
        {
            queue.CompleteAdding();
        }
    }

    /// <summary>Loads images, frozen so that any thread may show them.</summary>
    public static class ImageProvider
    {
        public static BitmapImage CreateImageSource(Uri uri, bool ignoreCache)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = uri;
            image.CacheOption = BitmapCacheOption.OnLoad;
            if (ignoreCache)
            {
                image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            }

            image.EndInit();
            image.Freeze();
            return image;
        }

        public static BitmapImage CreateImageSource(Stream stream)
        {
            return CreateImageSource(stream, 0, 0);
        }

        /// <summary>Loads the image from the stream's start, decoded at the given size where it is not 0.</summary>
        public static BitmapImage CreateImageSource(Stream stream, int width, int height)
        {
            stream.Seek(0, SeekOrigin.Begin);
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.DecodePixelWidth = width;
            image.DecodePixelHeight = height;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}

namespace Nero.Library
{
    using System.Windows;
    using System.Windows.Data;

    public class PropertyChangedEventArgs<T> : EventArgs
    {
        public PropertyChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }

    /// <summary>Follows a property of an object through a WPF binding and tells when its value changes.</summary>
    public sealed class PropertyBinding<T> : DependencyObject, IDisposable
    {
        private static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T), typeof(PropertyBinding<T>), new PropertyMetadata(default(T), Value_Changed));

        public PropertyBinding(object source, string path)
            : this(source, BindingMode.OneWay, path)
        {
        }

        public PropertyBinding(object source, BindingMode mode, string path)
        {
            BindingOperations.SetBinding(this, ValueProperty, new Binding(path) { Source = source, Mode = mode });
        }

        public event EventHandler<PropertyChangedEventArgs<T>> ValueChanged;

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public void Dispose()
        {
            BindingOperations.ClearBinding(this, ValueProperty);
        }

        private static void Value_Changed(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var binding = (PropertyBinding<T>)sender;
            binding.ValueChanged?.Invoke(binding, new PropertyChangedEventArgs<T>((T)e.OldValue, (T)e.NewValue));
        }
    }
}
