/*
 * Code-behind for a page that only loads its XAML layout; it adds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using LANROTEC.ControlLibrary;
using System.Windows.Threading;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Page_FixAnalyse.xaml 的交互逻辑
    /// </summary>
    public partial class Page_FixAnalyse : Page
    {
        public Page_FixAnalyse()
        {
            InitializeComponent();
        }
    }
}
