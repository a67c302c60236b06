// Stand-in for Plugin.FilePicker: PickFile returns the file given with `file PATH` on the console
// screen (null, as a cancelled picker, when none was given).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public byte[] DataArray { get; set; }
        public Stream GetStream() => File.OpenRead(FilePath);
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new ConsoleFilePicker();

        class ConsoleFilePicker : IFilePicker
        {
            /// <summary>
            /// allowedTypes is ignored here, unlike the plug-in, which limits the picker to those
            /// types.
            /// </summary>
            public Task<FileData> PickFile(string[] allowedTypes = null)
            {
                var path = ConsoleScreen.Screen.TakeNextFile();
                if (path == null || !File.Exists(path)) return Task.FromResult<FileData>(null);
                var full = Path.GetFullPath(path);
                return Task.FromResult(new FileData { FileName = Path.GetFileName(full), FilePath = full, DataArray = File.ReadAllBytes(full) });
            }
        }
    }
}
