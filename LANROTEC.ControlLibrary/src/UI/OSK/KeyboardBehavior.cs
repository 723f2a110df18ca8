/*
 * Attached to a UI element, opens an on-screen keyboard window for the nearest TextBox at or above
 * that element in the visual tree. It opens when the element is touched, or when it is
 * mouse-pressed if EnableMouseDown is set. It also makes Return in a single-line TextBox raise
 * LostFocus. The static flags are shared by every instance, so one open keyboard blocks all others
 * until its window closes.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace LANROTEC.UI.OSK
{
    public class KeyboardBehavior : Behavior<UIElement>
    {
        /// <summary>
        /// These process-wide switches are read by every instance: Enable gates both triggers,
        /// EnableMouseDown additionally gates the mouse path, and IsKeyboardOnShow is true while a
        /// keyboard window is open.
        /// </summary>
        public static bool Enable = true;
        public static bool EnableMouseDown = false;
        public static bool IsKeyboardOnShow = false;
        public KeyboardBehavior()
        {
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            DependencyObject dobj = AssociatedObject;
            while (dobj != null && !(dobj is TextBox))
                dobj = VisualTreeHelper.GetParent(dobj);
            TextBox tb = dobj as TextBox;
            // The Return handler is only wired for single-line TextBoxes; the handler rechecks
            // AcceptsReturn in case it changes later.
            if (tb != null && !tb.AcceptsReturn)
            {
                tb.KeyDown += AssociatedObject_KeyDown;
            }

            // Opens on touch release.
            AssociatedObject.TouchUp += new EventHandler<TouchEventArgs>(AssociatedObject_TouchUp);
            AssociatedObject.MouseDown += new MouseButtonEventHandler(AssociatedObject_MouseDown);
        }

        void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                if (tb.AcceptsReturn)
                    return;

                // Raising the routed LostFocus event runs LostFocus handlers as if the field had
                // been left, without moving keyboard focus.
                tb.RaiseEvent(new RoutedEventArgs(UIElement.LostFocusEvent));
            }
        }

        protected override void OnDetaching()
        {
            DependencyObject dobj = AssociatedObject;
            while (dobj != null && !(dobj is TextBox))
                dobj = VisualTreeHelper.GetParent(dobj);
            TextBox tb = dobj as TextBox;

            if (tb != null)
                tb.KeyDown -= AssociatedObject_KeyDown;
            // These new delegates compare equal to the ones added in OnAttached, since they name
            // the same method on the same instance, so they remove them.
            AssociatedObject.TouchUp -= new EventHandler<TouchEventArgs>(AssociatedObject_TouchUp);
            AssociatedObject.MouseDown -= new MouseButtonEventHandler(AssociatedObject_MouseDown);
            base.OnDetaching();
        }

        void AssociatedObject_TouchUp(object sender, TouchEventArgs e)
        {
            if (IsKeyboardOnShow)
                return;
            if (!Enable)
                return;

            DependencyObject dobj = sender as DependencyObject;
            popPad(dobj);
        }

        void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IsKeyboardOnShow)
                return;
            if (e.ButtonState == MouseButtonState.Released)
                return;
            if (!Enable)
                return;
            if (!EnableMouseDown)
                return;

            DependencyObject dobj = sender as DependencyObject;
            popPad(dobj);
        }

        /// <summary>
        /// Finds the TextBox and its containing Window; a Tag of exactly the string "Full" picks
        /// the full keyboard, and any other Tag picks the numeric one. The flag is set before Open
        /// and cleared by the Closed handler, so no second keyboard opens while this one exists.
        /// </summary>
        void popPad(DependencyObject dobj)
        {
            while (dobj != null && !(dobj is TextBox))
                dobj = VisualTreeHelper.GetParent(dobj);

            DependencyObject o = dobj;
            while (o != null && !(o is Window))
                o = VisualTreeHelper.GetParent(o);

            if (dobj != null)
            {
                TextBox tb = dobj as TextBox;

                IVirtualKeyboard dialog;

                if (tb.Tag is string && (string)tb.Tag == "Full")
                    dialog = new Window_FullPad();
                else
                    dialog = new Window_NumPad();

                Window window = (Window)dialog;
                window.Owner = o as Window;
                IsKeyboardOnShow = true;
                window.Closed += (s, e) => { IsKeyboardOnShow = false; };

                dialog.Open(tb); 
            }
        }
    }
}
