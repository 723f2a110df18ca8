/*
 * Turns a button into a momentary switch on a named bool property. Pressing by mouse or touch
 * writes one value, and releasing writes the opposite, through PropertiesManager.SetValue.
 */
using Misc;
using System.Windows.Controls;
using System.Windows.Input;

namespace LANROTEC.Winder.UI.Client.UIModule
{
    /// <summary>
    /// 按下时写入一个值，松开时写入相反的值
    /// </summary>
    public class ResetAction
    {
        public object obj;
        public string propertyname;
        public bool pressIsTrue;

        public ResetAction(object obj, string propertyname, bool pressIsTrue)
        {
            this.obj = obj;
            this.propertyname = propertyname;
            this.pressIsTrue = pressIsTrue;
        }

        public static void SetResetAction(Button button, object obj, string propertyname, bool pressIsTrue = true)
        {
            // The action is stored in the button's Tag, which the static handlers read back. Any
            // other use of that button's Tag would be overwritten. Calling this twice on one
            // button attaches the handlers twice.
            button.Tag = new ResetAction(obj, propertyname, pressIsTrue);
            // Preview events are used so the write happens before the button's own handling of the
            // press; mouse and touch each get both edges.
            button.PreviewMouseDown += Button_PreviewMouseDown;
            button.PreviewTouchDown += Button_PreviewTouchDown;
            button.PreviewMouseUp += Button_PreviewMouseUp;
            button.PreviewTouchUp += Button_PreviewTouchUp;
        }

        private static void Button_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            var action = (sender as Button).Tag as ResetAction;
            action.Up();
        }

        private static void Button_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            var action = (sender as Button).Tag as ResetAction;
            action.Up();
        }

        private static void Button_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            var action = (sender as Button).Tag as ResetAction;
            action.Down();
        }

        private static void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var action = (sender as Button).Tag as ResetAction;
            action.Down();
        }

        /// <summary>
        /// With pressIsTrue the press writes true and Up writes false; otherwise the two values are
        /// swapped.
        /// </summary>
        public void Down()
        {
            if (pressIsTrue)
                PropertiesManager.SetValue(obj, propertyname, true);
            else
                PropertiesManager.SetValue(obj, propertyname, false);
        }

        public void Up()
        {
            if (pressIsTrue)
                PropertiesManager.SetValue(obj, propertyname, false);
            else
                PropertiesManager.SetValue(obj, propertyname, true);
        }
    }
}
