/*
 * Draws a CircleView as a BoxView clipped to a rounded rectangle. OnElementChanged converts the
 * element's CornerRadius from dp to pixels. OnSizeChanged builds the clip path from the view size
 * and that radius. Draw clips the canvas to the path before the base drawing runs. The path is
 * rebuilt only on size changes, so a CornerRadius change alone does not reshape an already
 * laid-out view.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CircleView), typeof(lordaLix.Droid.Library.Renderers.CircleViewRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    public class CircleViewRenderer : BoxRenderer
    {
        float _cornerRadius;
        RectF _bounds;
        Path _path;

        public CircleViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.BoxView> e)
        {
            try
            {
                base.OnElementChanged(e);
                if (Element == null)
                {
                    return;
                }
                var element = (CircleView)Element;
                // For example, CornerRadius 20 on a display with density 2.0 becomes 40 px.
                _cornerRadius = TypedValue.ApplyDimension(ComplexUnitType.Dip, (float)element.CornerRadius, Context.Resources.DisplayMetrics);
            }
            catch (Exception ex)
            {
                AppManager.Timber?.LogWithSnackBar(LogSeverity.Error, "[CircleViewRenderer.OnElementChanged] Exception", ex);
            }
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            try
            {
                base.OnSizeChanged(w, h, oldw, oldh);
                // The bounds rectangle is replaced only on a real size change, while the path
                // below is rebuilt on every call.
                if (w != oldw || h != oldh)
                {
                    _bounds = new RectF(0, 0, w, h);
                }

                _path = new Path();
                _path.Reset();
                // The same radius on both axes, so an 80x80 px view with a 40 px radius draws as a
                // circle.
                _path.AddRoundRect(_bounds, _cornerRadius, _cornerRadius, Path.Direction.Cw);
                _path.Close();
            }
            catch (Exception ex)
            {
                AppManager.Timber?.LogWithSnackBar(LogSeverity.Error, "[CircleViewRenderer.OnSizeChanged] Exception", ex);
            }
        }

        public override void Draw(Canvas canvas)
        {
            // potential performance issue, avoid allocating objects in OnDraw, 
            // such as in Path.AddRoundRect method call for each frame. 
            try
            {
                canvas.Save();
                // Until the first OnSizeChanged there is no path, and the view draws nothing.
                if (_path != null)
                {
                    // The clip must be set before base.Draw so that the box's content is cut to
                    // the rounded shape.
                    canvas.ClipPath(_path);
                    base.Draw(canvas);
                    canvas.Restore();
                }
            }
            catch (Exception ex)
            {
                AppManager.Timber?.LogWithSnackBar(LogSeverity.Error, "[CircleViewRenderer.Draw] Exception", ex);
            }
        }
    }
}
