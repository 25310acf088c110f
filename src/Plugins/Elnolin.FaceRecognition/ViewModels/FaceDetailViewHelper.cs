namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>The state of the face detail view that its view model reads.</summary>
    public sealed class FaceDetailViewHelper
    {
        private static readonly FaceDetailViewHelper instance = new FaceDetailViewHelper();

        public static FaceDetailViewHelper Instance
        {
            get { return instance; }
        }

        /// <summary>Whether the pointer is over the panel that confirms the faces dropped on it.</summary>
        public bool IsConfirmGroupPanelHover { get; set; }
    }
}
