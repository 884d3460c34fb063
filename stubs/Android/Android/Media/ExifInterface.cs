// Stand-in for Mono.Android: Android.Media.ExifInterface and Orientation (the EXIF orientation of a JPEG file).
using System.IO;

namespace Android.Media
{
    public enum Orientation
    {
        FlipHorizontal = 2,
        FlipVertical = 4,
        Normal = 1,
        Rotate180 = 3,
        Rotate270 = 8,
        Rotate90 = 6,
        Transpose = 5,
        Transverse = 7,
        Undefined = 0,
    }

    /// <summary>Reads the integer tags of a JPEG file's EXIF block (IFD0).</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";

        readonly byte[] data;

        public ExifInterface(string filename)
        {
            if (filename == null)
                throw new Java.Lang.NullPointerException("filename cannot be null");
            data = File.ReadAllBytes(filename);
        }

        public ExifInterface(Stream inputStream)
        {
            using (var ms = new MemoryStream())
            {
                inputStream.CopyTo(ms);
                data = ms.ToArray();
            }
        }

        public int GetAttributeInt(string tag, int defaultValue)
        {
            // Any tag other than Orientation gives the default value here, whereas Android's class
            // reads every integer tag it knows.
            if (tag != TagOrientation)
                return defaultValue;
            int? value = ReadIfd0Short(0x0112);
            return value ?? defaultValue;
        }

        int? ReadIfd0Short(int wantedTag)
        {
            byte[] b = data;
            // Only JPEG data is parsed; other formats give null and so the default, unlike
            // Android, which also reads formats such as PNG and WebP.
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8)
                return null;
            int i = 2;
            while (i + 4 <= b.Length && b[i] == 0xFF)
            {
                int marker = b[i + 1];
                int length = b[i + 2] << 8 | b[i + 3];
                if (marker == 0xE1 && i + 10 <= b.Length && b[i + 4] == 'E' && b[i + 5] == 'x' && b[i + 6] == 'i' && b[i + 7] == 'f')
                    return ReadTiff(b, i + 10, wantedTag);
                if (marker == 0xDA)
                    break;
                i += 2 + length;
            }
            return null;
        }

        static int? ReadTiff(byte[] b, int tiff, int wantedTag)
        {
            if (tiff + 8 > b.Length)
                return null;
            bool little = b[tiff] == 'I';
            int U16(int p) => little ? b[p] | b[p + 1] << 8 : b[p] << 8 | b[p + 1];
            int U32(int p) => little ? b[p] | b[p + 1] << 8 | b[p + 2] << 16 | b[p + 3] << 24 : b[p] << 24 | b[p + 1] << 16 | b[p + 2] << 8 | b[p + 3];
            int ifd = tiff + U32(tiff + 4);
            if (ifd + 2 > b.Length)
                return null;
            int count = U16(ifd);
            for (int n = 0; n < count; n++)
            {
                int entry = ifd + 2 + n * 12;
                if (entry + 12 > b.Length)
                    return null;
                if (U16(entry) == wantedTag)
                    return U16(entry + 8);
            }
            return null;
        }
    }
}
