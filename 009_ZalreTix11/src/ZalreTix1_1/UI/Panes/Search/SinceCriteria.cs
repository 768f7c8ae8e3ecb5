/*
 * Turns a count and a time unit typed by the user into a date range that ends now, on the selected
 * date field. CheckInput parses the count, converts it with the selected unit into a TimeSpan and
 * keeps it. AddCriteria later subtracts that span from the current time and adds a range criterion
 * from that start to now. LoadFields has to fill the unit combo before CheckInput runs, since the
 * unit is read from the combo's selected text.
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
    /// <summary>
    /// Searches a SearchDateField for Item since duration
    /// </summary>
    class SinceCriteria : BaseCriteriaInput
    {
        /// <summary>
        /// Declaration order is the combo order, so Hours is the default unit at index 0. Each name
        /// is also the localization key for its combo text.
        /// </summary>
        enum DurationUnit
        {
            Hours,
            Minutes,
            Days,
            Weeks,
            Years
        }

        private ComboBox cboSearchType;
        private ComboBox cboFields;
        /// <summary>
        /// Holds the count. Its MaxLength of 2, together with the positive check, limits the count
        /// to 1 through 99.
        /// </summary>
        private TextBox textBox1;
        private ComboBox cboDuration;
        /// <summary>
        /// Last span accepted by CheckInput. It is set only on success, so a later failing check
        /// leaves the earlier span in place.
        /// </summary>
        private TimeSpan? m_value = null;
        private IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="SinceCriteria"/> class.
        /// </summary>
        public SinceCriteria()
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
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public override bool IsEmpty
        {
            get { return string.IsNullOrEmpty(textBox1.Text); }
        }

        /// <summary>
        /// Gets the criteria values.
        /// </summary>
        /// <value>The criteria values.</value>
        public override object[] CriteriaValues
        {
            get
            {
                // Null until the first successful CheckInput.
                if (!m_value.HasValue)
                    return null;

                return new object[] { m_value.Value };
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            if (cboDuration.Items.Count > 0)
                cboDuration.SelectedIndex = 0;
            // Resets to a count of 1 in the first unit, which is 1 hour once LoadFields has run.
            textBox1.Text = "1";
        }

        /// <summary>
        /// Loads the fields.
        /// </summary>
        public override void LoadFields()
        {
            base.LoadFields();
            // Cleared first so that repeated loads do not add the units twice.
            cboDuration.Items.Clear();
            foreach (DurationUnit unit in Enum.GetValues(typeof(DurationUnit)))
            {
                // The combo shows localized names, and CheckInput matches the selected text
                // against the localized enum names.
                cboDuration.Items.Add(LocalizedString.Get(unit.ToString()));
            }
            if (cboDuration.Items.Count > 0)
                cboDuration.SelectedIndex = 0;
        }

        /// <summary>
        /// Checks the input.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        public override bool CheckInput(out string message)
        {
            StringBuilder sb = new StringBuilder();
            bool bValid = false;
            if (IsEmpty)
            {
                sb.Append("\t").Append(LocalizedString.Get("Search.FieldEmpty"));
            }
            else
            {
                int i;
                if (int.TryParse(textBox1.Text, out i))
                {
                    if (i > 0)
                    {
                        TimeSpan span;
                        // The selected text is compared, ignoring case, with each localized unit
                        // name in turn. Any text that matches none of Hours, Minutes, Days or
                        // Weeks falls through to years.
                        string unit = cboDuration.SelectedItem.ToString();
                        if (unit.Equals(LocalizedString.Get(DurationUnit.Hours.ToString()), StringComparison.InvariantCultureIgnoreCase))
                            span = TimeSpan.FromHours(i);
                        else if (unit.Equals(LocalizedString.Get(DurationUnit.Minutes.ToString()), StringComparison.InvariantCultureIgnoreCase))
                            span = TimeSpan.FromMinutes(i);
                        else if (unit.Equals(LocalizedString.Get(DurationUnit.Days.ToString()), StringComparison.InvariantCultureIgnoreCase))
                            span = TimeSpan.FromDays(i);
                        else if (unit.Equals(LocalizedString.Get(DurationUnit.Weeks.ToString()), StringComparison.InvariantCultureIgnoreCase))
                            span = TimeSpan.FromDays(i*7);
                        else
                            span = TimeSpan.FromDays(i*365);

                        // Weeks and years are counted in days: 2 weeks becomes 14 days and 3 years
                        // becomes 1095 days, with no leap days. The largest input, 99 years, is
                        // 36135 days.
                        m_value = span;
                        bValid = true;
                    }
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
            message = sb.ToString();
            return bValid;
        }

        /// <summary>
        /// Adds the criteria.
        /// </summary>
        /// <param name="query">The query.</param>
        public override void AddCriteria(ISESearchQuery query)
        {
            // Needs text in the box and a span kept by CheckInput. The span used is the last
            // accepted one, not a fresh reading of the text box.
            if (query != null && !IsEmpty && CriteriaValues != null && CriteriaValues.Length == 1 && CriteriaValues[0] is TimeSpan)
            {
                TimeSpan span = (TimeSpan)CriteriaValues[0];
                // The current time is read once, so both ends of the range come from the same
                // instant, in local time. For example, 3 hours at 12:00 gives a range from 09:00
                // to 12:00.
                DateTime dtNow = DateTime.Now;
                DateTime dtStart = dtNow.Subtract(span);
                query.AddCriteria(SelectedField.Type, dtStart, dtNow, true);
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
            this.cboSearchType = new System.Windows.Forms.ComboBox();
            this.cboFields = new System.Windows.Forms.ComboBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.cboDuration = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // cboSearchType
            // 
            this.cboSearchType.FormattingEnabled = true;
            this.cboSearchType.Location = new System.Drawing.Point(130, 3);
            this.cboSearchType.Name = "cboSearchType";
            this.cboSearchType.Size = new System.Drawing.Size(121, 21);
            this.cboSearchType.TabIndex = 3;
            // 
            // cboFields
            // 
            this.cboFields.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFields.FormattingEnabled = true;
            this.cboFields.Location = new System.Drawing.Point(3, 3);
            this.cboFields.Name = "cboFields";
            this.cboFields.Size = new System.Drawing.Size(121, 21);
            this.cboFields.TabIndex = 2;
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(296, 3);
            this.textBox1.MaxLength = 2;
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(36, 20);
            this.textBox1.TabIndex = 4;
            // 
            // cboDuration
            // 
            this.cboDuration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDuration.FormattingEnabled = true;
            this.cboDuration.Location = new System.Drawing.Point(374, 3);
            this.cboDuration.Name = "cboDuration";
            this.cboDuration.Size = new System.Drawing.Size(98, 21);
            this.cboDuration.TabIndex = 5;
            // 
            // SinceCriteria
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cboDuration);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.cboSearchType);
            this.Controls.Add(this.cboFields);
            this.Name = "SinceCriteria";
            this.Size = new System.Drawing.Size(481, 30);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
