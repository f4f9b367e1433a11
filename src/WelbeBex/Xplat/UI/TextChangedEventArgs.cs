/*
 * Event data holding the changed text, fixed at construction.
 */
using System;

namespace WelbeBex.Xplat.UI
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs (string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
