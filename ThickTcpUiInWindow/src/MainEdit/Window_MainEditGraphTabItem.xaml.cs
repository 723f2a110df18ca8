/*
 * Init copies the tab's title and grid counts into the window's own properties, so typed edits
 * reach the tab only on OK. Moving forward or backward reorders the caller's collection at once,
 * and closing without OK keeps that move. mIndex follows the moved tab, so OK writes to the right
 * one.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace ThickTcpUiInWindow.MainEdit
{
    /// <summary>
    /// Edits one tab of the layout editor: its title and grid size, and its place among the tabs.
    /// </summary>
    public partial class Window_MainEditGraphTabItem : Window
    {
        ObservableCollection<GraphTabItem> mItems;
        int mIndex;

        public string TabTitle { get; set; }
        public int RowCnt { get; set; }
        public int ColCnt { get; set; }

        public Window_MainEditGraphTabItem()
        {
            InitializeComponent();
        }

        public void Init(ObservableCollection<GraphTabItem> items, int index)
        {
            mItems = items;
            mIndex = index;
            // Copies are kept here, so closing without OK discards these edits.
            TabTitle = items[index].Title;
            RowCnt = items[index].RowCnt;
            ColCnt = items[index].ColCnt;
            DataContext = this;
        }

        private void button_forw_Click(object sender, RoutedEventArgs e)
        {
            // The first tab, index 0, cannot move forward.
            if (mIndex > 0)
            {
                mItems.Move(mIndex, mIndex - 1);
                mIndex--;
            }
        }

        private void button_backw_Click(object sender, RoutedEventArgs e)
        {
            if (mIndex < mItems.Count - 1)
            {
                mItems.Move(mIndex, mIndex + 1);
                mIndex++;
            }
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            mItems[mIndex].Title = TabTitle;
            // Both counts go to RefreshRC together, and the tab updates its grid from them.
            mItems[mIndex].RefreshRC(RowCnt, ColCnt);
            Close();
        }
    }
}
