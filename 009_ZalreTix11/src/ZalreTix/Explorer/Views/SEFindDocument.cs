using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using DrareNor.Search.BelveDor;
using ZalreTix.Client.PM;
using ZalreTix.Client.UIAdapters.WinForms;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;

namespace ZalreTix.Explorer.Views
{
    /// <summary>
    /// The document search (FindDocumentCmd, FindDocumentResultCmd): the text is looked for in the
    /// documents' names (their start, as 041's WildCard takes it) and, when asked, in their contents,
    /// through the server's search service; the documents found are listed. Its data is a search text,
    /// a text with whether contents are searched too (FindDocumentResultCmd's pair: the search runs at
    /// once), or none. An empty text is refused.
    /// </summary>
    public class SEFindDocument : SEItemView
    {
        private readonly TextBox searchBox = new TextBox { Name = "searchBox" };
        private readonly CheckBox contentCB = new CheckBox { Name = "contentCB" };
        private readonly Button searchBtn = new Button { Name = "searchBtn" };
        private readonly ListView hits = new ListView { Name = "hits", View = View.List, Dock = DockStyle.Fill };

        public SEFindDocument()
        {
            Panel top = new Panel { Dock = DockStyle.Top, Height = 34 };
            searchBox.SetBounds(8, 6, 300, 20);
            searchBox.KeyPress += (s, e) => { if (e.KeyChar == '\r') Search(); };
            contentCB.SetBounds(316, 6, 160, 22);
            contentCB.Text = LocalizedString.Get("Search.InContent");
            searchBtn.SetBounds(480, 5, 90, 23);
            searchBtn.Text = LocalizedString.Get("Button.Search");
            searchBtn.Click += delegate { Search(); };
            top.Controls.AddRange(new Control[] { searchBox, contentCB, searchBtn });
            Controls.Add(hits);
            Controls.Add(top);
        }

        public override void UpdateView(bool force)
        {
            var criteria = Properties.ObjectState as ZalreTixPair<string, bool>;
            searchBox.Text = criteria != null ? criteria.First ?? string.Empty : Properties.ObjectState as string ?? string.Empty;
            contentCB.Checked = criteria != null && criteria.Second;
            hits.Items.Clear();
            if (criteria != null && searchBox.Text.Trim().Length > 0)
                Search();
        }

        /// <summary>
        /// Runs the search of the text in the field and lists the documents found; an empty text is
        /// refused (Search.FieldEmpty, as the desktop's search box refuses it).
        /// </summary>
        public void Search()
        {
            string text = searchBox.Text.Trim();
            if (text.Length == 0)
            {
                Prompt.ShowError("Search.FieldEmpty", this);
                return;
            }
            IXSearchClient client = PMZalreTix.Root.SearchService;
            var queries = new List<ISESearchQuery> { CreateQuery(client, SearchFieldEnum.DocumentName, text, SearchType.WildCard) };
            if (contentCB.Checked)
                queries.Add(CreateQuery(client, SearchFieldEnum.Content, text, SearchType.Contains));
            XSearchPager pager = client.ExecuteQuery(queries.ToArray(), "OR", 20, 200);
            hits.Items.Clear();
            // each page's tree: the documents found, under them the releases found
            for (int k = 0; k < pager.PageCount; k++)
                foreach (XSearchResult document in pager[k].Nodes)
                    if (document.Item != null)
                        hits.Items.Add(document.Item.Name);
            if (hits.Items.Count == 0)
                hits.Items.Add(LocalizedString.Get("no_result"));
        }

        private static ISESearchQuery CreateQuery(IXSearchClient client, SearchFieldEnum field, string text, SearchType type)
        {
            ISESearchQuery query = client.CreateQuery();
            query.Clause = "AND";
            query.AddCriteria(field, text, type);
            return query;
        }
    }
}
