using System;
using System.Collections;

using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.COMInterop
{
    internal static class TypeUtility
    {
        /// <summary>
        /// Placeholders stand for "no value" on the COM side, so these exact values can never be
        /// passed as real data.
        /// </summary>
        public const int NullInteger = Int32.MinValue;
        public const double NullDouble = Double.MinValue;
        /// <summary>
        /// NullDateTime is also the zero date of the COM/OLE date type, so an unset COM date reads
        /// as null here.
        /// </summary>
        public static readonly DateTime NullDateTime = new DateTime(1899, 12, 30);

        #region Method
        public delegate object ConvertToInfoObjectDelegate(object obj);

        /// <summary>
        /// Converts a collection into an array of objects using a delegate to perform the conversion.
        /// 
        /// This method is primarily of use to the COM layer for converting from types that COM does not support (like a list of Postions) to an array of objects (like an array of PositionWrappers).
        /// </summary>
        /// <param name="collection">Collection to convert</param>
        /// <param name="convertToInfoObjectDelegate">Method to call to convert the object</param>
        /// <returns>Collection of info objects</returns>
        public static object[] CollectionToObjectArray(this ICollection collection, ConvertToInfoObjectDelegate convertToInfoObjectDelegate)
        {
            // A null collection gives a null array, not an empty one; an empty collection gives a
            // zero-length array.
            object[] objectArray = null;
            
            try
            {
                if (collection != null)
                {
                    objectArray = new object[collection.Count];
                    int index = 0;
                    // The index counter fills the array in enumeration order; the array size is
                    // taken from Count before enumerating.
                    foreach (object obj in collection)
                    {
                        objectArray[index] = convertToInfoObjectDelegate(obj);
                        index++;
                    }
                }
            }
            catch (BaseException ex)
            {
                ExceptionHelper.HandleBaseException(ex);
            }
            catch (Exception ex)
            {
                ExceptionHelper.HandleException(ex);
            }

            return objectArray;
        }
        #endregion

        #region Nullable Conversions
        /// <summary>
        /// Converts a nullable type to a value type. If the nullable value is null, 
        /// it will be convered to the return type's null value: for a datetime it will be NullDateTime,
        /// for types like integer and double it is their built in "min" value.
        /// </summary>
        /// <typeparam name="T">This type must be a value type that Nullable supports: DateTime, int or double</typeparam>
        /// <param name="nullableValue">This is the nullable object</param>
        /// <returns>A non-null object that is the type T</returns>
        public static T NullableToValue<T>(this Nullable<T> nullableValue) where T : struct
        {
            // For a type other than DateTime, int or double, GetNullValueForType returns null and
            // the unboxing cast throws.
            T result;

            if (nullableValue.HasValue)
            {
                result = nullableValue.Value;
            }
            else
            {
                result = (T) GetNullValueForType(typeof(T));
            }
            
            return result;
        }

        /// <summary>
        /// Converts a value type into a nullable type. If the input value is the value type's null value 
        /// (eg. Datetime:NullDateTime), the conversion will result
        /// in a Nullable with no value.
        /// </summary>
        /// <typeparam name="T">This type must be a value type that Nullable supports: DateTime, int or double</typeparam>
        /// <param name="value">This is the value type object</param>
        /// <returns>A Nullable of type T.</returns>
        public static Nullable<T> ValueToNullable<T>(this T value) where T : struct, IComparable
        {
            // Comparison uses Equals against the boxed placeholder, so for an unsupported T no
            // value matches and the result always has a value.
            if (value.Equals(GetNullValueForType(typeof(T))))
            {
                return new Nullable<T>();
            }
            else
            {
                return new Nullable<T>(value);
            }
        }

        /// <summary>
        /// Gets an object that represents the "null value" for a specific type. For example, the 
        /// null value for a DateTime is NullDateTime, etc. 
        /// </summary>
        /// <param name="type">This type must be a value type that Nullable supports: DateTime, int or double</param>
        /// <returns>A non-null object that is the "null value" for the given type.</returns>
        public static object GetNullValueForType(Type type)
        {
            // Unsupported types yield null rather than throwing.
            object result = null;

            if (type.Equals(typeof(DateTime)))
            {
                result = NullDateTime;
            }
            else if (type.Equals(typeof(System.Int32)))
            {
                result = NullInteger;
            }
            else if (type.Equals(typeof(System.Double)))
            {
                result = NullDouble;
            }

            return result;
        }
        #endregion

        #region Null Checking
        public static bool IsIntegerNull(this int value)
        {
            return value == NullInteger;
        }

        public static bool IsDoubleNull(this double value)
        {
            // Exact equality is valid here because the placeholder is a constant, not the result
            // of arithmetic.
            return value == NullDouble;
        }

        public static bool IsDateTimeNull(this DateTime value)
        {
            return value == NullDateTime;
        }
        #endregion
    }
}
