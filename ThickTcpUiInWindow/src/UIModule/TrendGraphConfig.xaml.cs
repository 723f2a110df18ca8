/*
 * A trend graph settings dialog whose save button only raises SaveEvent. The caller sets the
 * DataContext and decides what saving does, as TrendGraph does by persisting its store.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow.UIModule
{
    public partial class TrendGraphConfig : WindowBigClose
    {
        public TrendGraphConfig()
        {
            InitializeComponent(); 
        }

        public event EventHandler SaveEvent;

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            if (SaveEvent != null)
                SaveEvent(this, new EventArgs());
        }

    }

}
