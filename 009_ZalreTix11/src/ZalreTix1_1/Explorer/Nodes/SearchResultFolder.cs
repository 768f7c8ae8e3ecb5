/*
 * Presents one page of search results from a pager as explorer nodes. Documents become trash or
 * document nodes depending on their deleted flag, and releases become release nodes. The pager
 * supplies the page count and holds the page size, while PageIndex, set by the caller, chooses
 * which page GetChildren requests. The public parameterless GetChildren exposes the grid listing
 * through IPager. Columns and PropertiesName each list six entries in matching order.
 */
using System.Collections.Generic;

using SEInterfaces.SearchEngine;

using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.UI.NextUI;
using ZalreTix1_1.Explorer.Nodes.Grp;

using ZalreTix1_1.UI.Views;
using Com.EltaNex.Common.Localization;

using Com.EltaNex.UI;


namespace ZalreTix1_1.Explorer.Nodes
{
	/// <summary>
	/// 搜索结果目录
	/// </summary>
	public class SearchResultFolder : UIItemFolder, IPager
	{
		/// <summary>
		/// Source of all results and paging data. PageSize reads and writes pass straight through
		/// to it.
		/// </summary>
		private readonly ISESearchPager m_pager;
		private int m_pageIndex;


		public SearchResultFolder(ISESearchPager pager)
		{
			m_pager = pager;
			// -1 means no page has been chosen, and GetChildren then asks the pager for its
			// parameterless results.
			m_pageIndex = -1;
		}

		/// <summary>
		/// 获取分页页数
		/// </summary>
		public int PageCount
		{
			// The pager's page count is cast to int.
			get { return (int)m_pager.PageCount; }
		}
		/// <summary>
		/// 节点类型
		/// </summary>
		public override NodeType NodeType
		{
			get { return NodeType.SearchResult; }
		}

		/// <summary>
		/// 获取子节点
		/// </summary>
		/// <returns>返回当前节点下的子节点集合</returns>
		public IList<UIItemNode> GetChildren()
		{ return GetChildren(UIChildrenType.Grid); }

		/// <summary>
		/// 获取子节点
		/// </summary>
		/// <param name="childrenType">子节点类型</param>
		/// <returns>返回当前节点下的子节点集合</returns>
		protected override IList<UIItemNode> GetChildren(UIChildrenType childrenType)
		{
			IList<UIItemNode> uiNodes = new List<UIItemNode>();
			IEnumerable<ISESearchResult> results;
			// Only indexes above zero are passed to the pager. For example, PageIndex 2 requests
			// GetResults(2), while 0 and -1 both request GetResults().
			if (m_pageIndex > 0)
				results = m_pager.GetResults(m_pageIndex);
			else
				results = m_pager.GetResults();
			foreach (ISESearchResult result in results)
			{
				UIItemNode itemNode = null;
				// Deleted documents become trash items. Results that are neither documents nor
				// releases produce no node and are left out of the list.
				if (result.SEObject is IDocument)
				{
					if (result.SEObject.IsDeleted)
						itemNode = TrashDocumentNode.CreateTrashItem((IDocument)result.SEObject);
					else
						itemNode = DocumentNode.CreateItem((IDocument)result.SEObject);

				}
				else if (result.SEObject is IRelease)
					itemNode = ReleaseNode.CreateItem((IRelease)result.SEObject);
				if (itemNode != null)
					uiNodes.Add(itemNode);
			}
			return uiNodes;
		}

		/// <summary>
		/// 获取或设置每页项目数
		/// </summary>
		public int PageSize
		{
			get { return m_pager.PageSize; }
			set { m_pager.PageSize = value; }
		}

		/// <summary>
		/// The columns the result viewer shows, one for each of PropertiesName.
		/// </summary>
		public override IList<UIColumnType> Columns
		{
			get { return new List<UIColumnType> { UIColumnType.NAME, UIColumnType.FILE_SIZE, UIColumnType.FILE_VERSION, UIColumnType.MODIFY_DATE, UIColumnType.UPDATER, UIColumnType.FULL_PATH }; }
		}

		/// <summary>
		/// 属性名数组
		/// </summary>
		public string[] PropertiesName
		{
			get
			{
				// Positions line up with Columns, so Name pairs with NAME, From with UPDATER and
				// SEPath with FULL_PATH.
				return new string[] { 
					"Name", 
					"Size", 
					"Version", 
					"UpdateDate", 
					"From", 
					"SEPath" };
			}
		}

		/// <summary>
		/// 获取列的属性
		/// </summary>
		/// <param name="colType">列的类型</param>
		/// <returns>返回列的属性</returns>
		public override UIColumnProperty GetColumnProperty(UIColumnType colType)
		{
			return ColumnPropertiesHelper.GetFolderColumnProperty(colType);
		}

		/// <summary>
		/// 当前页索引
		/// </summary>
		public int PageIndex
		{
			get { return m_pageIndex; }
			set
			{
				// The value is stored without a range check and is used as is on the next
				// GetChildren call.
				m_pageIndex = value;
			}
		}

		/// <summary>
		/// 获取右侧视图
		/// </summary>
		/// <param name="viewName">视图名称</param>
		/// <returns>返回右侧视图</returns>
		public override UIViewProperty GetRightView(string viewName)
		{
			// The view property carries no node and uses the fixed find-file view name, with the
			// file-search title and image.
			return new UIViewProperty(typeof(SESearchView), null, null,
				LocalizedString.Get("Menu.Find.File"),
				ImageHelper.GetBitmap("image.Find"), ViewNames.FIND_FILE_VIEW);
		}

	}
}
