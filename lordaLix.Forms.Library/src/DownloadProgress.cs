/*
 * Tracks progress across a multi-file download and pushes each new value to a callback. The
 * constructor stores the file count, wires the given handler to ProgressChanged, and starts the
 * file index and progress at 0.
 */
using lordaLix.RT;
using System;

namespace lordaLix.Forms.Library
{
    public class DownloadProgress : VMBase
    {

        public delegate void ChangeProgress(object sender, EventArgs e,double progress);
        public event ChangeProgress ProgressChanged;

        public DownloadProgress(int NumFiles, ChangeProgress ProgressChanged)
        {
            this.NumFiles = NumFiles;
            this.ProgressChanged = ProgressChanged;
            // Setting the property here already invokes the handler just stored, so the caller's
            // callback receives 0 during construction.
            CurrentProgress = 0;
            CurrentFile = 0;
        }

        public int TotalBytes { get; private set; }

        public int NumFiles { get; private set; }

        public int CurrentFile { get; set; }

        private double _CurrentProgress;
        public double CurrentProgress
        {
            get { return _CurrentProgress; }
            set { _CurrentProgress = value;
                  // Raised on every assignment, even when the value has not changed. The EventArgs
                  // passed is null, so handlers must read the progress parameter.
                  ProgressChanged?.Invoke(this, null, _CurrentProgress);
                }
        }
    }
}
