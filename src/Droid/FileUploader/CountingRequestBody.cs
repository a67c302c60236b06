/*
 * Wraps an OkHttp request body so that writing it also reports progress. WriteTo routes the inner
 * body's bytes through a CountingSink, which passes them on and calls the listener with the
 * running count whenever the whole percentage changes. Content type and length come straight from
 * the wrapped body.
 */
using Square.OkHttp3;
using Square.OkIO;

namespace ChatPointX.Droid.FileUploader
{
    /// <summary>
    /// Sends another body unchanged and tells the listener how many bytes have gone out of how many,
    /// each time the whole percentage moves.
    /// </summary>
    public class CountingRequestBody : RequestBody
    {
        private readonly RequestBody body;
        private readonly string tag;
        private readonly ICountProgressListener listener;

        public CountingRequestBody(RequestBody body, string tag, ICountProgressListener listener)
        {
            this.body = body;
            this.tag = tag;
            this.listener = listener;
        }

        public override MediaType ContentType() => body.ContentType();

        public override long ContentLength() => body.ContentLength();

        public override void WriteTo(IBufferedSink sink)
        {
            // The counting sink sits under a buffer, so the inner body's writes reach it in
            // chunks; the flush pushes the last buffered bytes through before WriteTo returns.
            var counting = OkIO.Buffer(new CountingSink(this, sink));
            body.WriteTo(counting);
            counting.Flush();
        }

        private class CountingSink : ForwardingSink
        {
            private readonly CountingRequestBody parent;
            private long written;
            /// <summary>
            /// Starts at -1 so the first write always reports, even at 0%.
            /// </summary>
            private long lastPercent = -1;

            public CountingSink(CountingRequestBody parent, ISink sink) : base(sink) => this.parent = parent;

            public override void Write(OkBuffer source, long byteCount)
            {
                base.Write(source, byteCount);
                written += byteCount;
                var total = parent.ContentLength();
                // Integer percent, e.g. 250 of 1000 bytes gives 25; with a length of 0 or less it
                // stays 0, so only the first write reports.
                var percent = total > 0 ? written * 100 / total : 0;
                if (percent == lastPercent) return;
                lastPercent = percent;
                parent.listener.OnProgress(parent.tag, written, total);
            }
        }
    }
}
