using System.IO;

namespace vNESLight.Misc
{
    /// <summary>
    /// Tells whether a file is an iNES ROM: it must start with the four bytes "NES" 0x1A.
    /// </summary>
    public class INESHeaderChecker
    {
        private static readonly byte[] Magic = { (byte)'N', (byte)'E', (byte)'S', 0x1A };

        /// <summary>
        /// Reads the first four bytes from the stream's current position (callers pass a stream
        /// at its start) and leaves the stream after them. A shorter stream is not valid.
        /// </summary>
        public bool IsValid(Stream stream)
        {
            byte[] header = new byte[Magic.Length];
            int read = 0;
            while (read < header.Length)
            {
                int count = stream.Read(header, read, header.Length - read);
                if (count <= 0) return false;
                read += count;
            }

            for (int i = 0; i < Magic.Length; i++)
            {
                if (header[i] != Magic[i]) return false;
            }
            return true;
        }
    }
}
