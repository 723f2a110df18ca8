/*
 * Edits the gage's system parameters, mainly the sound file for warning tips: it can play the
 * current file, browse for a new one, clear the gage's bulk data, and save. Init must run before
 * the page loads, since Loaded binds the page to the SysParam taken from the gage. Saving writes
 * the parameters and then calls the gage's Init2.
 */
namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
	using LANROTEC.AppHelper;
	using LANROTEC.ControlLibrary;
	using System;
	using System.IO;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Forms;
	using ThickTcpUiInWindow;

	public partial class Page_Custom : Page
	{
		private SysParam msysparam;
		private TDGage gage;

		public Page_Custom()
		{
			this.InitializeComponent();
		}

		public void Init(TDGage gage)
		{
			this.gage = gage;
			this.msysparam = gage.mSysParam;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			this.DataContext = this.msysparam;
		}

		private void button_play_Click(object sender, RoutedEventArgs e)
		{
			Window_WarningTip.Show("测试", this.msysparam.WarningTipPath + " duration=5s", TimeSpan.FromSeconds(5.0), this.msysparam.WarningTipPath);
		}

		private void button_open_Click(object sender, RoutedEventArgs e)
		{
			FileDialog fileDialog = new OpenFileDialog();
			fileDialog.Filter = "mp3文件|*.mp3|wav文件|*.wav|所有文件|*.*";
			fileDialog.Title = "打开音乐文件";
			// A relative stored path starts the dialog in the current directory.
			if (Path.IsPathRooted(this.msysparam.WarningTipPath))
			{
				string directoryName = Path.GetDirectoryName(this.msysparam.WarningTipPath);
				fileDialog.InitialDirectory = directoryName;
			}
			else
			{
				fileDialog.InitialDirectory = Environment.CurrentDirectory;
			}
			if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Files under the current directory are stored as relative paths: with C:\app as
				// the current directory, C:\app\snd\a.wav becomes snd\a.wav, and the +1 drops the
				// separator.
				if (fileDialog.FileName.StartsWith(Environment.CurrentDirectory))
				{
					this.msysparam.WarningTipPath = fileDialog.FileName.Substring(Environment.CurrentDirectory.Length + 1);
				}
				else
				{
					this.msysparam.WarningTipPath = fileDialog.FileName;
				}
			}
		}

		private void button_bulkdata_Click(object sender, RoutedEventArgs e)
		{
			this.gage.mBulkDataClient.Clear();
		}

		private void button_clear_Click(object sender, RoutedEventArgs e)
		{
		}

		private void button_apply_Click(object sender, RoutedEventArgs e)
		{
			this.msysparam.Save();
			this.gage.Init2();
			Window_Tip.Show("成功", "保存成功！！", TimeSpan.FromSeconds(2.0));
		}
	}
}
