/*
 * Contract for uploading files to a URL, one at a time or as an array, from either FilePathItem or
 * FileBytesItem values. Headers, form parameters and a multipart boundary are optional on every
 * overload. Each overload returns a task that yields a FileUploadResponse. Three events cover
 * completion, failure and progress. Only the array overloads take an explicit tag. Both
 * FileUploadResponse and FileUploadProgress have a Tag field that can tell uploads apart.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChatPointX.Droid.FileUploader
{
    public interface IFileUploader
    {
        event System.EventHandler<FileUploadResponse> FileUploadCompleted;
        event System.EventHandler<FileUploadResponse> FileUploadError;
        /// <summary>
        /// Progress events carry a FileUploadProgress, whose Percentage is computed from bytes sent
        /// over total length.
        /// </summary>
        event System.EventHandler<FileUploadProgress> FileUploadProgress;

        Task<FileUploadResponse> UploadFileAsync(string url,
                                                    FilePathItem fileItem,
                                                    IDictionary<string, string> headers = null,
                                                    IDictionary<string, string> parameters = null,
                                                    string boundary = null
            );

        /// <summary>
        /// The tag is required here, placed before the optional arguments, so it must be passed
        /// positionally or by name.
        /// </summary>
        Task<FileUploadResponse> UploadFileAsync(string url,
                                                        FilePathItem[] fileItems,
                                                        string tag,
                                                        IDictionary<string, string> headers = null,
                                                        IDictionary<string, string> parameters = null,
                                                        string boundary = null
            );

        /// <summary>
        /// FileBytesItem overloads mirror the FilePathItem ones, with the same optional headers,
        /// parameters and boundary.
        /// </summary>
        Task<FileUploadResponse> UploadFileAsync(string url,
                                                        FileBytesItem fileItem,
                                                        IDictionary<string, string> headers = null,
                                                        IDictionary<string, string> parameters = null,
                                                        string boundary = null
            );

        Task<FileUploadResponse> UploadFileAsync(string url,
                                                        FileBytesItem[] fileItems,
                                                        string tag,
                                                        IDictionary<string, string> headers = null,
                                                        IDictionary<string, string> parameters = null,
                                                        string boundary = null
            );

    }
}
