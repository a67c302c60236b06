// Stand-in for FFImageLoading's core: the image service (its cache and a download as a stream) and the cache kinds.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Cache;

namespace FFImageLoading.Cache
{
    public enum CacheType { All, None }
}

namespace FFImageLoading
{
    public class ImageService
    {
        static readonly HttpClient http = new HttpClient();

        public static ImageService Instance { get; } = new ImageService();

        /// <summary>The stand-in keeps no decoded images or downloads, so there is nothing to drop.</summary>
        public Task InvalidateCacheAsync(CacheType cacheType) => Task.CompletedTask;

        public TaskParameter LoadUrl(string url) => new TaskParameter(url);

        internal static Task<byte[]> DownloadAsync(string url) => http.GetByteArrayAsync(url);
    }

    /// <summary>One image to load, by URL.</summary>
    public class TaskParameter
    {
        readonly string url;

        internal TaskParameter(string url) { this.url = url; }

        /// <summary>Downloads the image and hands its bytes over as they came: the app's photos are
        /// JPEGs already, so nothing is re-encoded (the quality is not applied).</summary>
        public async Task<Stream> AsJPGStreamAsync(int quality) =>
            new MemoryStream(await ImageService.DownloadAsync(url).ConfigureAwait(false), writable: false);
    }
}
