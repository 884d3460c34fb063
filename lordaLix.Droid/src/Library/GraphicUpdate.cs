/*
 * Draws detection feedback on a camera overlay: a rectangle and text for the latest barcode, and a
 * rectangle with an instruction string for the latest face. UpdateBarc and Updateface store the
 * newest result in volatile fields and then call PostInvalidate. Draw reads each field once and
 * draws whichever is non-null, so both can appear at once. Each instance takes the next colour in
 * a static cycle for all three of its paints.
 */
using Android.Gms.Vision.Barcodes;
using Android.Gms.Vision.Faces;
using Android.Graphics;

namespace lordaLix.Droid.Library
{
    public class GraphicUpdate : Graphic
    {

        #region "Indicator Variables"
        private static readonly float ID_TEXT_SIZE = 40.0f;
        private static readonly float BOX_STROKE_WIDTH = 5.0f;

        private static Color[] COLOR_CHOICES = { Color.Blue, Color.Cyan, Color.Green, Color.Magenta, Color.Red, Color.White, Color.Yellow };
        /// <summary>
        /// Shared by all instances and advanced in each constructor before it is used, so the first
        /// graphic gets Cyan (index 1), the sixth Yellow (6) and the seventh wraps to Blue (0).
        /// </summary>
        private static int mCurrentColorIndex = 0;

        private Paint mFacePositionPaint;
        private Paint mIdPaint;
        private Paint mBoxPaint;
        private static readonly float FACE_POSITION_RADIUS = 10.0f;

        /// <summary>
        /// A stored result stays drawn on every redraw until it is replaced; passing null to the
        /// matching update method is the only shown way to stop drawing it.
        /// </summary>
        private volatile Barcode mBarcode;
        private volatile Face mface;
        private string instructuon;
        #endregion
        public GraphicUpdate(GraphicOverlay overlay) : base(overlay)
        {
            mCurrentColorIndex = (mCurrentColorIndex + 1) % COLOR_CHOICES.Length;
            Color selectedColor = COLOR_CHOICES[mCurrentColorIndex];

            mFacePositionPaint = new Paint
            {
                Color = selectedColor
            };

            mIdPaint = new Paint
            {
                Color = selectedColor,
                TextSize = ID_TEXT_SIZE
            };

            mBoxPaint = new Paint
            {
                Color = selectedColor
            };
            mBoxPaint.SetStyle(Paint.Style.Stroke);
            mBoxPaint.StrokeWidth = BOX_STROKE_WIDTH;
        }

        //caller invokes this method to pass a barcode result
        public void UpdateBarc(Barcode bar)
        {
            mBarcode = bar;
            PostInvalidate();
        }

        public void Updateface(Face face, string inst)
        {
            instructuon = inst;
            mface = face;
            PostInvalidate();
        }

        public override void Draw(Canvas canvas)
        {

            // Copying each field into a local once keeps the null check and the drawing on the
            // same object, even if an update replaces the field during the draw.
            var bc = mBarcode;

            var fc = mface;

            if (bc != null)
            {
                // Position for top left
                float cx = TranslateX((bc.BoundingBox.CenterX() + ((bc.BoundingBox.Width()) / 2)));
                // cx and cy are the translated right and bottom edges, found as centre plus half
                // size; CenterX and Width are ints, so a width of 101 contributes 50.
                float cy = TranslateY((bc.BoundingBox.CenterY() + (bc.BoundingBox.Height()) / 2));

                float xOffset = ScaleX((bc.BoundingBox.Width() / 2f));
                // With a scale of 1 and a 100×80 box whose translated right and bottom are (500,
                // 400), xOffset is 50 and yOffset is 40. The rectangle then spans x 425–500 and y
                // 340–390, because 80/8 is integer division and gives 10.
                float yOffset = ScaleY((bc.BoundingBox.Height() / 2f));


                // Adjustment for the proper drawing
                canvas.DrawRect(cx - bc.BoundingBox.Width() + xOffset / 2, cy - bc.BoundingBox.Height() + yOffset / 2, cx, cy + ((bc.BoundingBox.Height() / 8) - (yOffset / 2)), mBoxPaint);
                // The label starts at the rectangle's left edge, with its baseline at cy +
                // Height/8 - yOffset; that is 370 in the same example.
                canvas.DrawText(bc.DisplayValue, cx - bc.BoundingBox.Width() + xOffset / 2, cy + (bc.BoundingBox.Height() / 8) - (yOffset), mIdPaint);


            }

            if (fc != null)
            {
                // Position for top left
                float cx = TranslateX((fc.Position.X + (fc.Width / 2)));
                // Position is the face's top-left corner, so adding half the width and height
                // gives the centre before translation.
                float cy = TranslateY((fc.Position.Y + (fc.Height / 2)));

                float xOffset = ScaleX(fc.Width / 2);
                float yOffset = ScaleY(fc.Height / 2);

                float left = cx - xOffset;
                    float top = cy - yOffset;
                float right = cx + xOffset;
                    // The bottom edge sits only half an offset below the centre, so the box covers
                    // the upper three quarters of the face. For a height of 200 at scale 1, top is
                    // cy - 100 and bottom is cy + 50.
                    float bottom = cy + yOffset / 2;

                canvas.DrawRect(left, top, right, bottom, mBoxPaint);
                canvas.DrawText(instructuon, fc.Position.X, fc.Position.Y, mIdPaint);
            }
        }
    }
}
