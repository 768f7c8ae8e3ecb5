/*
 * Event arguments that carry, read-only, the IIndexable item an indexing event refers to.
 */
using System;

namespace DrareNor.Search.Index
{
  public class IndexedArgs : System.EventArgs
  {
    private readonly IIndexable indexable;

    public IndexedArgs(IIndexable indexable)
    {
      this.indexable = indexable;
    }

    public IIndexable Indexable
    {
      get { return indexable; }
    }
  }  
}
