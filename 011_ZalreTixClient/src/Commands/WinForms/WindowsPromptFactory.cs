/*
 * Builds the WinForms versions of the client's prompts: message and answer prompts, info, save,
 * open-file, open-folder, password and rename boxes. Most creators only construct the box and
 * leave showing it to the caller, while ShouldAsk and Print act at once. Index errors go to the
 * IndexNotifyForm returned by IndexNotifyForm.Get.
 */
using System;
using System.Collections.Generic;
using ZalreTix.Client.Windows;
using ZalreTix.Remote.Dto;
using ZalreTix.Client.PM;
using ZalreTix.Remote.Server;
using System.Windows.Forms;


namespace ZalreTix.Client.Commands.WinForms
{
    class WindowsPromptFactory : PromptFactory
    {

        #region PromptFactory Members

        public override PromptMessage CreatePromptMessage(string title, string message, IList<UIButton> buttons)
        {
            return new WindowsPromptMessage(title, message, buttons);
        }

        public override PromptMessage CreateAnswerMessage(string title, string message, ZalreTix.Remote.Dto.XInstantMessage xim)
        {
            return new WindowsPromptAnswerMessage(title, message, xim);
        }

        public override InfoBox CreateInfoBox(string message, string title, MessageBoxIcon icon, IList<UIButton> buttons)
        {
            return new WindowsInfoBox(buttons, message, title, icon);
        }

        public override FileBox CreateSaveBox(string defaultExt, string title)
        {
            return new WindowsSaveBox(defaultExt, title);
        }

        public override int ShouldAsk(string key, string title, string message, bool okOnly)
        {
            // The ask box is shown with no owner state, and its result code is returned unchanged.
            WindowsAskBox wab = new WindowsAskBox(key, title, message, okOnly);
            return wab.ShowDialog(null);
        }

        public override PasswordBox CreatePasswordBox(string message)
        {
            WindowsPasswordBox wpb = new WindowsPasswordBox();
            wpb.Message = message;
            // The password box keeps a reference back to this factory through Prompt.
            wpb.Prompt = this;
            return wpb;
        }

        public override void Print(XDocument document, IXDocumentService service)
        {
            WindowPrinterClass wp = new WindowPrinterClass(document, service, this);
            wp.Print();
        }

        public override SelectFileBox CreateOpenFileBox(string defaultExt, string title)
        {
            return new WindowsOpenFileBox(defaultExt, title);
        }

        public override SelectFileBox CreateOpenFolderBox(string defaultExt, string title)
        {
            return new WindowsOpenFolderBox(defaultExt, title);
        }


        public override void ShowIndexError(XIndexNotifyArgs args)
        {
            // Each error is stamped with the local time at which this method runs.
            IndexNotifyForm ibf = IndexNotifyForm.Get();
            DateTime date = DateTime.Now;
            string message = args.Message;
            IXObject release = args.Release;
            if (release == null)
            {
                // When the notification carries no release, the document itself is listed as the
                // failing object.
                release = args.Document;
            }
            ibf.AddMessage(date, message, release);
        }

        #endregion

        #region PromptFactory Members


        /// <summary>
        /// Only wraps the arguments; the RenameForm itself is built inside WindowsRenameBox.
        /// </summary>
        public override RenameBox CreateRenameForm(string path, XFolder folder, bool isDocument)
        {
            return new WindowsRenameBox(path,folder,isDocument);
        }

        #endregion

        #region PromptFactory Members


        public override void ShowHistoryIndexError()
        {
            // The history form opens only while the document service still holds queued index
            // objects; otherwise the user gets the NoIndexError info message.
            if (ZalreTix.Client.PM.PMZalreTix.Root.DocumentService.IdxQueuedObjects.Count > 0)
            {
                IndexNotifyForm ibf = IndexNotifyForm.Get();
                ibf.ShowErrorIndex();
            }else
                ZalreTix.Client.PM.PMZalreTix.Root.PromptFactory.ShowInfo("Message.NoIndexError");
        }
        #endregion
    }
}
