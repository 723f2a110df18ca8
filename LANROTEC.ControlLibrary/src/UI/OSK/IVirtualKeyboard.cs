using System.Windows.Controls;

namespace LANROTEC.UI.OSK
{
    /// <summary>
    /// An on-screen keyboard that edits the given text box.
    /// </summary>
    public interface IVirtualKeyboard
    {
        void Open(TextBox textbox);
    }
}
