/*
 * Code-behind for a page that only loads its XAML content, with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;


namespace ThickTcpUiInWindow
{
    public partial class Page_CoatingSegmentRecent : Page
    {
        public Page_CoatingSegmentRecent()
        {
            InitializeComponent();
        }
    }
}
