using System;
using System.Windows.Forms;
using ZalreTix.Client.Commands;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.UIAdapters.WinForms
{
    /// <summary>
    /// <see cref="SEItemView" /> 是所有视图的基类。包含了菜单的动态加载功能。
    /// 软件开发的基本原则中有一条非常重要的原则，它就是“开放-封闭”原理。
    /// 该原理是说一个软件实体应当对扩展开放，对修改关闭。实体包括-类，模块，函数等等。
    /// 这意味着，任何人都应当能在不修改的前提下对模块扩展其功能。<see cref="SEItemView" /> 类就是为了体现这个原则而设计的。
    /// </summary>
    /// <remarks>
    /// <para>ZalreTix.Client 的视图区域是可以动态加载不同的视图，非常适合浏览器/服务器模式中的视图加载。就像浏览器中的超链接一样。单击不同的链接，可以加载不同的页面。
    /// 在ZalreTix.Client 中的视图链接的实现方式是 <see cref="UIAdapters.WinForms.SEItemView" /> 类提供的方法。
    /// </para>
    /// <para>
    /// <see cref="UIAdapters.WinForms.SEItemView" />类是所有视图的基类，强烈建议不要继承该类进行二次开发，<see cref="UIAdapters.WinForms.SEItemView" />类仅供ZalreTix.Client框架使用，
    /// 如果不是深刻的了解该框架的结构，随意继承该类而不按照规则去开发，定会造成视图的混乱和不稳定的运行状态
    /// </para> 
    /// </remarks>
    public class SEItemView : UserControl, ISEItemView
    {
        #region 事件定义
        /// <summary>
        /// 清空菜单。
        /// </summary>
        public event EventHandler ClearDynamicsMenus;

        /// <summary>
        /// 动态加载视图事件。
        /// </summary>
        public event EventHandler<LoadViewEventArgs> LoadView;

        /// <summary>
        /// 选择树结点后触发的事件。
        /// </summary>
        public event EventHandler<SelectTreeItemArgs> SelectTreeItem;

        /// <summary>
        /// 选择树根结点后触发的事件。
        /// </summary>
        public event EventHandler<SelectRootTreeItemArgs> SelectRootTreeItem;

        /// <summary>
        /// 动态加载菜单事件。
        /// </summary>
        public event EventHandler<SEItemSelectedEventArgs> LoadDynamicMenus;

        /// <summary>
        /// 更新视图的标题的事件。
        /// </summary>
        public event EventHandler UpdateViewHeader;   
        #endregion

        #region 属性
        /// <summary>
        /// 获取设置视图对应的属性。
        /// </summary>
        /// <value>
        /// 视图对应的属性。
        /// </value>
        public SEViewProperty Properties
        {
            get { return this._Properties; }
            set { this._Properties = value; }
        }

        SEViewProperty _Properties;

        /// <summary>
        /// 获取对应结点的扩展信息。
        /// </summary>
        /// <value>
        /// 对应结点的扩展信息。
        /// </value>
        public virtual ISEItemNode ItemNode
        {
            get
            {
                // Properties must be set before this is read, because there is no null guard here.
                // ItemNode is virtual, so an override feeds both Equals and GetHashCode.
                return this.Properties.ItemNode;
            }
        } 
        #endregion

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 初始化 SEItemView 类的新实例
        /// </summary>
        public SEItemView()
        {
            this.InitializeComponent();
        }

        public override int GetHashCode()
        {
            try
            {
                // Only the node Id is hashed, which keeps this consistent with Equals. Properties
                // and ItemNode should not change while the view sits in a hashed collection, or
                // its hash changes. If Properties is null, ItemNode throws and the catch falls
                // back to the instance hash.
                if (this.ItemNode != null)
                    return this.ItemNode.Id.GetHashCode();

                return base.GetHashCode();
            }
            catch
            {
                return base.GetHashCode();
            }
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj == null)
                    return false;

                SEItemView target = obj as SEItemView;
                if (target == null)
                    return false;

                // This is checked before any node is read, so an instance always equals itself
                // even when its node can't be read.
                if (object.ReferenceEquals(this, target))
                    return true;

                // Equal only when both show the same node Id and have the same runtime type, so
                // two different view subclasses on one node stay distinct. If either side has no
                // Properties or no ItemNode, reading Id throws and the catch below handles it.
                bool r = target.ItemNode.Id == this.ItemNode.Id &&
                    this.GetType() == target.GetType();

                return r;
            }
            catch
            {
                return object.ReferenceEquals(this, obj);
            }
        }



        /// <summary>
        /// 选择树结点后触发的事件。
        /// </summary>
        /// <param name="args">选择树结点的参数。</param>
        protected virtual void OnSelectTreeItem(SelectTreeItemArgs args)
        {
            // With no subscribers the selection is silently dropped.
            if (this.SelectTreeItem != null)
                this.SelectTreeItem(this, args);
        }

        /// <summary>
        /// 选择树根结点后触发的事件。
        /// </summary>
        /// <param name="args">选择树根结点的参数。</param>
        protected virtual void OnSelectRootTreeItem(SelectRootTreeItemArgs args)
        {
            if (this.SelectRootTreeItem != null)
                this.SelectRootTreeItem(this, args);
        }

        /// <summary>
        /// 触发动态加载视图的事件。
        /// </summary>
        /// <param name="args">动态加载视图时的参数。</param>
        protected virtual void OnLoadView(LoadViewEventArgs args)
        {
            if (this.LoadView != null)
                this.LoadView(this, args);
        }



        /// <summary>
        /// 获取视图类型。
        /// </summary>
        public ViewType ViewName
        {
            get
            {
                // Unlike ItemNode, this tolerates unset Properties and reports ViewType.Default.
                if (this.Properties != null)
                    return this.Properties.ViewName;
                else
                    return ViewType.Default;
            }
        }

        /// <summary>
        /// 更新视图界面。
        /// </summary>
        /// <param name="force">是否强制更新。</param>
        public virtual void UpdateView(bool force)
        {
        }
        /// <summary>
        /// This raises UpdateViewHeader and is not called by UpdateView; subclasses call it when
        /// the header text must refresh.
        /// </summary>
        protected virtual void OnUpdate(EventArgs args)
        {
            if (this.UpdateViewHeader != null)
            {
                this.UpdateViewHeader(this, args);
            }
        }
        /// <summary>
        /// 更新视图界面。
        /// </summary>
        /// <param name="itemNode">子项对应的扩展信息。</param>
        public virtual void Update(ISEItemNode itemNode)
        {
            // The node overload forwards to the key overload, so overriding Update(string) covers
            // both. A null itemNode throws here.
            this.Update(itemNode.Key);
        }

        /// <summary>
        /// 更新视图界面。
        /// </summary>
        /// <param name="key">子项对应的键。</param>
        public virtual void Update(string key)
        {
        }

        /// <summary>
        /// 对视图界面对应的项目进行删除。
        /// </summary>
        /// <param name="pmObject">要删除的对象。</param>
        public virtual void Delete(IPMObject pmObject)
        {
        }

        /// <summary>
        /// 对视图界面对应的项目进行添加操作。
        /// </summary>
        /// <param name="itemNode">要添加的结点。</param>
        public virtual void AddItemNode(ISEItemNode itemNode)
        {
        }
        PromptFactory _Prompt;
        /// <summary>
        /// 获取或设置用户界面上的消息。
        /// </summary>
        /// <value>
        /// 用户界面上的消息。
        /// </value>
        public ZalreTix.Client.Commands.PromptFactory Prompt
        {
            // Outside code can only assign the prompt factory; only this class and subclasses can
            // read it.
            protected get { return this._Prompt; }
            set { this._Prompt = value; }
        }

        /// <summary>
        /// 当卸出视图时的处理。
        /// </summary>
        public virtual void UnLoadView()
        {
        }

        /// <summary>
        /// 对当前视图进行后退操作。
        /// </summary>
        /// <returns>
        /// 如果后退成功，返回 <see langword="true"/>; 否则返回 <see langword="false"/>。
        /// </returns>
        public virtual bool Back()
        {
            // The default means the view has no back history; overrides return true only when they
            // actually moved.
            return false;
        }

        /// <summary>
        /// 对当前视图进行前进操作。
        /// </summary>
        /// <returns>
        /// 如果前进成功，返回 <see langword="true"/>; 否则返回 <see langword="false"/>。
        /// </returns>
        public virtual bool Next()
        {
            return false;
        }
        /// <summary>
        /// 清空菜单
        /// </summary>
        protected virtual void OnClearDynamicsMenus()
        {
            if (this.ClearDynamicsMenus != null)
                this.ClearDynamicsMenus(this, EventArgs.Empty);
        }

        /// <summary>
        /// 动态加载菜单。
        /// </summary>
        /// <param name="arg">事件参数。</param>
        protected virtual void OnLoadDynamicMenus(SEItemSelectedEventArgs arg)
        {
            if (this.LoadDynamicMenus!=null)            
                this.LoadDynamicMenus(this, arg);
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // components is null if InitializeComponent never ran. The base class is disposed
            // last, after owned components.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
