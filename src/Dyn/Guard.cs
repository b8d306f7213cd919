/*
 * Argument checks that throw the standard ArgumentNullException, ArgumentOutOfRangeException or
 * ArgumentException, naming the offending parameter. The enum checks work on the raw int value,
 * and the typed overloads convert to int first and then delegate.
 */
using System;
using System.Collections.Generic;

namespace Dyn
{
  /// <summary>
  /// This class contains guards that can be used at the borders
  /// to ensure validity of the input parameters.
  /// </summary>
  public static class Guard
  {
    public static Exception EnumOutOfRangeException<T>(string paramName, int value)
    {
      EnsureEnumDefined<T>(paramName, value);
      return new ArgumentException(paramName + " has invalid value " + Enum.GetName(typeof(T), value) + ".", paramName);
    }

    public static Exception EnumOutOfRangeException<T>(string paramName, T value) where T : struct, Enum
    {
      return EnumOutOfRangeException<T>(paramName, Convert.ToInt32(value));
    }

    public static void EnsureNotNull<T>(string paramName, T value)
    {
      // Casting to object lets one check serve both reference and nullable types, while a
      // non-nullable value type is never null.
      if ((object)value == null)
        throw new ArgumentNullException(paramName);
    }
    
    /// <summary>
    /// Walks the whole sequence and names a null element by its position, so a null third element
    /// of "items" is reported as "items[2]". The sequence itself must not be null.
    /// </summary>
    public static void EnsureElementNotNull<T>(string paramName, IEnumerable<T> value)
      where T : class
    {
      int index=0;
      foreach(var element in value)
        EnsureNotNull(paramName + "[" + index++ + "]", element);
    }

    public static void EnsureEnumDefined<T>(string paramName, int value)
    {
      if (!Enum.IsDefined(typeof(T), value))
        throw new ArgumentOutOfRangeException(paramName, "value not defined in Enum");
    }

    public static void EnsureEnumDefined<T>(string paramName, T value) where T : struct, Enum
    {
      EnsureEnumDefined<T>(paramName, Convert.ToInt32(value));
    }
    
    /// <summary>
    /// Zero passes, and only values below zero throw.
    /// </summary>
    public static void EnsureNonnegative(string paramName, int value)
    {
      if (value < 0)
        throw new ArgumentOutOfRangeException(paramName, "value is negative");
    }
  }
}
