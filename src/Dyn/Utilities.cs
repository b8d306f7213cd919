/*
 * Small generic helpers. Empty returns a fresh read-only list with no elements, and AsArray hands
 * back the params array unchanged, whether the caller passed it or the compiler built it from
 * separate arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dyn
{  
  public static class Utilities
  {
    public static IList<T> Empty<T>()
    {
      return new EmptyList<T>();
    }

    [DebuggerHidden]
    public static T[] AsArray<T>(params T[] source)
    {
      return source;
    }
    
    /// <summary>
    /// Implements IList and IEnumerator together. Because it has no elements and no position,
    /// GetEnumerator can return the list itself, MoveNext always reports false, and Reset and
    /// Dispose have nothing to undo.
    /// </summary>
    private sealed class EmptyList<T> : IList<T>, IEnumerator<T>
    {
      /// <summary>
      /// Every mutating member calls this, while Remove and Contains just answer false because
      /// nothing could match.
      /// </summary>
      static void ThrowImmutable()
      {
        throw new InvalidOperationException("Cannot change read only instance");
      }
      
      public EmptyList()
      {
      }
      
      public int IndexOf(T item)
      {
        return -1;
      }

      public void Insert(int index, T item)
      {
        ThrowImmutable();
      }

      public void RemoveAt(int index)
      {
        ThrowImmutable();
      }

      /// <summary>
      /// Any index is out of range for a list with zero elements, so both the getter and the setter
      /// throw.
      /// </summary>
      public T this[int index] 
      {
        get
        {
          throw new ArgumentOutOfRangeException("index");
        }
        set
        {
          throw new ArgumentOutOfRangeException("index");
        }
      }

      public void Add(T item)
      {
        ThrowImmutable();
      }

      public void Clear()
      {
        ThrowImmutable();
      }

      public bool Contains(T item)
      {
        return false;
      }

      /// <summary>
      /// With zero elements nothing is copied, so only a null array is rejected and arrayIndex is
      /// not checked.
      /// </summary>
      public void CopyTo(T[] array, int arrayIndex)
      {
        if (array == null)
          throw new ArgumentNullException("array");
      }

      public int Count
      {
        get { return 0; }
      }

      public bool IsReadOnly
      {
        get { return true; }
      }

      public bool Remove(T item)
      {
        return false;
      }

      public IEnumerator<T> GetEnumerator()
      {
        return this;
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return this.GetEnumerator();
      }

      public T Current
      {
        get
        {
          throw new InvalidOperationException();
        }
      }

      public void Dispose()
      {
      }

      object System.Collections.IEnumerator.Current
      {
        get
        {
          return ((IEnumerator<T>)this).Current;
        }
      }

      public bool MoveNext()
      {
        return false;
      }

      public void Reset()
      {
      }
    }
  }
}
