// Stand-in for the face-detection engine. It keeps its settings, initialises successfully, goes through
// the library's photos that are not yet face-detected and its faces that are not yet identified, and raises
// its events in the order a real scan does. It reads no pixels: it finds no faces and matches none.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using File = Nero.Framework.MediaLibrary.File;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmBasics.Extensions;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.MediaLibrary;

namespace Elnolin.Plugin.FaceScannerLib
{
    public enum InitializeResultType
    {
        Success,
        Failed,
    }

    public class FaceScannerSettings
    {
        public string FaceImageFolderPath { get; set; }
        public string FaceIdentifyFolderPath { get; set; }
        public double MinEyeDistance { get; set; }
        public double MaxEyeDistance { get; set; }
        public double FaceMatchScore { get; set; }
    }

    public class InitializeFinishedEventArgs : EventArgs
    {
        public InitializeResultType ResultType { get; set; }
        public string Message { get; set; }
    }

    public class Photo
    {
        public long PhotoKey { get; set; }
        public string PhotoPath { get; set; }
        public DateTime ModificationTime { get; set; }
        public File PhotoEntity { get; set; }
        public bool IsCanceled { get; set; }
    }

    /// <summary>A face the engine found or changed in a photo.</summary>
    public class DetectedFace
    {
        public long FaceKey { get; set; }
        public string Guid { get; set; }
        public FaceLocation Location { get; set; }
    }

    public class FaceDetectedEventArgs : EventArgs
    {
        public Photo BasePhoto { get; set; }
        public IList<DetectedFace> DetectedFaces { get; set; }
        public IList<DetectedFace> ModifiedFaces { get; set; }
        public IList<long> DeletedFaces { get; set; }
    }

    public class FaceIdentifiedEventArgs : EventArgs
    {
        public DetectedFace RecognizedFace { get; set; }
        public DetectedFace MatchedFace { get; set; }
        public double MatchedScore { get; set; }
        public bool IsForce { get; set; }
    }

    public class FaceDetectProgressChangedEventArgs : EventArgs
    {
        public int ProcessedCount { get; set; }
        public int TotalCount { get; set; }
    }

    public class FaceLocation
    {
        public static readonly FaceLocation Empty = new FaceLocation();

        public double X { get; set; }
        public double Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>Reads "X,Y,Width,Height"; anything else is Empty.</summary>
        public static FaceLocation Parse(string text)
        {
            var parts = (text ?? string.Empty).Split(',');
            double x, y;
            int width, height;
            if (parts.Length == 4 &&
                double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
                double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) &&
                int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out width) &&
                int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out height))
            {
                return new FaceLocation { X = x, Y = y, Width = width, Height = height };
            }

            return Empty;
        }

        /// <summary>Keeps the location inside a photo of the given size, where the size is known.</summary>
        public static void UpdateLocationToPhotoSize(FaceLocation location, int photoWidth, int photoHeight)
        {
            if (location == null || location == Empty || photoWidth <= 0 || photoHeight <= 0)
            {
                return;
            }

            location.X = Math.Max(0, Math.Min(location.X, photoWidth - 1));
            location.Y = Math.Max(0, Math.Min(location.Y, photoHeight - 1));
            location.Width = Math.Min(location.Width, photoWidth - (int)location.X);
            location.Height = Math.Min(location.Height, photoHeight - (int)location.Y);
        }

        public bool EqualLocation(FaceLocation other)
        {
            return other != null && X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", X, Y, Width, Height);
        }
    }

    public sealed class FaceScanner
    {
        private static readonly FaceScanner instance = new FaceScanner();
        private readonly object scanLock = new object();
        private readonly HashSet<long> canceledPhotos = new HashSet<long>();
        private bool isInitialized;
        private bool isStopped;

        public static FaceScanner Instance
        {
            get { return instance; }
        }

        public event EventHandler<InitializeFinishedEventArgs> InitializeFinished;
        public event EventHandler ScanStarted;
        public event EventHandler ScanEnded;
        public event EventHandler<FaceDetectedEventArgs> FaceDetected;
        public event EventHandler<FaceIdentifiedEventArgs> FaceIdentified;
        public event EventHandler<FaceDetectProgressChangedEventArgs> DetectProgressChanged;

        public FaceScannerSettings Settings { get; private set; }

        public void Initialize(FaceScannerSettings settings)
        {
            Settings = settings;
            isInitialized = true;
            isStopped = false;
            Raise(InitializeFinished, new InitializeFinishedEventArgs { ResultType = InitializeResultType.Success });
        }

        /// <summary>Detects the faces of every photo of the library that is not face-detected yet.</summary>
        public void StartDetectFaces()
        {
            lock (scanLock)
            {
                lock (canceledPhotos)
                {
                    canceledPhotos.Clear();
                }

                var photos = ReadPhotos(file => !file.IsFaceDetected);
                if (!photos.Any() || !IsRunning)
                {
                    return;
                }

                Raise(ScanStarted, EventArgs.Empty);
                for (var index = 0; index < photos.Count && IsRunning; index++)
                {
                    lock (canceledPhotos)
                    {
                        photos[index].IsCanceled = canceledPhotos.Contains(photos[index].PhotoKey);
                    }

                    Detect(photos[index]);
                    Raise(DetectProgressChanged, new FaceDetectProgressChangedEventArgs { ProcessedCount = index + 1, TotalCount = photos.Count });
                }

                Raise(ScanEnded, EventArgs.Empty);
            }
        }

        /// <summary>Detects the faces of one photo now, detected before or not; then goes on with the others when asked.</summary>
        public void ForceDetectFaceFromPhoto(long photoKey, bool continueDetecting)
        {
            lock (scanLock)
            {
                foreach (var photo in ReadPhotos(file => file.PKFile == photoKey))
                {
                    Detect(photo);
                }
            }

            if (continueDetecting)
            {
                StartDetectFaces();
            }
        }

        /// <summary>Identifies every face of the library that has no person yet.</summary>
        public void StartIdentifyFaces()
        {
            Identify(false);
        }

        public void ForceStartIdentifyFaces()
        {
            Identify(true);
        }

        public void CancelDetect(IEnumerable<long> photoKeys)
        {
            lock (canceledPhotos)
            {
                canceledPhotos.UnionWith(photoKeys);
            }
        }

        public bool Stop()
        {
            isStopped = true;
            return true;
        }

        public bool Restart()
        {
            var wasStopped = isStopped;
            isStopped = false;
            return wasStopped;
        }

        public void Shutdown()
        {
            isStopped = true;
            isInitialized = false;
        }

        private bool IsRunning
        {
            get { return isInitialized && !isStopped; }
        }

        private void Identify(bool isForce)
        {
            if (!IsRunning)
            {
                return;
            }

            lock (scanLock)
            {
                var faceKeys = MediaLibraries.LocalLibrary.Invoke(mediaLibrary => mediaLibrary.Entities.Face
                    .Where(face => face.StateInternal == (int)FaceState.Unassigned)
                    .Select(face => face.PKFace)
                    .ToList());
                foreach (var faceKey in faceKeys.TakeWhile(key => IsRunning))
                {
                    Raise(FaceIdentified, new FaceIdentifiedEventArgs { RecognizedFace = new DetectedFace { FaceKey = faceKey }, IsForce = isForce });
                }
            }
        }

        /// <summary>Reads the photo files; a file that cannot be read is reported as given up (canceled).</summary>
        private void Detect(Photo photo)
        {
            try
            {
                using (System.IO.File.OpenRead(photo.PhotoPath))
                {
                }
            }
            catch (IOException)
            {
                photo.IsCanceled = true;
            }
            catch (UnauthorizedAccessException)
            {
                photo.IsCanceled = true;
            }

            Raise(FaceDetected, new FaceDetectedEventArgs
            {
                BasePhoto = photo,
                DetectedFaces = new List<DetectedFace>(),
                ModifiedFaces = new List<DetectedFace>(),
                DeletedFaces = new List<long>()
            });
        }

        private static List<Photo> ReadPhotos(Func<File, bool> filter)
        {
            var photoKind = MediaKind.Photo.ToString();
            return MediaLibraries.LocalLibrary.Invoke(mediaLibrary => mediaLibrary.Entities.File
                .Where(file => file.MediaKindString == photoKind && file.Uri != null && file.Uri.IsFile)
                .Where(file => ((file.StateInternal ?? 0) & (int)FileState.HasError) == 0)
                .Where(filter)
                .Select(file => new Photo
                {
                    PhotoKey = file.PKFile,
                    PhotoPath = file.Uri.LocalPath,
                    ModificationTime = new FileInfo(file.Uri.LocalPath).SafeLastWriteTimeUtc(),
                    PhotoEntity = file
                })
                .ToList());
        }

        /// <summary>Calls each handler in turn: one handler's failure neither stops the scan nor the other handlers.</summary>
        private void Raise(Delegate handlers, EventArgs args)
        {
            foreach (var handler in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    handler.DynamicInvoke(this, args);
                }
                catch (TargetInvocationException exception)
                {
                    System.Diagnostics.Trace.TraceError(exception.InnerException.ToString());
                }
            }
        }
    }

    /// <summary>Keeps the face images in the engine's face image folder, one file a face.</summary>
    public sealed class FaceThumbnailProvider
    {
        private static readonly FaceThumbnailProvider instance = new FaceThumbnailProvider();
        private readonly Dictionary<string, byte[]> pending = new Dictionary<string, byte[]>();
        private int deferCount;

        public static FaceThumbnailProvider Instance
        {
            get { return instance; }
        }

        /// <summary>Holds the images added until the returned object is disposed, then writes them all.</summary>
        public IDisposable DeferFlush()
        {
            lock (pending)
            {
                deferCount++;
            }

            return new Flusher(this);
        }

        public void AddFaceStream(string faceGuid, Stream stream, Action<bool> completed)
        {
            var image = new MemoryStream();
            stream.CopyTo(image);
            lock (pending)
            {
                pending[faceGuid] = image.ToArray();
                if (deferCount == 0)
                {
                    Flush();
                }
            }

            completed?.Invoke(true);
        }

        public Stream GetThumbnailStream(string faceGuid)
        {
            lock (pending)
            {
                byte[] image;
                if (pending.TryGetValue(faceGuid, out image))
                {
                    return new MemoryStream(image);
                }
            }

            var path = FacePath(faceGuid);
            return System.IO.File.Exists(path) ? System.IO.File.OpenRead(path) : null;
        }

        private static string FacePath(string faceGuid)
        {
            var folder = FaceScanner.Instance.Settings?.FaceImageFolderPath ?? Path.Combine(Path.GetTempPath(), "MediaHub", "Faces");
            return Path.Combine(folder, faceGuid + ".face");
        }

        private void Flush()
        {
            foreach (var pair in pending)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FacePath(pair.Key)));
                System.IO.File.WriteAllBytes(FacePath(pair.Key), pair.Value);
            }

            pending.Clear();
        }

        private sealed class Flusher : IDisposable
        {
            private FaceThumbnailProvider provider;

            public Flusher(FaceThumbnailProvider provider)
            {
                this.provider = provider;
            }

            public void Dispose()
            {
                if (provider == null)
                {
                    return;
                }

                lock (provider.pending)
                {
                    if (--provider.deferCount == 0)
                    {
                        provider.Flush();
                    }
                }

                provider = null;
            }
        }
    }
}
