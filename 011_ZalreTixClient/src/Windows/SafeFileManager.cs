using System.IO;
using System.Windows.Forms;
using ZalreTix.Common;

using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix.Client.Windows
{
	/// <summary>
	/// 安全文件管理器。
	/// 对于需要打开（包括发送邮件、外部打开等）的文件，需要先通过安全文件管理器验证
	///</summary> 
	public static class SafeFileManager
	{
		/// <summary>
		/// 显示等待窗口，监测是否可打开文件
		/// </summary>
		/// <param name="path"></param>
		/// <param name="owner"></param>
		/// <returns></returns>
		public static DialogResult ShowWaitForm(string path, IWin32Window owner)
		{
			// 默认返回 Yes
			if (!IsFileSafe(path))
			{
				SafeFileWaitForm2 form = new SafeFileWaitForm2();
				form.Message = LocalizedString.Get("Message.FileBeingUsed", Path.GetFileName(path));
				form.Path = path;

				return form.ShowDialog();
			}
			else
				return DialogResult.Yes;
		}

		/// <summary>
		/// 检测文件是否可安全的打开
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static bool IsFileSafe(string path)
		{
			// The check is passed straight to FileHelper.
			return FileHelper.IsFileSafe(path);
		}
	}
}
