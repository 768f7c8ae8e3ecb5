/*
 * A base control for one search criterion, built on a field combo and a search-type combo that
 * subclasses supply through FieldsCombo and SearchCombo. LoadFields runs once and creates a
 * SearchField for each SearchFieldEnum value. AddingNewField handlers can veto each field; the
 * rest fill the field combo, and the first is selected. Selecting a field refills the search-type
 * combo from that field's TypeOfSearch, and m_search_types keeps those types in combo order so
 * that indexes map back to types. Choosing a search type raises SearchTypeChanged. In the base
 * class both combos are null, and most overridable members return defaults or throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using DrareNor.Search.BelveDor;

namespace ZalreTix.Client.Windows.Search
{
	public class BaseCriteriaInput : UserControl
	{
		/// <summary>
		/// Kept in FieldsCombo item order, because LoadFields adds to both together.
		/// </summary>
		private readonly List<SearchField> m_fields;
		/// <summary>
		/// The selected field's search types, index-aligned with the SearchCombo items.
		/// </summary>
		private SearchType[] m_search_types;
		/// <summary>
		/// Set after the first load, so later LoadFields calls do nothing.
		/// </summary>
		private bool m_fieldsLoaded = false;

		private System.ComponentModel.IContainer components = null;

		public event EventHandler SearchTypeChanged;

		public event EventHandler<FieldAddingArgs> AddingNewField;

		public BaseCriteriaInput()
		{
			InitializeComponent();
			m_fields = new List<SearchField>();
		}

		public virtual bool AllowEmpty
		{
			get { return false; }
		}

		protected virtual void OnAddingNewField(FieldAddingArgs args)
		{
			if (AddingNewField != null) AddingNewField(this, args);
		}

		/// <summary>
		/// Validate user-input, will be invoked while AddCriteria
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public virtual bool CheckInput(out string message)
		{
			// The base version always throws, so any subclass whose input is validated must
			// override it.
			throw new NotImplementedException("CheckInput");
		}

		/// <summary>
		/// Load Criteria from Query
		/// </summary>
		/// <param name="query"></param>
		public virtual void AddCriteria(ISESearchQuery query)
		{
		}

		protected virtual void OnSearchTypeChanged(EventArgs args)
		{
			if (SearchTypeChanged != null) SearchTypeChanged(this, args);
		}

		private void FieldsCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.InvokeRequired)
			{
				// When raised off the UI thread, the handler re-posts itself to the UI thread.
				this.BeginInvoke((MethodInvoker)delegate { this.FieldsCombo_SelectedIndexChanged(sender, e); });
			}
			else
			{
				try
				{
					// 用于将用户选择的复合条件填充到 SearchCombo 中

					if (FieldsCombo == sender)
					{
						// This works because Fields and the combo share indexes.
						SearchField field = Fields[FieldsCombo.SelectedIndex];
						this.m_search_types = field.TypeOfSearch;
						if (this.SearchCombo != null)
						{
							this.SearchCombo.DropDownStyle = ComboBoxStyle.DropDownList;
							this.SearchCombo.Items.Clear();

							// The handler is detached while items are added and reattached before
							// the default selection, so selecting index 0 raises
							// SearchTypeChanged.
							this.SearchCombo.SelectedIndexChanged -= new EventHandler(SearchCombo_SelectedIndexChanged);

							foreach (SearchType type in m_search_types)
							{
								// The item text is localized from "Search." plus the enum name; a
								// type X uses the key "Search.X".
								this.SearchCombo.Items.Add(LocalizedString.Get("Search." + type.ToString()));
							}

							this.SearchCombo.SelectedIndexChanged += new EventHandler(SearchCombo_SelectedIndexChanged);

							// After Items.Clear the index is -1, so a non-empty list ends with its
							// first type selected.
							if (this.SearchCombo.Items.Count > 0 && this.SearchCombo.SelectedIndex == -1)
								this.SearchCombo.SelectedIndex = 0;
						}
					}
				}
				catch (Exception ex)
				{
					// Errors are shown to the user instead of escaping the event handler.
					ZalreTix.Client.PM.PMZalreTix.Root.PromptFactory.ShowError(ex, false);
				}
			}
		}

		private void SearchCombo_SelectedIndexChanged(object sender, EventArgs e)
		{

			OnSearchTypeChanged(EventArgs.Empty);
		}

		/// <summary>
		/// 获取添加Field的UserInput值,然后返回给一个objct数组
		/// </summary>
		public virtual object[] CriteriaValues
		{
			get { throw new NotImplementedException("CriteriaValues"); }
			set { throw new NotImplementedException("Set CriteriaValues"); }
		}

		public int SelectedSearchIndex
		{
			get
			{
				int ret = -1;
				if (SearchCombo != null)
				{
					// Returns -1 unless the combo items still match m_search_types in count, so
					// the index is safe to use on that array.
					if (SearchCombo.SelectedIndex > -1 && m_search_types != null && m_search_types.Length == SearchCombo.Items.Count)
					{
						ret = SearchCombo.SelectedIndex;
					}
				}
				return ret;
			}
			set
			{
				if (this.SearchCombo != null) SearchCombo.SelectedIndex = value;
			}
		}

		public SearchType? SelectedSearchType
		{
			get
			{
				SearchType? ret = null;
				if (this.SearchCombo != null)
				{
					int searchIndex = SelectedSearchIndex;
					// The index has already been bounds-checked by SelectedSearchIndex.
					if (searchIndex > -1) ret = m_search_types[searchIndex];
				}

				return ret;
			}
			set
			{
				if (this.SearchCombo != null)
				{
					// A null value, or a field without types, clears the selection.
					if (value == null || this.m_search_types == null || this.m_search_types.Length == 0)
						this.SearchCombo.SelectedIndex = -1;
					else
					{
						for (int i = 0; i < m_search_types.Length; i++)
						{
							SearchType type = m_search_types[i];

							// If the value is not among the field's types, the selection stays
							// unchanged.
							if (type == value.Value)
							{
								this.SearchCombo.SelectedIndex = i;

								break;
							}
						}
					}
				}
			}
		}

		public SearchField SelectedField
		{
			get
			{
				SearchField ret = null;

				int fieldIndex = SelectedFieldIndex;
				if (fieldIndex > -1) ret = m_fields[fieldIndex];
				return ret;
			}
		}

		public void SelectSearchField(SearchFieldEnum fieldType)
		{
			for (int i = 0; i < m_fields.Count; i++)
			{
				// Selects the first matching field; the index change fires
				// FieldsCombo_SelectedIndexChanged once LoadFields has attached it, which refills
				// the search types.
				if (m_fields[i].Type == fieldType)
				{
					this.SelectedFieldIndex = i;
					break;
				}
			}
		}

		public int SelectedFieldIndex
		{
			get
			{
				if (this.FieldsCombo != null)
					return FieldsCombo.SelectedIndex;
				else
					return -1;
			}
			set
			{
				if (this.FieldsCombo != null) FieldsCombo.SelectedIndex = value;
			}
		}

		/// <summary>
		/// Subclasses return their real combos; a null combo turns off the related logic.
		/// </summary>
		protected virtual ComboBox FieldsCombo
		{
			get { return null; }
		}

		protected virtual ComboBox SearchCombo
		{
			get { return null; }
		}

		protected List<SearchField> Fields
		{
			get { return m_fields; }
		}

		public virtual bool IsEmpty
		{
			get
			{
				// should be override in subclasses
				return true;
			}
		}

		public virtual void LoadFields()
		{
			if (FieldsCombo != null && !m_fieldsLoaded)
			{
				FieldsCombo.DropDownStyle = ComboBoxStyle.DropDownList;

				// The handler is detached while items are added and reattached before index 0 is
				// selected, so that selection fills SearchCombo.
				FieldsCombo.SelectedIndexChanged -= new EventHandler(FieldsCombo_SelectedIndexChanged);

				foreach (SearchFieldEnum fieldType in Enum.GetValues(typeof(SearchFieldEnum)))
				{
					SearchField field = SearchField.Create(fieldType);
					
					// Enum values for which Create returns null are skipped.
					if (field != null)
					{
						FieldAddingArgs args = new FieldAddingArgs(field);
						OnAddingNewField(args);

						// A cancelled field goes into neither Fields nor the combo, which keeps
						// their indexes aligned.
						if (!args.Cancel)
						{
							Fields.Add(field);

							FieldsCombo.Items.Add(LocalizedString.Get(field.Name));
						}
					}
				}

				FieldsCombo.SelectedIndexChanged += new EventHandler(FieldsCombo_SelectedIndexChanged);

				if (FieldsCombo.Items.Count > 0) FieldsCombo.SelectedIndex = 0;

				m_fieldsLoaded = true;
				// Called after loading so that subclasses can reset their inputs to the empty
				// state.
				Clear();
			}
		}

		public virtual void Clear()
		{

		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// BaseCriteriaInput
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "BaseCriteriaInput";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
