// Stand-in for Square.OkHttp3: requests, multipart bodies, interceptors and calls, sent for real over System.Net.Http.HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Square.OkIO;

namespace Square.OkHttp3
{
    public sealed class MediaType : Java.Lang.Object
    {
        private readonly string value;

        private MediaType(string value) => this.value = value;

        public static MediaType Parse(string @string) => new MediaType(@string);

        public override string ToString() => value;
    }

    public abstract class RequestBody : Java.Lang.Object
    {
        public abstract MediaType ContentType();

        /// <summary>-1 when not known beforehand.</summary>
        public virtual long ContentLength() => -1;

        public abstract void WriteTo(IBufferedSink sink);

        public static RequestBody Create(MediaType contentType, byte[] content) => new BytesBody(contentType, content);

        private sealed class BytesBody : RequestBody
        {
            private readonly MediaType type;
            private readonly byte[] content;

            public BytesBody(MediaType type, byte[] content)
            {
                this.type = type;
                this.content = content;
            }

            public override MediaType ContentType() => type;
            public override long ContentLength() => content.Length;
            public override void WriteTo(IBufferedSink sink) => sink.Write(content);
        }
    }

    /// <summary>A multipart body: each part a header block, its bytes and a line break, then the closing boundary.</summary>
    public sealed class MultipartBody : RequestBody
    {
        public static readonly MediaType Form = MediaType.Parse("multipart/form-data");

        private readonly MediaType type;
        private readonly string boundary;
        private readonly List<(byte[] Head, RequestBody Body)> parts;

        private MultipartBody(MediaType type, string boundary, List<(byte[], RequestBody)> parts)
        {
            this.type = type;
            this.boundary = boundary;
            this.parts = parts;
        }

        private static readonly byte[] CrLf = { 13, 10 };
        private byte[] Tail => Encoding.UTF8.GetBytes($"--{boundary}--\r\n");

        public override MediaType ContentType() => MediaType.Parse($"{type}; boundary={boundary}");

        public override long ContentLength()
        {
            long length = Tail.Length;
            foreach (var (head, body) in parts)
            {
                var bodyLength = body.ContentLength();
                if (bodyLength < 0) return -1;
                length += head.Length + bodyLength + CrLf.Length;
            }
            return length;
        }

        public override void WriteTo(IBufferedSink sink)
        {
            foreach (var (head, body) in parts)
            {
                sink.Write(head);
                body.WriteTo(sink);
                sink.Write(CrLf);
            }
            sink.Write(Tail);
        }

        public sealed class Builder
        {
            private readonly string boundary;
            private MediaType type = MediaType.Parse("multipart/mixed");
            private readonly List<(byte[], RequestBody)> parts = new List<(byte[], RequestBody)>();

            public Builder() : this(Guid.NewGuid().ToString()) { }

            public Builder(string boundary) => this.boundary = boundary;

            public Builder SetType(MediaType type)
            {
                this.type = type;
                return this;
            }

            public Builder AddFormDataPart(string name, string value) =>
                AddFormDataPart(name, null, Create(null, Encoding.UTF8.GetBytes(value ?? "")));

            public Builder AddFormDataPart(string name, string filename, RequestBody body)
            {
                var head = new StringBuilder($"--{boundary}\r\nContent-Disposition: form-data; name=\"{Quote(name)}\"");
                if (filename != null) head.Append($"; filename=\"{Quote(filename)}\"");
                // Part headers stop at Content-Type in this stub; OkHttp also writes a
                // Content-Length header for each part whose body length is known, so the bytes
                // sent differ from the real library's.
                if (body.ContentType() != null) head.Append($"\r\nContent-Type: {body.ContentType()}");
                head.Append("\r\n\r\n");
                parts.Add((Encoding.UTF8.GetBytes(head.ToString()), body));
                return this;
            }

            private static string Quote(string text) => text.Replace("\"", "%22").Replace("\r", "%0D").Replace("\n", "%0A");

            /// <summary>
            /// Builds with no parts in this stub, giving just the closing boundary; OkHttp's Build
            /// throws IllegalStateException when no part was added.
            /// </summary>
            public MultipartBody Build() => new MultipartBody(type, boundary, parts.ToList());
        }
    }

    public sealed class Request : Java.Lang.Object
    {
        private Request(string url, string method, List<KeyValuePair<string, string>> headers, RequestBody body)
        {
            Url = url;
            Method = method;
            Headers = headers;
            Body = body;
        }

        internal string Url { get; }
        internal string Method { get; }
        internal List<KeyValuePair<string, string>> Headers { get; }
        internal RequestBody Body { get; }

        public sealed class Builder
        {
            private string url;
            private string method = "GET";
            private RequestBody body;
            private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();

            /// <summary>
            /// Stores the string unchecked, and Build accepts a null url; OkHttp parses the url
            /// here, throwing IllegalArgumentException when it is malformed, and its Build throws
            /// when no url was set.
            /// </summary>
            public Builder Url(string url)
            {
                this.url = url;
                return this;
            }

            public Builder AddHeader(string name, string value)
            {
                headers.Add(new KeyValuePair<string, string>(name, value));
                return this;
            }

            public Builder Post(RequestBody body)
            {
                method = "POST";
                this.body = body;
                return this;
            }

            public Request Build() => new Request(url, method, headers.ToList(), body);
        }
    }

    public abstract class ResponseBody : Java.Lang.Object
    {
        public abstract MediaType ContentType();

        /// <summary>-1 when the server did not say.</summary>
        public abstract long ContentLength();

        public abstract IBufferedSource Source();

        /// <summary>The whole body as UTF-8 text.</summary>
        public string String() => Encoding.UTF8.GetString(Source().ReadByteArray());
    }

    public sealed class Response : Java.Lang.Object
    {
        private readonly int code;
        private readonly ResponseBody body;

        internal Response(int code, ResponseBody body)
        {
            this.code = code;
            this.body = body;
        }

        public int Code() => code;

        public bool IsSuccessful => code >= 200 && code < 300;

        public ResponseBody Body() => body;

        public Builder NewBuilder() => new Builder(this);

        public sealed class Builder
        {
            private readonly int code;
            private ResponseBody body;

            internal Builder(Response response)
            {
                code = response.code;
                body = response.body;
            }

            public Builder Body(ResponseBody body)
            {
                this.body = body;
                return this;
            }

            public Response Build() => new Response(code, body);
        }
    }

    public interface IInterceptor
    {
        Response Intercept(IInterceptorChain chain);
    }

    public interface IInterceptorChain
    {
        Request Request();
        Response Proceed(Request request);
    }

    public interface ICall
    {
        /// <summary>Sends the request and waits for the response headers; throws Java.IO.IOException when it cannot.</summary>
        Response Execute();
    }

    public class OkHttpClient : Java.Lang.Object
    {
        /// <summary>
        /// One shared HttpClient with its default 100-second timeout for a whole call;
        /// OkHttpClient's defaults are 10-second connect, read and write timeouts.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();
        private readonly IInterceptor[] networkInterceptors;

        public OkHttpClient() : this(Array.Empty<IInterceptor>()) { }

        private OkHttpClient(IInterceptor[] networkInterceptors) => this.networkInterceptors = networkInterceptors;

        public ICall NewCall(Request request) => new Call(this, request);

        public sealed class Builder
        {
            private readonly List<IInterceptor> networkInterceptors = new List<IInterceptor>();

            public Builder AddNetworkInterceptor(IInterceptor interceptor)
            {
                networkInterceptors.Add(interceptor);
                return this;
            }

            public OkHttpClient Build() => new OkHttpClient(networkInterceptors.ToArray());
        }

        private sealed class Call : ICall
        {
            private readonly OkHttpClient client;
            private readonly Request request;

            public Call(OkHttpClient client, Request request)
            {
                this.client = client;
                this.request = request;
            }

            /// <summary>
            /// A call may be executed any number of times here, each sending the request again;
            /// OkHttp throws IllegalStateException on a second Execute.
            /// </summary>
            public Response Execute() => new Chain(client, 0, request).Proceed(request);
        }

        /// <summary>Each interceptor in turn, then the network.</summary>
        private sealed class Chain : IInterceptorChain
        {
            private readonly OkHttpClient client;
            private readonly int index;
            private readonly Request request;

            public Chain(OkHttpClient client, int index, Request request)
            {
                this.client = client;
                this.index = index;
                this.request = request;
            }

            public Request Request() => request;

            /// <summary>
            /// Only network interceptors run, and they see the caller's headers as given; in OkHttp
            /// the bridge first adds Content-Type, Content-Length, Host and similar headers, and a
            /// network interceptor must call Proceed exactly once, which is not checked here.
            /// </summary>
            public Response Proceed(Request request) => index < client.networkInterceptors.Length
                ? client.networkInterceptors[index].Intercept(new Chain(client, index + 1, request))
                : Send(request);
        }

        /// <summary>
        /// Sends over HttpClient. Content-Type and Content-Length come from the body, as OkHttp's bridge
        /// sets them, whatever headers the caller gave; the response body is read as it arrives.
        /// </summary>
        private static Response Send(Request request)
        {
            var message = new HttpRequestMessage(new HttpMethod(request.Method), request.Url);
            if (request.Body != null) message.Content = new BodyContent(request.Body);
            foreach (var header in request.Headers) message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            try
            {
                var response = http.Send(message, HttpCompletionOption.ResponseHeadersRead);
                var headers = response.Content.Headers;
                var type = headers.ContentType == null ? null : MediaType.Parse(headers.ContentType.ToString());
                return new Response((int)response.StatusCode, new StreamBody(type, headers.ContentLength ?? -1, response.Content.ReadAsStream()));
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is IOException)
            {
                throw new Java.IO.IOException(e.Message, e);
            }
        }

        private sealed class BodyContent : HttpContent
        {
            private readonly RequestBody body;

            public BodyContent(RequestBody body)
            {
                this.body = body;
                if (body.ContentType() != null) Headers.TryAddWithoutValidation("Content-Type", body.ContentType().ToString());
            }

            protected override void SerializeToStream(Stream stream, TransportContext context, CancellationToken cancellationToken)
            {
                var sink = OkIO.OkIO.Buffer(OkIO.OkIO.Sink(stream));
                body.WriteTo(sink);
                sink.Flush();
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                SerializeToStream(stream, context, default);
                return Task.CompletedTask;
            }

            protected override bool TryComputeLength(out long length)
            {
                length = body.ContentLength();
                return length >= 0;
            }
        }

        private sealed class StreamBody : ResponseBody
        {
            private readonly MediaType type;
            private readonly long length;
            private readonly IBufferedSource source;

            public StreamBody(MediaType type, long length, Stream stream)
            {
                this.type = type;
                this.length = length;
                source = OkIO.OkIO.Buffer(OkIO.OkIO.Source(stream));
            }

            public override MediaType ContentType() => type;
            public override long ContentLength() => length;
            public override IBufferedSource Source() => source;
        }
    }
}
