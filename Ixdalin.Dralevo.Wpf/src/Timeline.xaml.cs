/*
 * Code-behind for a timeline control that places items along a visible StartTime–EndTime window
 * and lets the user zoom and pan that window. Assigning ItemsSource checks the items: they must
 * either be DateTime values or carry a DateTime property named by MemberPath. It then adds a
 * container style that binds each item's Canvas.Left through EventStartConverter. The mouse wheel,
 * the zoom and shift buttons, the show-full button and the scrollbar each compute a new window and
 * write it with SetCurrentValue. That window is bounded by FullTimelineStart/End or, when these
 * are missing, by the window captured at the first zoom. After each change, ClampToInitialRange
 * and UpdateIsAtFullTimeline refresh CanShiftLeft/Right and IsAtFullTimeline; every path except
 * the scrollbar also raises TimeRangeChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Ixdalin.Dralevo.Wpf.Converters;

namespace Ixdalin.Dralevo.Wpf.Controls
{
	public partial class Timeline
	{
		/// <summary>
		/// Dependency property for the collection of items to display in the timeline.
		/// Each item must have a property of type DateTime.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register(
				"ItemsSource",
				typeof(IEnumerable),
				typeof(Timeline),
				new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

		/// <summary>
		/// Dependency property for the name of the property that is displayed in the timeline.
		/// </summary>
		public static readonly DependencyProperty MemberPathProperty =
			DependencyProperty.Register(
				"MemberPath",
				typeof(string),
				typeof(Timeline));

		/// <summary>
		/// Dependency property for the index of the selected element in the timeline.
		/// </summary>
		public static readonly DependencyProperty SelectedIndexProperty =
			DependencyProperty.Register(
				"SelectedIndex",
				typeof(int),
				typeof(Timeline),
				new FrameworkPropertyMetadata(
					-1,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Dependency property for the element in the ItemsSource collection that is currently selected.
		/// </summary>
		public static readonly DependencyProperty SelectedItemProperty =
			DependencyProperty.Register(
				"SelectedItem",
				typeof(object),
				typeof(Timeline),
				new FrameworkPropertyMetadata(
					null,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Dependency property for the earliest timestamp to display.
		/// </summary>
		public static readonly DependencyProperty StartTimeProperty =
			DependencyProperty.Register(
				"StartTime",
				typeof(DateTime),
				typeof(Timeline),
				new FrameworkPropertyMetadata(DateTime.MinValue));

		/// <summary>
		/// Dependency property for the latest timestamp to display.
		/// </summary>
		public static readonly DependencyProperty EndTimeProperty =
			DependencyProperty.Register(
				"EndTime",
				typeof(DateTime),
				typeof(Timeline),
				new FrameworkPropertyMetadata(DateTime.MaxValue));

		/// <summary>
		/// Dependency property for the scope start of any highlight.
		/// </summary>
		public static readonly DependencyProperty HighlightStartProperty =
			DependencyProperty.Register(
				"HighlightStart",
				typeof(DateTime),
				typeof(Timeline),
				new FrameworkPropertyMetadata(DateTime.MinValue));

		/// <summary>
		/// Dependency property for the scope end of any highlight.
		/// </summary>
		public static readonly DependencyProperty HighlightStopProperty =
			DependencyProperty.Register(
				"HighlightStop",
				typeof(DateTime),
				typeof(Timeline),
				new FrameworkPropertyMetadata(DateTime.MinValue));

		/// <summary>
		/// Dependency property for if the current view is that of the full timeline or not.
		/// </summary>
		public static readonly DependencyProperty IsAtFullTimelineProperty =
			DependencyProperty.Register(
				"IsAtFullTimeline",
				typeof(bool),
				typeof(Timeline),
				new PropertyMetadata(true));

		/// <summary>
		/// Read-only dependency property key for whether the timeline can shift left.
		/// </summary>
		private static readonly DependencyPropertyKey CanShiftLeftPropertyKey =
			DependencyProperty.RegisterReadOnly(
				"CanShiftLeft",
				typeof(bool),
				typeof(Timeline),
				new PropertyMetadata(false));

		/// <summary>
		/// Dependency property for whether the timeline can shift left (read-only).
		/// </summary>
		public static readonly DependencyProperty CanShiftLeftProperty =
			CanShiftLeftPropertyKey.DependencyProperty;

		/// <summary>
		/// Read-only dependency property key for whether the timeline can shift right.
		/// </summary>
		private static readonly DependencyPropertyKey CanShiftRightPropertyKey =
			DependencyProperty.RegisterReadOnly(
				"CanShiftRight",
				typeof(bool),
				typeof(Timeline),
				new PropertyMetadata(false));

		/// <summary>
		/// Dependency property for whether the timeline can shift right (read-only).
		/// </summary>
		public static readonly DependencyProperty CanShiftRightProperty =
			CanShiftRightPropertyKey.DependencyProperty;

		/// <summary>
		/// Dependency property for the start time of the full timeline.
		/// </summary>
		public static readonly DependencyProperty FullTimelineStartProperty =
			DependencyProperty.Register(
				"FullTimelineStart",
				typeof(DateTime?),
				typeof(Timeline),
				new PropertyMetadata(null));

		/// <summary>
		/// Dependency property for the end time of the full timeline.
		/// </summary>
		public static readonly DependencyProperty FullTimelineEndProperty =
			DependencyProperty.Register(
				"FullTimelineEnd",
				typeof(DateTime?),
				typeof(Timeline),
				new PropertyMetadata(null));

		/// <summary>
		/// Fallback bounds used when FullTimelineStart or FullTimelineEnd is unset. AdjustZoom
		/// copies the visible window here on its first call and does not overwrite it afterwards.
		/// Until that first zoom, shifting and the scrollbar do nothing unless the full range is
		/// given.
		/// </summary>
		private DateTime? initialQueryStartTime;
		private DateTime? initialQueryEndTime;
		/// <summary>
		/// Zoom step as a fraction of the current visible span: 10%, or 25% with Shift held. For a
		/// 100-minute window that removes or adds 10 or 25 minutes.
		/// </summary>
		private const double DefaultZoom = 0.1;
		private const double ShiftZoom = 0.25;
		/// <summary>
		/// Pan step for the shift buttons as a fraction of the visible span: 30%, or 80% with
		/// Shift. A 1-hour window moves 18 or 48 minutes.
		/// </summary>
		private const double HorizontalScroll = 0.3;
		private const double ShiftHorizontalScroll = 0.8;

		public Timeline()
		{
			InitializeComponent();

			// Wheel up (positive Delta) zooms in and wheel down zooms out. The zoom is centred on
			// the pointer's X relative to this control, so the time under the cursor stays put;
			// Shift selects the larger step.
			MouseWheel += (s, e) =>
			{
				var position = e.GetPosition(this);
				AdjustZoom(e.Delta > 0, Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift), position.X);
			};
		}

		/// <summary>
		/// Raised by the zoom, shift and show-full actions with the new window; scrollbar moves
		/// update StartTime and EndTime without raising it.
		/// </summary>
		public event EventHandler<TimeRangeChangedEventArgs> TimeRangeChanged;

		public IEnumerable ItemsSource
		{
			get { return (IEnumerable)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}

		/// <summary>
		/// Validates the new collection and attaches the positioning binding. This runs only when
		/// ItemsSource changes, so MemberPath must already be set; a later MemberPath change is
		/// neither checked nor rebound.
		/// </summary>
		private static void OnItemsSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			Timeline timeline = sender as Timeline;
			if (timeline == null)
			{
				return;
			}

			// A null ItemsSource skips everything and leaves the existing container style as it
			// was.
			if (e.NewValue is IEnumerable enumerable)
			{
				// Every item is enumerated here before binding, so each item must be non-null.
				HashSet<Type> types = GetTypes(enumerable);
				bool containsDate = types.Contains(typeof(DateTime));

				// Collections of plain DateTime values bind to the item itself; mixing DateTime
				// with any other runtime type is rejected.
				if (containsDate)
				{
					if (types.Count > 1)
					{
						throw new InvalidOperationException("ItemsSource cannot contain items of type DateTime in addition to other types");
					}
				}
				else
				{
					// An empty collection also reaches this branch, so it still needs MemberPath
					// set or it throws.
					if (string.IsNullOrEmpty(timeline.MemberPath))
					{
						throw new InvalidOperationException("ItemsSource must contain items of type DateTime or define Name");
					}
					// Checks each distinct runtime type: the named property must exist and be
					// exactly DateTime, so a DateTime? property is rejected.
					foreach (Type type in types)
					{
						PropertyInfo property = type.GetProperty(timeline.MemberPath);
						if (property == null)
						{
							throw new InvalidOperationException("Each item of ItemsSource must have a property " + timeline.MemberPath);
						}
						if (property.PropertyType != typeof(DateTime))
						{
							throw new InvalidOperationException("The property " + timeline.MemberPath + " must be of type DateTime");
						}
					}
				}
				// The converter receives, in order, the item's timestamp, the timeline's StartTime
				// and EndTime, and the list's ActualWidth. Its result becomes each item's
				// Canvas.Left, so a change to any of these repositions the items.
				var startMultiBinding = new MultiBinding
				{
					Converter = new EventStartConverter()
				};

				startMultiBinding.Bindings.Add(new Binding(containsDate ? "." : timeline.MemberPath));
				// These ElementName bindings resolve against the elements named timeline and
				// listBox in this control's markup.
				startMultiBinding.Bindings.Add(new Binding(StartTimeProperty.Name) { ElementName = "timeline" });
				startMultiBinding.Bindings.Add(new Binding(EndTimeProperty.Name) { ElementName = "timeline" });
				startMultiBinding.Bindings.Add(new Binding(ActualWidthProperty.Name) { ElementName = "listBox" });

				// Extends the current item container style when one is set. A sealed style cannot
				// be modified, so a new style based on it is created and the setter goes there.
				Style style = timeline.listBox.ItemContainerStyle ?? new Style(typeof(ListBoxItem));
				if (style.IsSealed)
				{
					style = new Style(style.TargetType ?? typeof(ListBoxItem), style);
				}

				style.Setters.Add(new Setter(Canvas.LeftProperty, startMultiBinding));

				// SetCurrentValue keeps any existing binding or style source of ItemContainerStyle
				// rather than replacing it with a local value.
				timeline.listBox.SetCurrentValue(ItemsControl.ItemContainerStyleProperty, style);
			}
		}

		/// <summary>
		/// Name of the DateTime property read from each item; it is consulted only when ItemsSource
		/// is assigned.
		/// </summary>
		public string MemberPath
		{
			get { return (string)GetValue(MemberPathProperty); }
			set { SetValue(MemberPathProperty, value); }
		}

		public int SelectedIndex
		{
			get { return (int)GetValue(SelectedIndexProperty); }
			set { SetValue(SelectedIndexProperty, value); }
		}

		public object SelectedItem
		{
			get { return GetValue(SelectedItemProperty); }
			set { SetValue(SelectedItemProperty, value); }
		}

		public DateTime StartTime
		{
			get => (DateTime)GetValue(StartTimeProperty);
			set => SetValue(StartTimeProperty, value);
		}

		public DateTime EndTime
		{
			get => (DateTime)GetValue(EndTimeProperty);
			set => SetValue(EndTimeProperty, value);
		}

		public DateTime HighlightStart
		{
			get { return (DateTime)GetValue(HighlightStartProperty); }
			set { SetValue(HighlightStartProperty, value); }
		}

		public DateTime HighlightStop
		{
			get { return (DateTime)GetValue(HighlightStopProperty); }
			set { SetValue(HighlightStopProperty, value); }
		}

		/// <summary>
		/// Recomputed by UpdateIsAtFullTimeline after each zoom, shift, scrollbar move or show-full
		/// action.
		/// </summary>
		public bool IsAtFullTimeline
		{
			get { return (bool)GetValue(IsAtFullTimelineProperty); }
			set { SetValue(IsAtFullTimelineProperty, value); }
		}

		/// <summary>
		/// Read-only to callers; only ClampToInitialRange and the show-full handler change it,
		/// through the private key.
		/// </summary>
		public bool CanShiftLeft
		{
			get { return (bool)GetValue(CanShiftLeftProperty); }
		}

		private void SetCanShiftLeft(bool value)
		{
			SetValue(CanShiftLeftPropertyKey, value);
		}

		public bool CanShiftRight
		{
			get { return (bool)GetValue(CanShiftRightProperty); }
		}

		private void SetCanShiftRight(bool value)
		{
			SetValue(CanShiftRightPropertyKey, value);
		}

		public DateTime? FullTimelineStart
		{
			get => (DateTime?)GetValue(FullTimelineStartProperty);
			set => SetValue(FullTimelineStartProperty, value);
		}

		public DateTime? FullTimelineEnd
		{
			get => (DateTime?)GetValue(FullTimelineEndProperty);
			set => SetValue(FullTimelineEndProperty, value);
		}

		/// <summary>
		/// Collects the distinct runtime types of the items; an empty source yields an empty set.
		/// </summary>
		private static HashSet<Type> GetTypes(IEnumerable enumerable)
		{
			var types = new HashSet<Type>();
			foreach (object o in enumerable)
			{
				types.Add(o.GetType());
			}
			return types;
		}

		/// <summary>
		/// Keeps the zoom focus ratio in 0..1; for example, a pointer at X = 900 on an 800-wide
		/// control gives 1.125, which is clamped to 1.
		/// </summary>
		private static double Clamp(double value, double min, double max)
		{
			if (value < min)
			{
				return min;
			}
			return value > max ? max : value;
		}

		/// <summary>
		/// Fits a proposed window inside the full range and refreshes CanShiftLeft/Right. The
		/// window length comes from the current StartTime and EndTime, not from the arguments, so
		/// callers must pass a window of that same length or set the properties first. Example:
		/// with bounds 08:00–12:00, a 1-hour window shifted to 07:52–08:52 becomes 08:00–09:00, and
		/// CanShiftLeft turns false.
		/// </summary>
		private (DateTime newStart, DateTime newEnd) ClampToInitialRange(DateTime newStart, DateTime newEnd)
		{
			// Each bound independently prefers its FullTimeline value and falls back to the window
			// captured at the first zoom.
			DateTime? minTime = FullTimelineStart ?? initialQueryStartTime;
			DateTime? maxTime = FullTimelineEnd ?? initialQueryEndTime;

			TimeSpan range = EndTime - StartTime;

			// Without both bounds nothing is clamped, and both directions stay enabled.
			if (!minTime.HasValue || !maxTime.HasValue)
			{
				SetCanShiftLeft(true);
				SetCanShiftRight(true);
				return (newStart, newEnd);
			}

			// Overshoot on either side slides the whole window back inside while keeping its
			// length. The end check runs last, so a window longer than the bounds ends flush with
			// maxTime and starts before minTime.
			if (newStart < minTime.Value)
			{
				newStart = minTime.Value;
				newEnd = newStart + range;
			}

			if (newEnd > maxTime.Value)
			{
				newEnd = maxTime.Value;
				newStart = newEnd - range;
			}

			// An edge counts as reached within one second; for example, a start 0.4 s after
			// minTime counts as at the start.
			var isAtStart = Math.Abs((newStart - minTime.Value).TotalSeconds) < 1;
			var isAtEnd = Math.Abs((newEnd - maxTime.Value).TotalSeconds) < 1;

			SetCanShiftLeft(!isAtStart);
			SetCanShiftRight(!isAtEnd);

			// A window that spans the whole range disables both directions.
			if (isAtStart && isAtEnd)
			{
				SetCanShiftLeft(false);
				SetCanShiftRight(false);
			}

			return (newStart, newEnd);
		}

		/// <summary>
		/// Unlike ClampToInitialRange, this requires exact equality with both bounds, so a window
		/// within a second of them is not reported as full.
		/// </summary>
		private void UpdateIsAtFullTimeline()
		{
			DateTime? minTime = FullTimelineStart ?? initialQueryStartTime;
			DateTime? maxTime = FullTimelineEnd ?? initialQueryEndTime;
			var isAtFull = minTime.HasValue && maxTime.HasValue && (StartTime == minTime.Value) && (EndTime == maxTime.Value);
			this.SetCurrentValue(IsAtFullTimelineProperty, isAtFull);
		}

		/// <summary>
		/// Zooms around a focus point: deltaRange is split between the two ends by focusRatio so
		/// the time under that point stays fixed. Example: window 10:00–11:40 (100 min), zoom in
		/// without Shift, pointer at 200 of 800 px. That gives a 10-minute delta and a ratio of
		/// 0.25, so the window becomes 10:02:30–11:32:30, and 10:25 stays a quarter of the way
		/// across.
		/// </summary>
		private void AdjustZoom(bool zoomIn, bool shiftPressed, double? mouseX = null)
		{
			// When the full range is not completely given, the first visible window is captured as
			// the fallback bounds; this happens only once.
			if (!this.FullTimelineStart.HasValue || !this.FullTimelineEnd.HasValue)
			{
				if (!initialQueryStartTime.HasValue || !initialQueryEndTime.HasValue)
				{
					initialQueryStartTime = StartTime;
					initialQueryEndTime = EndTime;
				}
			}

			// Each end of the scope uses its FullTimeline value when present and the captured
			// window otherwise.
			DateTime minScope = FullTimelineStart ?? initialQueryStartTime ?? StartTime;
			DateTime maxScope = FullTimelineEnd ?? initialQueryEndTime ?? EndTime;

			double zoomPercent = shiftPressed ? ShiftZoom : DefaultZoom;

			TimeSpan totalRange = EndTime - StartTime;
			// Casting to long drops fractional ticks.
			TimeSpan deltaRange = TimeSpan.FromTicks((long)(totalRange.Ticks * zoomPercent));

			// Buttons pass no position, and a zero-width control gives no usable one, so both zoom
			// around the centre (0.5).
			double focusRatio = (mouseX.HasValue && this.ActualWidth > 0)
				? Clamp(mouseX.Value / this.ActualWidth, 0, 1)
				: 0.5;

			DateTime newStart;
			DateTime newEnd;

			if (zoomIn)
			{
				newStart = StartTime.Add(TimeSpan.FromTicks((long)(deltaRange.Ticks * focusRatio)));
				newEnd = EndTime.Subtract(TimeSpan.FromTicks((long)(deltaRange.Ticks * (1 - focusRatio))));
			}
			else
			{
				newStart = StartTime.Subtract(TimeSpan.FromTicks((long)(deltaRange.Ticks * focusRatio)));
				newEnd = EndTime.Add(TimeSpan.FromTicks((long)(deltaRange.Ticks * (1 - focusRatio))));

				// When zooming out past a bound, the surplus moves to the other end. With scope
				// 08:00–12:00 and a proposed 07:50–10:10, the start becomes 08:00 and the end
				// 10:20.
				if (newStart < minScope)
				{
					TimeSpan lackingPast = minScope - newStart;
					newStart = minScope;
					newEnd = newEnd.Add(lackingPast);
				}
				if (newEnd > maxScope)
				{
					TimeSpan lackingFuture = newEnd - maxScope;
					newEnd = maxScope;
					newStart = newStart.Subtract(lackingFuture);
				}
			}

			// Prevent too narrow view
			if ((newEnd <= newStart.AddSeconds(1)))
			{
				// A window of one second or less is refused and nothing changes, which stops
				// zooming in at about that width.
				return;
			}

			// Clamp to scope limits so we don't go out of bounds
			if (newStart < minScope)
			{
				// Truncates rather than slides, so a window wider than the scope becomes exactly
				// the scope.
				newStart = minScope;
			}
			if (newEnd > maxScope)
			{
				newEnd = maxScope;
			}

			// SetCurrentValue leaves any bindings on StartTime and EndTime in place.
			this.SetCurrentValue(StartTimeProperty, newStart);
			this.SetCurrentValue(EndTimeProperty, newEnd);
			// The event fires before IsAtFullTimeline and the shift flags are refreshed, so
			// handlers still see their previous values.
			TimeRangeChanged?.Invoke(this, new TimeRangeChangedEventArgs(newStart, newEnd));

			UpdateIsAtFullTimeline();
			// Called only to refresh CanShiftLeft and CanShiftRight; the returned window is not
			// applied here.
			ClampToInitialRange(newStart, newEnd);
		}

		/// <summary>
		/// Pans the window by a fraction of its length, keeping the length, then clamps it into the
		/// bounds. When no bounds are known yet, it does nothing.
		/// </summary>
		private void ShiftTimeline(bool shiftRight, bool shiftPressed)
		{
			if (!(this.FullTimelineStart ?? this.initialQueryStartTime).HasValue
				|| !(this.FullTimelineEnd ?? this.initialQueryEndTime).HasValue)
			{
				return;
			}

			double shiftPercent = shiftPressed ? ShiftHorizontalScroll : HorizontalScroll;
			TimeSpan deltaRange = TimeSpan.FromTicks((long)((EndTime - StartTime).Ticks * shiftPercent));

			DateTime newStart = shiftRight
				? StartTime.Add(deltaRange)
				: StartTime.Subtract(deltaRange);

			DateTime newEnd = shiftRight
				? EndTime.Add(deltaRange)
				: EndTime.Subtract(deltaRange);

			(newStart, newEnd) = ClampToInitialRange(newStart, newEnd);

			// Here the flags and IsAtFullTimeline are refreshed before the event fires, unlike in
			// AdjustZoom.
			this.SetCurrentValue(StartTimeProperty, newStart);
			this.SetCurrentValue(EndTimeProperty, newEnd);
			UpdateIsAtFullTimeline();
			TimeRangeChanged?.Invoke(this, new TimeRangeChangedEventArgs(newStart, newEnd));
		}

		/// <summary>
		/// Button handlers read Shift at click time to choose the larger step; zooming from a
		/// button centres on the middle of the window.
		/// </summary>
		private void ZoomIn_Click(object sender, RoutedEventArgs e)
		{
			AdjustZoom(true, Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
		}

		private void ZoomOut_Click(object sender, RoutedEventArgs e)
		{
			AdjustZoom(false, Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
		}

		private void ShiftLeft_Click(object sender, RoutedEventArgs e)
		{
			ShiftTimeline(false, Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
		}

		private void ShiftRight_Click(object sender, RoutedEventArgs e)
		{
			ShiftTimeline(true, Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
		}

		/// <summary>
		/// Jumps to the full range when both bounds are known; otherwise the click is ignored.
		/// </summary>
		private void ShowFullTimeLine_Click(object sender, RoutedEventArgs e)
		{
			// Use FullTimelineStart and FullTimelineEnd if available, otherwise use initial query range
			DateTime? fullStart = FullTimelineStart ?? this.initialQueryStartTime;
			DateTime? fullEnd = FullTimelineEnd ?? this.initialQueryEndTime;

			if (fullStart.HasValue && fullEnd.HasValue)
			{
				this.SetCurrentValue(StartTimeProperty, fullStart.Value);
				this.SetCurrentValue(EndTimeProperty, fullEnd.Value);
				SetCanShiftLeft(false);
				SetCanShiftRight(false);
				UpdateIsAtFullTimeline();
				TimeRangeChanged?.Invoke(this, new TimeRangeChangedEventArgs(fullStart.Value, fullEnd.Value));
				// Recomputes the shift flags from the new window; at both edges they stay false,
				// matching the values set just above.
				ClampToInitialRange(StartTime, EndTime);
			}
		}

		/// <summary>
		/// e.NewValue is read as a percentage of the whole scope that places the start after the
		/// scope start, and the range length stays the same.
		/// </summary>
		private void Scrollbar_ValueChange(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Needs both bounds, so before the first zoom, and without FullTimeline values, the
			// scrollbar does nothing.
			DateTime? minScope = FullTimelineStart ?? this.initialQueryStartTime;
			DateTime? maxScope = FullTimelineEnd ?? this.initialQueryEndTime;

			if (!minScope.HasValue || !maxScope.HasValue)
			{
				return;
			}

			// Example: with scope 08:00–12:00, a value of 25 gives a 09:00 start, and a 1-hour
			// window ends at 10:00. A value of 90 gives 11:36–12:36, which the clamp slides back
			// to 11:00–12:00.
			double scrollPercent = e.NewValue / 100.0;

			TimeSpan totalRange = maxScope.Value - minScope.Value;
			TimeSpan deltaRange = TimeSpan.FromTicks((long)(totalRange.Ticks * scrollPercent));

			DateTime newStart = minScope.Value.Add(deltaRange);
			DateTime newEnd = newStart.Add(EndTime - StartTime);

			(newStart, newEnd) = ClampToInitialRange(newStart, newEnd);

			this.SetCurrentValue(StartTimeProperty, newStart);
			this.SetCurrentValue(EndTimeProperty, newEnd);
			UpdateIsAtFullTimeline();
		}
	}
}
