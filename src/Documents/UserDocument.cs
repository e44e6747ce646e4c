/*
 * Declares an empty user document type with only a parameterless constructor.
 */
using System.Windows;

namespace VallaZa.Wpf.Crm2011RoleManager.Documents
{
	class UserDocument
	{
		public UserDocument()
		{

		}
	}
}
