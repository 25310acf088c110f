/*
 * Actions on a group of faces; Undefined is 0, the default value.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public enum FacesGroupAction
    {
        Undefined,
        Add,
        Remove,
        Rename,
        Drop,
    }
}
