/*
 * Describes a ride package from the server and derives display text and colours from its raw
 * string fields. PackageInfo wraps one PackageDetail in the code/msg envelope. The getters parse
 * starttime and basetime on every read and split status by clearstate. They choose a colour pair
 * by matching PackageName against five fixed names.
 */
using System;
using Xamarin.Forms;

namespace DravoDor.Models
{
    public class PackageInfo : BaseDataObject
    {
        public string code { get; set; }

        public string msg { get; set; }

        public string debugmsg { get; set; }

        public PackageDetail resdata { get; set; }
    }

    public class PackageDetail : BaseDataObject
    {
        public string id { get; set; }
        public string poid { get; set; }
        public string packageId { get; set; }
        public string orderno { get; set; }
        public string title { get; set; }
        public string basetime { get; set; }
        public string basetimeUnit { get; set; }
        public string chargeMin { get; set; }
        public string auth { get; set; }
        public string insurance { get; set; }
        public string rideMoney { get; set; }
        public string starttime { get; set; }
        public string endtime { get; set; }
        public string deposit { get; set; }

        public string state { get; set; }
        public string tax { get; set; }

        // clearstate 0 expired, 1 active
        public string clearstate { get; set; }
        public string cleartime { get; set; }
        public string payment { get; set; }
        public string desc { get; set; }
        public string payType { get; set; }

        /// <summary>
        /// Parses starttime with the current culture and keeps only the short date; a null or
        /// unparseable value throws on read.
        /// </summary>
        public string PackageDate
        {
            get
            {
                return DateTime.Parse(starttime).ToShortDateString();
            }
        }

        /// <summary>
        /// title must be non-null, since ToUpper runs on it directly.
        /// </summary>
        public string PackageTitle
        {
            get
            {
                return title.ToUpper();
            }
        }

        /// <summary>
        /// Only the exact string "0" reads as expired; any other value, null or empty included,
        /// reads as Active.
        /// </summary>
        public string PackageStatus
        {
            get
            {
                if (clearstate == "0")
                {
                    return "Expired";
                }
                else
                {
                    return "Active";
                }
            }
        }

        /// <summary>
        /// Uses the same clearstate split as PackageStatus: the first colour for "0", the second
        /// for everything else.
        /// </summary>
        public string PackageBackgroundColor
        {
            get
            {
                if (clearstate == "0")
                {
                    return "#999999";
                }
                else
                {
                    return "#F0F0F0";
                }
            }
        }

        /// <summary>
        /// Applies the PackageStatus test again, pairing a text colour with each state.
        /// </summary>
        public string PackageStatusTextColor
        {
            get
            {
                if (clearstate == "0")
                {
                    return "#DF6464";
                }
                else
                {
                    return "#44B5BA";
                }
            }
        }

        /// <summary>
        /// Unit "1" gives day wording and unit "2" gives year wording, plural when basetime parses
        /// above 1. For example, basetime "7" with unit "1" gives Days, and "1" with unit "2" gives
        /// Year. Other units fall back to Day without parsing basetime.
        /// </summary>
        public string PackageDurationUnit
        {
            get
            {
                if (basetimeUnit == "1")
                {
                    if (int.Parse(basetime) > 1)
                    {
                        return "Days";
                    }
                    else
                    {
                        return "Day";
                    }
                }
                else if (basetimeUnit == "2")
                {
                    if (int.Parse(basetime) > 1)
                    {
                        return "Years";
                    }
                    else
                    {
                        return "Year";
                    }
                }
                else
                    return "Day";
            }
        }



        /// <summary>
        /// Joins basetime and a lowercase unit with no space, so "7" with unit "1" gives "7day",
        /// and an unknown unit gives an empty name. The colour switches below match these exact
        /// strings.
        /// </summary>
        public string PackageName
        {
            get
            {
                if (basetimeUnit == "1")
                {
                    return basetime + "day";
                }
                else if (basetimeUnit == "2")
                {
                    return basetime + "year";
                }
                else
                    return "";
            }
        }

        /// <summary>
        /// Indexes 0 to 4 follow the labelled package lengths and must line up with the cases in
        /// PackageColorScheme.
        /// </summary>
        string[] BackgroundColor = new string[]
            {

                "#E66668", // 1 day
                "#91C36C", // 2 days
                "#F9B037", // 3 days
                "#5FC5C9", // 7 days
                "#0A549A", // 1 year
                "",
            };

        string[] BackgroundColorDark = new string[]
            {

                "#D2141B", // 1 day
                "#35901D", // 2 days
                "#F66D22", // 3 days
                "#1C939B", // 7 days
                "#010E45", // 1 year
                "",
            };

        /// <summary>
        /// "3day" picks index 2 and "1year" picks index 4. Any other name, such as "5day" or the
        /// empty name from an unknown unit, falls back to the 1-day colour at index 0.
        /// </summary>
        public string PackageColorScheme
        {
            get
            {
                switch (PackageName)
                {
                    case "1day":
                        return BackgroundColor[0];
                    case "2day":
                        return BackgroundColor[1];
                    case "3day":
                        return BackgroundColor[2];
                    case "7day":
                        return BackgroundColor[3];
                    case "1year":
                        return BackgroundColor[4];
                    default:
                        return BackgroundColor[0];
                }
            }
        }

        /// <summary>
        /// Mirrors PackageColorScheme case for case, so a package's light and dark colours always
        /// share an index.
        /// </summary>
        public string PackageColorSchemeDark
        {
            get
            {
                switch (PackageName)
                {
                    case "1day":
                        return BackgroundColorDark[0];
                    case "2day":
                        return BackgroundColorDark[1];
                    case "3day":
                        return BackgroundColorDark[2];
                    case "7day":
                        return BackgroundColorDark[3];
                    case "1year":
                        return BackgroundColorDark[4];
                    default:
                        return BackgroundColorDark[0];
                }
            }
        }
    }
}
