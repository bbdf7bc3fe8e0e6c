using System.IO;
using System.Linq;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core.Serialization
{
    /// <summary>
    /// This class should be used to check if 2 streams match, this class was taken from a stackoverflow which was 
    /// also populated from the microsoft page here: http://msdn.microsoft.com/en-us/library/system.io.stream.aspx
    /// </summary>
    public class BinaryCompare
    {

        /// <summary>
        /// Passing a null array throws from the MemoryStream constructor; it does not return false.
        /// </summary>
        public static bool ByteArrayEquals(byte[] array1, byte[] array2)
        {
            using (var stream1 = new MemoryStream(array1))
            {
                using (var stream2 = new MemoryStream(array2))
                {
                    return StreamEquals(stream1, stream2);
                }
            }
        }

        public static bool FileEquals(string fileName1, string fileName2)
        {
            // FileMode.Open throws if either file is missing. Both streams are closed on every
            // path.
            using (var stream1 = new FileStream(fileName1, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var stream2 = new FileStream(fileName2, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return StreamEquals(stream1, stream2);
                }
            }
        }

        /// <summary>
        /// Compares the contents of one stream with another.
        /// </summary>
        /// <param name="stream1"></param>
        /// <param name="stream2"></param>
        /// <returns>True if the comparison was a match, otherwise false</returns>
        public static bool StreamEquals(Stream stream1, Stream stream2)
        {
            byte[] buffer1 = new byte[2048];
            byte[] buffer2 = new byte[2048];
            while (true)
            {
                // Both streams are read in 2048-byte blocks, in step. The loop ends at the first
                // read where the counts or the bytes differ.
                int count1 = stream1.Read(buffer1, 0, 2048);
                int count2 = stream2.Read(buffer2, 0, 2048);

                if (count1 != count2)
                    return false;

                // A zero count on both sides at the same read means both ends were reached
                // together, so the contents are equal.
                if (count1 == 0)
                    return true;

                // You might replace the following with an efficient "memcmp"
                if (!buffer1.Take(count1).SequenceEqual(buffer2.Take(count2)))
                    return false;
            }
        }
    }
}
