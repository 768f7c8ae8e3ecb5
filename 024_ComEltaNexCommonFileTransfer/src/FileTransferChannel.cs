/*
 * Receives files for the File message category by registering with the shared message processor
 * service and keeping a lock-guarded table of open MFileWrapper receivers keyed by message id.
 * FindOrCreateMessage turns a header into a receiver: it reuses an open one, or else opens the
 * <id>.dse data file in the base folder and resumes from the <id>.hdr packet bitmap when that can
 * be read. SerializeMessageHeader writes the bitmap back, so LostMessage and CloseMessage save
 * progress before dropping an entry. CloseMessage then raises the completed event and deletes the
 * .hdr file. Sending, cancelling and send/receive queries are passed on to the service, and each
 * wrapper's fragment events are raised again through FragmentWritten.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Network;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.MessageProcessor;

namespace Com.EltaNex.Common.FileTransfer
{
  //====================================================
  // FileTransfertChannel
  //====================================================
  internal class FileTransferChannel : ISpecificMessageProcessor
  {
    #region Members
    /// <summary>
    /// Taken from the service once the constructor has registered; FindOrCreateMessage asks it
    /// whether a message was already received in full.
    /// </summary>
    private IMessageProcessorInteract m_mpi;
    /// <summary>
    /// Holds transfers in progress. Every read or change happens under a lock on this dictionary,
    /// and the file opening and header writing done inside those locks share it.
    /// </summary>
    private Dictionary<Guid, MFileWrapper> m_pending_files = null;
    private IMessageProcessorService m_mps = null;
    /// <summary>
    /// Folder that holds each transfer's &lt;id&gt;.dse data file and &lt;id&gt;.hdr bitmap; the
    /// constructor requires that it exists.
    /// </summary>
    private DirectoryInfo m_base_directory = null;
    //##############################################
    #region Events
    public event EventHandler<FragmentWrittenArgs> FragmentWritten;
    internal event EventHandler<MessageEventArgs> MessageUnregistered;
    /// <summary>
    /// Backing delegates for the public events below; each *Invoke method checks for null before
    /// calling.
    /// </summary>
    private event FileTransferStartHandler m_file_start = null;
    private event FileTransferCompletedHandler m_file_completed = null;
    private event FileTransferFailedHandler m_file_failed = null;
    #endregion
    //##############################################
    #endregion

    #region Assertions

    public void AssertState()
    {
      Assert.State(m_mps, "m_mps");
      Assert.State(m_pending_files, "m_pending_files");
      Assert.State(m_base_directory, "m_base_directory");
    }

    #endregion

    #region Protected & Private Methods

    #endregion

    #region Public Properties & Methods

    //=========================================================================
    // Ctor FileTransfertChannel
    //=========================================================================
    public FileTransferChannel(DirectoryInfo dir)
    {
      Assert.Argument(dir, "dir");
      if (!dir.Exists)
        throw new System.InvalidOperationException(LocalizedString.Get("invalid_operation"));
      m_base_directory = dir;
      m_pending_files = new Dictionary<Guid, MFileWrapper>();
      m_mps = MessageProcessorServiceSingleton.Get();
      // Registers only when no File processor is present yet, so a second channel leaves the one
      // already registered in place.
      if (m_mps.FindMessageProcessor(CausalEventCategory.File) == null)
        m_mps.RegisterMessageProcessor(this);
      m_mpi = m_mps.GetMessageProcessorInteract();
    }

    public event FileTransferStartHandler FileTransferStart
    {
      add { m_file_start += value; }
      remove { m_file_start -= value; }
    }

    public event FileTransferCompletedHandler FileTransferCompleted
    {
      add { m_file_completed += value; }
      remove { m_file_completed -= value; }
    }

    public event FileTransferFailedHandler FileTransferFailed
    {
      add { m_file_failed += value; }
      remove { m_file_failed -= value; }
    }

    public string Name
    {
      get { return "File transfert"; }
    }

    public string Description
    {
      get { return "Layer for file transferts"; }
    }

    public IMessageProcessorService Service
    {
      get { return m_mps; }
      // Replacing the service changes where Send, CancelSend and the IsSending/IsReceiving queries
      // go.
      set { m_mps = value; }
    }

    public CausalEventCategory Category
    {
      get { return CausalEventCategory.File; }
    }
    //=========================================================================
    // OnFileTransfertStart
    //=========================================================================
    public void FileTransferStartInvoke(Guid mid)
    {
      if (null != m_file_start)
        m_file_start(mid);
    }
    //=========================================================================
    // OnFileTransfertCompleted
    //=========================================================================
    public void FileTransferCompletedInvoke(Guid mid, MFileWrapper msg)
    {
      if (null != m_file_completed)
        m_file_completed(mid, msg);
    }
    //=========================================================================
    // OnFileTransfertFailed
    //=========================================================================
    public void FileTransferFailedInvoke(Guid id)
    {
      if (null != m_file_failed)
        m_file_failed(id);
    }

    public bool IsSendingFile(Guid id)
    {
      return m_mps.IsSending(id);
    }

    public bool IsReceivingFile(Guid mid)
    {
      return m_mps.IsReceiving(mid);
    }
    //=========================================================================
    // Process
    //=========================================================================
    public void Process(MessageHeader mh, IMMessage msg)
    {

    }
    //=========================================================================
    // Send
    //=========================================================================
    public void Send(MessageHeader mh, IMMessage msg)
    {
      Assert.Argument(msg, "msg");
      m_mps.Send(mh, msg);
    }
    //=========================================================================
    // CancelSend
    //=========================================================================
    public void CancelSend(Guid mid)
    {
      // An empty id is ignored and the service is not called.
      if (mid == Guid.Empty)
        return;
      m_mps.CancelSend(CausalEventCategory.File, mid);
    }
    //=========================================================================
    // FindOrCreateMessage
    //=========================================================================
    public IMMessage FindOrCreateMessage(MessageHeader mh)
    {
      Assert.IsValid(mh, "invalid_message_header");
      Guid id = mh.MessageID;
      MFileWrapper mw;
      // the state for mw is quite complexe:
      // the serial: the file is already received and deserialized doesn't exist
      // the resume: the file is not completed, we need to then deserialize
      //              the bitmap (nbPkt/BitMap);
      lock (m_pending_files)
      {
        // An open receiver is reused first, so repeated headers for one message share a single
        // wrapper and a single data file.
        if (m_pending_files.ContainsKey(id))
          return m_pending_files[id];
        // A message the service reports as already received gets no receiver and no new data file.
        if (m_mpi.IsAlreadyReceived(id))
          return null;
        FileInfo fi;
        Assert.Create(fi = new FileInfo(Path.Combine(m_base_directory.FullName, String.Format("{0}.dse", id))));
        // An existing data file means an earlier attempt was cut off. It is reopened with
        // OpenOrCreate, so the bytes already written are kept.
        if (File.Exists(fi.FullName))
        {
          System.Console.Out.WriteLine(
           "\n\t\t[{0}] ~> File Already Received !!!", id);
          try
          {
            FileStream fs = fi.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            // We try to deserialize the packets
            BitMap bmap_pkt = null;
            FileInfo fi_pkt = new FileInfo(Path.Combine(m_base_directory.FullName, String.Format("{0}.hdr", id)));
            if (File.Exists(fi_pkt.FullName))
            {
              using (FileStream f = System.IO.File.OpenRead(fi_pkt.FullName))
              {
                BinaryFormatter bf = new BinaryFormatter();
                // A header that cannot be deserialized is ignored. bmap_pkt stays null and the
                // transfer restarts over the same data file.
                try
                {
                  bmap_pkt = (BitMap)bf.Deserialize(f);
                  System.Console.Out.WriteLine(
                    "\t\t[{0}] ~> Deserialize header of file transfert !!!", id);
                }
                catch (Exception)
                { }
                f.Close();
              }
            }
            // With a bitmap the wrapper is built knowing which packets are present; without one it
            // is built as a new transfer.
            if (null != bmap_pkt)
            {
              Assert.Create(mw = new MFileWrapper(id, fs, mh.Length, bmap_pkt));
              Console.Out.WriteLine("\t\t[{0}] ~> Resume File transfert", id);
            }
            else
            {
              Assert.Create(mw = new MFileWrapper(id, fs, mh.Length));
              Console.Out.WriteLine("\t\t[{0}] ~> Restart File transfert", id);
            }
          }
          catch (Exception e)
          {
            // If reopening fails, null is returned, no entry is added and no start event is
            // raised.
            Trace.WriteLine(
              String.Format("Exception when trying to re-open '{0}.dse':\n{1}", id, e));
            return null;
          }
        }
        else
        {
          Console.Out.WriteLine("\n\t\t[{0}] ~> Start file transfert !!!\n", id);
          FileStream fs = fi.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
          mw = new MFileWrapper(id, fs, mh.Length);
        }
        // Detached again in CloseMessage.
        mw.FragmentWritten += new EventHandler<FragmentWrittenArgs>(mw_FragmentWritten);
        m_pending_files.Add(id, mw);
        // Raised only for newly created entries, while the lock is still held.
        FileTransferStartInvoke(id);
      }
      return mw;
    } // FindOrCreateMessage
    //=========================================================================
    // IsTransferPaused
    //=========================================================================
    public int[] IsTranferPaused(Guid id)
    {
      // A transfer counts as paused only when both its data file and its .hdr file exist;
      // otherwise null is returned.
      FileInfo fi = new FileInfo(Path.Combine(m_base_directory.FullName, String.Format("{0}.dse", id)));
      FileInfo fi_pkt = new FileInfo(Path.Combine(m_base_directory.FullName, String.Format("{0}.hdr", id)));
      if (!File.Exists(fi.FullName) || !File.Exists(fi_pkt.FullName))
        return null;
      BitMap bmap_pkt = null;
      using (FileStream f = System.IO.File.OpenRead(fi_pkt.FullName))
      {
        BinaryFormatter bf = new BinaryFormatter();
        bmap_pkt = (BitMap)bf.Deserialize(f);
        f.Close();
      }
      long cnt = bmap_pkt.TrueCount;
      int[] pkts = new int[cnt];

      long next = bmap_pkt.First();
      // Walks the bitmap with First/Next, stopping after TrueCount entries or at a negative index.
      // If the walk ends early, the remaining slots stay 0; for example, if indexes 0, 1 and 4 are
      // visited, the result is {0, 1, 4}.
      for (int i = 0; i < cnt && next >= 0; ++i)
      {
        pkts[i] = (int)(next);
        next = bmap_pkt.Next(next);
      }

      return pkts;
    } // IsTransferPaused
    //=========================================================================
    // mw_FragmentWritten
    //=========================================================================
    void mw_FragmentWritten(object sender, FragmentWrittenArgs args)
    {
      // Passes on the wrapper as sender, so listeners can tell transfers apart.
      if (null != FragmentWritten)
        FragmentWritten(sender, args);
    }

    public IMMessage FindMessage(Guid id)
    {
      // Only looks up; unlike FindOrCreateMessage it never opens files.
      lock (m_pending_files)
      {
        if (m_pending_files.ContainsKey(id))
          return m_pending_files[id];
        return null;
      }
    }

    public void UnRegisterSendMessage(Guid id)
    {
      m_mps.UnregisterMessageSend(id);
    }

    public void CloseMessage(Guid mid)
    {
      MFileWrapper msg;
      lock (m_pending_files)
      {
        // An unknown id is ignored and no completed event is raised.
        if (!m_pending_files.ContainsKey(mid))
          return;
        msg = m_pending_files[mid];
        // Must run before Remove, because SerializeMessageHeader only writes for ids still in the
        // table. Monitor locks are reentrant, so taking the lock again here does not block.
        SerializeMessageHeader(mid);
        m_pending_files.Remove(mid);
      }
      // A new delegate for the same method and target compares equal, so this removes the handler
      // added in FindOrCreateMessage.
      msg.FragmentWritten -= new EventHandler<FragmentWrittenArgs>(mw_FragmentWritten);
      // Raised after the lock is released.
      FileTransferCompletedInvoke(mid, msg);
      try
      {
        // A failed delete is only logged. The .dse data file is not touched here.
        FileHelper.SecureFileDelete(Path.Combine(m_base_directory.FullName, String.Format("{0}.hdr", mid)));
      }
      catch
      {
        Console.Out.WriteLine("	[{0}] Cannot delete Header file after file complete!!", mid);
      }
    }

    public void UnregisterMessage(IMMessage msg)
    {
      Assert.IsValid(msg, "invalid_message");
      // Listeners are told before the entry is removed and the message closed.
      if (null != MessageUnregistered)
        MessageUnregistered(this, new MessageEventArgs(msg));
      lock (m_pending_files)
      {
        if (m_pending_files.ContainsKey(msg.Id))
          m_pending_files.Remove(msg.Id);
        //===============
        // Remove the Serialization file
        //===============
        msg.Close();
        UnregisterHelper.Unregister(m_base_directory.FullName, msg.Id);
      }
    }

    public void SerializeMessageHeader(Guid id)
    {
      // An empty id writes nothing.
      if (id == Guid.Empty)
        return;
      lock (m_pending_files)
      {
        if (m_pending_files.ContainsKey(id))
        {
          MFileWrapper msg = m_pending_files[id];
          FileInfo fi = new FileInfo(Path.Combine(m_base_directory.FullName, String.Format("{0}.hdr", id)));
          using (FileStream fs = fi.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
          {
            BinaryFormatter bf = new BinaryFormatter();
            // Only the ReceivedPackets bitmap is stored; FindOrCreateMessage and IsTranferPaused
            // read it back as a BitMap.
            bf.Serialize(fs, msg.ReceivedPackets);
            fs.Close();
          }
        }
      }
    }

    public void LostMessage(Guid id)
    {
      lock (m_pending_files)
      {
        if (m_pending_files.ContainsKey(id))
        {
          // Saves progress before closing, so a later FindOrCreateMessage for this id finds the
          // .hdr and resumes.
          SerializeMessageHeader(id);
          System.Console.Out.WriteLine("\n\n\t\t Lost Message [{0}] \n\n", id);
          MFileWrapper msg = m_pending_files[id];
          if (null != msg)
            msg.Close();
          m_pending_files.Remove(id);
        }
      }
    }

    public void Close()
    {
      // Only traces. Pending entries and their streams are left as they are.
      Trace.WriteLineIf(Global.Data.DebugMode, "FileTransfert channel stopped");
    }
    #endregion
  }
}
