/*
 * Walks up the WPF visual tree from a starting element, the element itself included, to the
 * nearest ancestor of a requested type, optionally one whose Name also matches.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LANROTEC.ControlLibrary
{
    public static class COMMON
    {
        public static Window GetWindow(DependencyObject dobj)
        {
            return GetParent<Window>(dobj);
        }

        public static T GetParent<T>(DependencyObject dobj) where T : DependencyObject
        {
            do
            {
                if (dobj is T)
                    break;
                dobj = VisualTreeHelper.GetParent(dobj);
            } while (dobj != null);
            // Reaching the root without a match leaves dobj null, so null is returned.
            return (T)dobj;
        }

        public static T GetParent<T>(DependencyObject dobj, string name) where T : FrameworkElement
        {
            do
            {
                if (dobj is T && (dobj as T).Name == name)
                    break;
                dobj = VisualTreeHelper.GetParent(dobj);
            } while (dobj != null);
            return (T)dobj;
        }
    }

}
