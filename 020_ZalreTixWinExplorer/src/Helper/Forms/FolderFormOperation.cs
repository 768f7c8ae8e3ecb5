/*
 * Drives the folder dialog through one object per operation type, chosen by the static Get
 * factory. The usual order is InitializeForm to fill the form, then Execute with the entered
 * values, then Result or FolderHasChanged to read the outcome. Every operation takes its folder
 * service and folder logic from the shared SERemoteHelper when it is constructed.
 */
using System;
using SEInterfaces.Remotable;
using SEInterfaces.UILogic;
using System.Windows.Forms;

namespace ZalreTixWinExplorer.Helper.Forms
{
    /// <summary>
    /// 文件夹表单操作抽象 
    /// </summary>
    public abstract class FolderFormOperation
    {
        #region Propeties

        private readonly FolderFormOperationType m_operation_type;

        public FolderFormOperationType OperationType
        {
            get { return m_operation_type; }
        }
        #endregion

        #region 派生类使用的属性
        protected IRemoteFolderService m_fs;

        protected IRemoteFolderService FolderService
        {
            get { return m_fs; }
        }

        private readonly IFolderLogic m_fl;

        protected IFolderLogic FolderLogic
        {
            get { return m_fl; }
        }
        #endregion

        #region ctor
        protected FolderFormOperation(FolderFormOperationType operationType)
        {
            // The helper object serves as the folder service itself and also supplies the folder
            // UI logic.
            SERemoteHelper helper = SERemoteHelper.Get();
            this.m_fs = helper;
            this.m_fl = helper.FolderUILogic;
            this.m_operation_type = operationType;
        }
        #endregion

        #region client operator from here

        /// <summary>
        /// 初始化窗体对象
        /// </summary>
        public virtual void InitializeForm(FolderForm folderForm, Guid folderId)
        {
            // An empty id leaves the form blank. An id with no matching folder throws rather than
            // showing empty fields.
            if (folderId != Guid.Empty)
            {
                IRemoteFolder folder = this.FolderService.GetFolderById(folderId);

                if (folder == null) throw new NullReferenceException("folder");

                folderForm.Description = folder.Description;
                folderForm.FolderName = folder.Name;
            }
        }

        /// <summary>
        /// 执行操作
        /// </summary>
        /// <param name="folderId">要操作的文件夹ID</param>
        /// <param name="name">名称</param>
        /// <param name="description">描述</param>
        public abstract void Execute(Guid folderId, string name, string description);
        /// <summary>
        /// 操作的实际结果 
        /// </summary>
        public abstract object Result { get; }
        /// <summary>
        /// 文件夹是否发生了修改 
        /// </summary>
        public abstract bool FolderHasChanged { get; }
        #endregion

        #region  Factories
        /// <summary>
        /// 获取特定的操作对象
        /// </summary>
        public static FolderFormOperation Get(FolderFormOperationType operationType)
        {
            // Types other than add and update return null, so callers must check the result.
            FolderFormOperation p = null;

            if (operationType == FolderFormOperationType.AddFolder)
                return new FolderFormOperationAdd(operationType);
            else if (operationType == FolderFormOperationType.UpdateFolder)
                return new FolderFormOperationModify(operationType);
            return p;
        }
        #endregion
    }//class

    #region sub class

    /// <summary>
    /// 添加文件夹 
    /// </summary>
    class FolderFormOperationAdd : FolderFormOperation
    {
        /// <summary>
        /// Left empty so a new folder starts with blank fields.
        /// </summary>
        public override void InitializeForm(FolderForm folderForm, Guid folderId)
        {
        }


        public override void Execute(Guid folderId, string name, string description)
        {
            // Result holds the Guid returned by AddFolder and stays Guid.Empty until Execute runs.
            result = this.FolderLogic.AddFolder(folderId, name, description);
        }


        public override bool FolderHasChanged
        {
            get { return false; }
        }

        private Guid result;

        public override object Result
        {
            get { return result; }
        }

        public FolderFormOperationAdd(FolderFormOperationType operationType) : base(operationType) { }
    }


    class FolderFormOperationModify : FolderFormOperation
    {
        private bool hasChanged = false;

        public FolderFormOperationModify(FolderFormOperationType operationType) : base(operationType) { }

        public override void InitializeForm(FolderForm folderForm, Guid folderId)
        {
            base.InitializeForm(folderForm, folderId);
            // The name field is editable only when the folder service reports the folder empty.
            folderForm.EnableFolderName = m_fs.FolderIsEmpty(folderId);
        }

        public override object Result
        {
            get { return null; }
        }

        public override void Execute(Guid folderId, string name, string description)
        {
            // The flag reflects what UpdateFolder returned and stays false until Execute runs.
            hasChanged = this.FolderLogic.UpdateFolder(folderId, name, description);
        }

        public override bool FolderHasChanged
        {
            get { return hasChanged; }
        }

    }
    #endregion
}
