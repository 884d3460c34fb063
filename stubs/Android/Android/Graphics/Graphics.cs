// Stand-in for Mono.Android: Android.Graphics (colours, bitmaps, canvas, paint, paths, geometry, typefaces). Bitmaps,
// canvas, paint, paths and matrices do their real work through SkiaSharp (decode, scale, rotate, draw, encode).
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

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
                // Only these ten names (grey included) are known here; Android's parseColor also
                // accepts names such as darkgray, lightgray, aqua, lime, navy and silver, which
                // throw here.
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

    /// <summary>A bitmap: its pixels (a SkiaSharp bitmap), which it can scale, rotate and encode as JPEG or PNG.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        Bitmap(SKBitmap skia, Config config)
        {
            Skia = skia;
            GetConfig = config;
        }

        internal SKBitmap Skia { get; }

        public int Width => Skia.Width;
        public int Height => Skia.Height;
        public Config GetConfig { get; }
        public bool IsRecycled { get; private set; }
        public int ByteCount => Skia.ByteCount;

        /// <summary>
        /// Recycle only sets IsRecycled: the pixels stay usable and only Compress checks the flag,
        /// unlike Android, where getPixels or createBitmap on a recycled bitmap throws.
        /// </summary>
        public void Recycle() => IsRecycled = true;

        internal static Bitmap Wrap(SKBitmap skia) => new Bitmap(skia, Config.Argb8888);

        static SKBitmap New(int width, int height)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            var skia = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
            skia.Erase(SKColors.Transparent);
            return skia;
        }

        /// <summary>A new bitmap of the given size, all pixels transparent.</summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(New(width, height), config);

        /// <summary>A new bitmap with the given ARGB colours, row after row.</summary>
        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
        {
            SKBitmap skia = New(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    skia.SetPixel(x, y, new SKColor(unchecked((uint)colors[y * width + x])));
            return new Bitmap(skia, config);
        }

        /// <summary>
        /// Always a new copy here; Android returns the source itself when it is immutable and the
        /// whole area is taken untransformed.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap src) => CreateBitmap(src, 0, 0, src.Width, src.Height, null, false);

        /// <summary>The given part of the source, transformed by the matrix (e.g. turned 90 degrees, which swaps the sides).</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // No bounds check on x, y, width and height here, where Android throws
            // IllegalArgumentException when the area reaches past the source.
            SKMatrix matrix = m?.Skia ?? SKMatrix.Identity;
            SKRect bounds = matrix.MapRect(new SKRect(0, 0, width, height));
            SKBitmap skia = New((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(skia))
            using (var image = SKImage.FromBitmap(source.Skia))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(matrix);
                canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), Sampling(filter));
            }
            return new Bitmap(skia, source.GetConfig);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            SKBitmap skia = New(dstWidth, dstHeight);
            using (var canvas = new SKCanvas(skia))
            using (var image = SKImage.FromBitmap(src.Skia))
                canvas.DrawImage(image, new SKRect(0, 0, dstWidth, dstHeight), Sampling(filter));
            return new Bitmap(skia, src.GetConfig);
        }

        static SKSamplingOptions Sampling(bool filter) => filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);

        /// <summary>The pixels of the given area as ARGB colours, stride ints a row.</summary>
        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            for (int row = 0; row < height; row++)
                for (int col = 0; col < width; col++)
                    pixels[offset + row * stride + col] = unchecked((int)(uint)Skia.GetPixel(x + col, y + row));
        }

        /// <summary>Writes the bitmap to the stream encoded in the given format (quality 0-100 for JPEG).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (IsRecycled)
                throw new Java.Lang.IllegalStateException("Can't compress a recycled bitmap");
            // Quality is clamped to 0..100 here, so 150 encodes as 100, while Android throws
            // IllegalArgumentException for a quality outside that range.
            using (var image = SKImage.FromBitmap(Skia))
            using (SKData data = image.Encode(format.Skia, Math.Max(0, Math.Min(100, quality))))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
            }
            return true;
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.Run(() => Compress(format, quality, stream));

        public sealed class CompressFormat : Java.Lang.Object
        {
            readonly string name;

            CompressFormat(string name, SKEncodedImageFormat skia)
            {
                this.name = name;
                Skia = skia;
            }

            internal SKEncodedImageFormat Skia { get; }

            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG", SKEncodedImageFormat.Jpeg);
            public static CompressFormat Png { get; } = new CompressFormat("PNG", SKEncodedImageFormat.Png);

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

    /// <summary>Decodes images (JPEG, PNG and the other formats SkiaSharp reads); null when the data is not an image.</summary>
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

        /// <summary>With InJustDecodeBounds only the size is read; InSampleSize (rounded down to a power of 2) shrinks each side.</summary>
        static Bitmap Decode(byte[] bytes, Options opts)
        {
            SKImageInfo info;
            using (var codec = SKCodec.Create(new MemoryStream(bytes)))
            {
                // Data that is not an image returns null with the options untouched here; Android
                // sets OutWidth and OutHeight to -1 then.
                if (codec == null)
                    return null;
                info = codec.Info;
            }
            if (opts != null)
            {
                opts.OutWidth = info.Width;
                opts.OutHeight = info.Height;
                if (opts.InJustDecodeBounds)
                    return null;
            }
            SKBitmap skia = SKBitmap.Decode(bytes, new SKImageInfo(info.Width, info.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            if (skia == null)
                return null;
            Bitmap bitmap = Bitmap.Wrap(skia);
            if (opts != null && opts.InSampleSize > 1)
            {
                int sample = 1;
                while (sample * 2 <= opts.InSampleSize)
                    sample *= 2;
                bitmap = Bitmap.CreateScaledBitmap(bitmap, Math.Max(1, info.Width / sample), Math.Max(1, info.Height / sample), true);
            }
            return bitmap;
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
        internal SKMatrix Skia { get; private set; } = SKMatrix.Identity;

        public virtual bool PostRotate(float degrees)
        {
            Skia = Skia.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }

        public virtual bool PreRotate(float degrees)
        {
            Skia = Skia.PreConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }

    /// <summary>A canvas that draws onto a bitmap (through SkiaSharp); without a bitmap, drawing goes nowhere.</summary>
    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas skia;

        public Canvas()
        {
            skia = new SKNoDrawCanvas(0, 0);
        }

        /// <summary>
        /// Any bitmap is accepted here, decoded ones included; Android throws IllegalStateException
        /// for an immutable bitmap, such as one from BitmapFactory without inMutable.
        /// </summary>
        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
            skia = new SKCanvas(bitmap.Skia);
        }

        public Bitmap Bitmap { get; }

        public virtual int Save() => skia.Save();
        public virtual void Restore() => skia.Restore();
        public virtual bool ClipPath(Path path)
        {
            skia.ClipPath(path.Skia, SKClipOperation.Intersect, true);
            return !skia.LocalClipBounds.IsEmpty;
        }
        public virtual void Translate(float dx, float dy) => skia.Translate(dx, dy);
        public virtual void DrawColor(Color color) => skia.DrawColor(new SKColor(unchecked((uint)color.ToArgb())), SKBlendMode.SrcOver);
        public virtual void DrawPath(Path path, Paint paint)
        {
            using (SKPaint p = paint.ToSkia())
                skia.DrawPath(path.Skia, p);
        }
        public virtual void DrawRect(float left, float top, float right, float bottom, Paint paint)
        {
            using (SKPaint p = paint.ToSkia())
                skia.DrawRect(new SKRect(left, top, right, bottom), p);
        }
        public virtual void DrawRect(RectF rect, Paint paint) => DrawRect(rect.Left, rect.Top, rect.Right, rect.Bottom, paint);
        public virtual void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            using (var image = SKImage.FromBitmap(bitmap.Skia))
            using (SKPaint p = paint?.ToSkia())
                skia.DrawImage(image, left, top, p);
        }
        /// <summary>Draws the bitmap's src part (all of it when null) scaled into dst.</summary>
        public virtual void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
        {
            using (var image = SKImage.FromBitmap(bitmap.Skia))
            using (SKPaint p = paint?.ToSkia())
                skia.DrawImage(image, src == null ? new SKRect(0, 0, bitmap.Width, bitmap.Height) : new SKRect(src.Left, src.Top, src.Right, src.Bottom),
                    new SKRect(dst.Left, dst.Top, dst.Right, dst.Bottom), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None), p);
        }
                public virtual void DrawText(string text, float x, float y, Paint paint)
        {
            using (var font = new SKFont(SKTypeface.Default, paint.TextSize))
            using (SKPaint p = paint.ToSkia())
                skia.DrawText(text, x, y, font, p);
        }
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
        public Cap StrokeCap { get; set; } = Cap.Butt;
        public Join StrokeJoin { get; set; } = Join.Miter;
        public Style CurrentStyle { get; private set; } = Style.Fill;

        public virtual void SetStyle(Style style) => CurrentStyle = style;

        /// <summary>The same paint for SkiaSharp.</summary>
        internal SKPaint ToSkia() => new SKPaint
        {
            Color = new SKColor(unchecked((uint)Color.ToArgb())),
            IsAntialias = AntiAlias,
            StrokeWidth = StrokeWidth,
            StrokeCap = StrokeCap.Skia,
            StrokeJoin = StrokeJoin.Skia,
            Style = CurrentStyle.Skia,
        };

        public sealed class Cap : Java.Lang.Object
        {
            Cap(SKStrokeCap skia) => Skia = skia;
            internal SKStrokeCap Skia { get; }
            public static Cap Butt { get; } = new Cap(SKStrokeCap.Butt);
            public static Cap Round { get; } = new Cap(SKStrokeCap.Round);
            public static Cap Square { get; } = new Cap(SKStrokeCap.Square);
        }

        public sealed class Join : Java.Lang.Object
        {
            Join(SKStrokeJoin skia) => Skia = skia;
            internal SKStrokeJoin Skia { get; }
            public static Join Bevel { get; } = new Join(SKStrokeJoin.Bevel);
            public static Join Miter { get; } = new Join(SKStrokeJoin.Miter);
            public static Join Round { get; } = new Join(SKStrokeJoin.Round);
        }

        public sealed class Style : Java.Lang.Object
        {
            Style(SKPaintStyle skia) => Skia = skia;
            internal SKPaintStyle Skia { get; }
            public static Style Fill { get; } = new Style(SKPaintStyle.Fill);
            public static Style FillAndStroke { get; } = new Style(SKPaintStyle.StrokeAndFill);
            public static Style Stroke { get; } = new Style(SKPaintStyle.Stroke);
        }
    }

    /// <summary>A path (a SkiaSharp path).</summary>
    public class Path : Java.Lang.Object
    {
        internal SKPath Skia { get; } = new SKPath();

        public virtual void MoveTo(float x, float y) => Skia.MoveTo(x, y);
        public virtual void LineTo(float x, float y) => Skia.LineTo(x, y);
        public virtual void QuadTo(float x1, float y1, float x2, float y2) => Skia.QuadTo(x1, y1, x2, y2);
        public virtual void AddRoundRect(RectF rect, float rx, float ry, Direction dir) => Skia.AddRoundRect(new SKRect(rect.Left, rect.Top, rect.Right, rect.Bottom), rx, ry, dir.Skia);
        public virtual void Close() => Skia.Close();
        public virtual void Reset() => Skia.Reset();
        public bool IsEmpty => Skia.IsEmpty;

        public sealed class Direction : Java.Lang.Object
        {
            Direction(SKPathDirection skia) => Skia = skia;
            internal SKPathDirection Skia { get; }
            public static Direction Ccw { get; } = new Direction(SKPathDirection.CounterClockwise);
            public static Direction Cw { get; } = new Direction(SKPathDirection.Clockwise);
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
            // Only checks that the asset opens and keeps the path as the name; no font is loaded,
            // and a missing file throws FileNotFoundException here, where Android throws a
            // RuntimeException saying the font asset was not found.
            mgr.Open(path).Dispose();
            return new Typeface(path);
        }
    }
}
