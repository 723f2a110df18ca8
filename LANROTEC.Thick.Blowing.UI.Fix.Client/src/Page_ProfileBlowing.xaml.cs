/*
 * Product page for the blowing gauge. Init connects a profile client of its own to the given
 * server, binds the page to the client's Param and fills the name list. The buttons then read,
 * delete or apply profiles through that client, and the server's replies arrive in callbacks.
 */
namespace LANROTEC.Thick.Blowing.UI.Fix.Client
{
	using FObjBase;
	using LANROTEC.ControlLibrary;
	using LANROTEC.Thick.Blowing.Client;
	using LANROTEC.Thick.Blowing.Common;
	using Misc;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Net;
	using System.Windows;
	using System.Windows.Controls;
	using ThickTcpUiInWindow;

	/// <summary>
	/// The blowing gauge's product: edits the current product and reads, deletes and lists the
	/// saved ones.
	/// </summary>
	public partial class Page_ProfileBlowing : Page
	{
		private BlowingFixProfileServiceClient mProfile;
		private ObservableCollection<string> mList = new ObservableCollection<string>();

		public Page_ProfileBlowing()
		{
			this.InitializeComponent();
		}

		public void Init(IPEndPoint serverep)
		{
			this.mProfile = new BlowingFixProfileServiceClient();
			FObjSys.Current.Connect_to_Another_OBJSys(serverep, this.mProfile.ID);
			// Edits go straight into mProfile.Param. Read copies a saved profile into this same
			// object, so the bound fields show it.
			this.DataContext = this.mProfile.Param;
			this.listbox_profile.ItemsSource = this.mList;
			this.UpdateList();
		}

		private void UpdateList()
		{
			this.mProfile.GetList((object AsyncState, object retData) =>
			{
				// Each reply clears and refills the list, so names added or removed on the server
				// appear after the next refresh.
				this.mList.Clear();
				foreach (string name in (List<string>)retData)
					this.mList.Add(name);
			}, null);
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			this.mProfile.Dispose();
		}

		private void button_read_Click(object sender, RoutedEventArgs e)
		{
			string name = this.listbox_profile.SelectedItem as string;
			if (name == null)
				return;
			this.mProfile.Read(name, (object AsyncState, object retData) =>
			{
				PropertiesManager.CopyTo(retData as BlowingFixProfileParam, this.mProfile.Param);
			}, null);
		}

		private void button_del_Click(object sender, RoutedEventArgs e)
		{
			string name = this.listbox_profile.SelectedItem as string;
			if (name == null)
				return;
			this.mProfile.Del(name);
			// The name leaves the list at once, without waiting for the server, and the next
			// UpdateList rebuilds the list from the server's reply.
			this.mList.Remove(name);
		}

		private void button_apply_Click(object sender, RoutedEventArgs e)
		{
			if (Window_Password.Authorize(WINDOW_PASSWORD_USERLEVEL.level1))
			{
				this.mProfile.Apply();
				Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2.0));
				this.UpdateList();
			}
		}
	}
}
