/*
 * Extension helpers used by the tests for enums, lists, types, dictionaries and casts. FiXunit
 * wraps each item of a sequence as a one-argument object[] row for xunit MemberData, as
 * CaseStudies.Files does with sample files.
 */
namespace tests
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;

  internal static class Utils
  {
    public static T[] GetAllValuesEnum<T>()
    {
      return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
    }

    public static T Random<T>(this IList<T> source, Random rnd)
    {
      // The upper bound is exclusive, so the index runs from 0 to Count - 1.
      return source[rnd.Next(0, source.Count)];
    }

    public static string ToGenericTypeString(this Type t)
    {
      if (!t.GetTypeInfo().IsGenericType)
      {
        return t.Name;
      }

      var genericTypeName = t.GetGenericTypeDefinition().Name;
      genericTypeName = genericTypeName.Substring(0, genericTypeName.IndexOf('`'));
      var genericArgs = string.Join(",", t.GetTypeInfo().GenericTypeArguments.Select(ta => ToGenericTypeString(ta)).ToArray());
      // For Dictionary<string, List<int>>, the recursion yields "Dictionary<String,List<Int32>>".
      return genericTypeName + "<" + genericArgs + ">";
    }

    public static void Add<TType, TValue>(this IDictionary<Type, TValue> source, TValue value)
    {
      source.Add(typeof(TType), value);
    }

    public static T As<T>(this object source)
    {
      return (T)source;
    }

    public static IEnumerable<object[]> FiXunit<T>(this IEnumerable<T> source)
    {
      return source.Select(e => new object[] { e });
    }
  }
}
