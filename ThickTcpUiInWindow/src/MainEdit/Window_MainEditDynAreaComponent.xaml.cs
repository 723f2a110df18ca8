/*
 * Holds the caller's collection and the index of the item being moved. Each click moves the item
 * at once in that shared collection, so OK has nothing to apply and only closes. mIndex follows
 * the item, so repeated clicks keep moving the same one.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace ThickTcpUiInWindow.MainEdit
{
    /// <summary>
    /// Moves one dyn-area component up or down the column.
    /// </summary>
    public partial class Window_MainEditDynAreaComponent : Window
    {
        ObservableCollection<DynAreaComponent> mItems;
        int mIndex;

        public Window_MainEditDynAreaComponent()
        {
            InitializeComponent();
        }

        public void Init(ObservableCollection<DynAreaComponent> items, int index)
        {
            mItems = items;
            mIndex = index;
            // The window binds to the item itself.
            DataContext = items[index];
        }

        private void button_up_Click(object sender, RoutedEventArgs e)
        {
            // At the top the click does nothing.
            if (mIndex > 0)
            {
                mItems.Move(mIndex, mIndex - 1);
                mIndex--;
            }
        }

        private void button_down_Click(object sender, RoutedEventArgs e)
        {
            // At the bottom the click does nothing.
            if (mIndex < mItems.Count - 1)
            {
                mItems.Move(mIndex, mIndex + 1);
                mIndex++;
            }
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
