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

        public static string IDS_CHANGE_DATE_AND_TIME { get { return StringLoader.LoadString("IDS_CHANGE_DATE_AND_TIME"); } }

        public static string IDS_CREATE_SLIDESHOW { get { return StringLoader.LoadString("IDS_CREATE_SLIDESHOW"); } }

        public static string IDS_CREATE_VIRTUAL_ALBUM { get { return StringLoader.LoadString("IDS_CREATE_VIRTUAL_ALBUM"); } }

        public static string IDS_DELETE { get { return StringLoader.LoadString("IDS_DELETE"); } }

        public static string IDS_EDIT_PHOTO { get { return StringLoader.LoadString("IDS_EDIT_PHOTO"); } }

        public static string IDS_IMPORT_FILES { get { return StringLoader.LoadString("IDS_IMPORT_FILES"); } }

        public static string IDS_OPEN_IN_EXPLORER { get { return StringLoader.LoadString("IDS_OPEN_IN_EXPLORER"); } }

        public static string IDS_PRINT { get { return StringLoader.LoadString("IDS_PRINT"); } }

        public static string IDS_PUBLISH { get { return StringLoader.LoadString("IDS_PUBLISH"); } }

        public static string IDS_QUICK_SLIDESHOW { get { return StringLoader.LoadString("IDS_QUICK_SLIDESHOW"); } }

        public static string IDS_SEND_BY_MAIL { get { return StringLoader.LoadString("IDS_SEND_BY_MAIL"); } }

        public static string IDS_UPLOAD { get { return StringLoader.LoadString("IDS_UPLOAD"); } }
    }
}
