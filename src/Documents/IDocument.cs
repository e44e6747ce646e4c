/*
 * Exposes a document only through getters: title and status text, tooltip lines, busy and
 * capability flags, and a user list.
 */
namespace VallaZa.Wpf.Crm2011RoleManager.Documents
{
    using Microsoft.Xrm.Sdk;
    using System.Collections.Generic;

    public interface IDocument
    {
        string Title { get; }
        string Status { get; }
        IEnumerable<string> ToolTipList { get; }
        bool IsBusy { get; }
        bool CanListUsers { get; }
        bool HasRoleList { get; }
        /// <summary>
        /// As a plain sequence of string-Guid pairs, this list does not keep keys unique.
        /// </summary>
        IEnumerable<KeyValuePair<string, System.Guid>> Users { get; }
    }
}
