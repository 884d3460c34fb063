using Android.Graphics;

namespace lordaLix.Droid.Library
{
    /// <summary>
    /// One item drawn over the camera preview by a GraphicOverlay; maps detector (preview)
    /// coordinates to view coordinates through the overlay's scale.
    /// </summary>
    public abstract class Graphic
    {
        private GraphicOverlay mOverlay;

        public Graphic(GraphicOverlay overlay)
        {
            mOverlay = overlay;
        }

        /// <summary>
        /// Draws the graphic on the overlay's canvas, in view coordinates.
        /// </summary>
        public abstract void Draw(Canvas canvas);

        /// <summary>
        /// A horizontal preview length in view pixels.
        /// </summary>
        public float ScaleX(float horizontal)
        {
            return horizontal * mOverlay.WidthScaleFactor;
        }

        /// <summary>
        /// A vertical preview length in view pixels.
        /// </summary>
        public float ScaleY(float vertical)
        {
            return vertical * mOverlay.HeightScaleFactor;
        }

        /// <summary>
        /// A preview x in view coordinates; the front camera's image is mirrored.
        /// </summary>
        public float TranslateX(float x)
        {
            if (mOverlay.IsFrontFacing)
            {
                return mOverlay.Width - ScaleX(x);
            }
            return ScaleX(x);
        }

        public float TranslateY(float y)
        {
            return ScaleY(y);
        }

        /// <summary>
        /// Redraws the overlay, and so this graphic.
        /// </summary>
        public void PostInvalidate()
        {
            mOverlay.PostInvalidate();
        }
    }
}
