using System;

namespace Ixdalin.Dralevo.Wpf.Controls
{
	/// <summary>
	/// Provides information about a change in the selected time range.
	/// </summary>
	public class TimeRangeChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Raised by Timeline after zoom, shift or show-full; start and end are the range already
		/// applied.
		/// </summary>
		public TimeRangeChangedEventArgs(DateTime start, DateTime end)
		{
			StartTime = start;
			EndTime = end;
		}

		/// <summary>
		/// Gets the start of the selected time range.
		/// </summary>
		public DateTime StartTime { get; }

		/// <summary>
		/// Gets the end of the selected time range.
		/// </summary>
		public DateTime EndTime { get; }
	}
}
