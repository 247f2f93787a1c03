/*
 * Converts strings into typed values, unwrapping Nullable types, and flattens an exception chain
 * into its messages.
 */
using System;
using System.Collections.Generic;

namespace Saver
{
    public static class Tools
    {
		/// <summary>
		/// Empty input maps to an enum's zero value, to string.Empty for string, and to null for
		/// every other type, including value types such as int. Other input goes through Enum.Parse
		/// for enums or through Convert.ChangeType with the current culture.
		/// </summary>
		public static object StringToObject(Type outputType, string value)
        {
            if (outputType == null)
            {
                return null;
            }

            Type type = GetUnderlyingTypeIfNullable(outputType);
            var IsEmpty = string.IsNullOrEmpty(value);            

            if (type.IsEnum)
            {
                if (IsEmpty)
                {
                    return Enum.ToObject(type, 0);
                }

                return Enum.Parse(type, value);
            }

            if (IsEmpty)
            {
                if (outputType == typeof(string))
                    return string.Empty;
                else
                    return null;
             }

			
			return Convert.ChangeType(value, type);
        }

        /// <summary>
        /// Convert a string, usually from the committed parameters, to a typed object.
        /// </summary>
        /// <typeparam name="T">The type to convert to.</typeparam>
        /// <param name="value">The string to convert from.</param>
        /// <returns>The converted strng, or the default if the input string was null.</returns>
        public static T StringToObject<T>(string value)
			where T : class
		{
			if (string.IsNullOrEmpty(value))
				return default(T);
			// The as cast yields null when the converted object is not a T.
			return StringToObject(typeof(T), value) as T;
		}

		public static Type GetUnderlyingTypeIfNullable(Type ty)
        {
            if (ty.IsGenericType && ty.GetGenericTypeDefinition() == typeof(Nullable<>))
                return Nullable.GetUnderlyingType(ty);
            else
                return ty;
        }

        public static List<string> GetExceptionMessages(Exception ex)
        {
            return GetExceptionMessages(ex, 30);
        }

        public static List<string> GetExceptionMessages(Exception ex, int maxDepth)
        {
            var result = new List<string>();

            // maxDepth counts down to zero inclusive, so up to maxDepth + 1 exceptions are
            // visited: the default of 30 reads the outer exception and 30 inner ones. Empty
            // messages are skipped.
            for (; maxDepth >= 0 && ex != null; maxDepth--, ex = ex.InnerException)
            {
                if (!string.IsNullOrEmpty(ex.Message))
                    result.Add(ex.Message);
            }
            return result;
        }

    }
}
