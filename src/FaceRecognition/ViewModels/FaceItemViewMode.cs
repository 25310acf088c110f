using System.Windows;
using System.Windows.Controls;
using Ellemex.Library;
using Ellemex.Library.Extensions;
using Elnolin.Plugins.FaceRecognition.Helpers;
using FaceData = FaceScanner.Shared.Data.FaceData;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public enum FaceItemViewMode
    {
        Undefined,
        Description,
        FaceStack,           
        FaceThumbnail,     
        FacePhotos,
        FacesGroupThumbnail, 
        FacesGroupPhoto,
        FaceLicenseMessage,
        FaceMainBrowsing,
        FaceUpgrading
    }
}
