using Elnolin.Sdk.Features.LastView;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels 
{
    public partial class FacesBrowsingViewModel : FacesBrowsingViewModelBase,
                                          IQuickSlideshowPlayer, ISendMailer, IEditImageItemsProvider, ILastViewSupport
    {
    }
}
