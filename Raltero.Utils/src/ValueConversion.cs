using System;
using System.Collections;

namespace Raltero.Utils
{
	/// <summary>
	/// Simple helper class to support conversion of values (which are
	/// objects) to the correct .NET types.
	/// </summary>
	public static class ValueConversion
	{
		/// <summary>
		/// Convert specified value to Int32 and return a default value
		/// if the object is a null reference or conversion fails
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="defaultValue">Default value if conversion fails</param>
		/// <returns></returns>
		public static int ConvertToInt32(object value, int defaultValue)
		{
			// Every exception is swallowed, so null, "abc" and an overflowing 3000000000 all yield
			// defaultValue. Convert rounds doubles half to even, so 2.5 gives 2 and 3.5 gives 4.
			int result = defaultValue;
			if (value != null)
			{
				try
				{
					result = Convert.ToInt32(value);
				}
				catch (Exception)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Convert specified object to Int32 type
		/// </summary>
		/// <param name="value">Value to convert to Int32</param>
		/// <returns>Return the Int32 value</returns>
		public static int ConvertToInt32(object value)
		{
			// Convert.ToInt32 turns a null object into 0, so the explicit check makes null an
			// ArgumentNullException instead.
			Validation.CheckNotNull(value, "value");
			return Convert.ToInt32(value);
		}

		/// <summary>
		/// Convert specified object to Int64 type and return a default value
		/// if the object is a null reference or conversion fails
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="defaultValue">Default value if conversion fails</param>
		/// <returns></returns>
		public static long ConvertToInt64(object value, long defaultValue)
		{
			long result = defaultValue;
			if (value != null)
			{
				try
				{
					// Null, text that cannot be parsed and values outside the long range all yield
					// defaultValue.
					result = Convert.ToInt64(value);
				}
				catch (Exception)
				{
				}
			}
			return result;
		}


		/// <summary>
		/// Convert specified object to Int64 type
		/// </summary>
		/// <param name="value">Value to convert to Int64</param>
		/// <returns>Return the Int64 value</returns>
		public static long ConvertToInt64(object value)
		{
			// The explicit check keeps null from silently converting to 0.
			Validation.CheckNotNull(value, "value");
			return Convert.ToInt64(value);
		}

		/// <summary>
		/// Convert specified value to float and return a default value
		/// if the object is a null reference or conversion fails
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="defaultValue">Default value if conversion fails</param>
		/// <returns></returns>
		public static float ConvertToFloat(object value, float defaultValue)
		{
			float result = defaultValue;
			if (value != null)
			{
				try
				{
					result = Convert.ToSingle(value);
				}
				catch (Exception)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Convert specified object to float type
		/// </summary>
		/// <param name="value">Value to convert to float</param>
		/// <returns>Return the float value</returns>
		public static float ConvertToFloat(object value)
		{
			// The explicit check keeps null from silently converting to 0.
			Validation.CheckNotNull(value, "value");
			return Convert.ToSingle(value);
		}

		/// <summary>
		/// Convert specified value to double and return a default value
		/// if the object is a null reference or conversion fails
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="defaultValue">Default value if conversion fails</param>
		/// <returns></returns>
		public static double ConvertToDouble(object value, double defaultValue)
		{
			double result = defaultValue;
			if (value != null)
			{
				try
				{
					result = Convert.ToDouble(value);
				}
				catch (Exception)
				{
				}
			}
			return result;
		}
		

		/// <summary>
		/// Convert specified object to double type
		/// </summary>
		/// <param name="value">Value to convert to double</param>
		/// <returns>Return the double value</returns>
		public static double ConvertToDouble(object value)
		{
			// The explicit check keeps null from silently converting to 0.
			Validation.CheckNotNull(value, "value");
			return Convert.ToDouble(value);
		}

		/// <summary>
		/// Convert specified object to bool and return a default value
		/// if the object is a null reference or conversion fails
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="defaultValue">Default value if conversion fails</param>
		/// <returns></returns>
		public static bool ConvertToBoolean(object value, bool defaultValue)
		{
			bool result = defaultValue;

			if (value != null)
			{
				try
				{
					// Strings convert only when they are "true" or "false" in any case. Text such
					// as "1" or "yes" falls back to defaultValue, while any non-zero number
					// converts to true.
					result = Convert.ToBoolean(value);
				}
				catch (Exception)
				{
				}
			}

			return result;
		}

		/// <summary>
		/// Convert the dictionary value of the specified key to boolean and
		/// return a default value if the key is not present
		/// </summary>
		/// <param name="dictionary">Dictionary holding the value to convert</param>
		/// <param name="key">Key of the value to convert</param>
		/// <param name="defaultValue">Default value to return if the dictionary key is not present</param>
		/// <returns></returns>
		public static bool ConvertToBoolean(IDictionary dictionary, object key, bool defaultValue)
		{
			bool result = defaultValue;

			// The default applies only when the key is absent. A present null value converts to
			// false, and a value that cannot be converted throws instead of falling back.
			if (dictionary.Contains(key))
			{
				result = Convert.ToBoolean(dictionary[key]);
			}

			return result;
		}

		/// <summary>
		/// Convert specified value to DateTime and return a default value
		/// if the object is a null reference or conversion fails
		/// </summary>
		/// <param name="value">Value to convert</param>
		/// <param name="defaultValue">Default value if conversion fails</param>
		/// <returns></returns>
		public static DateTime? ConvertToDateTime(object value, DateTime? defaultValue)
		{
			DateTime? result = defaultValue;
			if (value != null)
			{
				try
				{
					// Strings are parsed with the current culture's date format.
					result = Convert.ToDateTime(value);
				}
				catch (Exception)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Convert the dictionary value of the specified key to string and
		/// return a default value if the key is not present
		/// </summary>
		/// <param name="dictionary">Dictionary holding the value to convert</param>
		/// <param name="key">Key of the value to convert</param>
		/// <param name="defaultValue">Default value to return if the dictionary key is not present</param>
		/// <returns></returns>
		public static string ConvertToString(IDictionary dictionary, object key, string defaultValue)
		{
			string result = defaultValue;

			if (dictionary.Contains(key))
			{
				// The default applies only when the key is absent. A present null value yields
				// String.Empty, not defaultValue.
				result = Convert.ToString(dictionary[key]);
			}

			return result;
		}
	}
}
