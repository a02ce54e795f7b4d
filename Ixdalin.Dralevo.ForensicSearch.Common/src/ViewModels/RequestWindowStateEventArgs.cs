/*
 * Event data that carries the window state being requested of a window.
 */
using System;
using System.Windows;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;

public class RequestWindowStateEventArgs : EventArgs
{
	public RequestWindowStateEventArgs(WindowState state)
	{
		this.State = state;
	}

	public WindowState State { get; private set; }
}
