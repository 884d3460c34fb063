using lordaLix.RT.Native.Utils;

namespace lordaLix.RT.Native.Utils
{
    //Interface to resize the given image
    public interface IImageResizer
    {
        /// <summary>
        /// Resizes raw image bytes to the given width and height.
        /// </summary>
        byte[] ResizeImage(byte[] imageData, float width, float height);
    }
}
