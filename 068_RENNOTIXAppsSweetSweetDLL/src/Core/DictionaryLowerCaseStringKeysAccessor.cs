using System;
using System.Collections.Generic;
using System.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
  /// <summary>
  /// An accessor for a Dictionary that has keys of type string,
  /// that are always converted to lower case before being stored.
  /// The dictionary only directly stores the lower case version,
  /// and converts each new input key to it's equivilent lower case key
  /// before inserting or retreiving
  /// </summary>
  /// <typeparam name="T"></typeparam>
  class DictionaryLowerCaseStringKeysAccessor<T>
  {
    private readonly Dictionary<string, T> items = new Dictionary<string, T>();

    /// <summary>
    /// Add a line to the Dictionary
    /// </summary>
    /// <param name="key">string of the word to add</param>
    /// <param name="item">the information associated with the word</param>
    public void Add( string key, T item )
    {
      items.Add( key.ToLowerInvariant(), item );
    }

    /// <summary>
    /// Removes a key-value from the Dictionary
    /// </summary>
    /// <param name="key">the word to remove</param>
    public void Remove( string key )
    {
      items.Remove( key.ToLowerInvariant() );
    }

    /// <summary>
    /// Removes all the items from the Dictionary
    /// </summary>
    public void Clear()
    {
      items.Clear();
    }

    /// <summary>
    /// This method return true or false if a key exist in the
    /// dictionary.
    /// </summary>
    /// <param name="key">The key to search</param>
    /// <returns>True if the key exist, false if not.</returns>
    public bool ContainsKey( string key )
    {
      return items.ContainsKey( key.ToLowerInvariant() );
    }

    /// <summary>
    /// Returns the value bound to key, if the key exist.
    /// </summary>
    /// <param name="key">The key whose value is to retrieve</param>
    /// <param name="value">The value bound to key</param>
    /// <returns>True when key is found in dictionary false when key not found</returns>
    public bool TryGetValue( string key, out T value )
    {
      return ( items.TryGetValue( key.ToLowerInvariant(), out value ) );
    }

    /// <summary>
    /// Access method to set or retrieve the items for a word
    /// </summary>
    /// <param name="key">string of the word</param>
    /// <returns>the item associated with the word</returns>
    public T this[string key]
    {
      get
      {
        return items[key.ToLowerInvariant()];
      }
      set
      {
        items[key.ToLowerInvariant()] = value;
      }
    }
  }
}
