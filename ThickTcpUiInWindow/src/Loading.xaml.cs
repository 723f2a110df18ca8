/*
 * Code-behind for a WPF loading page: all layout comes from its XAML, and the constructor only
 * loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Loading.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Loading : Page
    {
        public Page_Loading()
        {
            InitializeComponent();
        }
    }
}
