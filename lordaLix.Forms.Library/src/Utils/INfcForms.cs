using System;

namespace lordaLix.Forms.Library.Utils
{
    /// <summary>
    /// The device's NFC reader; NewTag is raised for every tag it reads.
    /// </summary>
    public interface INfcForms
    {
        event EventHandler<NfcFormsTag> NewTag;
    }
}
