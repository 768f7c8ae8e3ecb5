/*
 * Event data that carries the IMMessage a FileTransferChannel passes to MessageUnregistered
 * listeners before it removes and closes that message.
 */
using System;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Network;

namespace Com.EltaNex.Common.FileTransfer
{
  internal class MessageEventArgs : EventArgs
  {
    #region Members

    private IMMessage m_message;

    #endregion

    #region Properties

    public IMMessage Message 
    {
      get { return m_message; }
    }

    #endregion

    #region Constructors

    public MessageEventArgs(IMMessage msg)
    {
      // The message is checked here, so Message is set once and never changed.
      Assert.IsValid(msg, "message");
      m_message = msg;
    }

    #endregion
  }
}
