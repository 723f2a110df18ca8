namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
	using LANROTEC.AppHelper;
	using LANROTEC.UI.OSK;
	using Misc;
	using System;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Controls;

	public partial class App : Application
	{
		private AppJustOne appjustone;
		private ConditionalWeakTable<TextBox, KeyboardBehavior> keyboards = new ConditionalWeakTable<TextBox, KeyboardBehavior>();

		public App()
		{
			this.appjustone = new AppJustOne(this);
			// Every text box of the program's windows and pages gets one on-screen keyboard as it
			// loads; TDGage sets whether it opens (HaveOSK, HaveOSK_mouse).
			EventManager.RegisterClassHandler(typeof(TextBox), FrameworkElement.LoadedEvent, new RoutedEventHandler((s, e) =>
				this.keyboards.GetValue((TextBox)s, tb => { var k = new KeyboardBehavior(); k.Attach(tb); return k; })));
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
