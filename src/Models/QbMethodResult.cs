using System;
using System.Collections.Specialized;
using System.Linq;

namespace QBDCls.Models
{
    /// <summary>
    /// Collects one call's response values, any exception, the last checkpoint reached and a
    /// newline-separated progress log.
    /// </summary>
    public class QbMethodResult
    {
        //This is a dictionary of the response from the QB API
        //Changed to NameValueCollection to accomodate duplicate keys like multiple emails. 
        public NameValueCollection dicResult { get; set; } = new NameValueCollection();

        //If anything went wrong, this will contain the exception
        public Exception Exception { get; set; } = null;

        //This will be used to determine the progress of the request in case of failure similar to a checkpoind at times.
        public string Checkpoint { get; set; } = string.Empty;

        /// <summary>
        /// Starts empty, so the first added line has no leading newline.
        /// </summary>
        public string ProcessInfo { get; set; } = string.Empty;

        public void AddProcessInfo(string line)
        {
            // A whitespace-only log counts as empty, so the first real line replaces it without a
            // leading newline.
            if (!string.IsNullOrWhiteSpace(ProcessInfo))
            {
                ProcessInfo += Environment.NewLine;
            }
            // Appends in call order; a null or empty line still adds a blank entry after the
            // separator.
            ProcessInfo += line;
        }

    }
}
