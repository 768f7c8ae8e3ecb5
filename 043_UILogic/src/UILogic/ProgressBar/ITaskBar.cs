/*
 * Contracts for a progress task bar: it opens over a parent window through an IFormCreator,
 * advances step by step with string arguments, and closes through Close, reporting that via
 * IsClosed and the Closed event; optional transitions run on open and close, and Tag and State
 * hold caller data.
 */
using System;
using System.Collections.Generic;
using SEInterfaces;
using System.Windows.Forms;

namespace UILogic.ProgressBar
{
    public enum TaskBarType
    {
        Predefined,
        Custom
    }

    public interface ITaskBar
    {
        bool IsClosed { get;}
        event EventHandler Closed;

        List<string> Entries { get; }
        Guid Id { get; }
        string Title { get; set; }
        int MaxItemCount { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        //-------------------------
        void Open(IWin32Window parent, IFormCreator frmCreator);
        void NextStep(params string [] args);
        //-------------------------
        bool InsideClose { get;}
        void Close();
        ITaskTransition OpenTransition { get; set; }
        ITaskTransition CloseTransition { get; set; }
        //-------------------------
        object Tag { get; set; }
        Dictionary<string, object> State { get; }
    }
}
