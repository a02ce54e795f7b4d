/*
 * Carries a dialog result with an event; only the constructor sets it.
 */
using System;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    public class RequestCloseEventArgs : EventArgs
    {
        public RequestCloseEventArgs(bool dialogResult)
        {
            this.DialogResult = dialogResult;
        }

        public bool DialogResult { get; private set; }
    }
}
