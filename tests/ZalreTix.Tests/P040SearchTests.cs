/*
 * Tests full-text indexing and querying through the search library's configured factory. Every
 * test gets a fresh index in its own temporary folder holding three documents: an OpenDocument
 * spreadsheet built as a zip whose content.xml text the configured extractor reads, and two
 * entries that have comment text only. SESearchQuery builds queries over the factory's raw query,
 * indexer.Find runs them under UniversalLatin, and Names turns the results into a sorted,
 * comma-joined list of names, so results can be compared as strings. Dispose deletes the whole
 * temporary folder, index included.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DrareNor.Search;
using DrareNor.Search.BelveDor;
using DrareNor.Search.Core;
using DrareNor.Search.Index;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace ZalreTix.Tests
{
    public class P040SearchTests : IDisposable
    {
        /// <summary>
        /// Supplies the factory, the text extractor and the extension check that Add uses.
        /// </summary>
        readonly SearchConfigReader config = new SearchConfigReader();
        readonly IIndexer indexer;
        /// <summary>
        /// xunit builds a new instance for each test, so every test gets its own folder and index.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "p040" + Guid.NewGuid().ToString("N"));

        // A fresh index in a temp folder with three documents, indexed as 036 does: an .ods whose text the
        // configured extractor reads, and two documents with a comment text only.
        public P040SearchTests()
        {
            indexer = config.Factory.CreateIndexer();
            // The index directory is set before anything is indexed into it.
            indexer.IndexDirectory = Path.Combine(dir, "index");
            string ods = Path.Combine(dir, "budget.ods");
            // Only the content.xml entry is written, and the using block closes the zip before the
            // file is indexed.
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(ods)))
            {
                zip.PutNextEntry(new ZipEntry("content.xml"));
                byte[] xml = Encoding.UTF8.GetBytes("<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\"><office:body><office:spreadsheet><table:table><table:table-row><table:table-cell><text:p>Quarterly budget</text:p></table:table-cell><table:table-cell><text:p>forecast 2024</text:p></table:table-cell></table:table-row></table:table></office:spreadsheet></office:body></office:document-content>");
                zip.Write(xml, 0, xml.Length);
            }
            // The creation days and versions 1, 2 and 3 are what the date and number tests below
            // count on; this entry has no comment, so only its extracted content can match.
            Add("1_a", ods, new DateTime(2024, 3, 15), 1, null);
            // These two files are never written to disk, so their searchable text comes from the
            // comment.
            Add("1_b", Path.Combine(dir, "notes.txt"), new DateTime(2024, 6, 1), 2, "Meeting notes about the harbour project");
            Add("1_c", Path.Combine(dir, "letter.doc"), new DateTime(2025, 1, 10), 3, "Dear colleague, l'élève's invoice is attached");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        void Add(string id, string file, DateTime date, int version, string comment)
        {
            // Stores id, file name, creation date and a version padded to width 4 as keywords, and
            // the comment as analysed text; the file is attached for extraction only when the
            // extractor supports its extension. The entry is indexed under the "id" field, which
            // Delete also uses, and must report success.
            IIndexable item = config.Factory.CreateIndexable();
            item.AddKeyword(FieldNameHelper.GetFieldName(SearchFieldEnum.Id), id);
            item.AddKeyword(FieldNameHelper.GetFieldName(SearchFieldEnum.DocumentName), Path.GetFileName(file));
            item.AddKeyword(FieldNameHelper.GetFieldName(SearchFieldEnum.CreationDate), date);
            item.AddKeyword(FieldNameHelper.GetFieldName(SearchFieldEnum.Version), version, 4);
            if (comment != null)
                item.AddText(FieldNameHelper.GetFieldName(SearchFieldEnum.Comment), comment);
            if (config.TextExtractor.SupportExtension(Path.GetExtension(file)))
            {
                item.TextExtractor = config.TextExtractor;
                item.FilePath = file;
            }
            Assert.Equal(IndexOperationResult.Successful, indexer.Index("id", id, item));
        }

        SESearchQuery Query(Action<SESearchQuery> build)
        {
            // build adds criteria or sets the clause on the wrapper; an exception from it escapes
            // Query itself, which the refusal checks below rely on.
            SESearchQuery query = new SESearchQuery(config.Factory.CreateQuery());
            build(query);
            return query;
        }

        // The names found, in the order the index gives them.
        string Find(Action<SESearchQuery> build)
        {
            return Names(indexer.Find((ISearchQuery)Query(build).RawQuery, Language.UniversalLatin));
        }

        static string Names(IResultReader reader)
        {
            // The names are sorted, so the index's own order doesn't matter; no results give the
            // empty string.
            return string.Join(",", reader.Select(r => r["name"]).OrderBy(n => n));
        }

        [Fact]
        public void Index_FindsEachDocumentByKeywordDateRangeAndFuzzyTerm()
        {
            // The spreadsheet can only be found through text taken from its content.xml.
            Assert.Equal("budget.ods", Find(q => q.AddCriteria(SearchFieldEnum.Content, "forecast", SearchType.Contains)));
            Assert.Equal("notes.txt", Find(q => q.AddCriteria(SearchFieldEnum.Comment, "harbour", SearchType.Contains)));
            Assert.Equal("letter.doc", Find(q => q.AddCriteria(SearchFieldEnum.Comment, "invoice", SearchType.Contains)));
            // true includes both bounds, so the two documents inside the year range match.
            Assert.Equal("budget.ods,notes.txt", Find(q => q.AddCriteria(SearchFieldEnum.CreationDate, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), true)));
            // SoundLike matches the misspelt word to "budget".
            Assert.Equal("budget.ods", Find(q => q.AddCriteria(SearchFieldEnum.Content, "budgit", SearchType.SoundLike)));
        }

        [Fact]
        public void Delete_RemovesTheDocumentFromResultsAndCount()
        {
            Assert.Equal(3, indexer.DocumentsCount);
            // Delete returns how many entries it removed: 1 for the present id, and 0 once it is
            // gone.
            Assert.Equal(1, indexer.Delete("id", "1_a"));
            indexer.OptimizeIndex();
            Assert.Equal("", Find(q => q.AddCriteria(SearchFieldEnum.Content, "forecast", SearchType.Contains)));
            Assert.Equal(2, indexer.DocumentsCount);
            Assert.Equal(0, indexer.Delete("id", "1_a"));
        }

        [Fact]
        public void DocumentsCount_OfANewIndexDirectory_IsZero()
        {
            // A directory that has never been indexed into reports zero.
            IIndexer fresh = config.Factory.CreateIndexer();
            fresh.IndexDirectory = Path.Combine(dir, "new");
            Assert.Equal(0, fresh.DocumentsCount);
        }

        [Fact]
        public void Index_ReadsTheTextOfAnUpperCaseExtension()
        {
            string upper = Path.Combine(dir, "SUMMARY.ODS");
            File.Copy(Path.Combine(dir, "budget.ods"), upper);
            Add("1_d", upper, new DateTime(2024, 3, 16), 1, null);
            // The copy's file name is upper case, yet it comes back as summary.ods, so stored
            // names are lower-cased.
            Assert.Equal("budget.ods,summary.ods", Find(q => q.AddCriteria(SearchFieldEnum.Content, "forecast", SearchType.Contains)));
        }

        [Fact]
        public void Find_MissingTerm_FindsNothing()
        {
            Assert.Equal("", Find(q => q.AddCriteria(SearchFieldEnum.Content, "zeppelin", SearchType.Contains)));
        }

        [Fact]
        public void DateCriteria_SignOfComparaisonGivesBeforeEqualsAfter_LimitDayIncluded()
        {
            // A time late on notes.txt's creation day; matching is by day, so notes.txt counts as
            // equal.
            DateTime june = new DateTime(2024, 6, 1, 17, 30, 0);
            // A negative sign means on or before the day, zero means the same day and a positive
            // sign means on or after, so -5 works like -1.
            Assert.Equal("budget.ods,notes.txt", Find(q => q.AddCriteria(SearchFieldEnum.CreationDate, june, -5)));
            Assert.Equal("notes.txt", Find(q => q.AddCriteria(SearchFieldEnum.CreationDate, june, 0)));
            Assert.Equal("letter.doc,notes.txt", Find(q => q.AddCriteria(SearchFieldEnum.CreationDate, june, 1)));
            // With false the bounds are excluded; the two documents lie exactly on the bounds and
            // nothing lies between them.
            Assert.Equal("", Find(q => q.AddCriteria(SearchFieldEnum.CreationDate, new DateTime(2024, 3, 15), new DateTime(2024, 6, 1), false)));
        }

        [Fact]
        public void NumberCriteria_ArePaddedToTheIndexedWidth()
        {
            // The value and width must match the indexed padding, here width 4, to find version 2.
            Assert.Equal("notes.txt", Find(q => q.AddCriteria(SearchFieldEnum.Version, 2, 4)));
            // The inclusive range 2 to 3 gives versions 2 and 3; the exclusive one gives nothing,
            // as no integer lies strictly between.
            Assert.Equal("letter.doc,notes.txt", Find(q => q.AddCriteria(SearchFieldEnum.Version, 2, 3, 4, true)));
            Assert.Equal("", Find(q => q.AddCriteria(SearchFieldEnum.Version, 2, 3, 4, false)));
        }

        [Fact]
        public void NumberRange_OverNegatives_FindsWhatLiesBetweenTheBounds()
        {
            Add("1_d", Path.Combine(dir, "minus1.txt"), new DateTime(2024, 3, 16), -1, "one");
            Add("1_e", Path.Combine(dir, "minus3.txt"), new DateTime(2024, 3, 16), -3, "three");
            Add("1_f", Path.Combine(dir, "minus12.txt"), new DateTime(2024, 3, 16), -12, "twelve");
            // -3 matches only itself, not -12 or -1.
            Assert.Equal("minus3.txt", Find(q => q.AddCriteria(SearchFieldEnum.Version, -3, 4)));
            // From -5 to -1 inclusive: -1 and -3, but not -12.
            Assert.Equal("minus1.txt,minus3.txt", Find(q => q.AddCriteria(SearchFieldEnum.Version, -5, -1, 4, true)));
            // From -2 to 1 inclusive: -1 and the spreadsheet's version 1.
            Assert.Equal("budget.ods,minus1.txt", Find(q => q.AddCriteria(SearchFieldEnum.Version, -2, 1, 4, true)));
            // Exclusive bounds -12 and -1 leave only -3.
            Assert.Equal("minus3.txt", Find(q => q.AddCriteria(SearchFieldEnum.Version, -12, -1, 4, false)));
            // false sorts ascending, and the expected order -12, -3, -1 is numeric, unlike a plain
            // text sort of the signed numbers, which would give -1, -12, -3.
            IResultReader sorted = indexer.Find(new[] { (ISearchQuery)Query(q => q.AddCriteria(SearchFieldEnum.Version, -12, -1, 4, true)).RawQuery },
                Language.UniversalLatin, QueryClause.Or, new[] { new SortingField("version", false) });
            Assert.Equal("minus12.txt;minus3.txt;minus1.txt", string.Join(";", sorted.Select(r => r["name"])));
        }

        [Fact]
        public void TextCriteria_WildcardExactAnalyzedAndEscaped()
        {
            // A partial upper-case name still matches budget.ods.
            Assert.Equal("budget.ods", Find(q => q.AddCriteria(SearchFieldEnum.DocumentName, "BUDG", SearchType.WildCard)));
            // Exact matching of the name also ignores case.
            Assert.Equal("notes.txt", Find(q => q.AddCriteria(SearchFieldEnum.DocumentName, "Notes.TXT", SearchType.Exact)));
            // elision stripped and accents folded, as the old Latin analyzer did
            Assert.Equal("letter.doc", Find(q => q.AddCriteria(SearchFieldEnum.Comment, "ELEVE", SearchType.Contains)));
            // Punctuation and parentheses in the search text don't stop the words being found.
            Assert.Equal("letter.doc", Find(q => q.AddCriteria(SearchFieldEnum.Comment, "invoice! (attached)", SearchType.Contains)));
            // The slash splits the text into two words, both in the spreadsheet's content.
            Assert.Equal("budget.ods", Find(q => q.AddCriteria(SearchFieldEnum.Content, "budget/forecast", SearchType.Contains)));
            // each word of a fuzzy search is fuzzy on its own
            Assert.Equal("notes.txt", Find(q => q.AddCriteria(SearchFieldEnum.Comment, "harbur  projekt", SearchType.SoundLike)));
            // Text made only of spaces is refused as the criterion is added, with the message
            // Search.InvalidQuery.
            Exception e = Assert.ThrowsAny<Exception>(() => Query(q => q.AddCriteria(SearchFieldEnum.Content, "  ", SearchType.Contains)));
            Assert.Equal("Search.InvalidQuery", e.Message);
            // A plain string is refused as a DateInterval value with ArgumentException.
            Assert.Throws<ArgumentException>(() => Query(q => q.AddCriteria(SearchFieldEnum.CreationDate, "2024", SearchType.DateInterval)));
        }

        [Fact]
        public void Clauses_CombineCriteriaAndQueries_SortedOnRequest()
        {
            SESearchQuery harbour = Query(q => q.AddCriteria(SearchFieldEnum.Comment, "harbour", SearchType.Contains));
            SESearchQuery invoice = Query(q => q.AddCriteria(SearchFieldEnum.Comment, "invoice", SearchType.Contains));
            // Criteria are combined with AND by default, and no document has both words.
            Assert.Equal("", Find(q => { q.AddCriteria(SearchFieldEnum.Comment, "harbour", SearchType.Contains); q.AddCriteria(SearchFieldEnum.Comment, "invoice", SearchType.Contains); }));
            Assert.Equal("letter.doc,notes.txt", Find(q => { q.Clause = "or"; q.AddCriteria(SearchFieldEnum.Comment, "harbour", SearchType.Contains); q.AddCriteria(SearchFieldEnum.Comment, "invoice", SearchType.Contains); }));
            // The clause is stored in upper case, and an unknown value falls back to AND.
            Assert.Equal("NOT", Query(q => q.Clause = "not").Clause);
            Assert.Equal("AND", Query(q => q.Clause = "xor").Clause);

            // Several raw queries joined by Or and sorted with true give version 3 (letter.doc)
            // before version 2 (notes.txt).
            IResultReader both = indexer.Find(new[] { (ISearchQuery)harbour.RawQuery, (ISearchQuery)invoice.RawQuery }, Language.UniversalLatin, QueryClause.Or,
                new[] { new SortingField("version", true) });
            Assert.Equal("letter.doc;notes.txt", string.Join(";", both.Select(r => r["name"])));
            // Joined by And, the two queries have no document in common.
            Assert.Equal(0, indexer.Find(new[] { (ISearchQuery)harbour.RawQuery, (ISearchQuery)invoice.RawQuery }, Language.UniversalLatin, QueryClause.And, null).Count);
        }
    }
}
