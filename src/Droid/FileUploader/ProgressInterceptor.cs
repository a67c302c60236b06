/*
 * Reports the progress of reading OkHttp response bodies. Once added to a client's interceptor
 * chain, ProgressInterceptor lets the request proceed and rebuilds the response with its body
 * wrapped in ProgressResponseBody. That body lazily wraps the original source in ProgressSource.
 * Each Read adds the chunk to a running total and sends the tag, the total and the content length
 * to the ICountProgressListener. An IOException during a read goes to OnError and is then
 * rethrown.
 */
using Java.Lang;
using Square.OkHttp3;
using Square.OkIO;
using System;

namespace ChatPointX.Droid.FileUploader
{
    public class ProgressResponseBody : ResponseBody
    {
        private ResponseBody responseBody;
        private ICountProgressListener progressListener;

        private string _tag;

        private IBufferedSource bufferedSource;

        public ProgressResponseBody(ResponseBody responseBody, string tag, ICountProgressListener progressListener)
        {
            this.responseBody = responseBody;
            this.progressListener = progressListener;
            _tag = tag;
        }

        public override MediaType ContentType()
        {
            return responseBody.ContentType();
        }

        public override IBufferedSource Source()
        {
            if (bufferedSource == null)
            {
                // Created once and cached, so repeated Source calls share one buffer and one
                // running byte count.
                bufferedSource = OkIO.Buffer(new ProgressSource(this, responseBody.Source()));
            }
            return bufferedSource;
        }

        public override long ContentLength()
        {
            // Delegates to the wrapped body, which returns -1 when the length is unknown; that
            // value reaches OnProgress unchanged.
            return responseBody.ContentLength();
        }

        public class ProgressSource : ForwardingSource
        {

            private long totalBytesRead;
            private ProgressResponseBody _parent;

            public ProgressSource(ProgressResponseBody parent, ISource source) : base(source)
            {
                _parent = parent;
            }

            public override long Read(OkBuffer p0, long p1)
            {
                try
                {
                    long bytesRead = base.Read(p0, p1);
                    // Read returns -1 at end of stream, which adds nothing here; reads of 8192 and
                    // then -1 report a total of 8192 twice.
                    totalBytesRead += bytesRead != -1 ? bytesRead : 0;
                    _parent?.progressListener.OnProgress(_parent._tag, totalBytesRead, _parent.ContentLength());
                    return bytesRead;
                }
                catch (Java.IO.IOException exception)
                {
                    _parent?.progressListener?.OnError(_parent._tag, exception.ToString());
                    // Rethrown so the code reading the body still sees the failure after the
                    // listener has been told.
                    throw;
                }
            }
        }
    }

    public class ProgressInterceptor : Java.Lang.Object, IInterceptor
    {
        private ICountProgressListener progressListener;
        private string _tag;
        public ProgressInterceptor(string tag, ICountProgressListener progressListener)
        {
            _tag = tag; 
            this.progressListener = progressListener;
        }

        public Response Intercept(IInterceptorChain p0)
        {
            var originalResponse = p0.Proceed(p0.Request());
            return originalResponse.NewBuilder().Body(new ProgressResponseBody(originalResponse.Body(), _tag, progressListener)).Build();
        }
    }
}
