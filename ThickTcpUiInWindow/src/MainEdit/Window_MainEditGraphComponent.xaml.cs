using System.Windows;

namespace ThickTcpUiInWindow.MainEdit
{
    /// <summary>
    /// Asks for a component's place in grid cells; on OK, Result holds the new Rect and the
    /// caller checks it against the tab.
    /// </summary>
    public partial class Window_MainEditGraphComponent : Window
    {
        public GraphComponent Result;

        public string Header { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        public int ColumnSpan { get; set; }
        public int RowSpan { get; set; }

        public Window_MainEditGraphComponent()
        {
            InitializeComponent();
        }

        public void Init(GraphComponent c)
        {
            Header = c.Type.Header;
            Column = c.Rect.X;
            Row = c.Rect.Y;
            ColumnSpan = c.Rect.Width;
            RowSpan = c.Rect.Height;
            DataContext = this;
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            Result = new GraphComponent { Rect = new System.Drawing.Rectangle(Column, Row, ColumnSpan, RowSpan) };
            DialogResult = true;
        }
    }
}
