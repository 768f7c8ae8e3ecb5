using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DrareNor.Search.Index;

using CoreField = DrareNor.Search.Index.IField;
using DrareNor.Search.Core;
using DrareNor.Search.Config;

namespace DrareNor.Search.Lucene.Index
{
    //Implementation was based on Lucene.net
    [Serializable]
    class LuceneIndexable : Indexable
    {
        private List<CoreField> m_fields;

        public LuceneIndexable() : base()
        {
            m_fields = new List<CoreField>();
        }

        protected LuceneIndexable(SerializationInfo info, StreamingContext context) : base(info,context)
        {}

        public override List<CoreField> Fields
        {
            get
            {
                // The deserialization constructor never sets m_fields, and the base constructor
                // reads Fields before that body runs, so the list is created here.
                if (m_fields == null)
                    m_fields = new List<CoreField>();
                return m_fields;
            }
        }

        //Keyword field, for example a file path
        public override void AddKeyword(string name, string value)
        {
            var field = FieldHelper.Keyword(name, value);
            if (field != null)
                m_fields.Add(new LuceneField(field));
        }

        //Keyword field is stored in form of yyyyMMdd in indexer, so that we can search by date
        public override void AddKeyword(string name, DateTime date)
        {
            // The time of day is dropped, so every moment of one day yields the same term.
            m_fields.Add(new LuceneField(FieldHelper.Keyword(name,
                date.ToString("yyyyMMdd"))));
        }

        //Keyward field is stored using pad in indexer, -755 with pad 10 will be stored as -9999999244
        //(each digit of a negative as 9 minus it), so that we can search number in numberic range.
        public override void AddKeyword(string name, int value, int pad)
        {
            // The pad is a minimum width and never truncates: 42 with pad 5 gives 00042, while
            // 123456 with pad 3 stays 123456.
            m_fields.Add(new LuceneField(FieldHelper.Keyword(name,
                PadNumber(value, pad))));
        }

        //Text field
        public override void AddText(string name, string text)
        {
            m_fields.Add(new LuceneField(FieldHelper.Text(name, text, true)));
        }
    }
}
