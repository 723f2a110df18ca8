using System.Windows;
using System.Windows.Controls;
using LANROTEC.UI.Module;

namespace LANROTEC.FeedbackRenZiJia.UI.Client.UIModule
{
    /// <summary>
    /// Module for the air-ring status area. Each component it returns is a new, initialised
    /// Page_DynArea.
    /// </summary>
    public class UIModule_DynAreaFB : IUIModule
    {
		/// <summary>
		/// 获取模块的标题。
		/// </summary>
		public string Title
		{
			get { return "自动风环状态"; }
		}

		/// <summary>
		/// 获取基本控件。
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public System.Windows.FrameworkElement GetComponent(int id)
        {
            Page_DynArea page = new Page_DynArea();
            // Init must run before the page is returned, or its bindings and warning rotation are
            // never set up.
            page.Init(id);

            return page;
        }

        /// <summary>
        /// 获取缩略图控件。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public System.Windows.FrameworkElement GetThumbnail(int id)
        {
            // There is no real thumbnail; an empty grid keeps the return value non-null.
            return new Grid();
        }

        /// <summary>
        /// 设置参数。
        /// </summary>
        /// <param name="IDs"></param>
        public void MatchParam(int[] IDs)
        {
            
        }
    }
}
