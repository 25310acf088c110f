// Stand-in for the host SDK's own strings, read from its string table.
namespace Elnolin.Sdk.Resources
{
    public static class Strings
    {
        public static string IDS_BROWSING_TITLE { get { return StringLoader.LoadString("IDS_BROWSING_TITLE"); } }

        public static string IDS_DATE { get { return StringLoader.LoadString("IDS_DATE"); } }

        public static string IDS_EMPTY { get { return StringLoader.LoadString("IDS_EMPTY"); } }

        public static string IDS_NAME { get { return StringLoader.LoadString("IDS_NAME"); } }

        public static string IDS_PHOTOS_AND_VIDEOS { get { return StringLoader.LoadString("IDS_PHOTOS_AND_VIDEOS"); } }

        public static string IDS_RENAME_FILE { get { return StringLoader.LoadString("IDS_RENAME_FILE"); } }

        public static string IDS_RENAME_FILES { get { return StringLoader.LoadString("IDS_RENAME_FILES"); } }

        public static string IDS_TAGS { get { return StringLoader.LoadString("IDS_TAGS"); } }

        public static string IDS_TYPE { get { return StringLoader.LoadString("IDS_TYPE"); } }

        public static string IDS_VIEW_PHOTO { get { return StringLoader.LoadString("IDS_VIEW_PHOTO"); } }

        public static string IDS_VIEW_PHOTOS { get { return StringLoader.LoadString("IDS_VIEW_PHOTOS"); } }
    }
}
