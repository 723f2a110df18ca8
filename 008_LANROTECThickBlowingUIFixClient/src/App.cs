namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
	using LANROTEC.AppHelper;
	using Misc;
	using System;
	using System.Windows;

	public partial class App : Application
	{
		private AppJustOne appjustone;

		public App()
		{
			this.appjustone = new AppJustOne(this);
			// Any exception that is never caught is logged, then its full text is shown to the
			// operator in a message box.
			AppDomain.CurrentDomain.UnhandledException += delegate(object s, UnhandledExceptionEventArgs e)
			{
				string message = e.ExceptionObject.ToString();
				Log.LogMessage("App", 0, message);
				System.Windows.MessageBox.Show($"程序出现异常，请把下面信息拍照发给厂家{Environment.NewLine}" + message, "异常，联系厂家", MessageBoxButton.OK, MessageBoxImage.Hand);
			};
		}
	}
}
