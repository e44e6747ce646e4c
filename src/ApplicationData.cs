using System.Windows;
using Microsoft.Crm.Sdk.Messages;

namespace VallaZa.Wpf.Crm2011RoleManager
{
    /// <summary>
    /// Application wide values: the main window that dialogs belong to, and depth arithmetic.
    /// </summary>
    public class ApplicationData
    {
        static public ApplicationData Instance = new ApplicationData();

        public Window MainWindow { get; set; }

        /// <summary>
        /// The deeper of two depths, in the order Basic, Local, Deep, Global; null is the lowest.
        /// </summary>
        public PrivilegeDepth? Max(PrivilegeDepth? a, PrivilegeDepth? b)
        {
            if (a == null)
            {
                return b;
            }
            if (b == null)
            {
                return a;
            }
            return (int)a.Value >= (int)b.Value ? a : b;
        }
    }
}
