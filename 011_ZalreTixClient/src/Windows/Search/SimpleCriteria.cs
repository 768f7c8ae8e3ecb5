/*
 * Validates and turns one search criterion typed as text into a query condition. The field and
 * search-type combos come from this control and are handed to the base input through FieldsCombo
 * and SearchCombo. CheckInput must run before AddCriteria: it parses the text into
 * m_criteriaValue, and AddCriteria reads only that stored value, never the text box. Integer
 * fields must hold a positive whole number and are matched with equality; other fields pass the
 * text with the selected search type.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DrareNor.Search.BelveDor;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix.Client.Windows.Search
{
    partial class SimpleCriteria : BaseCriteriaInput
    {
        public SimpleCriteria()
        {
            InitializeComponent();
        }

        protected override ComboBox FieldsCombo
        {
            get { return cboFields; }
        }

        protected override ComboBox SearchCombo
        {
            get { return cboSearchType; }
        }

        public override object[] CriteriaValues
        {
            get 
            {
                // Always a one-element array; the element stays null until CheckInput has stored a
                // value.
                return new object[] { m_criteriaValue };
            }
            set
            {
                // Only the text box is filled here, so a value set this way reaches the query only
                // after a later CheckInput.
                if (value != null && value.Length > 0)
                {
                    txtCriteria.Text = value[0].ToString();
                }
            }
        }

        public override bool IsEmpty
        {
            get
            {
                // The getter has a side effect: it writes the text back through Genuine() before
                // testing for null or empty.
                txtCriteria.Text = txtCriteria.Text.Genuine();
                return string.IsNullOrEmpty(txtCriteria.Text);
            }
        }

        public override void Clear()
        {
            txtCriteria.Text = string.Empty;
        }

        object m_criteriaValue = null;

        public override bool CheckInput(out string message)
        {
            StringBuilder sb = new StringBuilder();
            // Cleared first so a failed or empty check never leaves an earlier value behind.
            m_criteriaValue = null;
            bool ret = false;    
            SearchField f = this.SelectedField;
            if (f != null)
            {
                if (IsEmpty)
                {
                    sb.Append("\t").Append(LocalizedString.Get("Search.FieldEmpty"));
                }
                else
                {
                    if (f.DataType == typeof(int))
                    {
                        int result;
                        if (int.TryParse(txtCriteria.Text, out result))
                        {
                            // Stored even when not positive: for "-3" the value -3 is kept but the
                            // result is false with the positive-integer message; "42" stores 42
                            // and returns true.
                            m_criteriaValue = result;    
                            if (result > 0)
                                ret = true;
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
                        // Non-integer fields take the text as typed, with no further check.
                        m_criteriaValue = txtCriteria.Text;                        
                        ret = true;
                    }

                }
            }

            message = sb.ToString();
            return ret;
        }


        public override void AddCriteria(ISESearchQuery query)
        {
            SearchField f = this.SelectedField;
            // The single non-null stored value is required, so nothing is added before a
            // CheckInput that stored one.
            if (query != null && !IsEmpty && CriteriaValues != null && CriteriaValues.Length == 1 && CriteriaValues[0] != null)
            {
                if (f.DataType == typeof(int) && CriteriaValues[0] is int)
                {
                    query.AddCriteria(f.Type, (int)CriteriaValues[0], ESOperationType.eq);
                }
                else
                {
                    string v;
                    // With no search type selected, a text criterion adds nothing.
                    if (this.SelectedSearchType.HasValue)
                    {
                        v = CriteriaValues[0].ToString();
                        query.AddCriteria(f.Type,
                        v, this.SelectedSearchType.Value);
                    }
                    
                }
            }
        }
    }
}
