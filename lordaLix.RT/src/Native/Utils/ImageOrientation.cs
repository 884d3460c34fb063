using System.Linq;

namespace lordaLix.RT.Native.Utils
{
    /// <summary>
    /// Represents image orientation attributes.
    /// </summary>
    public enum ImageOrientation
    {
        /// <summary>
        /// Unknown is the first member and therefore has the value 0, which is what an unset value
        /// of this type reads as.
        /// </summary>
        Unknown,
        Normal,
        /// <summary>
        /// The rotation members are listed in increasing angle order.
        /// </summary>
        Rotate90,
        Rotate180,
        Rotate270,
        /// <summary>
        /// The flip members come after the rotations, so adding a rotation here would renumber
        /// them.
        /// </summary>
        FlipHorizontal,
        FlipVertical
    }
    /// <summary>
    /// Interface for retrieving image orientation information.
    /// </summary>
    public interface IImageOrientationService
    {
        /// <summary>
        /// Retrieves the orientation of an image from the specified byte array.
        /// </summary>
        /// <param name="imageData">The byte array representing the image data.</param>
        /// <returns>The orientation of the image.</returns>
        ImageOrientation GetImageOrientation(byte[] imageData);
    }
}
