/*
 * Base user control for entering one search criterion, built around a fields combo and a
 * search-type combo that subclasses supply by overriding two properties that return null here.
 * LoadFields fills the field list once from the SearchFieldEnum values and lets AddingNewField
 * listeners cancel any field. Selecting a field refills the search combo with that field's search
 * types. Changing the search type raises SearchTypeChanged. Criteria values, input checks and
 * query building are left to subclasses, and members that read a missing combo return -1 or null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

using Com.EltaNex.Common.Localization;
using SEInterfaces.SearchEngine;
using DrareNor.Search.BelveDor;
using ZalreTix.Client.Windows.Search;
using SEInterfaces.MsgBox;
using SEInterfaces;

namespace ZalreTix1_1.UI.Panes.Search
{
    public class BaseCriteriaInput : UserControl
    {
        /// <summary>
        /// Kept in the same order as the FieldsCombo items, so a combo index is also an index into
        /// this list; only LoadFields adds to it.
        /// </summary>
        private readonly List<SearchField> m_fields = null;
        /// <summary>
        /// Search types of the selected field, parallel to the SearchCombo items; null until a
        /// field has been selected.
        /// </summary>
        private SearchType[] m_search_types = null;
        /// <summary>
        /// Makes LoadFields run once, since a second run would append every field to the list and
        /// combo again.
        /// </summary>
        private bool m_fieldsLoaded = false;
        private System.ComponentModel.IContainer components = null;

        public BaseCriteriaInput()
        {
            InitializeComponent();

            m_fields = new List<SearchField>();
        }

        /// <summary>
        /// The field selection has changed, update the search combo box
        /// </summary>
        private void FieldsCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When called off the control's thread, the handler reposts itself asynchronously
            // through BeginInvoke and returns at once.
            if (InvokeRequired)
            {
                BeginInvoke((MethodInvoker)delegate() { FieldsCombo_SelectedIndexChanged(sender, e); });
            }
            else
            {
                try
                {
                    if (FieldsCombo == sender)
                    {
                        // If the combo has no selection, SelectedIndex is -1 and this indexer
                        // throws; the catch below shows that as an error.
                        SearchField field = this.Fields[FieldsCombo.SelectedIndex];

                        m_search_types = field.TypeOfSearch;

                        if (SearchCombo != null)
                        {
                            // Clear previous combo search
                            SearchCombo.DropDownStyle = ComboBoxStyle.DropDownList;
                            SearchCombo.Items.Clear();
                            // The handler stays detached while the items are replaced, so the
                            // refill itself does not raise SearchTypeChanged.
                            SearchCombo.SelectedIndexChanged -= SearchCombo_SelectedIndexChanged;

                            // Add new searches
                            foreach (SearchType type in m_search_types)
                                SearchCombo.Items.Add(LocalizedString.Get("Search." + type));

                            // The handler is reattached before the first entry is selected, so
                            // listeners hear about the new default type once.
                            SearchCombo.SelectedIndexChanged += SearchCombo_SelectedIndexChanged;

                            // A field whose TypeOfSearch is empty leaves the combo empty with
                            // nothing selected.
                            if (SearchCombo.Items.Count > 0 && SearchCombo.SelectedIndex == -1)
                                SearchCombo.SelectedIndex = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while refilling is shown in a message box owned by this control.
                    MessageBoxHelper.Get().ShowError(this.Handle, ex, false);
                }
            }
        }

        private void SearchCombo_SelectedIndexChanged(object sender,EventArgs e)
        {
            OnSearchTypeChanged(EventArgs.Empty);
        }

        public virtual object[] CriteriaValues
        {
            get
            {
                throw new NotImplementedException("CriteriaValues");
            }
            set
            {
                throw new NotImplementedException("Set CriteriaValues");
            }
        }
        
        public int SelectedSearchIndex
        {
            get
            {
                int index = -1;

                if (SearchCombo != null)
                {
                    // A position is only reported when the type array and the combo items line up.
                    // For example, 3 types, 3 items and selection 1 give 1, but 4 items give -1,
                    // so SelectedSearchType never indexes out of step.
                    if (SearchCombo.SelectedIndex > -1 && m_search_types != null && m_search_types.Length == SearchCombo.Items.Count)
                    {
                        index = SearchCombo.SelectedIndex;
                    }
                }

                return index;
            }
            set
            {
                // The value goes straight to the ComboBox, which rejects indices outside -1 to
                // Count - 1.
                if (SearchCombo != null)
                    SearchCombo.SelectedIndex = value;
            }
        }

        public SearchType? SelectedSearchType
        {
            get
            {
                SearchType? type = null;

                if (SearchCombo != null)
                {
                    int index = SelectedSearchIndex;
                    if (index > -1)
                        type = m_search_types[index];
                }

                return type;
            }
            set
            {
                if (SearchCombo != null)
                {
                    // A null value, or a field with no search types, clears the selection.
                    if (!value.HasValue || m_search_types == null || m_search_types.Length == 0)
                        SearchCombo.SelectedIndex = -1;
                    else
                    {
                        // The first matching type is selected; a type the field does not offer
                        // leaves the selection unchanged.
                        for (int i = 0; i < m_search_types.Length; ++i)
                        {
                            SearchType type = m_search_types[i];
                            if (type == value.Value)
                            {
                                SearchCombo.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the field that is selected by the user
        /// </summary>
        public SearchField SelectedField
        {
            get
            {
                SearchField field = null;

                // Before LoadFields runs, or without a fields combo, this index is -1 and the
                // property returns null.
                int index = SelectedFieldIndex;
                if (index > -1)
                    field = m_fields[index];
                

                return field;
            }
        }

        public void SelectSearchField(SearchFieldEnum fieldType)
        {
            // Before LoadFields the list is empty, so nothing happens; with no matching field the
            // selection also stays as it was.
            for (int i = 0; i < m_fields.Count; i++)
            {
                if (this.m_fields[i].Type == fieldType)
                {
                    // Once LoadFields has attached the handler, this selection also refills the
                    // search combo for the chosen field.
                    this.SelectedFieldIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Set the field that will be seen the first time the user look at this pane
        /// </summary>
        public int SelectedFieldIndex
        {
            get
            {
                if (FieldsCombo != null)
                    return FieldsCombo.SelectedIndex;
                else
                    return -1;
            }
            set
            {
                if (FieldsCombo != null)
                    FieldsCombo.SelectedIndex = value;
            }
        }

        /// <summary>
        /// The combo that contains the fields
        /// </summary>
        protected virtual ComboBox FieldsCombo
        {
            get
            {
                // Subclasses override this to expose their own combo; with null, field selection
                // and loading are skipped.
                return null;
            }
        }

        /// <summary>
        /// The combo that contains the kind of search of few select field
        /// </summary>
        protected virtual ComboBox SearchCombo
        {
            get
            {
                return null;
            }
        }

        public virtual bool IsEmpty
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Get if the field are chekcing input 
        /// </summary>
        public virtual bool AllowEmpty
        {
            get
            {
                return false;
            }
        }

        public virtual bool CheckInput(out string message)
        {
            throw new NotImplementedException("CheckInput");
        }

        public event EventHandler<FieldAddingArgs> AddingNewField = null;
        /// <summary>
        /// Listeners set Cancel on the args to keep a field out of the list and combo.
        /// </summary>
        protected virtual void OnAddingNewField(FieldAddingArgs args)
        {
            if (AddingNewField != null)
                AddingNewField(this, args);
        }

        public virtual void AddCriteria(ISESearchQuery query)
        {
        }

        public event EventHandler SearchTypeChanged = null;

        /// <summary>
        /// Method called when the search type criteria has changed
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnSearchTypeChanged(EventArgs args)
        {
            if (SearchTypeChanged != null)
                SearchTypeChanged(this, args);
        }

        protected List<SearchField> Fields
        {
            get
            {
                return m_fields;
            }
        }

        public virtual void LoadFields()
        {
            if (FieldsCombo != null && !m_fieldsLoaded)
            {
                FieldsCombo.DropDownStyle = ComboBoxStyle.DropDownList;
                // Removing the handler first avoids subscribing it twice. It also keeps it from
                // firing while items are added.
                FieldsCombo.SelectedIndexChanged -= FieldsCombo_SelectedIndexChanged;

                // SearchField.Create may return null for an enum value, and that value is then
                // skipped.
                foreach (SearchFieldEnum type in Enum.GetValues(typeof(SearchFieldEnum)))
                {
                    SearchField field = SearchField.Create(type);

                    // Check if field can be added
                    if (field != null)
                    {
                        FieldAddingArgs args = new FieldAddingArgs(field);
                        OnAddingNewField(args);

                        if (!args.Cancel)
                        {
                            // The field can be added and displayed
                            Fields.Add(field);
                            FieldsCombo.Items.Add(LocalizedString.Get(field.Name));
                        }
                    }
                }

                // The handler is attached before index 0 is set, so the first field's search types
                // are loaded straight away.
                FieldsCombo.SelectedIndexChanged += FieldsCombo_SelectedIndexChanged;

                if (FieldsCombo.Items.Count > 0)
                    FieldsCombo.SelectedIndex = 0;                
                
                m_fieldsLoaded = true;

                // Clear runs after the combos are filled; the base version does nothing and
                // subclasses can reset their inputs here.
                Clear();
            }
        }

        public virtual void Clear()
        {

        }

        protected override void Dispose(bool disposing)
        {
            // The components container only exists after InitializeComponent, so it is disposed
            // only on explicit disposal.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
