/*
 * Free-text criterion: the user picks a field and a search type and types a value, CheckInput
 * validates and stores it, and AddCriteria turns the stored value into one query criterion.
 * CheckInput must run after the last edit and before AddCriteria, because AddCriteria reads the
 * value stored by CheckInput rather than the text box. Integer fields need a positive whole number
 * and are matched exactly. Other fields pass the text through with the chosen search type.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using SEInterfaces.SearchEngine;
using DrareNor.Search.BelveDor;
using Com.EltaNex.Common.Localization;

namespace ZalreTix1_1.UI.Panes.Search
{
    class SimpleCriteria : BaseCriteriaInput
    {
        private ComboBox cboFields;
        private ComboBox cboSearchType;
        private TextBox txtCriteria;
        /// <summary>
        /// Set only by CheckInput. It holds an int for integer fields and the raw text otherwise.
        /// It is null after a check that found no field selected, an empty box or text that does
        /// not parse as an int.
        /// </summary>
        private object m_criteriaValue = null;
        private IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleCriteria"/> class.
        /// </summary>
        public SimpleCriteria()
        {
            InitializeComponent();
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
        /// Gets the criteria values.
        /// </summary>
        /// <value>The criteria values.</value>
        public override object[] CriteriaValues
        {
            get
            {
                // Always returns one element, which is null until CheckInput has stored a value.
                return new object[] { m_criteriaValue };
            }
            set
            {
                // Only the text box changes here. The stored value stays as it was until
                // CheckInput runs again.
                if (value != null && value.Length>0)
                {
                    txtCriteria.Text = value[0].ToString();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public override bool IsEmpty
        {
            // Text made only of whitespace counts as not empty.
            get { return string.IsNullOrEmpty(txtCriteria.Text); }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            txtCriteria.Text = string.Empty;
        }

        /// <summary>
        /// Checks the input.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public override bool CheckInput(out string message)
        {
            StringBuilder sb = new StringBuilder();
            // Cleared first so that an older value never outlives a new check.
            m_criteriaValue = null;
            bool bValid = false;

            SearchField field = SelectedField;
            if (field != null)
            {
                if (IsEmpty)
                {
                    sb.Append("\t").Append(LocalizedString.Get("Search.FieldEmpty"));
                }
                else
                {
                    // For integer fields, "12" stores 12 and passes. "0" or "-3" parse and are
                    // stored, but fail with the positive-number message. "abc" stores nothing and
                    // gets the same message.
                    if (field.DataType == typeof(int))
                    {
                        int i;
                        if (int.TryParse(txtCriteria.Text, out i))
                        {
                            m_criteriaValue = i;
                            if (i > 0)
                                bValid = true;
                            else
                            {
                                sb.Append("\t").Append(LocalizedString.Get("Search.PositiveIntRequired"));
                            }
                        }
                        else
                        {
                            sb.Append("\t").Append(LocalizedString.Get("Search.PositiveIntRequired"));
                        }
                    }
                    else
                    {
                        m_criteriaValue = txtCriteria.Text;
                        bValid = true;
                    }
                }
            }
            // Each problem is a localized line prefixed with a tab. With no field selected, the
            // result is false and the message is empty.
            message = sb.ToString();
            return bValid;
        }

        /// <summary>
        /// Adds criteria the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        public override void AddCriteria(ISESearchQuery query)
        {
            SearchField field = SelectedField;
            // A non-null stored value must exist, so a fresh CheckInput is needed. CriteriaValues
            // is read again for each test but always returns the same stored value.
            if (query != null && !IsEmpty && CriteriaValues != null && CriteriaValues.Length == 1 && CriteriaValues[0]!=null)
            {
                if (field.DataType == typeof(int) && CriteriaValues[0] is int)
                {
                    query.AddCriteria(field.Type, CriteriaValues[0].ToString(), SearchType.Exact);
                }
                else
                {
                    if (SelectedSearchType != null)
                    {
                        string sCriteria = CriteriaValues[0].ToString();
                        // A '*' after the first character forces Contains, as in "ab*c". A '*'
                        // only at position 0, as in "*abc", leaves the selected search type in
                        // charge. Without a selected search type, nothing is added.
                        if (sCriteria.IndexOf('*') > 0)
                            query.AddCriteria(field.Type, sCriteria, SearchType.Contains);
                        else
                            query.AddCriteria(field.Type, sCriteria, SelectedSearchType.Value);
                    }
                }
            }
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
            this.cboFields = new System.Windows.Forms.ComboBox();
            this.cboSearchType = new System.Windows.Forms.ComboBox();
            this.txtCriteria = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // cboFields
            // 
            this.cboFields.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cboFields.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFields.FormattingEnabled = true;
            this.cboFields.Location = new System.Drawing.Point(3, 3);
            this.cboFields.Name = "cboFields";
            this.cboFields.Size = new System.Drawing.Size(121, 21);
            this.cboFields.TabIndex = 0;
            // 
            // cboSearchType
            // 
            this.cboSearchType.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cboSearchType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboSearchType.FormattingEnabled = true;
            this.cboSearchType.Location = new System.Drawing.Point(130, 3);
            this.cboSearchType.Name = "cboSearchType";
            this.cboSearchType.Size = new System.Drawing.Size(121, 21);
            this.cboSearchType.TabIndex = 1;
            // 
            // txtCriteria
            // 
            this.txtCriteria.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.txtCriteria.Location = new System.Drawing.Point(257, 3);
            this.txtCriteria.MaxLength = 80;
            this.txtCriteria.Name = "txtCriteria";
            this.txtCriteria.Size = new System.Drawing.Size(233, 20);
            this.txtCriteria.TabIndex = 2;
            // 
            // SimpleCriteria
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtCriteria);
            this.Controls.Add(this.cboSearchType);
            this.Controls.Add(this.cboFields);
            this.Name = "SimpleCriteria";
            this.Size = new System.Drawing.Size(496, 27);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
