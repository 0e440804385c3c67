using System;
using System.Collections.Generic;

namespace RENNOTIX.Tools.Exchange
{
  /// Keeps set-up serializers for reuse: Get hands out a free one (or a new one from GetFresh),
  /// and disposing it gives it back.
  public abstract class BinarySerializerCache
  {
    readonly Stack<CachedBinarySerializer> free = new Stack<CachedBinarySerializer>();

    protected abstract CachedBinarySerializer GetFresh();

    public CachedBinarySerializer Get()
    {
      CachedBinarySerializer serializer = null;
      lock ( free )
      {
        if ( free.Count > 0 )
          serializer = free.Pop();
      }
      if ( serializer == null )
        serializer = GetFresh();
      serializer.owner = this;
      return serializer;
    }

    internal void Return( CachedBinarySerializer serializer )
    {
      lock ( free )
        free.Push( serializer );
    }
  }


  /// A serializer handed out by a BinarySerializerCache; Dispose returns it to the cache.
  public class CachedBinarySerializer : BinarySerializer, IDisposable
  {
    internal BinarySerializerCache owner;

    public void Dispose()
    {
      var cache = owner;
      owner = null;
      if ( cache != null )
        cache.Return( this );
    }
  }
}
