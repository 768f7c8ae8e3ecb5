/*
 * Builds a "within the last N units" date criterion. The user types a count in textBox1, which
 * holds at most two characters, and picks a unit in cboDuration. CheckInput converts them into a
 * TimeSpan kept in m_value. AddCriteria then turns that span into a range from now minus the span
 * to now. LoadFields must fill the unit combo before CheckInput reads its selected item.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DrareNor.Search.BelveDor;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Client.Windows.Search
{
    partial class SinceCriteria : BaseCriteriaInput
    {
        /// <summary>
        /// Enum.GetValues returns these in value order, which is this declaration order, so Hours
        /// is the first entry and the default selection.
        /// </summary>
        private enum DurationUnit
        {
            Hours,
            Minutes,
            Days,
            Weeks,
            Years
        }

        public SinceCriteria()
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

        public override bool IsEmpty
        {
            get { return string.IsNullOrEmpty(textBox1.Text); }
        }

        /// <summary>
        /// Null until a CheckInput succeeds; a failed check does not reset it, and neither does
        /// Clear.
        /// </summary>
        private TimeSpan? m_value = null;

        public override object[] CriteriaValues
        {
            get
            {
                // Returns null rather than an empty array when no span has been computed, and
                // AddCriteria tests for that.
                if (!m_value.HasValue)
                    return null;
                else
                    return new object[] { m_value.Value };
            }
        }

        public override void Clear()
        {
            if (cboDuration.Items.Count > 0)
                cboDuration.SelectedIndex = 0;
            // Resets to a count of 1 in the first unit, which is 1 hour after LoadFields.
            textBox1.Text = "1";
        }

        public override void LoadFields()
        {
            base.LoadFields();
            cboDuration.Items.Clear();
            foreach (DurationUnit du in Enum.GetValues(typeof(DurationUnit)))
            {
                // Items hold localized names, which is why CheckInput compares against localized
                // text rather than enum values.
                cboDuration.Items.Add(LocalizedString.Get(du.ToString()));
            }
            if (cboDuration.Items.Count > 0)
                cboDuration.SelectedIndex = 0;
        }

        public override bool CheckInput(out string message)
        {
            StringBuilder sb = new StringBuilder();
            bool ret = false;
            // Only null or empty text counts as empty; a space falls through to TryParse and gets
            // the positive-integer message.
            if (IsEmpty)
            {
                sb.Append("\t").Append(LocalizedString.Get("Search.FieldEmpty"));                
            }
            else
            {
                int dur;
                if (int.TryParse(textBox1.Text,out dur))
                {
                    // Zero and negative counts are rejected here.
                    if (dur <= 0)
                        sb.Append("\t").Append(LocalizedString.Get("Search.PositiveIntRequired"));
                    else
                    {
                        TimeSpan ts;
                        // Matches the localized display text against the localized enum name,
                        // ignoring case; any other text falls through to the year
                        // branch.
                        string du = cboDuration.SelectedItem.ToString();
                        if (du.Equals(LocalizedString.Get(DurationUnit.Hours.ToString()), StringComparison.CurrentCultureIgnoreCase))
                            ts = TimeSpan.FromHours(dur);
                        else if (du.Equals(LocalizedString.Get(DurationUnit.Minutes.ToString()), StringComparison.CurrentCultureIgnoreCase))
                            ts = TimeSpan.FromMinutes(dur);
                        else if (du.Equals(LocalizedString.Get(DurationUnit.Days.ToString()), StringComparison.CurrentCultureIgnoreCase))
                            ts = TimeSpan.FromDays(dur);
                        else if (du.Equals(LocalizedString.Get(DurationUnit.Weeks.ToString()), StringComparison.CurrentCultureIgnoreCase))
                            ts = TimeSpan.FromDays(dur * 7);
                        else 
                            ts = TimeSpan.FromDays(dur * 365);

                        // Example: 3 with Weeks gives FromDays(21); 2 with Years gives
                        // FromDays(730), with no leap days.
                        m_value = ts;
                        ret = true;
                    }
                }
                else
                {
                    sb.Append("\t").Append(LocalizedString.Get("Search.PositiveIntRequired"));
                }
            }

            message = sb.ToString();
            return ret;
        }

        public override void AddCriteria(ISESearchQuery query)
        {
            if (query != null && !IsEmpty && CriteriaValues != null && CriteriaValues.Length == 1 && CriteriaValues[0] is TimeSpan)
            {
                TimeSpan ts = (TimeSpan)CriteriaValues[0];
                // The range is taken from the current time when the query is built, not when the
                // input was checked. For example, a 3-day span runs from 72 hours before that
                // moment up to it.
                DateTime n = DateTime.Now;
                DateTime since = n.Subtract(ts);
                query.AddCriteria(this.SelectedField.Type, since, n, true);
            }
        }
    }
}
