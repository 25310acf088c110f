/*
 * A faces query described by four settings, compared by value, so that two queries with the same
 * settings count as one.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>What a faces query asks for; two queries with equal parameters give the same result.</summary>
    public class QueryParameters
    {
        public bool IsActiveQuery { get; set; }

        public FaceItemGroupingMode GroupingMode { get; set; }

        public bool HideOfflineFiles { get; set; }

        public long GroupKey { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as QueryParameters;
            return other != null && IsActiveQuery == other.IsActiveQuery && GroupingMode == other.GroupingMode &&
                   HideOfflineFiles == other.HideOfflineFiles && GroupKey == other.GroupKey;
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals, so equal parameters get equal hashes; the two flags
            // use separate bits 1 and 2, so they don't cancel each other.
            return GroupingMode.GetHashCode() ^ GroupKey.GetHashCode() ^ (HideOfflineFiles ? 1 : 0) ^ (IsActiveQuery ? 2 : 0);
        }
    }
}
