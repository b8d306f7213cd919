namespace tests
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Stateless utility extension class.
    /// </summary>
    internal static class Utils
    {
        #region Enums

        /// <summary>
        /// Computes all enumeration values in the array.
        /// </summary>
        /// <typeparam name="T">The type of enumeration.</typeparam>
        /// <returns>Returns all possible values defined as the enumerate.</returns>
        public static T[] GetAllValuesEnum<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
        }

        #endregion

        #region Collection

        /// <summary>
        /// Returns random element from this list.
        /// </summary>
        /// <typeparam name="T">Element type.</typeparam>
        /// <param name="source">Source collection.</param>
        /// <param name="rnd">Randomizer.</param>
        /// <returns>Returns randomized element.</returns>
        public static T Random<T>(this IList<T> source, Random rnd)
        {
            // The upper bound is exclusive, so an index is always in range; an empty list throws.
            return source[rnd.Next(0, source.Count)];
        }

        #endregion

        #region Type

        /// <summary>
        /// Compute surface name of this Type.
        /// </summary>
        /// <param name="t">Type to stringify.</param>
        /// <returns>Return string version.</returns>
        public static string ToGenericTypeString(this Type t)
        {
            if (!t.GetTypeInfo().IsGenericType)
            {
                return t.Name;
            }
            var genericTypeName = t.GetGenericTypeDefinition().Name;
            genericTypeName = genericTypeName.Substring(0, genericTypeName.IndexOf('`'));
            var genericArgs = string.Join(",", t.GetTypeInfo().GenericTypeArguments.Select(ta => ta.ToGenericTypeString()).ToArray());
            return genericTypeName + "<" + genericArgs + ">";
        }

        #endregion

        #region Dictionary

        /// <summary>
        /// Works simillar to <see cref="Dictionary{TKey, TValue}.Add" />.
        /// </summary>
        /// <typeparam name="TType">Type used as the key.</typeparam>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="source">Target dictionary to update.</param>
        /// <param name="value">Value to add.</param>
        public static void Add<TType, TValue>(this IDictionary<Type, TValue> source, TValue value)
        {
            source.Add(typeof(TType), value);
        }

        #endregion Dictionary

        #region Cast

        /// <summary>
        /// C like as.
        /// </summary>
        /// <typeparam name="T">Target type.</typeparam>
        /// <param name="source">Object to cast.</param>
        /// <returns>Returns the cast object.</returns>
        public static T As<T>(this object source)            
        {
            // Null gives default for reference types but throws for value types; a boxed value can
            // be unboxed only to its exact type.
            return (T) source;
        }

        #endregion Cast

        #region xUnit helpers

        /// <summary>
        /// Makes enumerable form accepted by xUnit.net DataGen.
        /// See https://github.com/xunit/xunit/blob/master/src/xunit.core/DataAttribute.cs
        /// </summary>
        /// <typeparam name="T">Type of the data.</typeparam>
        /// <param name="source">Source source to wrap.</param>
        /// <returns>Returns wrapped.</returns>
        public static IEnumerable<object[]> FiXunit<T>(this IEnumerable<T> source)
        {
            return source.Select(e => new object[] { e });
        }

        #endregion
    }
}
