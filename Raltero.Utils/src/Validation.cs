using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Raltero.Utils
{
	/// <summary>
	/// Static class that contains convenience methods for validation
	/// of method-type parameters.
	/// </summary>
	public static class Validation
	{
		#region General methods

		/// <summary>
		/// Check that the given evaluation is true, if not throw ArgumentException
		/// </summary>
		/// <param name="evaluation">Boolean evaluation to test</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		public static void Check(bool evaluation, string name)
		{
			// Every false evaluation throws with the same fixed message, so the parameter name is
			// the only thing telling callers which check failed.
			if (!evaluation)
			{
				throw new ArgumentException("Evaluation failed", name);
			}
		}

		/// <summary>
		/// Check that given object is not a null reference, if it is then throw
		/// an ArgumentNullException with the specified name
		/// </summary>
		/// <param name="obj">The object to test</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The object that was passed in</returns>
		public static object CheckNotNull(object obj, string name)
		{
			// ReferenceEquals is used so that an overloaded == on the argument's type cannot
			// change the outcome.
			if (ReferenceEquals(obj, null))
			{
				// A null name still produces an ArgumentNullException, just with an empty
				// parameter name.
				throw new ArgumentNullException(name ?? String.Empty);
			}

			return obj;
		}

		/// <summary>
		/// Check that given object is not a null reference, if it is then throw
		/// an ArgumentNullException with the specified name
		/// </summary>
		/// <param name="obj">The object to test</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The object that was passed in</returns>
		public static T CheckNotNull<T>(T obj, string name)
		{
			// ReferenceEquals boxes a value-type T, so a plain struct never throws here. A
			// Nullable<T> with no value boxes to null and does throw.
			if (ReferenceEquals(obj, null))
			{
				throw new ArgumentNullException(name ?? String.Empty);
			}

			return obj;
		}
		
		#endregion

		#region object/string/array methods

		/// <summary>
		/// Check that string is not a null reference and is not empty,
		/// if it is then throw ArgumentException
		/// </summary>
		/// <param name="str">The string to test</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The string that was passed in</returns>
		public static string CheckString(string str, string name)
		{
			// The null check comes first because CheckNotEmpty lets null through; without it a
			// null string would pass.
			CheckNotNull(str, name);
			return CheckNotEmpty(str, name);
		}

		/// <summary>
		/// Check that string is not a null reference, is not empty and
		/// has the correct length, if the string is null or empty then
		/// throw ArgumentException.  If the string does not have a valid
		/// length then throw ArgumentException.
		/// </summary>
		/// <param name="str">The string to test</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <param name="maxLength">the maximum length of the string</param>
		/// <returns>The string that was passed in</returns>
		public static string CheckString(string str, string name, int maxLength)
		{
			CheckNotNull(str, name);
			CheckNotEmpty(str, name);
			// The untrimmed length is compared, and a string of exactly maxLength passes. For
			// example, "abc" with maxLength 3 is accepted.
			if (str.Length > maxLength)
			{
				throw new ArgumentException(string.Format("String exceeds maximum length: {0} > {1}",
					str.Length, maxLength));
			}

			return str;
		}

		/// <summary>
		/// Check that string is not empty (null is OK) if it is then
		/// throw ArgumentException
		/// </summary>
		/// <param name="str">The string to test</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The string that was passed in</returns>
		public static string CheckNotEmpty(string str, string name)
		{
			// Trim makes whitespace-only text count as empty, so "   " throws. Null is returned
			// unchanged.
			if ((str != null) && (str.Trim().Length == 0))
			{
				throw new ArgumentException("String cannot be empty", name ?? String.Empty);
			}

			return str;
		}

		/// <summary>
		/// Check given type is not a null reference and is of Enum type.
		/// For a Nullable type the underlying type is checked.
		/// </summary>
		/// <param name="enumType">Type of object to test</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The type of Enum it is or for Nullable the underlying type</returns>
		public static Type CheckEnumType(Type enumType, string name)
		{
			CheckNotNull(enumType, name);
			// A closed Nullable type's FullName starts with "System.Nullable`1", so MyEnum? is
			// checked as MyEnum. For int? the unwrapped int is not an enum and throws.
			if (enumType.IsGenericType && enumType.FullName.StartsWith(typeof(Nullable<>).FullName))
			{
				enumType = enumType.GetGenericArguments()[0];
			}

			if (!enumType.IsEnum)
			{
				throw new ArgumentException("Expecting type to be Enum", name);
			}

			return enumType;
		}

		/// <summary>
		/// Check that the given array is not a null reference
		/// </summary>
		/// <param name="array">Array to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The array</returns>
		public static object[] CheckNotNull(object[] array, string name)
		{
			// Only null is rejected; an empty array passes.
			if (array == null)
			{
				throw new ArgumentNullException(name, "Array cannot be null");
			}

			return array;
		}

		/// <summary>
		/// Check that the given array is not a null reference
		/// </summary>
		/// <param name="array">Array to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The array</returns>
		public static T[] CheckNotNull<T>(T[] array, string name)
		{
			if (array == null)
			{
				throw new ArgumentNullException(name, "Array cannot be null");
			}

			return array;
		}

		/// <summary>
		/// Utility method to check that the specified dictionary
		/// does contain the specified key as part of its dictionary.
		/// </summary>
		/// <param name="dictionary">Dictionary to check</param>
		/// <param name="key">Dictionary key that is required</param>
		public static void CheckContainsKey(Dictionary<string, object> dictionary, string key)
		{
			// The missing key is reported as the exception's parameter name. A null key makes
			// ContainsKey throw ArgumentNullException instead.
			if (!dictionary.ContainsKey(key))
			{
				throw new ArgumentException("Dictionary does not contain specified key", key);
			}
		}
		#endregion

		#region Date methods
		/// <summary>
		/// Check that the begining date is before the end date
		/// </summary>
		/// <param name="start">Start DateTime value</param>
		/// <param name="end">End DateTime value</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		public static void CheckDates(DateTime start, DateTime end, string name)
		{
			// The start must be strictly earlier, so equal dates throw. DateTime comparison uses
			// ticks only and ignores Kind.
			if (start >= end)
			{
				throw new ArgumentException("start date >= end date", name);
			}
		}

		#endregion
		
		#region I/O methods

		/// <summary>
		/// Check that the specified file exists, if not then throw ArgumentException
		/// </summary>
		/// <param name="fileInfo">File info of file to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		public static void CheckExists(FileInfo fileInfo, string name)
		{
			CheckNotNull(fileInfo, name);
			// File.Exists queries the file system now, where FileInfo.Exists may hold a cached
			// answer. It also returns false for a directory path.
			if (!File.Exists(fileInfo.FullName))
			{
				throw new ArgumentException("Expecting file to exist", name);
			}
		}


		/// <summary>
		/// Check that the given enumerator is not empty (null is OK),
		/// if it is empty then throw an argument exception.
		/// If it is not empty then reset the enumerator.
		/// </summary>
		/// <param name="enumerator">Enumerator to test</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The enumerator that was passed in</returns>
		public static IEnumerator CheckNotEmpty(IEnumerator enumerator, string name)
		{
			if (enumerator != null)
			{
				// MoveNext consumes the first element, and Reset rewinds so the caller still sees
				// the whole sequence. Enumerators that do not support Reset, such as those from
				// iterator blocks, throw NotSupportedException here when non-empty.
				if (!enumerator.MoveNext())
				{
					throw new ArgumentException("IEnumerator cannot be empty", name);
				}
				enumerator.Reset();
			}

			return enumerator;
		}

		/// <summary>
		/// Check that the given enumerable is not empty (null is OK),
		/// if it is empty then throw an argument exception.
		/// </summary>
		/// <param name="enumerable">Enumerable to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The enumerable that was passed in</returns>
		public static IEnumerable<T> CheckNotEmpty<T>(IEnumerable<T> enumerable, string name)
		{
			if (enumerable != null)
			{
				// A fresh enumerator is used only for the test and disposed, so the caller's later
				// enumeration evaluates the sequence again from the start.
				using (IEnumerator<T> enumerator = enumerable.GetEnumerator())
				{
					if (!enumerator.MoveNext())
					{
						throw new ArgumentException("IEnumerator cannot be empty", name);
					}
				}
			}

			return enumerable;
		}

		/// <summary>
		/// Check that the given IEnumerable is not a null reference and 
		/// that it is not empty
		/// </summary>
		/// <param name="enumerable">IEnumerable to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The IEnumerable that was passed in</returns>
		public static IEnumerable<T> CheckEnumerable<T>(IEnumerable<T> enumerable, string name)
		{
			// Null becomes an ArgumentNullException here, because the emptiness check below
			// accepts null.
			CheckNotNull(enumerable, name);
			return CheckNotEmpty(enumerable, name);
		}

		/// <summary>
		/// Check that the given value is positive (greater than zero),
		/// if not throw an ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Integer value to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The value that was passed in</returns>
		public static int CheckPositive(int value, string name)
		{
			// Positive means the range 1 to int.MaxValue, so 0 throws "Value must be >= 1".
			return CheckRangeInclusive(value, 1, int.MaxValue, name);
		}

		/// <summary>
		/// Check that the given value is not negative (greater than or equal
		/// to zero), if not throw an ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Integer value to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The value that was passed in</returns>
		public static int CheckNotNegative(int value, string name)
		{
			return CheckRangeInclusive(value, 0, int.MaxValue, name);
		}

		/// <summary>
		/// Check whether the given integer falls within the specified
		/// ranges, if not throw an ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Integer value to check</param>
		/// <param name="min">Minimum integer value in range (optional)</param>
		/// <param name="max">Maximum integer value in range (optional)</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The value that was passed in</returns>
		public static int CheckRangeInclusive(int value, int? min, int? max, string name)
		{
			// A null bound leaves that side open. Both bounds are inclusive, so value == min and
			// value == max pass.
			if (min.HasValue)
			{
				if ((value < min) && min.HasValue)
				{
					throw new ArgumentOutOfRangeException(name ?? String.Empty,
						string.Format("Value must be >= {0}", min));
				}
			}

			if (max.HasValue)
			{
				if ((value > max) && max.HasValue)
				{
					throw new ArgumentOutOfRangeException(name ?? String.Empty,
						string.Format("Value must be <= {0}", max));
				}
			}

			return value;
		}

		/// <summary>
		/// Check that the specified nullable integer is not negative
		/// (null is OK), if it is then an ArgumentOutOfRangeException
		/// is thrown.
		/// </summary>
		/// <param name="value">Nullable integer to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The nullable integer value that was passed in</returns>
		public static int? CheckNotNegative(int? value, string name)
		{
			// The int? overload is chosen, so a null value passes through unchecked.
			return CheckRangeInclusive(value, 0, int.MaxValue, name);
		}

		/// <summary>
		/// Check whether the specified nullable integer lies in the given
		/// value range, if not then throw an ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Nullable integer to check</param>
		/// <param name="min">Minimum integer value in range (optional)</param>
		/// <param name="max">Maximum integer value in range (optional)</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The nullable integer value that was passed in</returns>
		public static int? CheckRangeInclusive(int? value, int? min, int? max, string name)
		{
			// A null value is accepted before any bound is looked at, which is what makes "null is
			// OK" hold for the nullable overloads.
			if (!value.HasValue)
			{
				return value;
			}

			if (min.HasValue)
			{
				if ((value < min) && value.HasValue && min.HasValue)
				{
					throw new ArgumentOutOfRangeException(name ?? String.Empty,
						string.Format("Value must be >= {0}", min));
				}
			}

			if (max.HasValue)
			{
				if ((value > max) && value.HasValue && max.HasValue)
				{
					throw new ArgumentOutOfRangeException(name ?? String.Empty,
						string.Format("Value must be <= {0}", max));
				}
			}

			return value;
		}

		/// <summary>
		/// Check that the given value is positive (greater than zero),
		/// if not throw an ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Long value to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The value that was passed in</returns>
		public static long CheckPositive(long value, string name)
		{
			// Positive means the range 1 to long.MaxValue, so 0L throws.
			return CheckRangeInclusive(value, 1, long.MaxValue, name);
		}

		/// <summary>
		/// Check that the given value is not negative (greater than or equal
		/// to zero), if not throw an ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Long value to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The value that was passed in</returns>
		public static long CheckNotNegative(long value, string name)
		{
			return CheckRangeInclusive(value, 0, long.MaxValue, name);
		}

		/// <summary>
		/// Check whether the given long falls within the specified
		/// ranges, if not throw an ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Long value to check</param>
		/// <param name="min">Minimum integer value in range (optional)</param>
		/// <param name="max">Maximum integer value in range (optional)</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The value that was passed in</returns>
		public static long CheckRangeInclusive(long value, long? min, long? max, string name)
		{
			if (min.HasValue)
			{
				if ((value < min) && min.HasValue)
				{
					throw new ArgumentOutOfRangeException(name ?? String.Empty,
						string.Format("Value must be >= {0}", min));
				}
			}

			if (max.HasValue)
			{
				if ((value > max) && max.HasValue)
				{
					throw new ArgumentOutOfRangeException(name ?? String.Empty,
						string.Format("Value must be <= {0}", max));
				}
			}

			return value;
		}

		/// <summary>
		/// Check that the given value is positive (greater than zero), 
		/// if not throw an ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Float value to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The value that was passed in</returns>
		public static float CheckPositive(float value, string name)
		{
			// Zero is rejected here, unlike CheckNotNegative, where 0.0f passes.
			if (value <= 0.0f)
			{
				throw new ArgumentOutOfRangeException(name ?? String.Empty,
					string.Format("Value must be > {0}", 0));
			}

			return value;
		}

		/// <summary>
		/// Check that the given value is not negative (greater than or equal
		/// to zero), if not throw an ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Float value to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The value that was passed in</returns>
		public static float CheckNotNegative(float value, string name)
		{
			// float.MaxValue is the upper bound, so PositiveInfinity is greater and throws.
			return CheckRangeInclusive(value, 0.0f, float.MaxValue, name);
		}

		/// <summary>
		/// Check whether the given float falls within the specified
		/// ranges, if not throw an ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Float value to check</param>
		/// <param name="min">Minimum value in range (optional)</param>
		/// <param name="max">Maximum value in range (optional)</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The value that was passed in</returns>
		public static float CheckRangeInclusive(float value, float? min, float? max, string name)
		{
			if (min.HasValue)
			{
				if ((value < min) && min.HasValue)
				{
					throw new ArgumentOutOfRangeException(name ?? String.Empty,
						string.Format("Value must be >= {0}", min));
				}
			}

			if (max.HasValue)
			{
				if ((value > max) && max.HasValue)
				{
					throw new ArgumentOutOfRangeException(name ?? String.Empty,
						string.Format("Value must be <= {0}", max));
				}
			}

			return value;
		}

		/// <summary>
		/// Check that the given float is normalized (greater than or equal
		/// to zero and less than or equal to one), if not throw an 
		/// ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Float value to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The value that was passed in</returns>
		public static float CheckNormalized(float value, string name)
		{
			// Both ends are inclusive: 0.0f and 1.0f pass, while 1.0001f throws.
			return CheckRangeInclusive(value, 0.0f, 1.0f, name);
		}

		/// <summary>
		/// Check whether the specified nullable float lies in the given
		/// value range (null is OK), if not then throw an 
		/// ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Nullable float to check</param>
		/// <param name="min">Minimum value in range (optional)</param>
		/// <param name="max">Maximum value in range (optional)</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The nullable float value that was passed in</returns>
		public static float? CheckRangeInclusive(float? value, float? min,
				float? max, string name)
		{
			if (!value.HasValue)
			{
				return value;
			}

			if (min.HasValue)
			{
				if ((value < min) && value.HasValue && min.HasValue)
				{
					throw new ArgumentOutOfRangeException(name ?? String.Empty,
						string.Format("Value must be >= {0}", min));
				}
			}

			if (max.HasValue)
			{
				if ((value > max) && value.HasValue && max.HasValue)
				{
					throw new ArgumentOutOfRangeException(name ?? String.Empty,
						string.Format("Value must be <= {0}", max));
				}
			}

			return value;
		}

		/// <summary>
		/// Check whether the specified nullable float is normalized
		/// (greater than or equal to zero and less than or equal to one),
		/// null is OK, if not then throw an 
		/// ArgumentOutOfRangeException
		/// </summary>
		/// <param name="value">Nullable float to check</param>
		/// <param name="name">The method parameter name (for the exception)</param>
		/// <returns>The nullable float value that was passed in</returns>
		public static float? CheckNormalized(float? value, string name)
		{
			// A null value passes, because the nullable range overload returns it before checking
			// bounds.
			return CheckRangeInclusive(value, 0.0f, 1.0f, name);
		}

		#endregion
	}
}
