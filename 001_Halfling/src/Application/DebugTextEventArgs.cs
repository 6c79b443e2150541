using System;
using System.Text;

namespace Halfling.Application
{
    /// <summary>
    /// Provides arguments for retrieving debug text.
    /// </summary>
    public class DebugTextEventArgs : EventArgs
    {
        private readonly StringBuilder _sb = new StringBuilder();

        /// <summary>
        /// Appends text to the string representing debug text retrieved from the Controller.
        /// </summary>
        /// <param name="text">The text to append.</param>
        public void AppendDebugText(string text)
        {
            // Text is appended as given, with no separator, so handlers supply their own line
            // breaks.
            _sb.Append(text);
        }

        /// <summary>
        /// Gets the text representing debug text retrieved from the Controller as its been appended.
        /// </summary>
        /// <returns>The debug text.</returns>
        public string GetDebugText()
        {
            // Returns everything appended so far, or an empty string if nothing was appended.
            return _sb.ToString();
        }
    }
}
