/*
 * Edits the QuaviVo service's settings and drives the gauge motor by hand. Init creates the
 * QuaviVo service and connects it to the server, binds the page to it, binds the target box to
 * this page and the position text to the dynarea, and keeps the gauge service. Each motion button
 * sends one StartP2 command to the gauge service; run-to also sends TargetPos. Apply sends the
 * service's settings after a level 2 password check. Init must run before unload or any button,
 * because the handlers use the fields it sets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Windows.Threading;
using LANROTEC.ControlLibrary;
using LANROTEC.Thick.Base.Common;
using System.Windows.Media.Effects;
using LANROTEC.Thick.Base.Client;


namespace ThickTcpUiInWindow
{
    public partial class Page_QuaviVo : Page
    {
#region field

        LANROTEC.Thick.Base.Client.QuaviVoService mQuaviVoService;

        System.Net.IPEndPoint ServerIPEP;

        LANROTEC.Thick.Base.Client.TDGageService mTDGageService;
        #endregion

#region prop
        /// <summary>
        /// Set through textbox_targetpos, whose DataContext is this page, and read by
        /// button_runto_Click as the step-to target.
        /// </summary>
        public int TargetPos { get; set; }
        #endregion

#region Init
        public Page_QuaviVo()
        {
            InitializeComponent();

        }

        /// <summary>
        /// The page owns only the QuaviVo service, which it disposes on unload; the gauge service
        /// comes from the caller and the position display binds to the given dynarea.
        /// </summary>
        public void Init(System.Net.IPEndPoint ServerIPEP, DynArea dynarea, LANROTEC.Thick.Base.Client.TDGageService tdGageService)
        {
            mQuaviVoService = new LANROTEC.Thick.Base.Client.QuaviVoService();
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(ServerIPEP, mQuaviVoService.ID);

            this.DataContext = mQuaviVoService;

            // The target box binds to the page itself rather than the service, so its value lands
            // in TargetPos.
            textbox_targetpos.DataContext = this;
            textblock_position.DataContext = dynarea;

            this.mTDGageService = tdGageService;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            mQuaviVoService.Dispose();
        }
#endregion

#region commands
        private void button_apply_Click(object sender, RoutedEventArgs e)
        {
            // Apply runs and the tip shows only when the password window grants level 2.
            if (Window_Password.Authorize(2))
            {
                mQuaviVoService.Apply();
                Window_Tip.Show("应用成功", null, TimeSpan.FromSeconds(2));   
            }
        }

        private void button_backw_Click(object sender, RoutedEventArgs e)
        {
            mTDGageService.StartP2(STARTP2_MODE.CONST_MOTO_BACK);
        }

        private void button_runto_Click(object sender, RoutedEventArgs e)
        {
            // Step-to is the only motion command here that carries a position: the current
            // TargetPos.
            mTDGageService.StartP2(STARTP2_MODE.CONST_MOTO_STEP_TO, TargetPos);
        }

        private void button_stop_Click(object sender, RoutedEventArgs e)
        {
            mTDGageService.StartP2(STARTP2_MODE.CONST_MOTO_STOP);
        }

        private void button_org_Click(object sender, RoutedEventArgs e)
        {
            mTDGageService.StartP2(STARTP2_MODE.CONST_MOTO_ORG);
        }

        private void button_forw_Click(object sender, RoutedEventArgs e)
        {
            mTDGageService.StartP2(STARTP2_MODE.CONST_MOTO_FORW);
        }
#endregion
    }
}
