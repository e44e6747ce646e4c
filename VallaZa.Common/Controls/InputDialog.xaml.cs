using System.Windows;

namespace VallaZa.Wpf.Common.Controls
{
    /// <summary>
    /// Asks the user for one line of text.
    /// </summary>
    public partial class InputDialog : Window
    {
        public InputDialog()
        {
            InitializeComponent();
            Loaded += (s, e) => tbValue.Focus();
        }

        /// <summary>
        /// Returns the text entered, or null when the dialog is cancelled.
        /// </summary>
        public static string Open(Window owner, string title, string prompt)
        {
            var dialog = new InputDialog() { Title = title, Owner = owner };
            dialog.tbPrompt.Text = prompt;
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                return dialog.tbValue.Text;
            }
            return null;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
