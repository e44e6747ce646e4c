using System;

namespace VallaZa.Wpf.Common.WebAPI
{
    /// <summary>
    /// The title and text of an error shown to the user; nothing is sent anywhere.
    /// </summary>
    public class ErrorReportData
    {
        public string Title { get; set; }
        public string Message { get; set; }

        public ErrorReportData(string title, string message)
        {
            Title = title;
            Message = message;
        }

        /// <summary>
        /// The whole exception is shown, inner exceptions and stack trace included.
        /// </summary>
        public ErrorReportData(string title, Exception exception)
            : this(title, exception.ToString())
        {
        }
    }
}
