using System;
using DrareNor.Search.Core;
using DrareNor.Search.TextMining;
using DrareNor.Search.Utils;

namespace DrareNor.Search
{
	/// <summary>
	/// Permit to test the Search Engine classes by file configuration
	/// </summary>
	public class AssemblerTest
	{
		private CoreFactory factory;

		/// <summary>
		/// Gets an instance of search engine core factory loaded via reflection 
		/// using informations written in an XML configuration file
		/// </summary>
		/// <value>The core factory.</value>
		public CoreFactory Factory
		{
			get
			{
				// The factory is built once and cached; if configuration yields no type, later
				// calls try again.
				if (factory == null)
				{
					System.Collections.Generic.IEnumerable<NodeClassInfo> classes = XmlHelper.GetItems("ClassMap/SearchEngine/CoreFactory");

					if (classes != null)
					{
						System.Collections.Generic.IEnumerator<NodeClassInfo> enumerator = classes.GetEnumerator();

						if (enumerator != null)
						{
							// Only the first configured CoreFactory entry is used; any further
							// entries are ignored.
							if (enumerator.MoveNext())
							{
								Type type = NodeClassInfo.ExtractType(enumerator.Current);
								// A type that is not a CoreFactory gives null through the "as"
								// cast, not an exception.
								if (type != null)
									this.factory = Activator.CreateInstance(type) as CoreFactory;
							}
						}
					}
				}

				return this.factory;
			}
		}

		/// <summary>
		/// Gets an instance of the text extractor loaded via reflection using informations 
		/// written in an XML configuration file
		/// </summary>
		/// <value>The text extractor.</value>
		public ITextExtractor TextExtractor
		{
			// A new extractor is built on every access, with one sub-extractor per configured
			// Extractor entry, in file order.
			get
			{
				DrareNor.Search.TextMining.TextExtractor extractor = new TextExtractor();
				var extractors = XmlHelper.GetItems("ClassMap/Extractors/Extractor");
				foreach (var item in extractors)
				{
					Type type = NodeClassInfo.ExtractType(item);
					// The type is passed on as returned, even when it comes back null.
					extractor.AddExtractor(type);
				}
				return extractor;
			}
		}
	}
}
