using System.Windows;
using System.Windows.Controls;

// The default style of WindowBigClose is in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace LANROTEC.ControlLibrary
{
    /// <summary>
    /// Base of the dialogs: a window without the system frame, its title in a bar with a big close
    /// button (for touch screens), sized to its content. The look is its default style in
    /// Themes/Generic.xaml.
    /// </summary>
    public class WindowBigClose : Window
    {
        static WindowBigClose()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowBigClose), new FrameworkPropertyMetadata(typeof(WindowBigClose)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((Button)GetTemplateChild("PART_Close")).Click += (s, e) => Close();
        }
    }
}
