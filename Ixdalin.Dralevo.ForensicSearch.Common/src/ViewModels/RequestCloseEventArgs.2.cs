/*
 * Event data that carries the requested dialog result as a boolean.
 */
using System;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public class RequestCloseEventArgs : EventArgs
{
	public RequestCloseEventArgs(bool dialogResult)
	{
		this.DialogResult = dialogResult;
	}

	public bool DialogResult { get; private set; }
}
