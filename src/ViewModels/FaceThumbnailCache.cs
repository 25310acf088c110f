using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>The face thumbnails loaded so far, by face key, the most recently used last.</summary>
    public static class FaceThumbnailCache
    {
        private static readonly Dictionary<long, BitmapImage> thumbnails = new Dictionary<long, BitmapImage>();
        /// <summary>
        /// Holds the same keys as the dictionary, least recently used first, so eviction can take
        /// from the front.
        /// </summary>
        private static readonly List<long> usage = new List<long>();

        /// <summary>Adds the thumbnail unless the face has one; tells whether it was added.</summary>
        public static bool Add(long faceKey, BitmapImage thumbnail)
        {
            // The dictionary's lock guards both collections, so the key set and the usage order
            // always change together.
            lock (thumbnails)
            {
                if (thumbnails.ContainsKey(faceKey))
                {
                    return false;
                }

                thumbnails.Add(faceKey, thumbnail);
                usage.Add(faceKey);
                return true;
            }
        }

        public static BitmapImage TryGetThumbnail(long faceKey)
        {
            lock (thumbnails)
            {
                BitmapImage thumbnail;
                if (!thumbnails.TryGetValue(faceKey, out thumbnail))
                {
                    return null;
                }

                // Moving the key to the end marks it as the most recently used. This is a linear
                // scan of the usage list.
                usage.Remove(faceKey);
                usage.Add(faceKey);
                return thumbnail;
            }
        }

        public static void Remove(long faceKey)
        {
            lock (thumbnails)
            {
                thumbnails.Remove(faceKey);
                usage.Remove(faceKey);
            }
        }

        /// <summary>Keeps the given percentage of the thumbnails, the most recently used ones.</summary>
        public static void CutDown(double reservedPercent)
        {
            lock (thumbnails)
            {
                // For example, 10 thumbnails at 30 percent keep (int)3 = 3 and remove the first 7.
                // The kept count is truncated, so a fraction is always rounded toward removal.
                // Over 100 percent gives a negative count, and Take then removes nothing. ToList
                // copies the keys because Remove changes the usage list during the loop.
                var removed = usage.Take(usage.Count - (int)(usage.Count * reservedPercent / 100)).ToList();
                foreach (var faceKey in removed)
                {
                    // Remove takes the same lock again. This works because Monitor locks are
                    // reentrant on the owning thread.
                    Remove(faceKey);
                }
            }
        }
    }
}
