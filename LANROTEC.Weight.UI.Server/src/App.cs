/*
 * Builds the WPF application object, creating an AppJustOne bound to it and routing unhandled
 * AppDomain exceptions to a log entry and an error dialog.
 */
using System;
using System.Windows;

namespace LANROTEC.Weight.UI.Server
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {		
		private LANROTEC.AppHelper.AppJustOne appjustone;
        public App()
        {
			appjustone=new LANROTEC.AppHelper.AppJustOne(this);
            AppDomain.CurrentDomain.UnhandledException += ( s,  e)=>
            {
                string c = e.ExceptionObject.ToString();
                // The text is logged before the blocking dialog appears, so it is recorded first.
                Misc.Log.LogMessage("App", 0, c);
                MessageBox.Show("程序出现异常，请把下面信息拍照发给厂家" + Environment.NewLine + c,
                    "异常，联系厂家", MessageBoxButton.OK, MessageBoxImage.Hand);
            };
        }

    }
}
