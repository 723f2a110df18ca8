/*
 * A panel whose view binds to the gage's dynamic-area data, as the connection panel does. Its
 * border click opens an optional I/O description window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using LANROTEC.Thick.BulkDataModule;
using LANROTEC.ControlLibrary;

namespace ThickTcpUiInWindow.UIModule
{
    public partial class DynAreaIO : UserControl
    {
        TDGage gage;

        public DynAreaIO()
        {
            InitializeComponent();
        }

        public void Init(int id)
        {
            gage = Application.Current.Properties["Gage"] as TDGage;
            this.DataContext = gage.mDynAreaService.mDynArea;
        }

        /// <summary>
        /// Creates a window of the type configured in DynAreaIOParams.Current by reflection, so
        /// that type needs a public parameterless constructor. The dialog is owned by the window
        /// hosting this control, and nothing opens when no type is configured.
        /// </summary>
        protected virtual void Border_IO_Click(object sender, RoutedEventArgs e)
        {
            if (DynAreaIOParams.Current.IODespWindowType != null)
            {
                var window = Activator.CreateInstance(DynAreaIOParams.Current.IODespWindowType) as Window;
                window.Owner = COMMON.GetWindow(this);
                window.ShowDialog();
            }
        }
    }
}
