using System.Windows;
using VallaZa.Wpf.Common.WebAPI;

namespace VallaZa.Wpf.Common.Controls
{
    /// <summary>
    /// Shows an error's title and text.
    /// </summary>
    public partial class ErrorDialog : Window
    {
        public ErrorDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A modal dialog waits until it is closed; otherwise the caller goes on at once.
        /// </summary>
        public static void Open(Window owner, ErrorReportData data, bool modal)
        {
            var dialog = new ErrorDialog() { DataContext = data, Owner = owner };
            if (modal)
            {
                dialog.ShowDialog();
            }
            else
            {
                dialog.Show();
            }
        }
    }
}
