/*
 * Holds a delivery date range with optional begin and end dates, shown as calendar dates or as
 * week/year pairs depending on the selected range type. The begin and end setters correct each
 * other so that a set begin never lies after a set end, and each setter announces the week and
 * text properties derived from its date. BeginDateStr and EndDateStr parse text back into dates in
 * the current mode. Display and DisplayShort build long and compact labels from whichever ends are
 * set, and CompareTo orders ranges by begin date.
 */
using Common.UI.MVVM;
using ZALRIRO.Common.Utils;
using System;
using System.Collections.Generic;

namespace Common.UI.ViewModels
{
	public class DateRangeViewModel : ViewModelBase, IComparable
	{
		public class RangeTypeEntry
		{
			/// <summary>
			/// Computed from the language dictionary on each read rather than stored; any Type
			/// other than Date gets the week label.
			/// </summary>
			public string Name
			{
				get
				{
					if (Type == RangeTypeEnum.Date)
					{
						return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.Date", "Content", "Date");
					}
					return Tomers.WPF.Localization.LanguageDictionary.Current.Translate<string>("Loc.Common.Week", "Content", "Week");
				}
			}
			public RangeTypeEnum Type { get; set; }
		}
		public enum RangeTypeEnum
		{
			Date,
			Week
		}

		private string _title;
		private bool _isEnabled;
		private DateTime? _deliveryDateBegin;
		private DateTime? _deliveryDateEnd;
		private string _comment;

		private List<RangeTypeEntry> _rangeTypes;
		private RangeTypeEntry _rangeType;

		private bool _isDeliveryDateEndTimeIgnored;
		private bool _isCommentIgnored;

		/// <summary>
		/// Adds one entry per mode, Date then Week, and selects Week, so a new range starts in week
		/// mode. RangeType stays null until the last line, and ShowWeeks reads it.
		/// </summary>
		public DateRangeViewModel()
		{
			Title = string.Empty;
			IsEnabled = true;
			DeliveryDateBegin = null;
			DeliveryDateEnd = null;
			Comment = string.Empty;

			RangeTypes = new List<RangeTypeEntry>();
			RangeTypeEntry rte = new RangeTypeEntry();
			rte.Type = RangeTypeEnum.Date;
			RangeTypes.Add(rte);
			rte = new RangeTypeEntry();
			rte.Type = RangeTypeEnum.Week;
			RangeTypes.Add(rte);
			RangeType = rte;
		}

		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}
		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				_isEnabled = value;
				OnPropertyChanged(nameof(IsEnabled));
			}
		}
		public bool ShowWeeks => RangeType.Type == RangeTypeEnum.Week;
		public DateTime? DeliveryDateBegin
		{
			get
			{
				return _deliveryDateBegin;
			}
			set
			{
				_deliveryDateBegin = value;
				OnPropertyChanged(nameof(DeliveryDateBegin));
				OnPropertyChanged(nameof(WeekAndYearBegin));
				OnPropertyChanged(nameof(BeginDateStr));
				OnPropertyChanged(nameof(Display));

				// Keeps begin no later than end: a begin after the end, or a begin with no end, is
				// copied to the end. With IsDeliveryDateEndTimeIgnored set, the end follows every
				// change, including a change to null. The end setter then sees an equal value and
				// does not write back, so the two setters stop after one round.
				if ((value.HasValue && (!DeliveryDateEnd.HasValue || value > DeliveryDateEnd)) || IsDeliveryDateEndTimeIgnored)
				{
					DeliveryDateEnd = DeliveryDateBegin;
				}
			}
		}
		public DateTime? DeliveryDateEnd
		{
			get
			{
				return _deliveryDateEnd;
			}
			set
			{
				_deliveryDateEnd = value;
				OnPropertyChanged(nameof(DeliveryDateEnd));
				OnPropertyChanged(nameof(WeekAndYearEnd));
				OnPropertyChanged(nameof(EndDateStr));
				OnPropertyChanged(nameof(Display));

				// Mirror rule: an end before the begin, or an end with no begin, is copied to the
				// begin. Clearing the end leaves the begin as it is.
				if (value.HasValue && (!DeliveryDateBegin.HasValue || value < DeliveryDateBegin))
				{
					DeliveryDateBegin = DeliveryDateEnd;
				}
			}
		}
		public bool IsDeliveryDateEndTimeIgnored
		{
			get
			{
				return _isDeliveryDateEndTimeIgnored;
			}
			set
			{
				_isDeliveryDateEndTimeIgnored = value;
				OnPropertyChanged(nameof(IsDeliveryDateEndTimeIgnored));
			}
		}
		public bool IsCommentIgnored
		{
			get
			{
				return _isCommentIgnored;
			}
			set
			{
				_isCommentIgnored = value;
				OnPropertyChanged(nameof(IsCommentIgnored));
			}
		}

		public List<RangeTypeEntry> RangeTypes
		{
			get
			{
				return _rangeTypes;
			}
			set
			{
				_rangeTypes = value;
				OnPropertyChanged(nameof(RangeTypes));
			}
		}
		public RangeTypeEntry RangeType
		{
			get
			{
				return _rangeType;
			}
			set
			{
				_rangeType = value;
				OnPropertyChanged(nameof(RangeType));

				// These all depend on the mode, so they are announced with it.
				OnPropertyChanged(nameof(ShowWeeks));
				OnPropertyChanged(nameof(BeginDateStr));
				OnPropertyChanged(nameof(EndDateStr));
				OnPropertyChanged(nameof(Display));
			}
		}

		/// <summary>
		/// The week and year getters call TimeTools.GetWeekNumberAndYear on every read and return
		/// null when their date is unset.
		/// </summary>
		public int? WeekBegin
		{
			get
			{
				if (DeliveryDateBegin.HasValue)
				{
					return TimeTools.GetWeekNumberAndYear(DeliveryDateBegin.Value).Week;

				}
				return null;
			}
		}
		public int? WeekEnd
		{
			get
			{
				if (DeliveryDateEnd.HasValue)
				{
					return TimeTools.GetWeekNumberAndYear(DeliveryDateEnd.Value).Week;

				}
				return null;
			}
		}
		public int? YearBegin
		{
			get
			{
				if (DeliveryDateBegin.HasValue)
				{
					return TimeTools.GetWeekNumberAndYear(DeliveryDateBegin.Value).Year;

				}
				return null;
			}
		}
		public int? YearEnd
		{
			get
			{
				if (DeliveryDateEnd.HasValue)
				{
					return TimeTools.GetWeekNumberAndYear(DeliveryDateEnd.Value).Year;

				}
				return null;
			}
		}

		public TimeTools.WeekAndYear? WeekAndYearBegin
		{
			get
			{
				if (DeliveryDateBegin.HasValue)
				{
					return TimeTools.GetWeekNumberAndYear(DeliveryDateBegin.Value);
				}
				return null;
			}
		}
		public TimeTools.WeekAndYear? WeekAndYearEnd
		{
			get
			{
				if (DeliveryDateEnd.HasValue)
				{
					return TimeTools.GetWeekNumberAndYear(DeliveryDateEnd.Value);
				}
				return null;
			}
		}

		public string BeginDateStr
		{
			get
			{
				if (DeliveryDateBegin.HasValue)
				{
					if (RangeType.Type == RangeTypeEnum.Week)
					{
						// Unpadded here, e.g. week 5 gives "5/" followed by the year, while
						// Display pads the same week to "05".
						return $"{WeekBegin}/{YearBegin}";
					}
					return DeliveryDateBegin.Value.ToShortDateString();
				}
				return null;
			}
			set
			{
				// An empty string clears the begin. Week mode hands the text to
				// TimeTools.GetDateFromWeekAndYear. Date mode uses DateTime.TryParse with the
				// current culture and leaves the begin unchanged when parsing fails or the text is
				// null. The begin setter then applies its range correction.
				if (value == string.Empty)
				{
					DeliveryDateBegin = null;
				}
				else if (RangeType.Type == RangeTypeEnum.Week)
				{
					DeliveryDateBegin = TimeTools.GetDateFromWeekAndYear(value);
				}
				else if (DateTime.TryParse(value, out DateTime val))
				{
					DeliveryDateBegin = val;
				}
			}
		}
		public string EndDateStr
		{
			get
			{
				if (DeliveryDateEnd.HasValue)
				{
					if (RangeType.Type == RangeTypeEnum.Week)
					{
						return $"{WeekEnd}/{YearEnd}";
					}
					return DeliveryDateEnd.Value.ToShortDateString();
				}
				return null;
			}
			set
			{
				// Same rules as BeginDateStr, applied to the end.
				if (value == string.Empty)
				{
					DeliveryDateEnd = null;
				}
				else if (RangeType.Type == RangeTypeEnum.Week)
				{
					DeliveryDateEnd = TimeTools.GetDateFromWeekAndYear(value);
				}
				else if (DateTime.TryParse(value, out DateTime val))
				{
					DeliveryDateEnd = val;
				}
			}
		}

		public string Comment
		{
			get
			{
				return _comment;
			}
			set
			{
				_comment = value;
				OnPropertyChanged(nameof(Comment));
			}
		}

		public override string Display
		{
			get
			{
				if (DeliveryDateBegin == null && DeliveryDateEnd == null)
				{
					return "";
				}
				if (DeliveryDateBegin != null && DeliveryDateEnd != null)
				{
					if (ShowWeeks)
					{
						// Dates with the same StartOfWeek collapse to one label. Otherwise the two
						// weeks, padded to two digits with four-digit years, are joined by a dash.
						if (DeliveryDateBegin.Value.StartOfWeek() == DeliveryDateEnd.Value.StartOfWeek())
						{
							return $"{WeekBegin:00}/{YearBegin:0000}";
						}
						return $"{WeekBegin:00}/{YearBegin:0000} - {WeekEnd:00}/{YearEnd:0000}";
					}
					// This equality includes the time of day, so two times on one day print as a
					// range of the same date twice.
					if (DeliveryDateBegin == DeliveryDateEnd)
					{
						return $"{DeliveryDateBegin.Value.ToShortDateString()}";
					}
					return $"{DeliveryDateBegin.Value.ToShortDateString()} - {DeliveryDateEnd.Value.ToShortDateString()}";
					
				}
				if (DeliveryDateBegin != null && DeliveryDateEnd == null)
				{
					if (ShowWeeks)
					{
						return $"{WeekBegin:00}/{YearBegin:0000}";
					}
					return $"{DeliveryDateBegin.Value.ToShortDateString()}";
				}
				// Only the end is set here.
				if (ShowWeeks)
				{
					return $"{WeekEnd:00}/{YearEnd:0000}";
				}
				return $"{DeliveryDateEnd.Value.ToShortDateString()}";
			}
		}

		/// <summary>
		/// Same case order as Display, with two-digit years and day.month dates.
		/// </summary>
		public string DisplayShort
		{
			get
			{
				if (DeliveryDateBegin == null && DeliveryDateEnd == null)
				{
					return "";
				}
				if (DeliveryDateBegin != null && DeliveryDateEnd != null)
				{
					if (ShowWeeks)
					{
						if (DeliveryDateBegin.Value.StartOfWeek() == DeliveryDateEnd.Value.StartOfWeek())
						{
							return $"{WeekBegin:00}/{DeliveryDateBegin.Value.ToString("yy")}";
						}
						// Both weeks share the end date's two-digit year, e.g. weeks 5 to 7 give
						// "05-07/" followed by that year.
						return $"{WeekBegin:00}-{WeekEnd:00}/{DeliveryDateEnd.Value.ToString("yy")}";
					}
					if (DeliveryDateBegin == DeliveryDateEnd)
					{
						return $"{DeliveryDateBegin.Value.ToString("dd.MM")}";
					}
					return $"{DeliveryDateBegin.Value.ToString("dd.MM")}-{DeliveryDateEnd.Value.ToString("dd.MM")}";
				}
				if (DeliveryDateBegin != null && DeliveryDateEnd == null)
				{
					if (ShowWeeks)
					{
						return $"{WeekBegin:00}/{DeliveryDateBegin.Value.ToString("yy")}";
					}
					return $"{DeliveryDateBegin.Value.ToString("dd.MM")}";
				}
				if (ShowWeeks)
				{
					return $"{WeekEnd:00}/{DeliveryDateEnd.Value.ToString("yy")}";
				}
				return $"{DeliveryDateEnd.Value.ToString("dd.MM")}";
			}
		}

		public void AddDays(int days)
		{
			// The end is read before the begin moves because the begin setter may overwrite it.
			// With begin on day 10, end on day 12 and days 5, the new begin of day 15 passes the
			// old end, so the setter sets the end to day 15. The saved end then gives day 17
			// instead of 20.
			DateTime? end = DeliveryDateEnd;
			if (DeliveryDateBegin != null)
			{
				DeliveryDateBegin = DeliveryDateBegin.Value.AddDays(days);
			}
			if (end != null)
			{
				DeliveryDateEnd = end.Value.AddDays(days);
			}
		}
		public override string ToString()
		{
			return Display;
		}

		/// <summary>
		/// Compares begin dates only and treats an unset begin as DateTime.MinValue, so it sorts
		/// first. Any other type, or null, throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (!(obj is DateRangeViewModel))
			{
				throw new ArgumentException();
			}
			DateRangeViewModel other = obj as DateRangeViewModel;
			return DateTime.Compare((DeliveryDateBegin == null ? DateTime.MinValue : DeliveryDateBegin.Value), (other.DeliveryDateBegin == null ? DateTime.MinValue : other.DeliveryDateBegin.Value));
		}
	}
}
