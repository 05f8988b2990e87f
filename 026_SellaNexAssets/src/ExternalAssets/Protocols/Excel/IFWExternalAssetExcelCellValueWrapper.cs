/*
 * Wraps one ClosedXML cell as IConvertible so its value can go through the standard Convert
 * methods and type converters. The constructor snapshots cell.Value and its plain text;
 * RefreshValue re-reads the cell and drops the cached text when the value object changes. Numeric
 * and date conversions first try the snapshot's own boxed type, then ClosedXML's TryGetValue, and
 * otherwise return zero or a default. ToString applies the cell's number format, rewriting Excel
 * time, date and number formats into .NET format strings and cultures, and caches the result until
 * the value changes. ToType adds Uri conversion, resolved against the protocol's workbook URI,
 * plus latitude and longitude types.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.SystemCore;

namespace SellaNex.Assets.ExternalAssets.Protocols.Excel
{
	public class IFWExternalAssetExcelCellValueWrapper : IConvertible
	{
		#region Vars

		protected readonly IXLCell m_refCell;
		protected readonly IFWExternalAssetExcelProtocol m_refProtocol;

		/// <summary>
		/// Snapshot of cell.Value; GetCellValueAsString may replace it with a DateTime built from a
		/// time value, which then changes what GetTypeCode and ToDateTime report.
		/// </summary>
		protected object m_refCellValue;
		/// <summary>
		/// Holds the raw value text until ToString(provider) first runs and the formatted text
		/// afterwards; m_bToStringAlreadyProcessed says which of the two it holds.
		/// </summary>
		protected string m_strCellValueAsString;

		protected bool m_bToStringAlreadyProcessed;

		/// <summary>
		/// Day zero of Excel serial dates; adding a time span of 0.25 days gives 1899-12-30 06:00.
		/// </summary>
		private static readonly DateTime BaseDate = new DateTime(1899, 12, 30);
		/// <summary>
		/// Matches bracketed currency tokens and keeps only the symbol: "[$€-40C]" captures "€",
		/// the "-40C" part being the optional code group.
		/// </summary>
		private static Regex currencyRegex = new Regex(@"\[\$(?<currency>.+?)(-\w+?)?\]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Two to four runs of d, m or y letters, each followed by one or two characters:
		/// "dd/mm/yyyy" matches on "dd/" and "mm/".
		/// </summary>
		private static Regex isDateTimeFormatRegex = new Regex("([mdy]{1,4}.{1,2}){2,4}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// One to three runs of h, m or s letters, each followed by a colon: "hh:mm:ss" matches on
		/// "hh:mm:".
		/// </summary>
		private static Regex isTimeSpanFormatRegex = new Regex("([hms]{1,2}:){1,3}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Captures the code inside "[$-409]" as "409", which ExtractCultureFromFormat parses as
		/// hexadecimal.
		/// </summary>
		private static Regex cultureInfoRegex = new Regex(@"\[\$-(?<cultureCode>\w+?)\]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		#endregion

		#region Constructor

		public IFWExternalAssetExcelCellValueWrapper(IXLCell cell, IFWExternalAssetExcelProtocol protocol)
		{
			m_refCell = cell;
			// A null value leaves the text null, and ToString then returns an empty string.
			m_refCellValue = cell.Value;
			if (m_refCellValue != null)
			{
				m_strCellValueAsString = m_refCellValue.ToString();
			}
			m_refProtocol = protocol;
		}

		#endregion

		#region Operations

		public void RefreshValue()
		{
			object cellValue = null;
			try
			{
				cellValue = m_refCell.Value;
			}
			catch (Exception e)
			{
				IFWLoggerHelper.WriteErrorEntry(null, "Error reading cell value", e);
				cellValue = "<Error reading cell value>";
			}

		    // Compares boxed objects by reference, so re-reading an equal number still counts as a
		    // change and forces the formatted text to be rebuilt.
		    if (m_refCellValue != cellValue)
			{
				m_refCellValue = cellValue;
				m_strCellValueAsString = m_refCellValue == null ? null : m_refCellValue.ToString();
				m_bToStringAlreadyProcessed = false;
			}
		}

		#endregion

		#region IConvertible Members

		public TypeCode GetTypeCode()
		{
			if (m_refCell == null)
				return TypeCode.Empty;

			// A DateTime snapshot wins over the cell's DataType, which covers time values turned
			// into dates by GetCellValueAsString.
			if (m_refCellValue is DateTime)
				return TypeCode.DateTime;

			switch (m_refCell.DataType)
			{
				case XLDataType.Boolean:
					return TypeCode.Boolean;
				case XLDataType.DateTime:
					return TypeCode.DateTime;
				case XLDataType.TimeSpan:
					// TypeCode has no TimeSpan member, so time spans are reported as Object.
					return TypeCode.Object;
				case XLDataType.Text:
					return TypeCode.String;
				case XLDataType.Number:
					return TypeCode.Double;
				default:
					return TypeCode.Object;
			}
		}

		/// <summary>
		/// Order: boxed bool, then null gives false, then ClosedXML's GetBoolean, then
		/// bool.TryParse of the text ("True" or "false"); anything else gives false.
		/// </summary>
		public bool ToBoolean(IFormatProvider provider)
		{
			if (m_refCellValue is Boolean)
				return (Boolean)m_refCellValue;

			if (m_refCellValue == null)
				return false;
			try
			{
				return m_refCell.GetBoolean();
			}
			catch (Exception)
			{
				bool boolValue;
				if (!string.IsNullOrWhiteSpace(m_strCellValueAsString) && bool.TryParse(m_strCellValueAsString, out boolValue))
					return boolValue;
			}
			return false;
		}

		public char ToChar(IFormatProvider provider)
		{
			if (m_refCellValue is Char)
				return (Char)m_refCellValue;

			// Unlike the numeric conversions, this one checks the value snapshot rather than the
			// cell for null.
			if (m_refCellValue == null)
				return '\0';

			char charValue;
			if (m_refCell.TryGetValue(out charValue))
				return charValue;

			return '\0';
		}

		/// <summary>
		/// This and the following numeric conversions share one pattern: exact boxed type first,
		/// then TryGetValue, else 0, so a failed conversion cannot be told apart from a real zero.
		/// </summary>
		public sbyte ToSByte(IFormatProvider provider)
		{
			if (m_refCellValue is SByte)
				return (SByte)m_refCellValue;

			if (m_refCell == null)
				return 0;

			sbyte cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public byte ToByte(IFormatProvider provider)
		{
			if (m_refCellValue is Byte )
				return (Byte)m_refCellValue;

			if (m_refCell == null)
				return 0;

			byte cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public short ToInt16(IFormatProvider provider)
		{
			if (m_refCellValue is Int16)
				return (Int16)m_refCellValue;

			if (m_refCell == null)
				return 0;

			short cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public ushort ToUInt16(IFormatProvider provider)
		{
			if (m_refCellValue is UInt16)
				return (UInt16)m_refCellValue;

			if (m_refCell == null)
				return 0;

			ushort cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public int ToInt32(IFormatProvider provider)
		{
			if (m_refCellValue is Int32)
				return (Int32)m_refCellValue;

			if (m_refCell == null)
				return 0;

			int cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public uint ToUInt32(IFormatProvider provider)
		{
			if (m_refCellValue is UInt32)
				return (UInt32)m_refCellValue;
			
			if (m_refCell == null)
				return 0;

			uint cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public long ToInt64(IFormatProvider provider)
		{
			if (m_refCellValue is Int64)
				return (Int64)m_refCellValue;

			if (m_refCell == null)
				return 0;

			long cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public ulong ToUInt64(IFormatProvider provider)
		{
			if (m_refCellValue is UInt64)
				return (UInt64)m_refCellValue;

			if (m_refCell == null)
				return 0;

			ulong cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public float ToSingle(IFormatProvider provider)
		{
			if (m_refCellValue is Single)
				return (Single)m_refCellValue;

			if (m_refCell == null)
				return 0;

			float cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public double ToDouble(IFormatProvider provider)
		{
			if (m_refCellValue is Double)
				return (Double)m_refCellValue;

			if (m_refCell == null)
				return 0;

			double cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public decimal ToDecimal(IFormatProvider provider)
		{
			if (m_refCellValue is Decimal)
				return (Decimal)m_refCellValue;

			if (m_refCell == null)
				return 0;

			decimal cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			return 0;
		}

		public DateTime ToDateTime(IFormatProvider provider)
		{
			if (m_refCellValue is DateTime)
				return (DateTime)m_refCellValue;

			if (m_refCell == null)
				return default(DateTime);

			DateTime cellValue;
			if (m_refCell.TryGetValue(out cellValue))
				return cellValue;

			// A cell that cannot be read as a date yields DateTime.MinValue, 0001-01-01.
			return default(DateTime);
		}

		public string ToString(IFormatProvider provider)
		{
			if (m_bToStringAlreadyProcessed)
				return m_strCellValueAsString;

		    // An empty cell returns "" without setting the processed flag, so it is checked again
		    // on the next call.
		    if (m_strCellValueAsString == null)
			    return string.Empty;

		    m_strCellValueAsString = GetCellValueAsString();
		    m_bToStringAlreadyProcessed = true;

			return m_strCellValueAsString;
		}

		public object ToType(Type conversionType, IFormatProvider provider)
		{
			if (m_refCell == null)
				return null;

			if (m_refCellValue == null)
				return null;

			if (m_refCellValue.GetType().IsInstanceOfType(conversionType))
				return m_refCellValue;

			try
			{
				if (conversionType == typeof(Uri))
				{
					Uri uri = new Uri(m_refCell.GetString(), UriKind.RelativeOrAbsolute);
					uri = ComputeAbsoluteUri(uri);
					return uri;
				}

				if (conversionType==typeof(IFWLatitude))
				{
					IFWLatitudeTypeConverter typeConverter = new IFWLatitudeTypeConverter();
					return typeConverter.ConvertFrom(null, CultureInfo.InvariantCulture, m_refCell.Value);
				}

				if (conversionType==typeof(IFWLongitude))
				{
					IFWLongitudeTypeConverter typeConverter = new IFWLongitudeTypeConverter();
					return typeConverter.ConvertFrom(null,CultureInfo.InvariantCulture, m_refCell.Value);
				}

				// Every other target type goes to IFWReflection.ConvertToType; any exception in
				// these branches makes ToType return null.
				return IFWReflection.ConvertToType(conversionType, m_refCell.Value);
			}
			catch (Exception)
			{
				return null;
			}
		}

		protected Uri ComputeAbsoluteUri(Uri uri)
		{
			if (!uri.IsAbsoluteUri)
			{
				return new Uri(m_refProtocol.WorkbookUri, uri);
			}

			return uri;
		}

		private string GetCellValueAsString()
		{
			try
			{
				if (m_refCell.Style != null && m_refCell.Style.NumberFormat != null)
				{
					int formatId = m_refCell.Style.NumberFormat.NumberFormatId;

					// Format id 0 returns the raw value text unchanged.
					if (formatId == 0)
						return m_strCellValueAsString;

					// TIMESPAN
					if (formatId == -1 || formatId == 14)
					{
						string format = m_refCell.Style.NumberFormat.Format;

						TimeSpan timeSpanValue;
						// The time can come from ClosedXML or from a number between 0 (excluded)
						// and 1 read as a fraction of a day, so 0.5 becomes 12:00.
						if (m_refCell.TryGetValue<TimeSpan>(out timeSpanValue) || GetValueAsTimeSpan(m_refCellValue, out timeSpanValue))
						{
							string correctTimeSpanFormat;
							CultureInfo cultureInfo;
							if (TryGetTimeSpanFormat(formatId, format, out correctTimeSpanFormat, out cultureInfo))
							{
								// Only the time parts are kept, on 0001-01-01, so DateTime format
								// strings apply; the day part is lost, so a value of exactly 1
								// (one whole day) prints as midnight.
								DateTime date = new DateTime(1, 1, 1, timeSpanValue.Hours, timeSpanValue.Minutes, timeSpanValue.Seconds, timeSpanValue.Milliseconds);

								return date.ToString(correctTimeSpanFormat, cultureInfo);
							}

							if (isDateTimeFormatRegex.IsMatch(format))
							{
								// When the format is a date rather than a time format, the value
								// becomes a date from BaseDate and falls through to the DateTime
								// branch below.
								m_refCellValue = BaseDate.Add(timeSpanValue);
								m_strCellValueAsString = m_refCellValue.ToString(); 
							}
						}

						// DATETIME
						if (m_refCellValue is DateTime)
						{
							string correctDateTimeFormat;
							CultureInfo cultureInfo;
							if (TryGetDateTimeFormat(formatId, format, out correctDateTimeFormat, out cultureInfo))
							{
								// Id 14 always takes this path with the current culture's short
								// date.
								return ((DateTime)m_refCellValue).ToString(correctDateTimeFormat, cultureInfo);
							}
						}

						// NUMBER
						double doubleValue;

						if (m_refCell.TryGetValue(out doubleValue))
						{
							string correctNumberFormat;
							if (TryGetNumberFormat(formatId, format, out correctNumberFormat))
							{
								return doubleValue.ToString(correctNumberFormat);
							}

							return doubleValue.ToString(format);
						}

						
					}

					// OTHER
					if (formatId > 0)
					{
						// Any other positive id is formatted by ClosedXML itself.
						return m_refCell.GetFormattedString();
					}
				}
				return m_strCellValueAsString;
			}
			catch (Exception)
			{
				// Any failure while formatting falls back to the raw value text.
				return m_strCellValueAsString;
			}
		}

		private bool GetValueAsTimeSpan(Object cellValue, out TimeSpan valueAsTimeSpan)
		{
			if (cellValue is TimeSpan)
			{
				valueAsTimeSpan = (TimeSpan)cellValue;
				return true;
			}

			double val;
			// Zero and values above 1 are rejected, so 0 or 1.5 give no time span here.
			if (IFWMathHelper.TryConvertToDouble(cellValue, out val) && val > 0 && val <= 1)
			{
				valueAsTimeSpan = TimeSpan.FromDays(val);
				return true;
			}

			valueAsTimeSpan = TimeSpan.Zero;
			return false;
		}

		/// <summary>
		/// Always succeeds, stripping Excel-only tokens: "[$€-40C] #,##0.00_-" becomes "€
		/// #,##0.00", which double.ToString applies with the current culture.
		/// </summary>
		private bool TryGetNumberFormat(int formatId, string format, out string correctFormat)
		{
			correctFormat = null;

			format = currencyRegex.Replace(format, "${currency}");
			format = format.Replace("_-", "");
			format = format.Replace("_", "");
			format = format.Replace("*", "");
			format = Regex.Replace(format, @"\[.*?\]", "");

			correctFormat = format;

			return true;
		}

		private bool TryGetTimeSpanFormat(int formatId, string format, out string correctFormat, out CultureInfo culture)
		{
			correctFormat = null;
			culture = CultureInfo.InvariantCulture;

			// Only formats with an h, m or s run followed by a colon are treated as times; others
			// return false so the caller tries the date and number branches.
			if (isTimeSpanFormatRegex.IsMatch(format))
			{
				// Only the first section of a format like "h:mm;@" is used.
				var subPatterns = format.Split(';');
				if (subPatterns.Length > 1)
				{
					format = subPatterns[0];
				}

				culture = ExtractCultureFromFormat(format);

				// Remove culture info (if they exist)
				format = cultureInfoRegex.Replace(format, string.Empty);

				// Replace AM/PM by "tt"
				format = format.Replace("AM/PM", "tt");

				// Remove "\"
				format = format.Replace("\\", "");

				// A lowercased format equal to one of the en-US standard patterns is replaced by
				// the extracted culture's own pattern: "h:mm AM/PM" becomes "h:mm tt", equal to
				// the en-US short time pattern, so the culture's short time pattern is used.
				CultureInfo en = CultureInfo.GetCultureInfo("en-us");
				string currentFormat = format.ToLowerInvariant();
				// FULLDATETIMEPATTERN
				if (currentFormat == en.DateTimeFormat.FullDateTimePattern.ToLowerInvariant())
				{
					format = culture.DateTimeFormat.FullDateTimePattern;
				}
				// LONGTIMEPATTERN
				else if (currentFormat == en.DateTimeFormat.LongTimePattern.ToLowerInvariant())
				{
					format = culture.DateTimeFormat.LongTimePattern;
				}
				// SHORTTIMEPATTERN
				else if (currentFormat == en.DateTimeFormat.ShortTimePattern.ToLowerInvariant())
				{
					format = culture.DateTimeFormat.ShortTimePattern;
				}
				// SORTABLEDATETIMEPATTERN
				else if (currentFormat == en.DateTimeFormat.SortableDateTimePattern.ToLowerInvariant())
				{
					format = culture.DateTimeFormat.SortableDateTimePattern;
				}
				// UNIVERSALSORTABLEDATETIMEPATTERN
				else if (currentFormat == en.DateTimeFormat.UniversalSortableDateTimePattern.ToLowerInvariant())
				{
					format = culture.DateTimeFormat.UniversalSortableDateTimePattern;
				}

				correctFormat = format;

				return true;
			}

			return false;
		}

		private bool TryGetDateTimeFormat(int formatId, string format, out string correctFormat, out CultureInfo culture)
		{
			culture = CultureInfo.InvariantCulture;

			// Only use culture from system
			if (formatId == 14)
			{
				// Id 14 ignores the format text and uses the current culture's short date pattern
				// "d".
				culture = CultureInfo.CurrentCulture;
				correctFormat = "d";
				return true;
			}

			// From here the steps match TryGetTimeSpanFormat, except that "AM/PM" is not rewritten
			// and date patterns are compared instead of time patterns.
			var subPatterns = format.Split(';');
			if (subPatterns.Length > 1)
			{
				format = subPatterns[0];
			}

			culture = ExtractCultureFromFormat(format);
				
			// Remove culture info (if they exist)
			format = cultureInfoRegex.Replace(format, string.Empty);

			// Remove "\"
			format = format.Replace("\\", "");

			CultureInfo en = CultureInfo.GetCultureInfo("en-us");
			string currentFormat = format.ToLowerInvariant();
			// FULLDATETIMEPATTERN
			if (currentFormat == en.DateTimeFormat.FullDateTimePattern.ToLowerInvariant())
			{
				format = culture.DateTimeFormat.FullDateTimePattern;
			}
			// LONGDATEPATTERN
			else if (currentFormat == en.DateTimeFormat.LongDatePattern.ToLowerInvariant())
			{
				format = culture.DateTimeFormat.LongDatePattern;
			}
			// SHORTDATEPATTERN
			else if (currentFormat == en.DateTimeFormat.ShortDatePattern.ToLowerInvariant())
			{
				format = culture.DateTimeFormat.ShortDatePattern;
			}
			// SORTABLEDATETIMEPATTERN
			else if (currentFormat == en.DateTimeFormat.SortableDateTimePattern.ToLowerInvariant())
			{
				format = culture.DateTimeFormat.SortableDateTimePattern;
			}
			// UNIVERSALSORTABLEDATETIMEPATTERN
			else if (currentFormat == en.DateTimeFormat.UniversalSortableDateTimePattern.ToLowerInvariant())
			{
				format = culture.DateTimeFormat.UniversalSortableDateTimePattern;
			}
			else
			{
				// Excel writes months as "m" in date formats, while .NET needs "M". An "m" right
				// after hours or right before seconds stays minutes.
				format = Regex.Replace(format, @"(?<![hH][^a-zA-Z]*)(?<![mM])[mM]+(?![mM])(?![^a-zA-Z]*[sS])", match => match.Value.ToUpperInvariant());
			}

			correctFormat = format;

			return true;
		}

		/// <summary>
		/// With no "[$-...]" token the invariant culture is returned; a hexadecimal code goes to
		/// GetCultureInfo, so "409" gives 0x409 = 1033; an id that GetCultureInfo rejects, or a
		/// code that is not hexadecimal, gives the current culture.
		/// </summary>
		private CultureInfo ExtractCultureFromFormat(string format)
		{
			// Get culture infos (if they exist)
			CultureInfo culture = CultureInfo.InvariantCulture;
			Match match = cultureInfoRegex.Match(format);
			if (match.Success)
			{
				string cultureInfoCode = match.Groups["cultureCode"].Value;
				if (!string.IsNullOrWhiteSpace(cultureInfoCode))
				{
					int cultureInfoCodeAsInteger;
					if (int.TryParse(cultureInfoCode, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out cultureInfoCodeAsInteger))
					{
						try
						{

							// get culture using Id
							culture = CultureInfo.GetCultureInfo(cultureInfoCodeAsInteger);
						}
						catch (Exception)
						{
							culture = CultureInfo.CurrentCulture;
						}
					}
					else
					{
						culture = CultureInfo.CurrentCulture;
					}
				}
			}

			return culture;
		}

		#endregion
		
		#region Equality Members

		public override string ToString()
		{
			// Returns the formatted, cached text, so wrapped cells print as Excel would show them.
			return ToString(null);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Two wrappers are equal when their value snapshots are equal, whichever cells they
			// wrap.
			if (obj is IFWExternalAssetExcelCellValueWrapper)
			{
				return Equals((IFWExternalAssetExcelCellValueWrapper) obj);
			}

			if (ReferenceEquals(null, m_refCellValue))
			{
				return false;
			}

			// Any other object is compared with the snapshot itself, so a wrapper holding 5.0
			// equals a boxed 5.0; a null snapshot equals nothing but the wrapper itself.
			return m_refCellValue.Equals(obj);
		}

		public bool Equals(IFWExternalAssetExcelCellValueWrapper other)
		{
			if (ReferenceEquals(null, other))
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return Equals(other.m_refCellValue, m_refCellValue);
		}

		public override int GetHashCode()
		{
			// Hashes the snapshot, matching Equals; a null value hashes to 0.
			if (m_refCellValue==null)
			{
				return 0;
			}
			return m_refCellValue.GetHashCode();
		}

		#endregion
	}
}
