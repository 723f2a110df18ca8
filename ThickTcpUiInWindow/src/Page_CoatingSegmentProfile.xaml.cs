/*
 * Edits the coating part list of a shared ICoatingSegmentService profile and sends it with
 * ProfileApply. Init must supply the service before the page loads, because Page_Loaded binds the
 * page to its Profile. Adding a part copies the last one, or uses defaults when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANROTEC.Thick.Base.IService;
using LANROTEC.Thick.Base.Common;
using LANROTEC.Thick.Base.Client;

namespace ThickTcpUiInWindow
{
    public partial class Page_CoatingSegmentProfile : Page
    {
        ICoatingSegmentService mCoatingSegmentService;

        public Page_CoatingSegmentProfile()
        {
            InitializeComponent();
        }

        public void Init(ICoatingSegmentService coatingSegmentService)
        {
            // The service stays owned by the page that created it; this page never disposes it.
            mCoatingSegmentService = coatingSegmentService;
        }

        private void button_del_Click(object sender, RoutedEventArgs e)
        {
            if (listview_parts.SelectedItem != null)
            {
                mCoatingSegmentService.Profile.CoatingPartList.Remove(listview_parts.SelectedItem as CoatingSegmentPart);
            }
        }

        private void button_add_Click(object sender, RoutedEventArgs e)
        {
            if (mCoatingSegmentService.Profile.CoatingPartList.Count > 0)
            {
                // A new part copies the last one through Clone, so its values start from the
                // previous segment's.
                mCoatingSegmentService.Profile.CoatingPartList.Add(mCoatingSegmentService.Profile.CoatingPartList.Last().Clone());
            }
            else
            {
                // With an empty list the first part starts at Total 300, Distance 18.
                mCoatingSegmentService.Profile.CoatingPartList.Add(new CoatingSegmentPart() { Total = 300, Distance = 18 });
            }
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = mCoatingSegmentService.Profile;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            mCoatingSegmentService.ProfileApply();
            LANROTEC.ControlLibrary.Window_Tip.Show("应用 & 保存成功", null, TimeSpan.FromSeconds(2));
        }
    }
}
