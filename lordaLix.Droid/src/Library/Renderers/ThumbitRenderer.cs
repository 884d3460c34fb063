/*
 * Renders the ThumbItView control on Android as an annotation screen. On first creation it
 * inflates a layout with a drawing area and five action buttons, closes the master/detail flyout
 * if present, captures the current activity window into a bitmap, saves it as screenshot.jpg in
 * public Pictures storage and shows it in an image view. A full-size transparent DrawingView is
 * then added to the drawing layout so the user can draw green strokes, with undo, redo and
 * clear-all. SaveAndEmail snapshots the drawing layout, overwrites the same file and passes its
 * path to the IMailController dependency service. The stroke Paint is a static field that
 * InitDrawingView creates before the view can draw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using lordaLix.Forms.Library;
using lordaLix.Forms.Library.CustomControls;
using lordaLix.RT;
using lordaLix.RT.Library.Models;
using lordaLix.RT.Native.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static lordaLix.RT.AppManager;
using Path = Android.Graphics.Path;

[assembly: Xamarin.Forms.ExportRenderer(typeof(lordaLix.Forms.Library.CustomControls.ThumbItView), typeof(lordaLix.Droid.Library.Renderers.ThumbitRenderer))]
namespace lordaLix.Droid.Library.Renderers
{
    /// <summary>
    /// Thumbit Android Renderer, works with ThumbitView Control.
    /// </summary>
    public partial class ThumbitRenderer : ViewRenderer<ThumbItView, LinearLayout>
    {
        /// <summary>
        /// Inflated root layout; the other view fields are found inside it, and SetNativeControl
        /// makes it the renderer's Control.
        /// </summary>
        LinearLayout PageLayout;
        /// <summary>
        /// Shows the captured screenshot; the capture runs only while this is still null.
        /// </summary>
        ImageView ThumbitView;
        /// <summary>
        /// Set only when the main page is a MasterDetailPage, so its flyout can be hidden before
        /// the capture.
        /// </summary>
        MasterDetailPage MDP;

        Android.Widget.Button ClearAllButton;
        Android.Widget.Button UndoButton;
        Android.Widget.Button RedoButton;
        Android.Widget.Button MailButton;
        Android.Widget.Button CloseButton;

        Android.Widget.RelativeLayout DrawingLayout;
        /// <summary>
        /// Drawing surface created by InitDrawingView; it stays null if that call fails.
        /// </summary>
        private DrawingView mDrawingView;
        /// <summary>
        /// Static, so all renderer instances share one paint, which DrawingView.OnDraw reads; each
        /// InitDrawingView call replaces it.
        /// </summary>
        public static Paint mPaint;

        //Method that converts the xaml components into rendered Android components, adds the drawing functionalities and sets its functionality
        protected async override void OnElementChanged(ElementChangedEventArgs<ThumbItView> e)
        {
            base.OnElementChanged(e);

            try
            {
                // Setup runs once per renderer: after SetNativeControl, Control is non-null and
                // later element changes skip all of this.
                if (Control == null)
                {
                    //Create instance of layout page
                    PageLayout = (LinearLayout)LayoutInflater.From(Android.App.Application.Context).Inflate(Resource.Layout.ThubmItLayout, null, false);

                    //Initialize variable fields
                    DrawingLayout = PageLayout.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.drawingLayout);
                    ClearAllButton = PageLayout.FindViewById<Android.Widget.Button>(Resource.Id.clearAllAction);
                    UndoButton = PageLayout.FindViewById<Android.Widget.Button>(Resource.Id.undoAction);
                    RedoButton = PageLayout.FindViewById<Android.Widget.Button>(Resource.Id.redoAction);
                    MailButton = PageLayout.FindViewById<Android.Widget.Button>(Resource.Id.mailAction);
                    CloseButton = PageLayout.FindViewById<Android.Widget.Button>(Resource.Id.closeAction);
                    // SetButtonText catches its own errors, so a missing font leaves the buttons
                    // as inflated without stopping setup.
                    SetButtonText();

                    // All five buttons share the Perform_Action handler.
                    ClearAllButton.Click += Perform_Action;
                    UndoButton.Click += Perform_Action;
                    RedoButton.Click += Perform_Action;
                    MailButton.Click += Perform_Action;
                    CloseButton.Click += Perform_Action;

                    if (ThumbitView == null)
                    {
                        ThumbitView = PageLayout.FindViewById<ImageView>(Resource.Id.thumbitDrawView);

                        var mainPage = Xamarin.Forms.Application.Current.MainPage;

                        if (mainPage != null)
                        {
                            if (mainPage is MasterDetailPage)
                            {
                                MDP = (MasterDetailPage)mainPage;
                                MDP.IsPresented = false;
                                Thread.Sleep(1000);
                            }

                            // Turning on the DecorView drawing cache and copying it with
                            // CreateBitmap captures the whole activity window; the cache is turned
                            // off again right after the copy.
                            var view = Xamarin.Essentials.Platform.CurrentActivity.Window.DecorView;
                            view.DrawingCacheEnabled = true;
                            var bitmap = Bitmap.CreateBitmap(view.DrawingCache);
                            view.DrawingCacheEnabled = false;

                            // File.Create replaces any earlier screenshot.jpg; quality 100 is the
                            // highest JPEG setting, and SaveAndEmail later writes to this same
                            // path.
                            FileStream fos = System.IO.File.Create(System.IO.Path.Combine(AppManager.StorageHelper?.ExternalPublicStorage(Android.OS.Environment.DirectoryPictures), "screenshot.jpg"));
                            bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, fos);
                            fos.Flush();
                            fos.Close();

                            if (bitmap != null)
                            {
                                ThumbitView.SetImageBitmap(bitmap);
                            }
                        }
                    }

                    SetNativeControl(PageLayout);

                    try
                    {
                        // A drawing setup failure is ignored, so the screenshot and buttons still
                        // appear without a drawing surface.
                        InitDrawingView(Xamarin.Essentials.Platform.CurrentActivity);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, at Info severity.
                AppManager.Timber.Log(LogSeverity.Info, "[ERROR][VWWebKitViewRenderer][OnElementChanged] :" + ex.Message);
            }
        }

        //Method that sets the button fonts by utilizing the font awesome class and initializing each button to specified text
        private void SetButtonText()
        {
            try
            {
                // Loads the icon font from the app assets; each button's text is a
                // FontAwesomeHelper value drawn in this typeface.
                Typeface tf = Typeface.CreateFromAsset(Xamarin.Essentials.Platform.CurrentActivity.Assets, "lordalix_Icon.ttf");

                ClearAllButton.Typeface = tf;
                ClearAllButton.Text = FontAwesomeHelper.Trash;

                UndoButton.Typeface = tf;
                UndoButton.Text = FontAwesomeHelper.Undo;

                RedoButton.Typeface = tf;
                RedoButton.Text = FontAwesomeHelper.Redo;

                MailButton.Typeface = tf;
                MailButton.Text = FontAwesomeHelper.Mail;

                CloseButton.Typeface = tf;
                CloseButton.Text = FontAwesomeHelper.Close;
            }
            catch (Exception ex)
            {
                DependencyService.Get<ITimber>().Log(ex);
            }
        }

        //Method that utilizes the native Mail action to open up the native email app that is supported
        private void SaveAndEmail()
        {
            // Does nothing when the drawing layout was not found in the inflated page.
            if (DrawingLayout != null)
            {
                var parentLayout = DrawingLayout;

                // Captures only the drawing layout, including the strokes of its DrawingView
                // child.
                parentLayout.DrawingCacheEnabled = true;
                var bitmap = Bitmap.CreateBitmap(parentLayout.DrawingCache);
                parentLayout.DrawingCacheEnabled = false;

                var path = System.IO.Path.Combine(AppManager.StorageHelper?.ExternalPublicStorage(Android.OS.Environment.DirectoryPictures), "screenshot.jpg");

                // The image is written and mailed only when the earlier screenshot file exists;
                // otherwise a debug message is logged and nothing is sent.
                if (System.IO.File.Exists(path))
                {
                    // File.Create truncates the existing file, so the annotated image replaces the
                    // original screenshot under the same name.
                    FileStream fos = System.IO.File.Create(path);
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, fos);
                    fos.Flush();
                    fos.Close();

                    //Mail Action
                    var mailController = DependencyService.Get<IMailController>();
                    // Init runs before each Share; Share receives null and the file path.
                    mailController.Init();
                    mailController.Share(null, path);
                }
                else
                {
                    AppManager.Timber?.Log(LogSeverity.Debug, "Unable to access screenshot");
                }
            }
        }
        #region DrawingViewMethods

        //Method for initializing the Drawing View that utilizes the drawing fields 
        private void InitDrawingView(Context context)
        {
            // Uses the current activity as context; the view has no bitmap until layout gives it a
            // size.
            mDrawingView = new DrawingView(context);

            //Drawingview config
            mPaint = new Paint();
            // Round joins and caps at width 12 give smooth green lines; Stroke style draws path
            // outlines rather than filled areas.
            mPaint.AntiAlias = true;
            mPaint.Dither = true;
            mPaint.Color = Android.Graphics.Color.Green;
            mPaint.SetStyle(Paint.Style.Stroke);
            mPaint.StrokeJoin = Paint.Join.Round;
            mPaint.StrokeCap = Paint.Cap.Round;
            mPaint.StrokeWidth = 12;
            mDrawingView.SetBackgroundColor(Android.Graphics.Color.Transparent);

            if (DrawingLayout != null)
            {
                // Match-parent in both directions makes the view cover the whole drawing layout,
                // so it receives touches anywhere in it.
                var p = new Android.Widget.RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                DrawingLayout.AddView(mDrawingView, p);
            }
        }

        #region NestedClass

        /// <summary>
        /// DrawingView class, inhertits from Android.View subclass that was utilized for initializing the drawing fields.
        /// </summary>
        private class DrawingView : Android.Views.View
        {
            /// <summary>
            /// Off-screen bitmap sized in OnSizeChanged; finished strokes are also drawn into it
            /// through mCanvas, while OnDraw repaints from the path lists.
            /// </summary>
            private Bitmap mBitmap;
            /// <summary>
            /// Stroke in progress; touch_end moves it into visiblePaths and starts a new Path.
            /// </summary>
            private Path mPath;
            private Canvas mCanvas;
            private Paint mBitmapPaint;

            public int width;
            public int height;

            private Context mContext;
            /// <summary>
            /// Finished strokes in drawing order; OnDraw repaints all of them on every invalidate.
            /// </summary>
            private List<Path> visiblePaths;
            /// <summary>
            /// Strokes taken away by Undo, most recent last, so Redo brings them back in reverse
            /// order of undoing.
            /// </summary>
            private List<Path> unDonePaths;

            /// <summary>
            /// Minimum movement in pixels on either axis before a Move extends the path; smaller
            /// movements are ignored.
            /// </summary>
            private static float TOUCH_TOLERENCE = 4;
            private float mX, mY;

            //Clears all the paths drawn into the mBitmap/Canvas initialized drawing fields 
            public void ClearAll()
            {
                // Does nothing until OnSizeChanged has created mCanvas.
                if (mCanvas != null)
                {
                    mCanvas.DrawColor(Android.Graphics.Color.Transparent);
                    // Both lists are emptied, so Redo cannot bring back a cleared drawing.
                    visiblePaths.Clear();
                    unDonePaths.Clear();
                    Invalidate();
                }
            }

            //Clears latest drawn path from the mBitmap/Canvas initialzed drawing fields
            public void Undo()
            {
                if (visiblePaths.Count > 0)
                {
                    // Moves the newest stroke to the undone list; e.g. visible A,B,C becomes A,B
                    // with C undone.
                    unDonePaths.Add(visiblePaths[visiblePaths.Count - 1]);
                    visiblePaths.Remove(visiblePaths[visiblePaths.Count - 1]);
                    Invalidate();
                }
            }

            //Add's latest undo'ed path to into visiblepaths
            public void Redo()
            {
                if (unDonePaths.Count > 0)
                {
                    // E.g. undone [C] makes A,B,C visible again; drawing a new stroke does not
                    // empty the undone list, so Redo can still restore older strokes afterwards.
                    visiblePaths.Add(unDonePaths[unDonePaths.Count - 1]);
                    unDonePaths.Remove(unDonePaths[unDonePaths.Count - 1]);
                    Invalidate();
                }
            }

            public DrawingView(Context context) : base(context)
            {
                mContext = context;

                mPath = new Path();

                visiblePaths = new List<Path>();
                unDonePaths = new List<Path>();

                mBitmapPaint = new Paint(PaintFlags.Dither);
            }

            protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
            {
                base.OnSizeChanged(w, h, oldw, oldh);

                // A new ARGB_8888 bitmap replaces the old one on each size change, so strokes
                // drawn into the old bitmap are not carried over; the path lists are unaffected.
                mBitmap = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb8888);
                mCanvas = new Canvas(mBitmap);
            }

            protected override void OnDraw(Canvas canvas)
            {
                base.OnDraw(canvas);

                // Finished strokes first, then the stroke in progress, all with the shared static
                // mPaint.
                foreach (var path in visiblePaths)
                {
                    canvas.DrawPath(path, mPaint);
                }

                canvas.DrawPath(mPath, mPaint);
            }

            //Start method for the user drawing view touch events
            private void touch_start(float x, float y)
            {
                mPath.Reset();
                mPath.MoveTo(x, y);

                mX = x;
                mY = y;
            }

            //Move method for the user drawing view touch events
            private void touch_move(float x, float y)
            {
                var dx = System.Math.Abs(x - mX);
                var dy = System.Math.Abs(y - mY);

                if (dx >= TOUCH_TOLERENCE || dy >= TOUCH_TOLERENCE)
                {
                    // The previous point becomes the control point and the midpoint the end point,
                    // which smooths the line; e.g. from (10,10) to (20,14) dx is 10, above the 4
                    // px tolerance, so the curve ends at (15,12) and (20,14) becomes the previous
                    // point.
                    mPath.QuadTo(mX, mY, (x + mX) / 2, (y + mY) / 2);
                    mX = x;
                    mY = y;
                }
            }

            //End method for the user drawing view touch events
            private void touch_end(float x, float y)
            {
                // A straight line to the lift point fills the gap left after the last midpoint.
                mPath.LineTo(x, y);
                mCanvas.DrawPath(mPath, mPaint);

                // kill this so we don't double draw
                visiblePaths.Add(mPath);
                // A new Path is needed because visiblePaths keeps a reference to the finished one;
                // resetting it instead would wipe the stored stroke.
                mPath = new Path();
            }

            //Touch Event
            public override bool OnTouchEvent(MotionEvent e)
            {
                var x = e.GetX();
                var y = e.GetY();

                // Other actions such as Cancel change nothing but are still reported as handled.
                switch (e.Action)
                {
                    case MotionEventActions.Down:
                        {
                            touch_start(x, y);
                            Invalidate();
                        }
                        break;
                    case MotionEventActions.Up:
                        {
                            touch_end(x, y);
                            Invalidate();
                        }
                        break;
                    case MotionEventActions.Move:
                        {
                            touch_move(x, y);
                            Invalidate();
                        }
                        break;
                }

                // Returning true claims the gesture, so Move and Up events keep arriving after
                // Down.
                return true;
            }
        }
        #endregion
        #endregion
    }
}
