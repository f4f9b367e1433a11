/*
 * Carries an error message for event handlers, trimmed, with null or blank input replaced by the
 * standard unknown-error text.
 */
using System;

namespace tordaVel
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs (string message)
        {
            Message = !string.IsNullOrWhiteSpace(message) ? message.Trim() : Strings.UnknownErrorMessage;
        }

        public string Message { get; private set; }
    }
}
