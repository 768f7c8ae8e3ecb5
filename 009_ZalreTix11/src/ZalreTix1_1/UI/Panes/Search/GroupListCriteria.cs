/*
 * Lets a search be limited to one group of the local peer. The groups come from the group service
 * and are listed by name in a drop-down after an "all" entry, and the chosen group's id becomes
 * the query value. LoadFields must run before any group appears, because it fills both the backing
 * list and the combo, and the combo index minus one points into that list. Choosing the "all"
 * entry, or having no entry at all, counts as empty, and AddCriteria then adds a wildcard
 * criterion instead of a group id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SEInterfaces.SearchEngine;
using DrareNor.Search.BelveDor;

namespace ZalreTix1_1.UI.Panes.Search
{
    /// <summary>
    /// This criteria panel allows search on specified SEObjects
    /// </summary>
    public class GroupListCriteria : BaseCriteriaInput
    {
        /// <summary>
        /// Groups are held in the same order as the combo entries after the first, so combo index n
        /// maps to element n - 1. The same list instance is cleared and refilled rather than
        /// replaced.
        /// </summary>
        private readonly List<Com.EltaNex.Common.VirtualSpaceService.ISEObject> m_seObjects;
        private ComboBox cboSearchType;
        private ComboBox cboFields;
        private ComboBox cboSEObject;
        private IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupListCriteria"/> class.
        /// </summary>
        public GroupListCriteria()
        {
            InitializeComponent();
            m_seObjects = new List<Com.EltaNex.Common.VirtualSpaceService.ISEObject>();
        }

        /// <summary>
        /// Gets the loaded SEObjects.
        /// </summary>
        /// <value>The SEObjects.</value>
        protected List<Com.EltaNex.Common.VirtualSpaceService.ISEObject> SEObjects
        {
            get { return m_seObjects; }
        }

        #region BaseCriteriaInput Members

        /// <summary>
        /// Gets the fields combo.
        /// </summary>
        /// <value>The fields combo.</value>
        protected override ComboBox FieldsCombo
        {
            get { return cboFields; }
        }

        /// <summary>
        /// Gets the search combo.
        /// </summary>
        /// <value>The search combo.</value>
        protected override ComboBox SearchCombo
        {
            get { return cboSearchType; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public override bool IsEmpty
        {
            // Index 0 is the "all" entry and -1 means nothing is selected, so only the selection
            // of an actual group makes this false.
            get { return cboSEObject.Items.Count == 0 || cboSEObject.SelectedIndex < 1; }
        }

        /// <summary>
        /// Gets a value indicating whether [allow empty].
        /// </summary>
        /// <value><c>true</c> if [allow empty]; otherwise, <c>false</c>.</value>
        public override bool AllowEmpty
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the criteria values.
        /// </summary>
        /// <value>The criteria values.</value>
        public override object[] CriteriaValues
        {
            get
            {
                if (cboSEObject.Items.Count == 0)
                    return null;

                // Needs SelectedFieldIndex and the group index both above 0. For example, group
                // index 2 returns the id of m_seObjects[1] as a string.
                if (SelectedFieldIndex > 0 && cboSEObject.SelectedIndex > 0)
                {
                    Com.EltaNex.Common.VirtualSpaceService.ISEObject obj = m_seObjects[cboSEObject.SelectedIndex - 1];
                    return new object[] { obj.Id.ToString() };
                }

                return null;
            }
        }

        /// <summary>
        /// Loads the items.
        /// </summary>
        protected virtual void LoadItems()
        {
            // Passes the list to the group service together with the local peer. LoadFields reads
            // the list right after this call to build the combo, and a subclass can override this
            // to load a different set into the same list.
            Com.EltaNex.Common.GroupService.GroupServiceSingleton.Get().GetGroupsOfPeer(
                m_seObjects, Com.EltaNex.Common.PeerService.PeerServiceSingleton.Get().Local);
        }

        public override void LoadFields()
        {
            base.LoadFields();
            // Groups are reloaded only when a field is selected. Otherwise the earlier list is
            // kept and listed again below.
            if (SelectedField != null)
            {
                m_seObjects.Clear();
                LoadItems();
            }
            // The combo is rebuilt from scratch on each call, with the localized "all" entry first
            // to keep the index offset of one. That entry is then selected by default.
            cboSEObject.Items.Clear();
            cboSEObject.Items.Add(Com.EltaNex.Common.Localization.LocalizedString.Get("Search.All"));
            if(m_seObjects != null && m_seObjects.Count>0)
            {
                foreach(Com.EltaNex.Common.VirtualSpaceService.ISEObject obj in m_seObjects)
                {
                    cboSEObject.Items.Add(obj.Name);
                }
            }
            cboSEObject.SelectedIndex = 0;
        }

        public override void Clear()
        {
            if (cboSEObject.Items.Count > 0)
                cboSEObject.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds the criteria.
        /// </summary>
        /// <param name="query">The query.</param>
        public override void AddCriteria(ISESearchQuery query)
        {
            if (query != null)
            {
                // With no group chosen, a "*" Contains criterion is added on the field so the
                // search is not narrowed. Otherwise IsEmpty being false means SelectedIndex is at
                // least 1, so the index - 1 lookup stays in range.
                if (IsEmpty)
                {
                    query.AddCriteria(SelectedField.Type, "*", SearchType.Contains);
                    return;
                }
                Com.EltaNex.Common.VirtualSpaceService.ISEObject obj = m_seObjects[cboSEObject.SelectedIndex - 1];
                query.AddCriteria(SelectedField.Type, obj.Id.ToString(), SelectedSearchType.Value);
            }
        }

        /// <summary>
        /// Checks the input.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public override bool CheckInput(out string message)
        {
            // Any selection, including "all", is accepted, so no message is ever produced.
            message = string.Empty;
            return true;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.cboSearchType = new System.Windows.Forms.ComboBox();
            this.cboFields = new System.Windows.Forms.ComboBox();
            this.cboSEObject = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // cboSearchType
            // 
            this.cboSearchType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSearchType.FormattingEnabled = true;
            this.cboSearchType.Location = new System.Drawing.Point(131, 3);
            this.cboSearchType.Name = "cboSearchType";
            this.cboSearchType.Size = new System.Drawing.Size(121, 21);
            this.cboSearchType.TabIndex = 3;
            // 
            // cboFields
            // 
            this.cboFields.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFields.FormattingEnabled = true;
            this.cboFields.Location = new System.Drawing.Point(4, 3);
            this.cboFields.Name = "cboFields";
            this.cboFields.Size = new System.Drawing.Size(121, 21);
            this.cboFields.TabIndex = 2;
            // 
            // cboSEObject
            // 
            this.cboSEObject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSEObject.FormattingEnabled = true;
            this.cboSEObject.Location = new System.Drawing.Point(258, 3);
            this.cboSEObject.Name = "cboSEObject";
            this.cboSEObject.Size = new System.Drawing.Size(161, 21);
            this.cboSEObject.TabIndex = 4;
            // 
            // GroupListCriteria
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cboSEObject);
            this.Controls.Add(this.cboSearchType);
            this.Controls.Add(this.cboFields);
            this.Name = "GroupListCriteria";
            this.Size = new System.Drawing.Size(423, 27);
            this.ResumeLayout(false);
        }
    }
}
