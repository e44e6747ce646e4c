// Stand-in for MahApps.Metro, which no registry here serves: MetroWindow is a plain Window, with
// none of the package's styling, so that the program's windows can derive from it.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A plain Window standing in for the package's styled window.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
