using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.CalneDex.SearchEngine;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using DrareNor.Search.BelveDor;
using SEInterfaces.MsgBox;
using SEInterfaces.SearchEngine;
using ZalreTix1_1.Explorer.Nodes;
using ZalreTix1_1.UI.Panes.Search;

namespace ZalreTix1_1.UI.Views
{
    /// <summary>
    /// The document search: the text is looked for in the documents' names (and contents when
    /// asked), within the group or the document the view was opened on (its object), or
    /// everywhere; the hits show in the result viewer. Opened from the search box, its object is
    /// the text ("text") and "contentSearch"/"extraCriterias".
    /// </summary>
    public class SESearchView : UIItemView
    {
        private readonly TextBox searchBox = new TextBox();
        private readonly CheckBox contentCB = new CheckBox();
        private readonly Button searchBtn = new Button();
        private readonly SearchResultViewer resultViewer = new SearchResultViewer();
        /// <summary>
        /// The pager is kept for the result viewer and disposed before a new search and on unload.
        /// </summary>
        private ISESearchPager pager;

        public SESearchView()
        {
            Panel top = new Panel { Dock = DockStyle.Top, Height = 34 };
            this.searchBox.SetBounds(8, 6, 300, 20);
            this.contentCB.SetBounds(316, 6, 160, 22);
            this.contentCB.Text = LocalizedString.Get("Search.InContent");
            this.searchBtn.SetBounds(480, 5, 90, 23);
            this.searchBtn.Text = LocalizedString.Get("Button.Search");
            this.searchBtn.Click += delegate { this.Search(); };
            top.Controls.AddRange(new Control[] { this.searchBox, this.contentCB, this.searchBtn });
            this.resultViewer.Dock = DockStyle.Fill;
            this.resultViewer.LoadDynamicMenus += delegate(object sender, ItemSelectedEventArgs e) { this.OnLoadDynamicMenus(e); };
            this.Controls.Add(this.resultViewer);
            // The filled viewer is added before the top panel so that docking gives the viewer
            // only the space left under the panel.
            this.Controls.Add(top);
        }

        public override void UpdateView(bool force)
        {
            this.resultViewer.TitleImage = this.Properties.TitleImage;
            this.resultViewer.Title = this.Properties.Title;
            // ObjectState is a dictionary only when the view is opened from the search box. For a
            // group or a document the fields stay as they are.
            Dictionary<string, string> param = this.Properties.ObjectState as Dictionary<string, string>;
            if (param != null)
            {
                string text;
                // A missing "text" clears the box.
                this.searchBox.Text = param.TryGetValue("text", out text) ? text : string.Empty;
                // The key's presence alone, not its value, turns on content search.
                this.contentCB.Checked = param.ContainsKey("contentSearch");
                // The quick search runs at once; the advanced one waits for the criteria.
                if (!param.ContainsKey("extraCriterias") && this.searchBox.Text.Length > 0)
                    this.Search();
            }
        }

        public override void UnLoadView()
        {
            if (this.pager != null)
                this.pager.Dispose();
            this.pager = null;
        }

        public void Search()
        {
            try
            {
                // Blank text does nothing and the previous results stay.
                if (this.searchBox.Text.Trim().Length == 0)
                    return;
                ISESearchClient client = SearchClientFactory.Intance;
                List<ISESearchQuery> queries = new List<ISESearchQuery>();
                queries.Add(this.CreateQuery(client, SearchFieldEnum.DocumentName));
                if (this.contentCB.Checked)
                    queries.Add(this.CreateQuery(client, SearchFieldEnum.Content));
                // The queries are built first, so a failure there leaves the old results. The old
                // pager is disposed only just before the new one.
                this.UnLoadView();
                // "OR" between the name query and the content query: a hit in either counts.
                // Inside each query, its criteria are joined by AND.
                this.pager = client.ExecuteQuery(queries.ToArray(), "OR");
                this.resultViewer.Init(new SearchResultFolder(this.pager), this.pager);
                // A new search always shows the first page.
                this.resultViewer.CurrentPage = 0;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Get().ShowError(this.Handle, ex);
            }
        }

        /// <summary>
        /// The text in the field, within the view's group or document.
        /// </summary>
        private ISESearchQuery CreateQuery(ISESearchClient client, SearchFieldEnum field)
        {
            ISESearchQuery query = client.CreateQuery();
            query.Clause = "AND";
            // Names are matched with wildcards and contents by "contains".
            query.AddCriteria(field, this.searchBox.Text.Trim(), field == SearchFieldEnum.DocumentName ? SearchType.WildCard : SearchType.Contains);
            // The search box's dictionary is neither a group nor a document, so that search has no
            // scope.
            IGroup group = this.Properties.ObjectState as IGroup;
            if (group != null)
                query.AddCriteria(SearchFieldEnum.GroupId, group.Id.ToString(), SearchType.Exact);
            IDocument document = this.Properties.ObjectState as IDocument;
            if (document != null)
                query.AddCriteria(SearchFieldEnum.DocumentId, document.Id.ToString(), SearchType.Exact);
            return query;
        }
    }
}
