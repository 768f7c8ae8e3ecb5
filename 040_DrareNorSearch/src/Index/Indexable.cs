using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;

using DrareNor.Search.Core;
using DrareNor.Search.TextMining;

namespace DrareNor.Search.Index
{
   //An item to be indexed, with its fields, language, type and source file
    [Serializable]
    public abstract class Indexable: IIndexable, ISerializable
    {
        //Associate a file's path with an indexable
        private string filePath;

        //The language of content
        private Language language;

        //Optional
        private ITextExtractor textExtractor;

        //Indexable type
        private IndexableType m_type;

        //A collection of fields
        public abstract List<IField> Fields { get; }

        //Create a keyword field
        public abstract void AddKeyword(string name, string value);

        public abstract void AddKeyword(string name, DateTime date);

        public abstract void AddKeyword(string name, int value, int pad);

        //A number as a keyword holds it: padded with zeros to at least pad digits, each digit of a
        //negative as 9 minus it, so that text order is numeric order (-755 with pad 10: -9999999244)
        public static string PadNumber(int value, int pad)
        {
            string text = value.ToString("D" + pad);
            if (value < 0)
                text = "-" + new string(Array.ConvertAll(text.Substring(1).ToCharArray(), c => (char)('9' - c + '0')));
            return text;
        }

        //Create a text field
        public abstract void AddText(string name, string text);

        private TextReader textReader = null;

        /// <summary>
        /// A new item defaults to the neutral language and, through the other constructor, to the
        /// File type.
        /// </summary>
        public Indexable() : this(Language.Neutral)
        { }

        public Indexable(Language language)
        {
            this.language = language;
            m_type = IndexableType.File;
        }

        //Gets the field value in this indexable by name
        public string GetFieldValue(string fieldName)
        {
            // Returns an empty string, not null, when the name is null or empty or when no field
            // has that name.
            string value = string.Empty;
            if (!string.IsNullOrEmpty(fieldName))
            {
                IField field = GetField(fieldName);
                if (field != null)
                    value = field.StringValue;
            }
            return value;
        }

        //deserialize an indexable from serialization info
        protected Indexable(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // The language is read back as an int and cast to the enum.
            this.Language = (Language)info.GetInt32("language");
            this.Type = (IndexableType)info.GetValue("indexable_type", typeof(IndexableType));

            this.FilePath = info.GetString("filepath");
            // Fields is abstract and is read here before the derived constructor body runs, so a
            // derived Fields must create its list on demand. A null list adds no fields.
            List<IField> fields = info.GetValue("fields", typeof(List<IField>)) as List<IField>;
            if (fields != null)
                this.Fields.AddRange(fields);
        }

        //Indexable Type
        public IndexableType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }
        //Associates the language of this indexable
        public Language Language
        {
            get { return language; }
            set { language = value; }
        }

        public ITextExtractor TextExtractor
        {
            get { return textExtractor; }
            set { textExtractor = value; }
        }

        //Lists all fields and the file path
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (IField field in Fields)
                builder.AppendFormat("field_name={0}, field_content={1}\n", field.Name, field.StringValue);
            builder.AppendFormat("file={0}\n", FilePath);
            return builder.ToString();
        }

        //Holds the file's path here
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        //A text reader is lazily created by the text extractor, this reader is for extracting
        //raw texts from the file
        public TextReader TextReader
        {
            get
            {
                // Without an extractor this stays null. The reader is created only once, so later
                // changes to FilePath or TextExtractor do not replace it, and all callers share
                // its read position.
                if (TextExtractor != null)
                {
                    //create only once
                    if (textReader == null)
                        textReader = TextExtractor.Extract(FilePath);
                }
                return textReader;
            }
        }

        //Get a field from the document by name
        public IField GetField(string name)
        {
            // Names compare case-sensitively, and when names repeat the first matching field wins.
            foreach (IField field in Fields)
                if (field.Name == name)
                    return field;
            return null;
        }

        //Serialize an indexable
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // A null path is saved as an empty string, so a restored item has an empty FilePath
            // rather than a null one.
            if (string.IsNullOrEmpty(this.FilePath))
                info.AddValue("filepath", "");
            else
                info.AddValue("filepath", this.FilePath);
            info.AddValue("language", this.Language);
            info.AddValue("fields", this.Fields);
            info.AddValue("indexable_type", this.Type);
        }
    }
}
