using System;
using System.ComponentModel;

namespace Misc
{
    /// <summary>
    /// Property bindings between plain objects, without WPF: a value is copied by reflection now
    /// and whenever the source property changes.
    /// </summary>
    public static class BindingOperations
    {
        public enum BindingMode
        {
            /// <summary>src → target</summary>
            OneWay,
            /// <summary>src → target and target → src; target must be INotifyPropertyChanged.</summary>
            TwoWay,
            /// <summary>target → src; target must be INotifyPropertyChanged.</summary>
            OneWayToSource
        }

        public static void SetBinding(INotifyPropertyChanged src, string srcPropName,
            object target, string targetPropName, BindingMode mode = BindingMode.OneWay)
        {
            if (mode == BindingMode.OneWayToSource)
                Copy(target, targetPropName, src, srcPropName);
            else
                Copy(src, srcPropName, target, targetPropName);

            if (mode != BindingMode.OneWayToSource)
            {
                src.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == srcPropName)
                        Copy(src, srcPropName, target, targetPropName);
                };
            }
            if (mode != BindingMode.OneWay)
            {
                ((INotifyPropertyChanged)target).PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == targetPropName)
                        Copy(target, targetPropName, src, srcPropName);
                };
            }
        }

        /// <summary>
        /// Calls a once now and again whenever propName changes.
        /// </summary>
        public static void SetBinding(INotifyPropertyChanged src, string propName, Action a)
        {
            SetBinding(src, new string[] { propName }, a);
        }

        /// <summary>
        /// Calls a once now and again whenever one of propNames changes.
        /// </summary>
        public static void SetBinding(INotifyPropertyChanged src, string[] propNames, Action a)
        {
            src.PropertyChanged += (s, e) =>
            {
                if (Array.IndexOf(propNames, e.PropertyName) >= 0)
                    a();
            };
            a();
        }

        /// <summary>
        /// An equal value is not set again, so a TwoWay pair does not echo back and forth. A property
        /// that one side does not have is passed over, as WPF's bindings do.
        /// </summary>
        static void Copy(object from, string fromPropName, object to, string toPropName)
        {
            if (from.GetType().GetProperty(fromPropName) == null || to.GetType().GetProperty(toPropName) == null)
                return;
            object v = PropertiesManager.GetValue(from, fromPropName);
            if (!Equals(v, PropertiesManager.GetValue(to, toPropName)))
                PropertiesManager.SetValue(to, toPropName, v);
        }
    }
}
