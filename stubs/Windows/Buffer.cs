// Stands in for Windows.Storage.Streams.IBuffer (Windows Runtime) and the ToArray extension that
// .NET gives it (System.Runtime.WindowsRuntime): here a buffer is a byte array.
namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }
        uint Length { get; set; }
    }

    public class Buffer : IBuffer
    {
        internal readonly byte[] m_Data;

        public Buffer(byte[] data)
        {
            m_Data = data ?? new byte[0];
            Length = (uint)m_Data.Length;
        }

        public uint Capacity { get { return (uint)m_Data.Length; } }
        public uint Length { get; set; }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    using global::Windows.Storage.Streams;

    public static class WindowsRuntimeBufferExtensions
    {
        public static byte[] ToArray(this IBuffer source)
        {
            global::Windows.Storage.Streams.Buffer buffer = (global::Windows.Storage.Streams.Buffer)source;
            byte[] result = new byte[buffer.Length];
            Array.Copy(buffer.m_Data, result, result.Length);
            return result;
        }
    }
}
