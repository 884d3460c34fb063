using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace lordaLix.Droid.Library
{
    /// <summary>
    /// A view laid over the camera preview that draws the graphics of the detected barcodes and
    /// faces. Trackers add and remove graphics from the detector's thread, so the list is locked.
    /// </summary>
    public class GraphicOverlay : View
    {
        private readonly object mLock = new object();
        private List<Graphic> mGraphics = new List<Graphic>();

        /// <summary>
        /// Preview-to-view scale; 1 while the preview and the view have the same size.
        /// </summary>
        public float WidthScaleFactor { get; private set; } = 1.0f;
        public float HeightScaleFactor { get; private set; } = 1.0f;

        /// <summary>
        /// The overlay follows the back camera; the front camera's image is mirrored.
        /// </summary>
        public bool IsFrontFacing { get; private set; } = false;

        public GraphicOverlay(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Adds a graphic once; adding the same graphic again only redraws.
        /// </summary>
        public void Add(Graphic graphic)
        {
            lock (mLock)
            {
                if (!mGraphics.Contains(graphic))
                {
                    mGraphics.Add(graphic);
                }
            }
            PostInvalidate();
        }

        public void Remove(Graphic graphic)
        {
            lock (mLock)
            {
                mGraphics.Remove(graphic);
            }
            PostInvalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            lock (mLock)
            {
                foreach (Graphic graphic in mGraphics)
                {
                    graphic.Draw(canvas);
                }
            }
        }
    }
}
