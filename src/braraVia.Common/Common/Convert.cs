using System;
using System.Globalization;
using System.Text;

namespace braraVia.Common
{
    /// <summary>
    /// Providing common methods to convert and encode strings
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Decodes a base64 characters string into Unicode UTF-8 characters.
        /// </summary>
        /// <param name="base64EncodedData"></param>
        /// <returns></returns>
        public static string Base64Decode(this string base64EncodedData)
        {
            // Invalid base64 throws a FormatException, and null throws an ArgumentNullException.
            // Both reach the caller.
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Encodes a Unicode UTF-8 string into base64 characters.
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Base64Encode(this string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText); 
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Compares any two objects. Cast them to strings for the comparison.
        /// </summary>
        /// <param name="oVal1">First object</param>
        /// <param name="oVal2">Second object</param>
        /// <param name="asUpper"></param>
        /// <returns></returns>
        public static int CompareTo(object oVal1, object oVal2, bool asUpper = false)
        {
            // Null compares as "". string.CompareTo uses the current culture. asUpper uppercases
            // both sides first.
            return ToString(oVal1, asUpper).CompareTo(ToString(oVal2, asUpper));
        }

        /// <summary>
        /// Returns the fractional part of a double.
        /// </summary>
        /// <param name="nVal"></param>
        /// <returns></returns>
        public static double GetRemainder(this double nVal)
        {
            // The sign follows the input: -2.75 gives -0.75.
            return nVal % 1D;
        }

        /// <summary>
        /// Detects wether a number is even (true) or not (false).
        /// </summary>
        /// <param name="nNum"></param>
        /// <returns></returns>
        public static bool IsEven(int nNum)
        {
            // Also correct for negative odd numbers, since -3 % 2 is -1.
            return ((nNum % 2) == 0);
        }

        /// <summary>
        /// Detects wether an object is a number.
        /// </summary>
        /// <param name="oVal"></param>
        /// <returns></returns>
        public static bool IsNumber(object oVal)
        {
            // Null throws. Only these seven exact types count, so sbyte, ushort, uint and ulong
            // return false.
            System.Type t = oVal.GetType();
            return (t == typeof(byte) || 
                    t == typeof(short) || 
                    t == typeof(int) || 
                    t == typeof(long) || 
                    t == typeof(decimal) || 
                    t == typeof(float) || 
                    t == typeof(double));
        }

        /// <summary>
        /// Compares any two objects.
        /// </summary>
        /// <param name="oVal1"></param>
        /// <param name="oVal2"></param>
        /// <returns></returns>
        public static bool IsEqual(object oVal1, object oVal2)
        {
            var type1 = oVal1.GetType();
            var type2 = oVal2.GetType();

            if (type1.Equals(type2))
                return oVal1.Equals(oVal2);

            // Different numeric types are compared by their text. An int 2 and a double 2.0 both
            // give "2" and are equal. A decimal 2.0m gives "2.0" and is not equal to them. Either
            // argument being null throws.
            if (IsNumber(oVal1) && IsNumber(oVal2))
                return oVal1.ToString().Equals(oVal2.ToString());

            return false;
        }

        /// <summary>
        /// Converting a string into type type, where
        ///  type
        ///   int
        ///   bool
        ///   string
        ///   double
        ///   base64
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object Parse(this string value, string type)
        {
            // The type names are case-sensitive. Any other name, "string" included, returns the
            // input unchanged. A failed parse returns null. "int" uses the current culture, while
            // "double" uses the invariant culture, where a comma is a thousands separator.
            switch (type)
            {
                case "int":
                    int n = 0;
                    if (int.TryParse(value, out n))
                        return n;
                    break;

                case "double":
                    double nd = 0.0;
                    if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out nd))
                        return nd;
                    break;

                case "bool":
                    bool b = false;
                    if (bool.TryParse(value, out b))
                        return b;
                    break;

                case "base64":
                    return braraVia.Common.Convert.Base64Decode(value);

                default:
                    return value;
            }
            return null;
        }

        /// <summary>
        /// Converts two date time objects into one date time object.
        /// </summary>
        /// <param name="oDate"></param>
        /// <param name="oTime"></param>
        /// <returns></returns>
        public static DateTime ToDate(DateTime oDate, DateTime oTime)
        {
            // The date comes from oDate and the time from oTime. Ticks below a millisecond are
            // dropped, and the Kind is Unspecified.
            return new DateTime(oDate.Year, oDate.Month, oDate.Day, oTime.Hour, oTime.Minute, oTime.Second, oTime.Millisecond);
        }

        /// <summary>
        /// Converts two date time strings into one date time object.
        /// </summary>
        /// <param name="strDate"></param>
        /// <param name="strTime"></param>
        /// <returns></returns>
        public static DateTime ToDate(string strDate, string strTime)
        {
            // The date must be "day.month.year". Fewer than three parts throws an
            // IndexOutOfRangeException. Unparsable parts become 0, so a day or month of 0 throws
            // in the DateTime constructor.
            string[] arrdate = strDate.Split(new char[] { '.' });
            string[] arrtime = strTime.Split(new char[] { ':' });

            int h = 0;
            int m = 0;
            int s = 0;
            int ms = 0;

            // Missing time parts stay 0, so "8:30" means 8 hours and 30 minutes. A fourth part is
            // read as milliseconds.
            if (arrtime.Length > 0)
            {
                h = ToInt(arrtime[0]);
                if (arrtime.Length > 1)
                {
                    m = ToInt(arrtime[1]);
                    if (arrtime.Length > 2)
                    {
                        s = ToInt(arrtime[2]);
                        if (arrtime.Length > 3)
                            ms = ToInt(arrtime[3]);
                    }
                }
            }

            return new DateTime(ToInt(arrdate[2]), ToInt(arrdate[1]), ToInt(arrdate[0]), h, m, s, ms);
        }

        public static string ToDateTimeString(this DateTime date)
        {
            // Fields are not padded: five minutes shows as "5", and milliseconds are left out.
            return date.Day + "." + date.Month + "." + date.Year + " " + date.Hour + ":" + date.Minute + ":" + date.Second;
        }

        /// <summary>
        /// Converts the generic oVal object to a double.
        /// </summary>
        /// <param name="oVal"></param>
        /// <returns></returns>
        public static double ToDouble(object oVal)
        {
            if (oVal == null)
                return 0;

            // Only exact boxed types are matched here. Everything else is parsed from ToString
            // with the invariant culture, where "3,5" reads as 35.
            if (oVal is double)
                return (double)oVal;

            if (oVal is int)
                return (int)oVal;

            if (oVal is decimal)
                return System.Convert.ToDouble((decimal)oVal);

            if (oVal is float)
                return System.Convert.ToDouble((float)oVal);

            if (double.TryParse(oVal.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out double nVal))
                return nVal;

            return 0;
        }

        public static double ToDouble(this string oVal)
        {
            if (oVal == null)
                return 0;

            if (double.TryParse(oVal.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out double nVal))
                return nVal;

            return 0;
        }

        /// <summary>
        /// Converts the generic oValue object to an int.
        /// </summary>
        /// <param name="oValue"></param>
        /// <returns></returns>
        public static int ToInt(object oValue)
        {
            if (oValue == null)
                return 0;

            if (oValue is int)
                return (int)oValue;

            var str = oValue.ToString();
            if (string.IsNullOrEmpty(str))
                return 0;

            // Cuts at the first '.' or ',', which truncates toward zero. "3.9" gives 3, "-2,7"
            // gives -2, and "1,234" gives 1. An integer part beyond the int range throws an
            // OverflowException.
            if (str.Contains(".") || str.Contains(","))
                return System.Convert.ToInt32(ToDouble(str.Split(new char[] { '.', ',' })[0]));

            // str is a string, so the ToInt(string) overload is called, not this method again.
            return ToInt(str);
        }

        public static int ToInt(this string strValue)
        {
            // Leading and trailing spaces and a sign are allowed. Null, decimals, exponents and
            // values out of range all give 0.
            if (int.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out int num))
                return num;

            return 0;
        }

        public static object ToNumber(this string strVal)
        {
            object oRetVal = 0;

            // Null throws a NullReferenceException.
            strVal = strVal.Trim();

            if (strVal == "")
                return 0;

            // The result is a boxed double when a separator is present and a boxed int otherwise,
            // so callers must handle both. A comma becomes a dot, so "3,5" gives 3.5, but
            // "1,234.5" fails and gives 0D.
            if (strVal.Contains(".") || strVal.Contains(","))
            {
                if (double.TryParse(strVal.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out double nVal))
                    oRetVal = nVal;
                else
                    oRetVal = 0D;
            }
            else
            {
                if (int.TryParse(strVal, NumberStyles.Integer, CultureInfo.InvariantCulture, out int nVal))
                    oRetVal = nVal;
            }

            return oRetVal;
        }

        /// <summary>
        /// Converts the generic uValue object to a string.
        /// </summary>
        /// <param name="uValue"></param>
        /// <returns></returns>
        public static string ToString(object uValue, bool asUpper = false)
        {
            if (uValue == null)
                return "";

            // Doubles always use the invariant culture, so 2.5 is "2.5" everywhere. Floats and
            // decimals use the current culture.
            if (uValue is double)
                return ((double)uValue).ToString(CultureInfo.InvariantCulture);
                
            // ToUpper uses the current culture.
            if (asUpper)
                return uValue.ToString().ToUpper(); 
            
            return uValue.ToString();                
        }
    }
}
