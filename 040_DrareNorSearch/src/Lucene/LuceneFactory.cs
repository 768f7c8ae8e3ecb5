/*
 * Concrete CoreFactory for the Lucene backend; each call returns a new LuceneSearchQuery,
 * LuceneIndexable or LuceneIndexer.
 */
using DrareNor.Search.Index;
using DrareNor.Search.Lucene.Index;

namespace DrareNor.Search.Lucene
{
  public class LuceneFactory : Core.CoreFactory
  {
    public override IIndexable CreateIndexable()
    {
      return new LuceneIndexable ();
    }

    public override IIndexer CreateIndexer()
    {
      return new LuceneIndexer();
    }

    public  override ISearchQuery CreateQuery()
    {
      return new LuceneSearchQuery ();
    }
  }
}
