/*
 * Abstract factory whose subclasses create the query, indexable and indexer objects of one search
 * backend; the static LoadFactory methods build a concrete factory by reflection.
 */
using System;
using DrareNor.Search.Index;
using DrareNor.Search.Utils;

namespace DrareNor.Search.Core
{
  public abstract class CoreFactory
  {
    public abstract ISearchQuery CreateQuery();
    public abstract IIndexable CreateIndexable();
    public abstract IIndexer CreateIndexer();

    public static CoreFactory LoadFactory(string assemblyName, string className)
    {
      CoreFactory factory = null;
      System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(assemblyName );

      Type type = assembly.GetType(className);
      if (type != null)
        factory = LoadFactory(type);

      return factory;
    }

    public static CoreFactory LoadFactory(Type type)
    {
      // The result is null when the type does not derive from CoreFactory; Activator throws if the
      // type has no public parameterless constructor.
      CoreFactory factory = Activator.CreateInstance(type) as CoreFactory;
      return factory;
    }
  }
}
