// Stand-in for Square.OkIO: byte sources and sinks, their buffered forms and the in-memory buffer.
using System;
using System.IO;

namespace Square.OkIO
{
    /// <summary>Bytes to read. Read moves up to byteCount bytes into sink and returns how many, or -1 at the end.</summary>
    public interface ISource
    {
        long Read(OkBuffer sink, long byteCount);
    }

    public interface IBufferedSource : ISource
    {
        /// <summary>Everything left, up to the end.</summary>
        byte[] ReadByteArray();
    }

    /// <summary>Where bytes go. Write moves byteCount bytes out of source.</summary>
    public interface ISink
    {
        void Write(OkBuffer source, long byteCount);
        void Flush();
    }

    public interface IBufferedSink : ISink
    {
        IBufferedSink Write(byte[] source);
    }

    /// <summary>Bytes in memory, read from the front and written at the back.</summary>
    public sealed class OkBuffer : Java.Lang.Object, IBufferedSource, IBufferedSink
    {
        private byte[] data = new byte[OkIO.Segment];
        private int head, size;

        public long Size => size;

        internal void Write(byte[] source, int offset, int count)
        {
            if (head + size + count > data.Length)
            {
                var target = size + count > data.Length ? new byte[Math.Max(data.Length * 2, size + count)] : data;
                Array.Copy(data, head, target, 0, size);
                data = target;
                head = 0;
            }
            Array.Copy(source, offset, data, head + size, count);
            size += count;
        }

        internal byte[] ReadBytes(long byteCount)
        {
            var bytes = new byte[(int)Math.Min(byteCount, size)];
            Array.Copy(data, head, bytes, 0, bytes.Length);
            head += bytes.Length;
            size -= bytes.Length;
            return bytes;
        }

        public IBufferedSink Write(byte[] source)
        {
            Write(source, 0, source.Length);
            return this;
        }

        /// <summary>
        /// Moves fewer bytes when source holds less than byteCount; Okio's Buffer throws an
        /// out-of-bounds exception instead.
        /// </summary>
        public void Write(OkBuffer source, long byteCount)
        {
            var bytes = source.ReadBytes(byteCount);
            Write(bytes, 0, bytes.Length);
        }

        public long Read(OkBuffer sink, long byteCount)
        {
            if (size == 0) return -1;
            var bytes = ReadBytes(byteCount);
            sink.Write(bytes, 0, bytes.Length);
            return bytes.Length;
        }

        public byte[] ReadByteArray() => ReadBytes(size);

        public void Flush() { }
    }

    /// <summary>A source that hands every read to another; subclasses look at what passes.</summary>
    public abstract class ForwardingSource : Java.Lang.Object, ISource
    {
        private readonly ISource source;

        protected ForwardingSource(ISource source) => this.source = source;

        public virtual long Read(OkBuffer sink, long byteCount) => source.Read(sink, byteCount);
    }

    /// <summary>A sink that hands every write to another; subclasses look at what passes.</summary>
    public abstract class ForwardingSink : Java.Lang.Object, ISink
    {
        private readonly ISink sink;

        protected ForwardingSink(ISink sink) => this.sink = sink;

        public virtual void Write(OkBuffer source, long byteCount) => sink.Write(source, byteCount);

        public virtual void Flush() => sink.Flush();
    }

    public static class OkIO
    {
        internal const int Segment = 8192;

        /// <summary>Reads the source a segment at a time.</summary>
        public static IBufferedSource Buffer(ISource source) => new BufferedSource(source);

        /// <summary>Collects writes and passes them on a segment at a time, the rest on Flush.</summary>
        public static IBufferedSink Buffer(ISink sink) => new BufferedSink(sink);

        internal static ISource Source(Stream stream) => new StreamSource(stream);

        internal static ISink Sink(Stream stream) => new StreamSink(stream);

        private sealed class BufferedSource : IBufferedSource
        {
            private readonly ISource source;
            private readonly OkBuffer buffer = new OkBuffer();

            public BufferedSource(ISource source) => this.source = source;

            public long Read(OkBuffer sink, long byteCount) =>
                buffer.Size == 0 && source.Read(buffer, Segment) <= 0 ? -1 : buffer.Read(sink, byteCount);

            public byte[] ReadByteArray()
            {
                while (source.Read(buffer, Segment) > 0) { }
                return buffer.ReadByteArray();
            }
        }

        private sealed class BufferedSink : IBufferedSink
        {
            private readonly ISink sink;
            private readonly OkBuffer buffer = new OkBuffer();

            public BufferedSink(ISink sink) => this.sink = sink;

            public IBufferedSink Write(byte[] source)
            {
                buffer.Write(source);
                Emit();
                return this;
            }

            public void Write(OkBuffer source, long byteCount)
            {
                buffer.Write(source, byteCount);
                Emit();
            }

            public void Flush()
            {
                if (buffer.Size > 0) sink.Write(buffer, buffer.Size);
                sink.Flush();
            }

            private void Emit()
            {
                while (buffer.Size >= Segment) sink.Write(buffer, Segment);
            }
        }

        private sealed class StreamSource : ISource
        {
            private Stream stream;
            private readonly byte[] chunk = new byte[Segment];

            public StreamSource(Stream stream) => this.stream = stream;

            public long Read(OkBuffer sink, long byteCount)
            {
                if (stream == null) return -1;
                int count;
                try { count = stream.Read(chunk, 0, (int)Math.Min(byteCount, chunk.Length)); }
                catch (IOException e) { throw new Java.IO.IOException(e.Message, e); }
                // A byteCount of 0 also reads 0 and lands here, disposing the stream and ending
                // the source; Okio's stream source returns 0 for it and leaves closing the stream
                // to Close.
                if (count == 0)
                {
                    stream.Dispose();
                    stream = null;
                    return -1;
                }
                sink.Write(chunk, 0, count);
                return count;
            }
        }

        private sealed class StreamSink : ISink
        {
            private readonly Stream stream;

            public StreamSink(Stream stream) => this.stream = stream;

            public void Write(OkBuffer source, long byteCount)
            {
                try { stream.Write(source.ReadBytes(byteCount)); }
                catch (IOException e) { throw new Java.IO.IOException(e.Message, e); }
            }

            public void Flush() => stream.Flush();
        }
    }
}
