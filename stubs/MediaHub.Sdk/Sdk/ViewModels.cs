// Stand-in for the host SDK's view-model bases and the main view's contract.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;

namespace Elnolin.Sdk.ViewModels
{
    /// <summary>A plain object that reports the changes of its properties.</summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Reports the properties changed, and each property that depends on one of them.</summary>
        public void ReportPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                OnPropertyChanged(propertyName);
                ReportPropertyChanged(ViewModelBase.PropertyDependencyAttribute.DependentsOf(GetType(), propertyName).ToArray());
            }
        }

        public void ReportAllPropertiesChanged()
        {
            OnPropertyChanged(string.Empty);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>The base of the host's view models, which are dependency objects.</summary>
    public class ViewModelBase : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IMainViewModel MainView
        {
            get { return CompositionHelper.Default.Container.GetExportedValue<IMainViewModel>(); }
        }

        /// <summary>Reports the properties changed, and each property that depends on one of them.</summary>
        public void ReportPropertyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                OnPropertyChanged(propertyName);
                ReportPropertyChanged(PropertyDependencyAttribute.DependentsOf(GetType(), propertyName).ToArray());
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Marks a property as changing whenever the named properties change.</summary>
        [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
        public sealed class PropertyDependencyAttribute : Attribute
        {
            private static readonly Dictionary<Type, ILookup<string, string>> dependents = new Dictionary<Type, ILookup<string, string>>();

            public PropertyDependencyAttribute(params string[] propertyNames)
            {
                PropertyNames = propertyNames;
            }

            public string[] PropertyNames { get; private set; }

            /// <summary>The properties of the type that depend on the named property.</summary>
            internal static IEnumerable<string> DependentsOf(Type type, string propertyName)
            {
                lock (dependents)
                {
                    ILookup<string, string> found;
                    if (!dependents.TryGetValue(type, out found))
                    {
                        found = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                            .SelectMany(property => property.GetCustomAttributes<PropertyDependencyAttribute>(true)
                                .SelectMany(attribute => attribute.PropertyNames)
                                .Select(name => new { PropertyName = name, Dependent = property.Name.Split('.').Last() }))
                            .ToLookup(item => item.PropertyName, item => item.Dependent);
                        dependents.Add(type, found);
                    }

                    return found[propertyName ?? string.Empty];
                }
            }
        }
    }

    /// <summary>A file of the library as the views show it.</summary>
    public class LibraryItemViewModel : ObservableObject, IUIMediaItem
    {
        public LibraryItemViewModel()
        {
        }

        public LibraryItemViewModel(File file)
        {
            FileKey = file.PKFile;
            MediaKindString = file.MediaKindString;
            RawFileName = file.Uri == null ? null : System.IO.Path.GetFileNameWithoutExtension(file.Uri.LocalPath);
            RawFolderName = file.Uri == null ? null : System.IO.Path.GetDirectoryName(file.Uri.LocalPath);
            Extension = file.Uri == null ? null : System.IO.Path.GetExtension(file.Uri.LocalPath);
            FileModificationTime = file.FileModificationTime;
            ItemCreationTime = file.FileModificationTime;
            Width = file.Width ?? 0;
            Height = file.Height ?? 0;
            Uri = file.Uri;
            TagString = file.TagString;
        }

        public Uri Uri { get; set; }

        public long FileKey { get; set; }
        public string MediaKindString { get; set; }
        public string RawFolderName { get; set; }
        public string RawFileName { get; set; }
        public string Extension { get; set; }
        public int ThumbnailState { get; set; }
        public Guid Guid { get; set; }
        public DateTime FileCreationTime { get; set; }
        public DateTime FileModificationTime { get; set; }
        public DateTime ItemCreationTime { get; set; }
        public DateTime ItemImportTime { get; set; }
        public bool IsFileOffline { get; set; }
        public long FileSize { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsMarked { get; set; }
        public bool IsHidden { get; set; }
        public long MediaObjectFolderId { get; set; }
        public string MimeType { get; set; }
        public bool IsFileRemoved { get; set; }
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public string TagString { get; set; }
        public Nero.Framework.SmmContracts.MediaLibrary.ErrorState ErrorState { get; set; }

        public string FileName
        {
            get { return RawFileName + Extension; }
        }

        /// <summary>The file's own image, loaded when first asked for.</summary>
        public System.Windows.Media.ImageSource RealThumbnail
        {
            get { return Uri == null ? null : Nero.Library.ImageProvider.CreateImageSource(Uri, false); }
        }

        public bool IsLocalFile
        {
            get { return Uri != null && Uri.IsFile; }
        }

        public bool IsInLibrary
        {
            get { return FileKey > 0; }
        }

        public DateTime FileDate
        {
            get { return ItemCreationTime; }
        }

        public string DisplayName
        {
            get { return FileName; }
        }

        public string Title
        {
            get { return RawFileName; }
        }

        /// <summary>The name of the event (the folder) the item belongs to.</summary>
        public string EventName
        {
            get { return System.IO.Path.GetFileName(RawFolderName); }
        }

        public virtual void RenderingStarted(FrameworkElement itemContainer)
        {
        }

        public virtual void RenderingStopped(FrameworkElement itemContainer)
        {
        }
    }
}
