using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace CommonHelper
{
    /// <summary>
    /// Exchanges strings over a stream such as a named pipe. Each string is framed as a four-byte
    /// length followed by its UTF-8 bytes, so one read returns exactly one written string.
    /// On Windows, writing to a pipe returns only once the other end has read everything written,
    /// since a server that disconnects discards the bytes not yet read.
    /// </summary>
    public class IPCHelper
    {
        private readonly Stream _stream;

        public IPCHelper(Stream stream)
        {
            _stream = stream;
        }

        public void WriteString(string content)
        {
            byte[] data = Encoding.UTF8.GetBytes(content);
            byte[] length = BitConverter.GetBytes(data.Length);
            _stream.Write(length, 0, length.Length);
            _stream.Write(data, 0, data.Length);
            _stream.Flush();

            // WaitForPipeDrain throws PlatformNotSupportedException off Windows.
            PipeStream pipe = _stream as PipeStream;
            if (pipe != null && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                pipe.WaitForPipeDrain();
            }
        }

        /// <summary>
        /// Returns null when the other side has closed before a whole string arrived.
        /// </summary>
        public string ReadString()
        {
            byte[] length = ReadBytes(sizeof(int));
            if (length == null)
            {
                return null;
            }

            byte[] data = ReadBytes(BitConverter.ToInt32(length, 0));
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = _stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    return null;
                }
                offset += read;
            }
            return buffer;
        }
    }
}
