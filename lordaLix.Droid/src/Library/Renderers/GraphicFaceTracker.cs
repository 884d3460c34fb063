/*
 * Detects a deliberate blink on a tracked face and reports it through the handler passed to the
 * constructor. The vision detector drives this class. OnUpdate runs a three-step state machine
 * over the eye-open probabilities: both eyes open, then both closed, then both open again. When
 * the sequence completes, OnUpdate resets its state and invokes the handler; OnNewItem only logs.
 * One GraphicUpdate graphic is added to the overlay during updates and removed when the face goes
 * missing or tracking ends, and its text prompts the user along the way.
 */
using System;
using Android.Gms.Vision;
using lordaLix.RT;
using Android.Gms.Vision.Faces;
using Java.Lang;

namespace lordaLix.Droid.Library.Renderers
{
    class GraphicFaceTracker : Tracker
    {
        GraphicOverlay mOverlay;
        CameraSource mcamerasource;
        GraphicUpdate mGraphicUpdate;
        /// <summary>
        /// Step of the blink sequence: 0 waits for both eyes open, 1 waits for both eyes closed, 2
        /// waits for both eyes open again.
        /// </summary>
        int state = 0;
        /// <summary>
        /// Counts step-1 updates that did not read as closed eyes; once it passes 5 the blink
        /// prompt is shown. It is cleared only when a blink completes.
        /// </summary>
        private int count = 0;
        EventHandler<Int32> HandledFace;

        public GraphicFaceTracker(GraphicOverlay overlay, EventHandler<Int32> handler ,CameraSource cameraSource = null)
        {
            mcamerasource = cameraSource;

            mOverlay = overlay;
            // One graphic instance is kept for the tracker's whole life, so Add in OnUpdate and
            // Remove in OnMissing and OnDone all act on the same object.
            mGraphicUpdate = new GraphicUpdate(overlay);
            HandledFace = handler;
        }


        //called when new item is added
        public override void OnNewItem(int idValue, Java.Lang.Object item)
        {
            try
            {
                // A failure while logging is caught here, so it cannot propagate into the
                // detector's callback.
                AppManager.Timber.Log(LogSeverity.Info, "GraphicFaceTracker.OnNewItem New Item Recived.ID=" + idValue);
            }
            catch(System.Exception)
            { }
        }

        //called when face is found or updated
        public override void OnUpdate(Detector.Detections detections, Java.Lang.Object item)
        {
            // An eye counts as open above 0.80 and as closed below 0.1, so no probability
            // satisfies both tests.
            float EYEOPENTHRESHOLD = 0.80f;
            float EYECLOSETHRESHOLD = 0.1f;
            Face face = item as Face;

            float leftEyeOpenProb = face.IsLeftEyeOpenProbability;
            float rightEyeOpenProb = face.IsRightEyeOpenProbability;
            mOverlay.Add(mGraphicUpdate);
            if (face != null)
            {
                // The vision library reports -1 when it did not compute an eye classification, so
                // such frames are ignored and the state is left unchanged.
                if (leftEyeOpenProb == -1 && rightEyeOpenProb == -1)
                {
                    AppManager.Timber.Log(LogSeverity.Info, "VWCameraSourcePreview.GraphicFacetracker onUpdate :" + leftEyeOpenProb + rightEyeOpenProb);
                    return;
                }

                switch (state)
                {
                    case 0:
                        if (leftEyeOpenProb > EYEOPENTHRESHOLD && rightEyeOpenProb > EYEOPENTHRESHOLD)
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "VWCameraSourcePreview.GraphicFacetracker onUpdate :Both eyes are initially open");
                            mGraphicUpdate.Updateface(face, "");
                            state = 1;
                        }
                        break;

                    case 1:
                        if (leftEyeOpenProb < EYECLOSETHRESHOLD && rightEyeOpenProb < EYECLOSETHRESHOLD)
                        {
                            AppManager.Timber.Log(LogSeverity.Info, "VWCameraSourcePreview.GraphicFacetracker onUpdate : Both eyes become closed");
                            mGraphicUpdate.Updateface(face, "");
                            state = 2;
                        }
                        else
                        {
                            // Example: six step-1 updates in a row with both eyes at 0.5 bring
                            // count to 6, and from that update on, every step-1 update shows the
                            // blink prompt.
                            count++;
                        }
                        if (count > 5)
                        {
                            mGraphicUpdate.Updateface(face, "Blink Once!!!");
                        }

                        break;

                    case 2:
                        if (leftEyeOpenProb > EYEOPENTHRESHOLD && rightEyeOpenProb > EYEOPENTHRESHOLD)
                        {
                            mGraphicUpdate.Updateface(face, "Processing.....");
                            AppManager.Timber.Log(LogSeverity.Info, "VWCameraSourcePreview.GraphicFacetracker onUpdate :Both eyes are open again");
                            // Returning to step 0 and clearing the counter lets the next blink be
                            // detected from scratch. The handler receives an empty string as
                            // sender and 2 as its value.
                            state = 0;
                            count = 0;
                            HandledFace?.Invoke("", 2);
                        }

                        break;
                }
            }
            AppManager.Timber.Log(LogSeverity.Info, "GraphicFaceTracker.OnUpdate Updating the tracker with Overlay");

        }

        //if no face are detected we have to remove the face and update the tracker
        public override void OnMissing(Detector.Detections detections)
        {
            // Removing the graphic hides the prompt while no face is in view; the next OnUpdate
            // adds it back.
            mOverlay.Remove(mGraphicUpdate);
            AppManager.Timber.Log(LogSeverity.Info, "GraphicFaceTracker.OnMissing Missing/Removing Overlay");
        }

        public override void OnDone()
        {
            mOverlay.Remove(mGraphicUpdate);
            AppManager.Timber.Log(LogSeverity.Info, "GraphicFaceTracker.OnDone Complete");
        }

    }
}
