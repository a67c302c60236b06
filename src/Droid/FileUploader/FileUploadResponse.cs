/*
 * Immutable upload result holding the server message, status code, caller tag and a read-only
 * header map.
 */
using System.Collections.Generic;

namespace ChatPointX.Droid.FileUploader
{
    public class FileUploadResponse
    {
        public string Tag { get; }
        public string Message { get; }
        public int StatusCode { get; }
        public IReadOnlyDictionary<string, string> Headers { get; }

        /// <summary>
        /// All four arguments are stored as given, with no null checks.
        /// </summary>
        public FileUploadResponse(string message, int statuCode, string tag, IReadOnlyDictionary<string, string> headers)
        {
            Message = message;
            StatusCode = statuCode;
            Tag = tag;
            Headers = headers;
        }
    }
}
