/*
 * Builds a multipart form from parameters and in-memory files, sends it with one shared
 * OkHttpClient and reports through three events. Path items are read into memory and passed to the
 * byte-array overload, and single-item overloads wrap the item in an array with a null tag, so
 * every upload ends in the array overload. The body is wrapped in a CountingRequestBody that calls
 * back OnProgress on this object, and Raise turns each callback into a main-thread event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Square.OkHttp3;
using Xamarin.Forms;

namespace ChatPointX.Droid.FileUploader
{
    /// <summary>
    /// Sends files as one multipart/form-data POST through OkHttp: the parameters as fields, then each
    /// file as application/octet-stream. Progress counts the bytes sent. A 2xx reply raises
    /// FileUploadCompleted with the reply's text, anything else (or no reply) FileUploadError; the
    /// events are raised on the main thread.
    /// </summary>
    public class FileUploadManager : IFileUploader, ICountProgressListener
    {
        /// <summary>
        /// Every result carries this empty map as its headers; the server's response headers are
        /// not passed on.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> NoHeaders = new Dictionary<string, string>();
        private readonly OkHttpClient client = new OkHttpClient();

        public event EventHandler<FileUploadResponse> FileUploadCompleted;
        public event EventHandler<FileUploadResponse> FileUploadError;
        public event EventHandler<FileUploadProgress> FileUploadProgress;

        public Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem fileItem, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, string boundary = null) =>
            UploadFileAsync(url, new[] { fileItem }, null, headers, parameters, boundary);

        public Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem[] fileItems, string tag, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, string boundary = null) =>
            Task.Run(() => UploadFileAsync(url, fileItems.Select(item => new FileBytesItem(item.FieldName, File.ReadAllBytes(item.Path), Path.GetFileName(item.Path))).ToArray(), tag, headers, parameters, boundary));

        public Task<FileUploadResponse> UploadFileAsync(string url, FileBytesItem fileItem, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, string boundary = null) =>
            UploadFileAsync(url, new[] { fileItem }, null, headers, parameters, boundary);

        public Task<FileUploadResponse> UploadFileAsync(string url, FileBytesItem[] fileItems, string tag, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, string boundary = null) =>
            Task.Run(() =>
            {
                // Without a boundary, OkHttp picks its own.
                var form = (boundary == null ? new MultipartBody.Builder() : new MultipartBody.Builder(boundary)).SetType(MultipartBody.Form);
                foreach (var parameter in parameters ?? new Dictionary<string, string>()) form.AddFormDataPart(parameter.Key, parameter.Value);
                // Parameters go in before the files, in the dictionary's order; each file is sent
                // as application/octet-stream under its field and file name.
                foreach (var item in fileItems) form.AddFormDataPart(item.FieldName, item.Name, RequestBody.Create(MediaType.Parse("application/octet-stream"), item.Bytes));

                var request = new Request.Builder().Url(url).Post(new CountingRequestBody(form.Build(), tag, this));
                foreach (var header in headers ?? new Dictionary<string, string>()) request.AddHeader(header.Key, header.Value);

                FileUploadResponse result;
                try
                {
                    // Execute blocks this pool thread; the body is read to the end as text
                    // whatever the status code.
                    var response = client.NewCall(request.Build()).Execute();
                    result = new FileUploadResponse(response.Body().String(), response.Code(), tag, NoHeaders);
                    Raise(response.IsSuccessful ? FileUploadCompleted : FileUploadError, result);
                }
                catch (Java.IO.IOException e)
                {
                    // No reply at all (an I/O failure) is reported with code -1 and the
                    // exception's message as the text.
                    result = new FileUploadResponse(e.Message, -1, tag, NoHeaders);
                    Raise(FileUploadError, result);
                }
                return result;
            });

        public void OnProgress(string tag, long bytesWritten, long contentLength) =>
            Raise(FileUploadProgress, new FileUploadProgress(bytesWritten, contentLength, tag));

        public void OnError(string tag, string error) =>
            Raise(FileUploadError, new FileUploadResponse(error, -1, tag, NoHeaders));

        /// <summary>
        /// The event's delegate is taken when Raise is called and invoked later on the main thread,
        /// so the upload thread never waits for handlers; with no subscriber nothing happens.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, T args) => Device.BeginInvokeOnMainThread(() => handler?.Invoke(this, args));
    }
}
