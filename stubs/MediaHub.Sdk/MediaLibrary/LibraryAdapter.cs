// Stand-in for the host's media library: one library thread, running a dispatcher as the host's does, runs
// every action against the in-memory entities, and each save raises FaceChanged, PersonChanged and FilesChanged
// with what it changed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Threading;
using Nero.Framework.SmmContracts.MediaLibrary;

namespace Nero.Framework.MediaLibrary
{
    public class MediaLibrary
    {
        private readonly LibraryAdapter adapter;

        internal MediaLibrary(LibraryAdapter adapter)
        {
            this.adapter = adapter;
            Entities = new Entities(this);
        }

        public Entities Entities { get; private set; }

        /// <summary>The persons of the library, looked up by key.</summary>
        public PersonRepository Person
        {
            get { return new PersonRepository(Entities); }
        }

        /// <summary>A new unique id for a face or file.</summary>
        public static string GenerateGuid()
        {
            return System.Guid.NewGuid().ToString();
        }

        public void Save()
        {
            Save(true);
        }

        /// <summary>Saves the changes; with notify false no change event is raised for them.</summary>
        public void Save(bool notify)
        {
            var changes = Entities.AcceptChanges();
            if (notify)
            {
                adapter.Report(this, changes);
            }
        }

        public void BeginInvoke(DispatcherPriority priority, Action action)
        {
            adapter.BeginInvoke(priority, mediaLibrary => action());
        }
    }

    public sealed class PersonRepository
    {
        private readonly Entities entities;

        internal PersonRepository(Entities entities)
        {
            this.entities = entities;
        }

        public bool IsPersonExist(long personKey)
        {
            return Nero.Framework.MediaLibrary.Person.GetPerson(entities, personKey) != null;
        }

        public string GetPersonNameByKey(long personKey)
        {
            var person = Nero.Framework.MediaLibrary.Person.GetPerson(entities, personKey);
            return person == null ? null : person.PersonName;
        }
    }

    public class LibraryAdapter
    {
        private readonly Thread thread;
        private readonly MediaLibrary mediaLibrary;
        private Dispatcher dispatcher;

        public LibraryAdapter()
        {
            mediaLibrary = new MediaLibrary(this);
            TaskScheduler = new TaskScheduler();

            // The library thread runs a dispatcher: actions run by priority, and timers made on the thread tick.
            var ready = new ManualResetEventSlim();
            thread = new Thread(() =>
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                ready.Set();
                Dispatcher.Run();
            }) { IsBackground = true, Name = "MediaLibrary" };
            thread.Start();
            ready.Wait();
        }

        public event EventHandler<FaceChangedEventArgs> FaceChanged;
        public event EventHandler<PersonChangedEventArgs> PersonChanged;
        public event EventHandler<MediaLibraryFilesChangedEventArgs> FilesChanged;
#pragma warning disable CS0067 // raised by the host's drive and folder watchers, which the stand-in does not run
        public event EventHandler<MediaLibraryDeviceChangedEventArgs> DeviceChanged;
        public event EventHandler<FolderRenameEventArgs> FolderRenamed;
#pragma warning restore CS0067

        public TaskScheduler TaskScheduler { get; private set; }

        public void Invoke(Action<MediaLibrary> action)
        {
            Invoke(action, DispatcherPriority.Normal);
        }

        public void Invoke(Action<MediaLibrary> action, DispatcherPriority priority)
        {
            Invoke<object>(library =>
            {
                action(library);
                return null;
            }, priority);
        }

        public T Invoke<T>(Func<MediaLibrary, T> function)
        {
            return Invoke(function, DispatcherPriority.Normal);
        }

        /// <summary>Runs the function on the library thread and waits for its result.</summary>
        public T Invoke<T>(Func<MediaLibrary, T> function, DispatcherPriority priority)
        {
            if (IsLibraryThread)
            {
                return function(mediaLibrary);
            }

            T result = default(T);
            var operation = BeginInvoke(priority, library => result = function(library));
            operation.Wait();
            if (operation.Error != null)
            {
                ExceptionDispatchInfo.Capture(operation.Error).Throw();
            }

            return result;
        }

        public LibraryOperation BeginInvoke(Action<MediaLibrary> action)
        {
            return BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>Queues the action for the library thread; actions of one priority run in the order they were queued.</summary>
        public LibraryOperation BeginInvoke(DispatcherPriority priority, Action<MediaLibrary> action)
        {
            var operation = new LibraryOperation(this, () => action(mediaLibrary));
            dispatcher.BeginInvoke(priority, (Action)operation.Run);
            return operation;
        }

        /// <summary>Whether the library can be queried.</summary>
        public bool IsLibraryAvailable
        {
            get { return true; }
        }

        internal bool IsLibraryThread
        {
            get { return Thread.CurrentThread == thread; }
        }

        internal void Report(MediaLibrary sender, ChangeSet changes)
        {
            var faces = new FaceChangedEventArgs(
                changes.Added.OfType<Face>().ToList(),
                changes.Modified.Where(pair => pair.Key is Face).Select(pair => new ModifiedEntity<Face>((Face)pair.Key, pair.Value)).ToList(),
                changes.Deleted.OfType<Face>().ToList());
            var persons = new PersonChangedEventArgs(
                changes.Added.OfType<Person>().ToList(),
                changes.Modified.Where(pair => pair.Key is Person).Select(pair => new ModifiedEntity<Person>((Person)pair.Key, pair.Value)).ToList(),
                changes.Deleted.OfType<Person>().ToList());
            foreach (var pair in changes.Modified.Where(pair => pair.Key is File))
            {
                var file = (File)pair.Key;
                file.ChangedProperties = pair.Value.Keys.ToList();
                Modification state;
                file.IsRemovedChanged = pair.Value.TryGetValue("StateInternal", out state) &&
                    ((((int?)state.OldValue ?? 0) ^ ((int?)state.NewValue ?? 0)) & (int)FileState.Removed) != 0;
            }

            var files = new MediaLibraryFilesChangedEventArgs(
                changes.Added.OfType<File>().ToList(),
                changes.Modified.Keys.OfType<File>().ToList(),
                changes.Deleted.OfType<File>().ToList());

            if (!faces.IsEmpty)
            {
                FaceChanged?.Invoke(sender, faces);
            }

            if (!persons.IsEmpty)
            {
                PersonChanged?.Invoke(sender, persons);
            }

            if (!files.IsEmpty)
            {
                FilesChanged?.Invoke(sender, files);
            }
        }
    }

    /// <summary>The entities of one kind that a save added, modified and deleted.</summary>
    public class EntitiesChangedEventArgs<TEntity, TModified> : EventArgs
    {
        public EntitiesChangedEventArgs(IList<TEntity> added, IList<TModified> modified, IList<TEntity> deleted)
        {
            Added = added;
            Modified = modified;
            Deleted = deleted;
        }

        public IList<TEntity> Added { get; private set; }
        public IList<TModified> Modified { get; private set; }
        public IList<TEntity> Deleted { get; private set; }

        internal bool IsEmpty
        {
            get { return !Added.Any() && !Modified.Any() && !Deleted.Any(); }
        }
    }

    /// <summary>An action queued for the library thread.</summary>
    public sealed class LibraryOperation
    {
        private readonly LibraryAdapter adapter;
        private readonly Action action;
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();
        private int started;

        internal LibraryOperation(LibraryAdapter adapter, Action action)
        {
            this.adapter = adapter;
            this.action = action;
        }

        public Exception Error { get; private set; }

        /// <summary>Waits until the action has run; on the library thread it runs it at once.</summary>
        public void Wait()
        {
            if (adapter.IsLibraryThread)
            {
                Run();
            }

            done.Wait();
        }

        internal void Run()
        {
            if (Interlocked.Exchange(ref started, 1) == 1)
            {
                return;
            }

            try
            {
                action();
            }
            catch (Exception exception)
            {
                Error = exception;
                System.Diagnostics.Trace.TraceError(exception.ToString());
            }

            done.Set();
        }
    }

    public class FaceChangedEventArgs : EntitiesChangedEventArgs<Face, ModifiedEntity<Face>>
    {
        public FaceChangedEventArgs(IList<Face> added, IList<ModifiedEntity<Face>> modified, IList<Face> deleted)
            : base(added, modified, deleted)
        {
        }
    }

    public class PersonChangedEventArgs : EntitiesChangedEventArgs<Person, ModifiedEntity<Person>>
    {
        public PersonChangedEventArgs(IList<Person> added, IList<ModifiedEntity<Person>> modified, IList<Person> deleted)
            : base(added, modified, deleted)
        {
        }
    }

    /// <summary>The files a save changed; each modified file tells its ChangedProperties.</summary>
    public class MediaLibraryFilesChangedEventArgs : EntitiesChangedEventArgs<File, File>
    {
        public MediaLibraryFilesChangedEventArgs(IList<File> added, IList<File> modified, IList<File> deleted)
            : base(added, modified, deleted)
        {
        }
    }

    public class MediaLibraryDeviceChangedEventArgs : EventArgs
    {
        public MediaLibraryDeviceChangedEventArgs(Drive drive)
        {
            Drive = drive;
        }

        public Drive Drive { get; private set; }

        public Drive Entity
        {
            get { return Drive; }
        }
    }

    public class FolderRenameEventArgs : EventArgs
    {
        public FolderRenameEventArgs(Folder folder)
        {
            Entity = folder;
        }

        public Folder Entity { get; private set; }
    }

    public class TaskScheduler
    {
#pragma warning disable CS0067 // raised by the host's library tasks, which the stand-in does not run
        public event EventHandler<TaskCompletedEventArgs> TaskCompleted;
#pragma warning restore CS0067
    }

    public class TaskCompletedEventArgs : EventArgs
    {
        public TaskCompletedEventArgs(object task)
        {
            Task = task;
        }

        public object Task { get; private set; }
    }
}

namespace Nero.FileScannerLib
{
    /// <summary>The library task that extracts a file's thumbnail.</summary>
    public class ThumbnailExtractionTask
    {
    }

    /// <summary>The library task that renews a file's thumbnail.</summary>
    public class ThumbnailUpgradeTask
    {
    }
}

namespace Nero.MediaLibrary
{
    using Nero.Framework.MediaLibrary;

    public static class MediaLibraries
    {
        private static readonly LibraryAdapter localLibrary = new LibraryAdapter();

        public static LibraryAdapter LocalLibrary
        {
            get { return localLibrary; }
        }
    }

    public static class Extensions
    {
        /// <summary>The folder that keeps the library's face images.</summary>
        public static string GetFaceRootFolder(LibraryAdapter libraryAdapter)
        {
            return Path.Combine(Path.GetTempPath(), "MediaHub", "Faces");
        }
    }
}
