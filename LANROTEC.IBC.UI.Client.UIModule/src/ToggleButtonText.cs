/*
 * Holds the texts for a toggle's checked and unchecked states.
 */
using LANROTEC.ControlLibrary;

namespace LANROTEC.IBC.UI.Client.UIModule
{
    public class ToggleButtonText
    {
        public string IsCheckText { get; set; }
        public string NoCheckText { get; set; }
    }
}
