// Stand-in for Xamarin.Essentials MediaPicker: the phone's photo picker and camera return the file
// given with `file PATH` on the console screen (null, as a cancelled picker, when none was given).
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult
    {
        public string FullPath { get; }
        public string FileName { get; set; }
        public string ContentType { get; set; }

        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        public static bool IsCaptureSupported => true;

        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(NextFile());

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(NextFile());

        public static Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult(NextFile());

        public static Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult(NextFile());

        static FileResult NextFile()
        {
            var path = ConsoleScreen.Screen.TakeNextFile();
            return path == null || !File.Exists(path) ? null : new FileResult(Path.GetFullPath(path));
        }
    }
}
