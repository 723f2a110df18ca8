/*
 * Window that only loads its XAML-defined content when constructed.
 */
using System.Windows;

namespace ThickTcpUiInWindow
{
    public partial class Window_IOTip : LANROTEC.ControlLibrary.WindowBigClose
    {
        public Window_IOTip()
        {
            InitializeComponent();
        }
    }
}
