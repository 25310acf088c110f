using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.MediaLibrary;
using Xunit;
using File = Nero.Framework.MediaLibrary.File;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FaceRecognition.Tests
{
    /// <summary>Sets up and reads the host's local library on its own thread, as the plug-in does.</summary>
    internal static class Library
    {
        /// <summary>
        /// Runs the read on the library's own thread and returns its result.
        /// </summary>
        public static T Get<T>(Func<MediaLibrary, T> read)
        {
            return MediaLibraries.LocalLibrary.Invoke(read);
        }

        public static void Run(Action<MediaLibrary> change)
        {
            MediaLibraries.LocalLibrary.Invoke(change);
        }

        /// <summary>Writes a small JPEG photo and adds it to the library.</summary>
        public static File AddPhoto(int width = 64, int height = 48)
        {
            // A fresh name for each photo, so repeated runs never overwrite an earlier file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            // The bitmap is disposed, and the file closed, before the library gets its path.
            using (var bitmap = new Bitmap(width, height))
            {
                bitmap.Save(path, ImageFormat.Jpeg);
            }

            return Get(mediaLibrary =>
            {
                // Width and height are stored as given, so they match the pixels just written.
                var file = new File { Uri = new Uri(path), MediaKind = MediaKind.Photo, Width = width, Height = height };
                mediaLibrary.Entities.AddToFile(file);
                mediaLibrary.Save();
                return file;
            });
        }

        /// <summary>Adds a face of the photo that the engine identified as a new unnamed person.</summary>
        public static Face AddUnnamedPersonFace(long photoKey)
        {
            return Get(mediaLibrary =>
            {
                // Each face gets a new random string key.
                var face = Face.CreateNewFace(mediaLibrary.Entities, photoKey, Guid.NewGuid().ToString(), "1,1,10,10");
                face.State = FaceState.Unmatched;
                // The new person has an empty name and is linked to this face, so the face stays
                // unnamed until it is confirmed.
                face.FKPerson = Person.CreateNewPerson(mediaLibrary.Entities, string.Empty, face.PKFace).PKPerson;
                mediaLibrary.Save();
                return face;
            });
        }

        /// <summary>Waits until the condition, read on the library thread, holds.</summary>
        public static bool WaitFor(Func<MediaLibrary, bool> condition)
        {
            // At most 100 tries 50 ms apart, about 5 s in all. A timeout returns false and does
            // not throw.
            for (var tries = 0; tries < 100; tries++)
            {
                if (Get(condition))
                {
                    return true;
                }

                Thread.Sleep(50);
            }

            return false;
        }
    }
}
