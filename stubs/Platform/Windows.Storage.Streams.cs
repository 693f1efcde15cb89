// Stand-in (stubs/): a plain stand-in for the Windows Runtime stream members the parts call
// (Windows.Storage.Streams, AsBuffer, AsStreamForRead), not the host's own. Buffers are byte
// arrays and streams hand their I/O on to .NET streams.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public enum UnicodeEncoding { Utf8 }

    public interface IBuffer { }

    public interface IInputStream : IDisposable { }

    public interface IOutputStream : IDisposable
    {
        Task<uint> WriteAsync(IBuffer buffer);
    }

    /// <summary>Reads the bytes of one received buffer in order.</summary>
    public sealed class DataReader : IDisposable
    {
        readonly byte[] data;
        int position;
        internal DataReader(byte[] data) { this.data = data; }

        public uint UnconsumedBufferLength => (uint)(data.Length - position);

        public void ReadBytes(byte[] value)
        {
            Array.Copy(data, position, value, 0, value.Length);
            position += value.Length;
        }

        public void Dispose() { }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        internal readonly byte[] Bytes;
        internal ByteBuffer(byte[] bytes) { Bytes = bytes; }
    }

    /// <summary>A .NET stream seen as a Windows Runtime input or output stream.</summary>
    internal sealed class NetStream : IInputStream, IOutputStream
    {
        internal readonly Stream Stream;
        internal NetStream(Stream stream) { Stream = stream; }

        public async Task<uint> WriteAsync(IBuffer buffer)
        {
            var bytes = ((ByteBuffer)buffer).Bytes;
            await Stream.WriteAsync(bytes, 0, bytes.Length);
            return (uint)bytes.Length;
        }

        public void Dispose() => Stream.Dispose();
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source) => new ByteBuffer(source);
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStreamForRead(this IInputStream windowsRuntimeStream) => ((NetStream)windowsRuntimeStream).Stream;
    }
}
