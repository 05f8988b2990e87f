namespace SellaNex.Common
{
    using SellaNex.Maths;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// The IFWMapCoordinates class is used to retrieve Latitude and/or Longitude
    /// from a text, and convert them to double.
    /// </summary>
    public static class IFWMapCoordinates
    {
        /// <summary>
        /// The regex pattern to find String in DMS format.
        /// </summary>
        private const string DMSCoordinatePattern = "((?<sign>[\\-\\+]?)(?<degrees>\\d{1,3}([\\.,]\\d+)?)\\s?[°d:]?)(\\s?(?<minutes>\\d{0,2}([\\.,]\\d+)?)\\s?['′:]?(\\s?(?<seconds>\\d{0,2}([\\.,]\\d+)?)\\s?['\\\"′″]{0,2})?)?";
        /// <summary>
        /// The regex pattern to find I String in Decimal format.
        /// </summary>
        private const string DecimalCoordinatePattern = "((?<decimal>-?\\s?\\d{1,3}([\\.,]\\d+))\\s?[°d]?)";
        
        /// <summary>
        /// The regex instance used to find String in DMS format.
        /// </summary>
        public static readonly Regex DMSCoordinatesRegex = new Regex(DMSCoordinatePattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
        /// <summary>
        /// The regex instance used to find String in Decimal format.
        /// </summary>
        public static readonly Regex DecimalCoordinatesRegex = new Regex(DecimalCoordinatePattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// The regex instance used to find pairs of Latitudes and Longitudes in String,
        /// using DMS format for coordinates.
        /// </summary>
        public static readonly Regex FullCoordinatesDMSRegex = new Regex(@"(?<latitude>(?<!\w)[NS]?\s?((?<sign>[\-\+]?)(?<degrees>\d{1,3}([\.,]\d+)?)\s?[°d:]?)(\s?(?<minutes>\d{0,2}([\.,]\d+)?)\s?['′:]?(\s?(?<seconds>\d{0,2}([\.,]\d+)?)\s?['\""′″]{0,2})?)?\s?[NS]?(?!\w))[^\w\d\-\+\.\(\)\{\}\[\]]+(?<longitude>(?<!\w)[WE\+\-]?\s?((?<sign>[\-\+]?)(?<degrees>\d{1,3}([\.,]\d+)?)\s?[°d:]?)(\s?(?<minutes>\d{0,2}([\.,]\d+)?)\s?['′:]?(\s?(?<seconds>\d{0,2}([\.,]\d+)?)\s?['\""′″]{0,2})?)?\s?[WE]?(?!\w))", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        /// <summary>
        /// The regex instance used to find pairs of Latitudes and Longitudes in String,
        /// using Decimal format for coordinates.
        /// </summary>
        public static readonly Regex FullCoordinatesDecimalRegex = new Regex("(?<latitude>((?<decimal>-?\\s?\\d{1,3}([\\.,]\\d+))\\s?[°d]?))[^\\w\\d\\-\\+\\.\\(\\)\\{\\}\\[\\]]+(?<longitude>((?<decimal>-?\\s?\\d{1,3}([\\.,]\\d+))\\s?[°d]?))", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        
        /// <summary>
        /// The regex instance used to find pairs of Latitudes and Longitudes in String,
        /// using E6 integer format for coordinates.
        /// </summary>
        public static readonly Regex FullCoordinatesE6Regex = new Regex("(?<latitude>-?\\d{6,9})[^\\w\\d\\-\\+\\.\\(\\)\\{\\}\\[\\]]+(?<longitude>-?\\d{6,9})", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }
}
