/*
 * Contract for picking photos or videos. It raises one event for each picked file and another with
 * the full list, and has a Clean call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChatPointX.Services
{
    public interface IMultiMediaPickerService
    {
        event System.EventHandler<MultiMediaFile> OnMediaPicked;
        event System.EventHandler<IList<MultiMediaFile>> OnMediaPickedCompleted;

        Task<IList<MultiMediaFile>> PickPhotosAsync();
        Task<IList<MultiMediaFile>> PickVideosAsync();

        void Clean();
    }
}
