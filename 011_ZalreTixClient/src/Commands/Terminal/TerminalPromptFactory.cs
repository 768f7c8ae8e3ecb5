/*
 * Console version of the prompt factory: each Create* method wraps its arguments in a Terminal*
 * box that reads its answer from standard input. ShouldAsk, ShowIndexError, CreateRenameForm and
 * ShowHistoryIndexError throw NotSupportedException. Code that may run with this factory must
 * avoid those calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;
namespace ZalreTix.Client.Commands.Terminal
{
    public class TerminalPromptFactory : PromptFactory
    {
        public override PromptMessage CreatePromptMessage(string title, string message, IList<UIButton> buttons)
        {
            return new TerminalPromptMessage(title, message, buttons);
        }

        public override PromptMessage CreateAnswerMessage(string title, string message, XInstantMessage xim)
        {
            // The XInstantMessage is handed on, but TerminalAnswerMessage ignores it and throws
            // NotSupportedException when shown or read.
            return new TerminalAnswerMessage(title, message, xim);
        }

        public override InfoBox CreateInfoBox(string message, string title, MessageBoxIcon icon, IList<UIButton> buttons)
        {
            // The argument order differs here: TerminalInfoBox takes the buttons first, then
            // message, title and icon.
            return new TerminalInfoBox(buttons, message, title, icon);
        }

        public override FileBox CreateSaveBox(string defaultExt, string title)
        {
            return new TerminalSaveBox(defaultExt, title);
        }

        /// <summary>
        /// Throws at once, so ShouldAsk is only usable through the WinForms factory.
        /// </summary>
        public override int ShouldAsk(string key, string title, string message, bool okOnly)
        {
            throw new NotSupportedException();
        }

        public override PasswordBox CreatePasswordBox(string message)
        {
            return new TerminalPasswordBox() {Message = message};
        }

        public override void Print(XDocument document, IXDocumentService service)
        {
            Console.WriteLine("[NOT IMPLEMENTED YET]");
        }

        public override SelectFileBox CreateOpenFileBox(string defaultExt, string title)
        {
            Console.WriteLine("OpenFileBox [NOT IMPLEMENTED YET]");
            return null;
        }

        public override SelectFileBox CreateOpenFolderBox(string defaultExt, string title)
        {
            Console.WriteLine("OpenFolderBox [NOT IMPLEMENTED YET]");
            return null;
        }

        public override void ShowIndexError(XIndexNotifyArgs args)
        {
            throw new NotSupportedException();
        }

        public override RenameBox CreateRenameForm(string path, XFolder folder, bool isDocument)
        {
            throw new NotSupportedException();
        }

        public override void ShowHistoryIndexError()
        {
            throw new NotSupportedException();
        }
    }
}
