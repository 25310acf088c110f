/*
 * View modes for face items, numbered implicitly from Undefined at 0 through FaceUpgrading at 9;
 * Undefined is therefore the default value.
 */
using System.Windows;
using System.Windows.Controls;
using Nero.Library;
using Nero.Library.Extensions;
using Elnolin.Plugins.FaceRecognition.Helpers;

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
