/*
 * Android renderer for VWEntry that adds styling, a length limit and swipe detection to the
 * standard entry renderer. OnElementChanged applies font size, alignment, border tint, hint
 * colour, the length limit and a cursor reset. It then sets padding and hooks up touch, focus and
 * editor-action handlers. OnElementPropertyChanged reapplies single settings when their properties
 * change. HandleTouch compares where the pointer went down with later positions and reports
 * horizontal swipes to the element's OnLeftSwipe and OnRightSwipe, and focusing the entry moves
 * the caret to the end of its text.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using lordaLix.Forms.Library.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static Android.Widget.TextView;

[assembly: ExportRenderer(
    typeof(lordaLix.Forms.Library.CustomControls.VWEntry),
    typeof(lordaLix.Droid.Library.Renderers.VWEntryRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    public class VWEntryRenderer : EntryRenderer
    {
        /// <summary>
        /// Serves both as the smallest horizontal travel, in pixels, that counts as a swipe and as
        /// padding.
        /// </summary>
        const int MinDistance = 10;
        /// <summary>
        /// Touch coordinates in the control's pixel space, kept from Down until a later event
        /// compares against them.
        /// </summary>
        private float downX;
        private float downY;
        private float upX;
        private float upY;
        /// <summary>
        /// Used only by SetBackground, which reconfigures it on each call.
        /// </summary>
        private GradientDrawable gd = new GradientDrawable();

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            lordaLix.Forms.Library.CustomControls.VWEntry view = (lordaLix.Forms.Library.CustomControls.VWEntry)Element;
            if (view == null) return;

            SetFontSize(view);
            SetHorizontalTextAlignment(view);
            SetBorder(view);
            SetPlaceholderTextColor(view);
            SetMaxLength(view);
            // ResetCursorColor sets padding of 2,3,2,0, and the SetPadding call below replaces it,
            // so this order decides which padding stays.
            ResetCursorColor();
            SetVerticalTextAlignment(view);

            if (Control != null)
            {
                // Gives 15 pixels of padding on the left and 10 on the other three sides.
                Control.SetPadding(15, MinDistance, MinDistance, MinDistance);
            }

            if (e.NewElement == null)
            {
                this.Touch -= new EventHandler<Android.Views.View.TouchEventArgs>(HandleTouch);
                view.Focused -= View_Focused;
            }
            // Handlers are added only when no previous element existed, so a later element change
            // does not add a second touch handler.
            if (e.OldElement == null)
            {
               
                this.Touch += new EventHandler<Android.Views.View.TouchEventArgs>(HandleTouch);
                view.Focused += View_Focused;
            }
            Control.EditorAction += (object sender, Android.Widget.TextView.EditorActionEventArgs args) => {
                // Only the Done action is reported as handled, which stops the platform's default
                // processing for it; every other action is left to that default processing.
                args.Handled = (args.ActionId == Android.Views.InputMethods.ImeAction.Done);
            };
        }

        private void View_Focused(object sender, FocusEventArgs e)
        {
            if (Control != null && Element != null)
            {
                // Null or empty text puts the caret at 0; otherwise it goes after the last
                // character, so "abc" gives 3.
                var cursorPosition = string.IsNullOrEmpty(Control.Text) ? 0 : Control.Text.Length;
                Control.SetSelection(cursorPosition, cursorPosition);
            }
        }

        public void SetBorder(VWEntry view)
        {
            var boderClr = view.BorderColor.ToAndroid();
            // SrcIn replaces the colours of the existing background drawable but keeps its shape,
            // so the line or frame is drawn in the border colour.
            Control.Background.SetColorFilter(
                boderClr, PorterDuff.Mode.SrcIn
            );
        }

        private void SetBorderColor(VWEntry view)
        {
            if (view == null) return;

            // Replaces the background with a rectangular outline 5 pixels wide in the border
            // colour.
            ShapeDrawable border = new ShapeDrawable(new RectShape());
            border.Paint.Color = view.BorderColor.ToAndroid();
            border.Paint.StrokeWidth = 5f;
            border.Paint.SetStyle(Paint.Style.Stroke);
            Control.SetBackgroundDrawable(border);
        }

        private void SetBackground(VWEntry view)
        {
            // Square corners; with no element background colour the fill is transparent rather
            // than white.
            gd.SetCornerRadius(0f);

            if (view.BackgroundColor != Xamarin.Forms.Color.Default)
            {
                gd.SetColor((int)view.BackgroundColor.ToAndroid());
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }
            else
            {
                gd.SetColor((int)Android.Graphics.Color.Transparent);
                Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
            }

            if (!view.IsBorderVisible)
            {
                gd.SetStroke(0, Android.Graphics.Color.White);
            }
            else
            {
                var boderClr = view.BorderColor;
                gd.SetStroke(1, view.BorderColor.ToAndroid());
            }

            if (!view.IsBorderVisible)
            {
                gd.SetStroke(0, Android.Graphics.Color.White);
            }
            else
            {
                var boderClr = view.BorderColor;
                gd.SetStroke(1, view.BorderColor.ToAndroid());
            }
            Control.SetBackgroundDrawable(gd);
        }

        private void HandleTouch(object sender, Android.Views.View.TouchEventArgs e)
        {
            try
            {
                var entry = (lordaLix.Forms.Library.CustomControls.VWEntry)Element;
                switch (e.Event.Action)
                {
                    case MotionEventActions.Down:
                        {
                            // Down only records the start point; the swipe decision is made on
                            // later events.
                            downX = e.Event.GetX();
                            downY = e.Event.GetY();
                            break;
                        }
                    case MotionEventActions.Up:
                    case MotionEventActions.Cancel:
                    // Move is handled like Up, so a long enough horizontal drag is reported during
                    // the gesture, on every move event that passes the test.
                    case MotionEventActions.Move:
                        {
                            upX = e.Event.GetX();
                            upY = e.Event.GetY();

                            // Deltas are start minus current, so a positive deltaX means the
                            // finger moved left.
                            float deltaX = downX - upX;
                            float deltaY = downY - upY;

                            // swipe horizontal?
                            if (Math.Abs(deltaX) > Math.Abs(deltaY))
                            {
                                // Example: Down at x=100, y=50 and Move to x=130, y=55 gives
                                // deltaX=-30 and deltaY=-5; the horizontal travel is larger and 30
                                // > 10, so OnRightSwipe is raised.
                                if (Math.Abs(deltaX) > MinDistance)
                                {
                                    // left or right
                                    if (deltaX < 0)
                                    {
                                        // Both swipe callbacks receive the renderer itself as
                                        // sender.
                                        entry.OnRightSwipe(this, System.EventArgs.Empty);

                                        return;
                                    }
                                    if (deltaX > 0)
                                    {
                                        entry.OnLeftSwipe(this, System.EventArgs.Empty);

                                        return;
                                    }
                                }
                                else
                                {
                                    // Horizontal moves that are too short are only logged; moves
                                    // that are mostly vertical do nothing.
                                    Log.Info("ExtendedEntry", "Horizontal Swipe was only " + Math.Abs(deltaX) + " long, need at least " + MinDistance);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);

                var entry = (lordaLix.Forms.Library.CustomControls.VWEntry)Element;

                // The else-if chain matches each change event against one property at most.
                if (e.PropertyName == lordaLix.Forms.Library.CustomControls.VWEntry.HorizontalTextAlignmentProperty.PropertyName)
                {
                    SetHorizontalTextAlignment(entry);
                }
                else if (e.PropertyName == lordaLix.Forms.Library.CustomControls.VWEntry.BorderColorProperty.PropertyName)
                {
                    // A border colour change re-tints the existing background through SetBorder
                    // rather than rebuilding it.
                    SetBorder(entry);
                }
                else if (e.PropertyName == lordaLix.Forms.Library.CustomControls.VWEntry.PlaceholderTextColorProperty.PropertyName)
                {
                    SetPlaceholderTextColor(entry);
                }
                else if (e.PropertyName == lordaLix.Forms.Library.CustomControls.VWEntry.FontSizeProperty.PropertyName)
                {
                    SetFontSize(entry);
                }
                else if (e.PropertyName == lordaLix.Forms.Library.CustomControls.VWEntry.VerticalTextAlignmentProperty.PropertyName)
                {
                    SetVerticalTextAlignment(entry);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void ResetCursorColor()
        {
            // Looks up TextView's non-public int field mCursorDrawableRes through JNI and writes 0
            // into it on this control's instance, going around the public API.
            var field = Android.Runtime.JNIEnv.GetFieldID(Android.Runtime.JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I");

            Android.Runtime.JNIEnv.SetField(Control.Handle, field, 0);

            Control.SetPadding(2, 3, 2, 0);
        }

        private void SetHorizontalTextAlignment(VWEntry view)
        {
            try
            {
                switch (view.HorizontalTextAlignment)
                {
                    case Xamarin.Forms.TextAlignment.Center:
                        // Only the horizontal bits of Gravity are replaced, so the vertical
                        // alignment is kept.
                        Control.Gravity = (Control.Gravity & GravityFlags.VerticalGravityMask) | GravityFlags.CenterHorizontal;
                        break;
                    case Xamarin.Forms.TextAlignment.End:
                        Control.Gravity = (Control.Gravity & GravityFlags.VerticalGravityMask) | GravityFlags.End;
                        break;
                    case Xamarin.Forms.TextAlignment.Start:
                        Control.Gravity = (Control.Gravity & GravityFlags.VerticalGravityMask) | GravityFlags.Start;
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SetVerticalTextAlignment(VWEntry view)
        {
            try
            {
                switch (view.VerticalTextAlignment)
                {
                    case Xamarin.Forms.TextAlignment.Center:
                        // Mirrors the horizontal setter: only the vertical bits are replaced, and
                        // the relative mask keeps start, end or centre alignment.
                        Control.Gravity = (Control.Gravity & GravityFlags.RelativeHorizontalGravityMask) | GravityFlags.CenterVertical;
                        break;
                    case Xamarin.Forms.TextAlignment.End:
                        Control.Gravity = (Control.Gravity & GravityFlags.RelativeHorizontalGravityMask) | GravityFlags.Bottom;
                        break;
                    case Xamarin.Forms.TextAlignment.Start:
                        Control.Gravity = (Control.Gravity & GravityFlags.RelativeHorizontalGravityMask) | GravityFlags.Top;
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SetFontSize(VWEntry view)
        {
            try
            {
                // TextView's TextSize setter takes scaled pixels (sp), so FontSize is applied in
                // sp.
                Control.TextSize = (float)view.FontSize;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SetMaxLength(VWEntry view)
        {
            try
            {
                // Replaces any existing input filters with one length filter, so typed or pasted
                // text beyond MaxLength is cut off.
                Control.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(view.MaxLength) });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void SetPlaceholderTextColor(VWEntry view)
        {
            try
            {
                // A Default colour leaves Android's own hint colour in place.
                if (view.PlaceholderTextColor != Xamarin.Forms.Color.Default)
                    Control.SetHintTextColor(view.PlaceholderTextColor.ToAndroid());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
