/*
 * Routes incoming network messages by their first byte: FileTransfertMessage and FileMessage
 * frames are decoded here, and any other id returns false so the message is left unhandled. For
 * requests from a peer, the handler raises TransferInfoRequired or TransferContentRequired with an
 * object that subscribers fill in, then replies through NetworksManager.SendToPeer. Version info,
 * cannot-send notices and received file bytes are passed to the UniCastTransferManager given to
 * the constructor. The two request delegates are held in fields that the event accessors and
 * Dispose change under lock(this), and Dispose also unregisters the handler from NetworksManager.
 */
using System;

using Com.DrareNor.Network;
using Com.DrareNor.Network.Message;
using Com.EltaNex.Common.FileTransfer.Message;
using UniCastTransferManager = Com.EltaNex.Common.P2P.UniCastTransferManager;
using MonoTorrent.BEncoding;
using System.Threading;

namespace Com.EltaNex.Common.FileTransfer.Handler
{
	public class FTMsgHandler : INetMessageHandler, IDisposable
	{
		/// <summary>
		/// Receives the decoded results and also owns the FileFragmentWritten event that this class
		/// only forwards.
		/// </summary>
		readonly UniCastTransferManager m_uft = null;

		public FTMsgHandler(UniCastTransferManager uft)
		{
			m_uft = uft;
		}

		public void Dispose()
		{
			NetworksManager.Instance.UnregisterMessageHandler(this);
			// Taking the same lock as the add/remove accessors drops every subscriber in one step.
			lock (this)
			{
				m_requestInfoHandler = null;
				m_requestContentHandler = null;
			}
		}



		/// <summary>
		/// Subscriptions go straight to the manager's event, so this class keeps no delegate of its
		/// own for it.
		/// </summary>
		public event FileTransfertVariationHandler FileFragmentWritten
		{
			add { m_uft.FileFragmentWritten += value; }
			remove { m_uft.FileFragmentWritten -= value; }
		}





		/// <summary>
		/// The subscriber gets a TransferInfo built from the group and content ids and fills its
		/// Properties; TryHandle then reads "brid", "rsize" and "rsign" from them.
		/// </summary>
		public event EventHandler<TransferInfo> TransferInfoRequired
		{
			add { lock (this) { m_requestInfoHandler += value; } }
			remove { lock (this) { m_requestInfoHandler -= value; } }
		}
		EventHandler<TransferInfo> m_requestInfoHandler;



		/// <summary>
		/// The subscriber sets Content to the bytes that are sent back as a SimpleFileReceived
		/// message.
		/// </summary>
		public event EventHandler<TransferContent> TransferContentRequired
		{
			add { lock (this) { m_requestContentHandler += value; } }
			remove { lock (this) { m_requestContentHandler -= value; } }
		}
		EventHandler<TransferContent> m_requestContentHandler;




		#region INetMessageHandler Members

		public bool TryHandle(ConnectionContext ctxt, AMessageHeader head, byte[] msg)
		{
			// The whole array becomes the segment, so its first byte must be the message id.
			return TryHandle(ctxt, head, new ArraySegment<byte>(msg));
		}


		/// <summary>
		/// Returns false only when the first byte matches neither message id; exceptions thrown
		/// while decoding or handling are traced and the method still returns true.
		/// </summary>
		public bool TryHandle(ConnectionContext ctxt, AMessageHeader head, ArraySegment<byte> msg)
		{
			bool handled = true;

			try
			{
				int idx = 0;

				switch (msg.Array[msg.Offset + idx])
				{
					case FileTransfertMessage.MessageId:
						System.Console.Out.WriteLine(" > Handle File Transfer Message");

						FileTransfertMessage ftm = new FileTransfertMessage();
						// The body starts right after the id byte, so it is decoded from offset 1
						// with Count - 1 bytes, relative to the segment's own Offset.
						ftm.Decode(msg, idx + 1, msg.Count - 1);

						// Only CannotSend does anything; AskForFile and SendPieces just log, and
						// other steps are ignored.
						switch (ftm.Step)
						{
							case FileTransfertStep.AskForFile:
								System.Diagnostics.Debug.WriteLine(" !> Ask for File No more supported");
								break;

							case FileTransfertStep.SendPieces:
								Console.Out.WriteLine(" > Resend Pieces");
								break;


							case FileTransfertStep.CannotSend:
								Console.Out.WriteLine(" > Handle Cannot send from " + ctxt.PeerId);
								m_uft.CannotSend(ftm.ContentId);
								break;
						}


						break;



					case FileMessage.MessageId:
						System.Console.Out.WriteLine(" > Handle File Message");

						FileMessage fm = new FileMessage();
						fm.Decode(msg, idx + 1, msg.Count - 1);

						Guid cid = fm.ContentId;
						Guid gid = fm.GroupId;

						switch (fm.Step)
						{
							case (int)FileMessageSteps.NewVersionInfo:

                                System.Console.Out.WriteLine(" > New version Info File Message step");
                                // The manager call runs on the thread pool, and fm.BEncodedData is
                                // parsed inside that work item rather than on the receiving
                                // thread.
                                ThreadPool.QueueUserWorkItem(c =>
                                {
                                    m_uft.NewVersionInfoReceived(fm.ContentId, fm.GroupId, fm.BEncodedData);
                                });
								
								break;




							// Replies only when a TransferInfoRequired subscriber exists:
							// CannotSend if the local info has no "brid" or "rsize", the file
							// bytes if the peer's request matches the local version, and otherwise
							// the local info as NewVersionInfo.
							case (int)FileMessageSteps.AskForSimpleFileTransfer:
								try
								{
									var ti = new TransferInfo(gid, cid, true);
									if (m_requestInfoHandler != null)
									{
										m_requestInfoHandler(this, ti);

										if (ti.Properties != null && ti.Properties.ContainsKey("brid") && ti.Properties.ContainsKey("rsize"))
										{
											BEncodedDictionary d = fm.BEncodedData;
											bool sendInfo = true;

											// The request must carry the same brid, an rsize equal
											// to the local one, and the same rsign, with the local
											// rsize in 1..MAX_PIECE_LENGTH; for example a local
											// rsize of 5000 against a requested 5000 sends the
											// content, while a requested 4000 gets a
											// NewVersionInfo reply. The (int)(long) casts need
											// "rsize" boxed as a long; a boxed int throws and
											// lands in the catch below.
											if (
												(new Guid(d["brid"].ToString()) == (Guid)ti.Properties["brid"])
												&& (d.ContainsKey("rsize")) && (d.ContainsKey("rsign"))
												&& ((int)(long)ti.Properties["rsize"] > 0)
												&& ((int)(long)ti.Properties["rsize"] <= UniCastTransferManager.MAX_PIECE_LENGTH)
												&& (((BEncodedNumber)d["rsize"]).Number == (int)(long)ti.Properties["rsize"])
												&& (ti.Properties["rsign"].ToString() == d["rsign"].ToString())
												)
											{
												if (m_requestContentHandler != null)
												{
													TransferContent tc = new TransferContent(gid, cid);
													m_requestContentHandler(this, tc);
													if (tc.Content != null)
													{
														// A length that differs from rsize is only traced;
														// the content is still sent.
														if (tc.Content.Length != (int)(long)ti.Properties["rsize"])
															System.Diagnostics.Trace.WriteLine("!> Send incoherent size for " + cid + ": " + tc.Content.Length + "/" + (int)(long)ti.Properties["rsize"]);
														NetworksManager.Instance.SendToPeer(ctxt.PeerId, new FileMessage(cid, gid, (int)FileMessageSteps.SimpleFileReceived, tc.Content));
													}
												}
												// Set even when no content subscriber exists or
												// Content stays null, so nothing at all is sent in
												// that case.
												sendInfo = false;
											}

											if (sendInfo)
												NetworksManager.Instance.SendToPeer(ctxt.PeerId, new FileMessage(cid, gid, (int)FileMessageSteps.NewVersionInfo, ti.Properties));
										}
										else 
											NetworksManager.Instance.SendToPeer(ctxt.PeerId, new FileTransfertMessage(cid, gid, FileTransfertStep.CannotSend));
									}
								}
								catch (Exception ex)
								{
									System.Diagnostics.Trace.WriteLine("!> asft: " + ex);
								}

								break;


							// Unlike AskForSimpleFileTransfer, this sends nothing when "brid" or
							// "rsize" is missing.
							case (int)FileMessageSteps.AskFileInfo:
                                System.Console.Out.WriteLine(" > Ask File Info Message step");

                                var t = new TransferInfo(gid, cid, true);
								if (m_requestInfoHandler != null)
								{
									m_requestInfoHandler(this, t);
									if (t.Properties != null && t.Properties.ContainsKey("brid") && t.Properties.ContainsKey("rsize"))
                                        NetworksManager.Instance.SendToPeer(ctxt.PeerId, new FileMessage(cid, gid, (int)FileMessageSteps.NewVersionInfo, t.Properties));
								}
								
								break;




							case (int)FileMessageSteps.SimpleFileReceived:
								Console.Out.WriteLine("(!)> Simple File Message received step");
								// Only the content id and raw bytes are passed on; the group id is
								// not used.
								m_uft.SimpleFileTransfertReceived(fm.ContentId, fm.RawData);
								break;



							default:
								System.Diagnostics.Debug.WriteLine("!> Unknown File Message step");
								break;
						}


						break;

					default:
						return false;
				}
			}
			catch (Exception ex)
			{
				// Written only when Global.Data.DebugMode is true.
				System.Diagnostics.Trace.WriteLineIf(Global.Data.DebugMode, String.Format("Handle error: {0}", ex));
			}

			return (handled) ? true : false;
		}

		#endregion

	}
}
