using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChatPointX.Services;

namespace ChatPointX.Droid.Services
{
    /// <summary>
    /// The phone's gallery picker: it returns the file given on the console screen (`file PATH`), or
    /// null (the user cancelled) when none was.
    /// </summary>
    public class MultiMediaPickerService : IMultiMediaPickerService
    {
        public event EventHandler<MultiMediaFile> OnMediaPicked;
        public event EventHandler<IList<MultiMediaFile>> OnMediaPickedCompleted;

        public Task<IList<MultiMediaFile>> PickPhotosAsync() => Task.FromResult(Pick());

        public Task<IList<MultiMediaFile>> PickVideosAsync() => Task.FromResult(Pick());

        /// <summary>The picker hands over the files themselves and keeps no copies, so nothing is left to clean.</summary>
        public void Clean() { }

        private IList<MultiMediaFile> Pick()
        {
            var path = ConsoleScreen.Screen.TakeNextFile();
            if (path == null) return null;
            var file = new MultiMediaFile { Path = path };
            var files = new List<MultiMediaFile> { file };
            OnMediaPicked?.Invoke(this, file);
            OnMediaPickedCompleted?.Invoke(this, files);
            return files;
        }
    }
}
