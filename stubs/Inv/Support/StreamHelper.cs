// Stands in for the stream helper of the Inv framework (Inv.Support): reading a stream into a buffer.
using System.IO;

namespace Inv.Support
{
    public static class StreamHelper
    {
        // Fills Buffer from the stream, reporting the bytes read so far to ProgressAction (if any) after each read.
        public static void ReadByteArray(this Stream Stream, byte[] Buffer, Action<int> ProgressAction)
        {
            var Offset = 0;
            while (Offset < Buffer.Length)
            {
                var Count = Stream.Read(Buffer, Offset, Buffer.Length - Offset);
                if (Count == 0)
                    throw new EndOfStreamException();
                Offset += Count;
                ProgressAction?.Invoke(Offset);
            }
        }
    }
}
