using System.Windows;
using System.Windows.Controls;
using LANROTEC.UI.Module;

namespace LANROTEC.FeedbackRenZiJia.UI.Client.UIModule
{
    /// <summary>
    /// Module that gives the air-ring menu entry a button which opens the menu page.
    /// </summary>
    public class UIModule_Menu : IUIModule
    {
		/// <summary>
		/// 获取模块的标题。
		/// </summary>
		public string Title
		{
			get { return "自动风环菜单"; }
		}

		/// <summary>
		/// 获取基本控件。
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public System.Windows.FrameworkElement GetComponent(int id)
        {
            // Every call builds a new control, so each caller gets its own instance.
            MenuSelect_Main page = new MenuSelect_Main();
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
