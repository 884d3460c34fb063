// Stand-in for Mono.Android: Android.Graphics (colours, bitmaps, canvas, paint, paths, geometry, typefaces).
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public struct Color : IEquatable<Color>
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            argb = (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public int ToArgb() => argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color Cyan => new Color(unchecked((int)0xFF00FFFF));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static Color Green => new Color(unchecked((int)0xFF00FF00));
        public static Color Magenta => new Color(unchecked((int)0xFFFF00FF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Transparent => new Color(0);
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));

        /// <summary>Parses #RRGGBB or #AARRGGBB (and the colour names Android knows), as Color.parseColor does.</summary>
        public static Color ParseColor(string colorString)
        {
            if (!string.IsNullOrEmpty(colorString) && colorString[0] == '#')
            {
                string hex = colorString.Substring(1);
                if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
                    return new Color(unchecked((int)(hex.Length == 6 ? value | 0xFF000000 : value)));
            }
            else
            {
                switch (colorString?.ToLowerInvariant())
                {
                    case "black": return Black;
                    case "blue": return Blue;
                    case "cyan": return Cyan;
                    case "gray": case "grey": return Gray;
                    case "green": return Green;
                    case "magenta": return Magenta;
                    case "red": return Red;
                    case "transparent": return Transparent;
                    case "white": return White;
                    case "yellow": return Yellow;
                }
            }
            throw new Java.Lang.IllegalArgumentException("Unknown color");
        }

        public static implicit operator int(Color color) => color.argb;

        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override string ToString() => "#" + argb.ToString("X8");
    }

    /// <summary>A bitmap: its size and, when it was decoded from a file or bytes, the encoded image it came from.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        byte[] encoded;
        CompressFormat encodedFormat;

        Bitmap(int width, int height, Config config)
        {
            Width = width;
            Height = height;
            GetConfig = config;
        }

        public int Width { get; }
        public int Height { get; }
        public Config GetConfig { get; }
        public bool IsRecycled { get; private set; }
        public int ByteCount => Width * Height * 4;

        public void Recycle() => IsRecycled = true;

        internal static Bitmap FromEncoded(byte[] data, int width, int height, CompressFormat format)
            => new Bitmap(width, height, Config.Argb8888) { encoded = data, encodedFormat = format };

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return new Bitmap(width, height, config);
        }

        public static Bitmap CreateBitmap(Bitmap src) => src.Copy();

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            bool swap = m != null && Math.Abs(m.Rotation % 180) == 90;
            return x == 0 && y == 0 && width == source.Width && height == source.Height && (m == null || m.Rotation % 360 == 0)
                ? source.Copy()
                : new Bitmap(swap ? height : width, swap ? width : height, source.GetConfig);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
            => dstWidth == src.Width && dstHeight == src.Height ? src.Copy() : new Bitmap(dstWidth, dstHeight, src.GetConfig);

        Bitmap Copy() => new Bitmap(Width, Height, GetConfig) { encoded = encoded, encodedFormat = encodedFormat };

        /// <summary>
        /// Writes the bitmap in the given format. The stand-in has no image encoder: it can write only the encoded image a
        /// bitmap was decoded from (in that image's format) and returns false otherwise.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (IsRecycled || encoded == null || format != encodedFormat)
                return false;
            stream.Write(encoded, 0, encoded.Length);
            return true;
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.FromResult(Compress(format, quality, stream));

        public sealed class CompressFormat : Java.Lang.Object
        {
            readonly string name;

            CompressFormat(string name)
            {
                this.name = name;
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");
            public static CompressFormat Png { get; } = new CompressFormat("PNG");

            public override string ToString() => name;
        }

        public sealed class Config : Java.Lang.Object
        {
            Config()
            {
            }

            public static Config Argb8888 { get; } = new Config();
        }
    }

    /// <summary>Reads the size of PNG and JPEG images; the pixels are not decoded.</summary>
    public class BitmapFactory : Java.Lang.Object
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            byte[] bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Decode(bytes, opts);
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
                return null;
            return Decode(File.ReadAllBytes(pathName), opts);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return Decode(ms.ToArray(), null);
            }
        }

        static Bitmap Decode(byte[] bytes, Options opts)
        {
            Bitmap.CompressFormat format;
            int width, height;
            if (!ReadSize(bytes, out width, out height, out format))
                return null;
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
                if (opts.InJustDecodeBounds)
                    return null;
                if (opts.InSampleSize > 1)
                {
                    int sample = 1;
                    while (sample * 2 <= opts.InSampleSize)
                        sample *= 2;
                    return Bitmap.CreateScaledBitmap(Bitmap.FromEncoded(bytes, width, height, format), Math.Max(1, width / sample), Math.Max(1, height / sample), true);
                }
            }
            return Bitmap.FromEncoded(bytes, width, height, format);
        }

        static bool ReadSize(byte[] b, out int width, out int height, out Bitmap.CompressFormat format)
        {
            width = height = 0;
            format = null;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
            {
                width = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                height = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                format = Bitmap.CompressFormat.Png;
                return width > 0 && height > 0;
            }
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < b.Length)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    byte marker = b[i + 1];
                    int segment = b[i + 2] << 8 | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = b[i + 5] << 8 | b[i + 6];
                        width = b[i + 7] << 8 | b[i + 8];
                        format = Bitmap.CompressFormat.Jpeg;
                        return width > 0 && height > 0;
                    }
                    i += 2 + segment;
                }
            }
            return false;
        }

        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutHeight { get; set; }
            public int OutWidth { get; set; }
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal float Rotation { get; private set; }

        public virtual bool PostRotate(float degrees)
        {
            Rotation += degrees;
            return true;
        }

        public virtual bool PreRotate(float degrees)
        {
            Rotation += degrees;
            return true;
        }
    }

    /// <summary>A canvas that draws onto a bitmap; the stand-in has no rasteriser, so drawing leaves the pixels as they are.</summary>
    public class Canvas : Java.Lang.Object
    {
        int saves;

        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public virtual int Save() => ++saves;
        public virtual void Restore() { if (saves > 0) saves--; }
        public virtual bool ClipPath(Path path) => true;
        public virtual void DrawColor(Color color) { }
        public virtual void DrawPath(Path path, Paint paint) { }
        public virtual void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
        public virtual void DrawRect(RectF rect, Paint paint) { }
        public virtual void DrawText(string text, float x, float y, Paint paint) { }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        Dither = 4,
        FilterBitmap = 2,
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint([Android.Runtime.GeneratedEnum] PaintFlags flags)
        {
            AntiAlias = (flags & PaintFlags.AntiAlias) != 0;
            Dither = (flags & PaintFlags.Dither) != 0;
        }

        public Color Color { get; set; } = Color.Black;
        public bool AntiAlias { get; set; }
        public bool Dither { get; set; }
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; } = 12f;
        public Cap StrokeCap { get; set; }
        public Join StrokeJoin { get; set; }
        public Style CurrentStyle { get; private set; }

        public virtual void SetStyle(Style style) => CurrentStyle = style;

        public sealed class Cap : Java.Lang.Object
        {
            public static Cap Butt { get; } = new Cap();
            public static Cap Round { get; } = new Cap();
            public static Cap Square { get; } = new Cap();
        }

        public sealed class Join : Java.Lang.Object
        {
            public static Join Bevel { get; } = new Join();
            public static Join Miter { get; } = new Join();
            public static Join Round { get; } = new Join();
        }

        public sealed class Style : Java.Lang.Object
        {
            public static Style Fill { get; } = new Style();
            public static Style FillAndStroke { get; } = new Style();
            public static Style Stroke { get; } = new Style();
        }
    }

    /// <summary>A path, kept as the list of its drawing operations.</summary>
    public class Path : Java.Lang.Object
    {
        public System.Collections.Generic.List<string> Operations { get; } = new System.Collections.Generic.List<string>();

        public virtual void MoveTo(float x, float y) => Operations.Add("M " + x + " " + y);
        public virtual void LineTo(float x, float y) => Operations.Add("L " + x + " " + y);
        public virtual void QuadTo(float x1, float y1, float x2, float y2) => Operations.Add("Q " + x1 + " " + y1 + " " + x2 + " " + y2);
        public virtual void AddRoundRect(RectF rect, float rx, float ry, Direction dir) => Operations.Add("RR " + rect.Left + " " + rect.Top + " " + rect.Right + " " + rect.Bottom + " " + rx + " " + ry);
        public virtual void Close() => Operations.Add("Z");
        public virtual void Reset() => Operations.Clear();
        public bool IsEmpty => Operations.Count == 0;

        public sealed class Direction : Java.Lang.Object
        {
            public static Direction Ccw { get; } = new Direction();
            public static Direction Cw { get; } = new Direction();
        }
    }

    public class PointF : Java.Lang.Object
    {
        public PointF()
        {
        }

        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }

    public sealed class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public int CenterX() => (Left + Right) >> 1;
        public int CenterY() => (Top + Bottom) >> 1;
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            public static Mode Multiply { get; } = new Mode();
            public static Mode SrcAtop { get; } = new Mode();
            public static Mode SrcIn { get; } = new Mode();
        }
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static Typeface Default { get; } = new Typeface("sans-serif");
        public static Typeface Monospace { get; } = new Typeface("monospace");

        /// <summary>Loads a font from the app's assets (the file must exist there).</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            mgr.Open(path).Dispose();
            return new Typeface(path);
        }
    }
}
