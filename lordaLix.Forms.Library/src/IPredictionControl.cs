using System.Collections.Generic;
using lordaLix.Forms.Library.CustomControls;

namespace lordaLix.Forms.Library
{
    public delegate void PredictEventHandler(object sender, PredictEventArgs e);

    /// <summary>
    /// A control whose values are cached under ControlName and offered back as PredictiveList.
    /// </summary>
    public interface IPredictionControl
    {
        string PredictedValue { get; set; }
        string ControlName { get; }
        List<string> PredictiveList { get; set; }
    }
}
