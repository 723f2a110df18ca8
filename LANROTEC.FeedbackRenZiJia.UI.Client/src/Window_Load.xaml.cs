/*
 * Lists the heating files kept by the feedback service and lets the user load or delete one. Init
 * must run before the buttons are used, because it stores the client. Init binds the list view to
 * mList and asks for the file list asynchronously. The callback then refills mList and preselects
 * the entry equal to the client's HeatsProductName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using LANROTEC.FeedbackRenZiJia.Client;
using LANROTEC.ControlLibrary;

namespace LANROTEC.FeedbackRenZiJia.UI.Client
{
    public partial class Window_Load : WindowBigClose
    {
        public ObservableCollection<string> mList = new ObservableCollection<string>();

        public Window_Load()
        {
            InitializeComponent();
        }

        FeedbackHeatServiceClient mFeedbackHeatService;

        public void Init(FeedbackHeatServiceClient feedbackHeatService)
        {
            listview_profile.ItemsSource = mList;

            mFeedbackHeatService = feedbackHeatService;
            feedbackHeatService.GetHeatsFileList(
                 (AsyncState, retData) =>
                 {
                     List<string> ls = (List<string>)retData;

                     // The list is cleared before it is filled, so calling Init again refreshes
                     // the entries rather than adding to them.
                     mList.Clear();
                     for (int i = 0; i < ls.Count(); i++)
                         mList.Add(ls[i]);

                     if (mList.Contains(feedbackHeatService.HeatsProductName))
                     {
                         listview_profile.SelectedItem = mList.First(s => s == feedbackHeatService.HeatsProductName);
                     }
                 }
                 , null);
        }

        /// <summary>
        /// Sends the load request and shows the success tip at once, without waiting for or
        /// checking any result.
        /// </summary>
        private void button_read_Click(object sender, RoutedEventArgs e)
        {
            if (listview_profile.SelectedItem != null)
            {
                var filename = listview_profile.SelectedItem as string;
                mFeedbackHeatService.LoadHeatsFile(filename);
                Window_Tip.Show("加载成功", filename, TimeSpan.FromSeconds(2));
            }
        }

        private void button_del_Click(object sender, RoutedEventArgs e)
        {
            if (listview_profile.SelectedItem != null)
            {
                var filename = listview_profile.SelectedItem as string;
                mFeedbackHeatService.DelHeatsFile(filename);
                // Removes the entry from the local list directly instead of requesting the file
                // list again.
                mList.Remove(filename);
                Window_Tip.Show("删除成功", filename, TimeSpan.FromSeconds(2));
            }
        }


    }
}
