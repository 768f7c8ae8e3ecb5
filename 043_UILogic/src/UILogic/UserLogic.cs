/*
 * Exports and imports the local user's profile as a password-protected file, creates or checks the
 * local database with that password, and shows incoming instant messages. A profile file is a
 * plain three-byte marker, a 16-byte salt, then a stream encrypted from the password and salt
 * holding a marker, length-prefixed UTF-16 properties, a marker, a length-prefixed picture, a
 * marker and the serialized peer. SaveProfile writes this layout and RestoreProfile reads it in
 * the same order, so a change to one must be mirrored in the other. Every password comes from a
 * PasswordDialogBox, and cancelling it ends the operation.
 */
using System;
using System.Text;
using Com.EltaNex.Common.UI;
using System.IO;
using System.Security.Cryptography;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.Localization;
using SEInterfaces;
using System.Windows.Forms;
using System.Diagnostics;
using Com.EltaNex.Common.Serialization;
using Com.EltaNex.Common.ToolBox;
using DBProtection.Steps;
using SEInterfaces.MsgBox;
using Com.EltaNex.Applications.Forms;

namespace UILogic
{
    /// <summary>
    /// Класс с методами работы с пользователем по импорту, экспорту его профиля.
    /// </summary>
    public class UserLogic : MarshalByRefObject, SEInterfaces.UILogic.IUserLogic
    {
        /// <summary>
        /// Для сохранения сессионности проверяемого пользователя. 
        /// Переопределение возвращает нуль.
        /// </summary>
        /// <returns>Нуль</returns>
        public override object InitializeLifetimeService()
        {
            //null обеспечивает бесконечность сессионности  получателя запроса.
            return null;
        }

        /// <summary>
        /// Internal, so instances come only from code inside this assembly.
        /// </summary>
        internal UserLogic()
        {
        }

        //------------------------------------------------------------
        private static void writeSign(Stream str)
        {
            // Marker written at the file start and before each encrypted section; checkSign reads
            // it back.
            str.WriteByte((byte)('S'));
            str.WriteByte((byte)('E'));
            str.WriteByte((byte)('|'));
        }
        //------------------------------------------------------------
        //сохранить собственный профиль
        public void SaveProfile(IPeer p, string fileName)
        {
            using (PasswordDialogBox frm = new PasswordDialogBox())
            {
                frm.Message = LocalizedString.Get("Message.GivePassword.SaveProfile");
                if (frm.ShowDialog() != DialogResult.OK)
                    return;
                using (FileStream str = new FileStream(fileName, FileMode.Create))
                {
                    writeSign(str);
                    // A new GUID yields exactly 16 fresh bytes, so each save gets its own salt and
                    // RestoreProfile reads exactly 16 bytes back.
                    Byte[] salt = Guid.NewGuid().ToByteArray();
                    str.Write(salt, 0, 16);
                    // Everything written to cs from here on is encrypted; the marker and salt
                    // before it stay readable so RestoreProfile can check them and rebuild the
                    // decrypt stream.
                    CryptoStream cs = AES.GetEncryptStream(str, frm.getPass(), salt);
                    BinaryWriter wr;
                    byte[] arr;
                    try
                    {
                        writeSign(cs);
                        wr = new BinaryWriter(cs);
                        arr = System.Text.Encoding.Unicode.GetBytes(p.Properties);
                        // The length prefix is a byte count, not a character count: UTF-16 uses
                        // two bytes per character, so "ab" is written as 4 followed by four bytes.
                        wr.Write(arr.Length);
                        wr.Write(arr, 0, arr.Length);
                        wr.Flush();
                        // wr.BaseStream is cs, so this marker is encrypted too; the Flush above
                        // pushes the writer's buffered bytes first, keeping the sections in order.
                        writeSign(wr.BaseStream);
                        arr = p.Picture;
                        if (arr != null)
                        {
                            wr.Write(arr.Length);
                            wr.Write(arr, 0, arr.Length);
                        }
                        else
                        {
                            // A missing picture is stored as length 0, which RestoreProfile turns
                            // back into null.
                            wr.Write(0);
                        }
                        wr.Flush();
                        writeSign(wr.BaseStream);
                        SerializationHelper.SerializeObject(cs, p);
                        // Writes the final padded block; without it the last bytes of the
                        // serialized peer would not reach the file.
                        cs.FlushFinalBlock();
                        cs.Close();
                    }
                    finally
                    {
                        if (cs != null) cs.Dispose();
                    }
                }
            }
        }
        //------------------------------------------------------------
        //сохранить собственный профиль
        public void SaveProfile()
        {
            string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DrareNor");
            if (!Directory.Exists(dataPath))
                Directory.CreateDirectory(dataPath);
            // The format string begins with an underscore, so names come out as profile__ followed
            // by the timestamp, e.g. profile__YYYY_MM_DD_HHMMSS.profile.
            string fileName = Path.Combine(dataPath, String.Format("profile_{0:_yyyy_MM_dd_HHmmss}.profile", DateTime.Now));
            // Saves the local peer; the password is still asked for inside the overload.
            SaveProfile(PeerServiceSingleton.Get().Local, fileName);
        }
        //------------------------------------------------------------
        //создание и возврат собственного профиля
        //сформировать БД с новым паролем
        public IPeer CreateAndSaveProfile(string name, string descr, string dataPath)
        {
            //создание пароля
            using (PasswordDialogBox frm = new PasswordDialogBox())
            {
                frm.StartPosition = FormStartPosition.CenterScreen;
                frm.Message = LocalizedString.Get("Message.GivePassword.ProtectDB");
                // Cancelling throws AbortException rather than returning null.
                if (frm.ShowDialog() != DialogResult.OK)
                    throw new AbortException();
                //создание новой пустой базы

                string mdpPath = Path.Combine(dataPath, "SEDB.mdp");
                string sdfPath = Path.Combine(dataPath, "SEDB.sdf");
                string sqlPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "install.sql");
                // Builds a new database pair in dataPath from install.sql in the startup folder,
                // using the password just entered.
                Context cont = new DBCreateContext(frm.getPass(), mdpPath, sdfPath, sqlPath, "ZalreTix_container");
                cont.Request(false);

                IPeer p = PeerServiceSingleton.Get().CreatePeer(name, descr, false);
                return p;
            }
        }
        //------------------------------------------------------------
        internal static bool checkSign(Stream str)
        {
            byte[] arr = new byte[3];
            // Fewer than three readable bytes counts as a bad marker rather than an error.
            if (str.Read(arr, 0, 3) != 3)
                return false;
            // RestoreProfile calls this at each point where SaveProfile called writeSign; true
            // needs all three bytes to match, and the stream is left after them so the next
            // section can be read.
            return arr[0] == 83 && arr[1] == 69 && arr[2] == 124;
        }
        //------------------------------------------------------------
        //восстановить собственный профиль
        //восстановить базу данных с новым паролем
        public IPeer RestoreProfile(string dataPath, string profilePath)
        {
            Peer p = null;
            string profilePathMy = Path.Combine(dataPath, "my.profile");
            using (PasswordDialogBox frm = new PasswordDialogBox())
            {
                frm.Message = LocalizedString.Get("Message.GivePassword.SaveProfile");
                // Cancelling returns null with nothing read or written.
                if (frm.ShowDialog() != DialogResult.OK)
                    return null;
                using (FileStream fs = new FileStream(profilePath, FileMode.Open))
                {
                    if (!checkSign(fs))
                        throw new InvalidOperationException("Error.invalid_profile_file");

                    byte[] salt = new byte[16];
                    // The salt follows the plain marker; a short read means a truncated file.
                    if (fs.Read(salt, 0, 16) != 16)
                        throw new InvalidOperationException("Error.invalid_profile_file");
                    using (MemoryStream file1 = new MemoryStream())
                    {
                        using (CryptoStream cs = AES.GetDecryptStream(file1, frm.getPass(), salt))
                        {
                            int v;
                            byte[] arr = new byte[8192];
                            // Feeds the whole encrypted remainder through the decrypt stream in
                            // 8192-byte chunks; the plaintext collects in file1.
                            while ((v = fs.Read(arr, 0, arr.Length)) > 0)
                            {
                                cs.Write(arr, 0, v);
                            }
                            cs.FlushFinalBlock();
                            // Writing left file1 positioned at its end, so it is rewound before
                            // parsing.
                            file1.Seek(0, SeekOrigin.Begin);
                            // A bad inner marker rejects content that did not decrypt to the
                            // expected layout.
                            if (!checkSign(file1))
                                throw new InvalidOperationException("Error.invalid_profile_file");
                            BinaryReader b = new BinaryReader(file1);

                            v = b.ReadInt32();
                            string props = System.Text.Encoding.Unicode.GetString(b.ReadBytes(v));
                            if (!checkSign(b.BaseStream))
                                throw new InvalidOperationException("Error.invalid_profile_file");

                            v = b.ReadInt32();
                            byte[] pict = null;
                            // Length 0 leaves pict null, matching a profile saved without a
                            // picture.
                            if (v > 0)
                                pict = b.ReadBytes(v);
                            if (!checkSign(b.BaseStream))
                                throw new InvalidOperationException("Error.invalid_profile_file");

                            try
                            {
                                // A deserialization failure, or a result that is not a Peer,
                                // leaves p null and ends in the same invalid-file error below.
                                p = SerializationHelper.DeserializeObject(file1) as Peer;
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(String.Format("Cannot deserialize profile: {0}", ex));
                                // like invalid_profile_file
                            }
                            if (p == null || String.IsNullOrEmpty(props))
                                throw new InvalidOperationException("Error.invalid_profile_file");

                            // The separately stored properties and picture overwrite whatever the
                            // serialized peer carried.
                            p.Properties = props;
                            p.Picture = pict;

                            p.IsRestoring = true;
                            cs.Close();
                        }
                        file1.Close();
                    }
                }
                //формирование и проверка базы

                string mdpPath = Path.Combine(dataPath, "SEDB.mdp");
                string sdfPath = Path.Combine(dataPath, "SEDB.sdf");
                string sqlPath = Path.Combine(Application.StartupPath, "install.sql");
                // An existing database must already accept this password, otherwise the profile is
                // refused; when none exists, a new one is created with it, so the profile password
                // becomes the database password.
                if (File.Exists(sdfPath))
                {
                    Context cont = new StartAppContext(mdpPath, "ZalreTix_container", "Data Source=\"" + sdfPath + "\"");
                    if (!cont.IsPasswordCorrect(frm.getPass()))
                    {
                        MessageBoxHelper.Get().ShowAlert("Error.ProfileNotCompatibleDB");
                        return null;
                    }
                }
                else
                {
                    Context cont = new DBCreateContext(frm.getPass(), mdpPath, sdfPath, sqlPath, "ZalreTix_container");
                    cont.Request(false);
                }
                // Keeps a copy as my.profile in dataPath; the case-insensitive compare avoids
                // copying the file onto itself when the restore came from that copy.
                if (String.Compare(profilePathMy, profilePath, true) != 0)
                {
                    File.Copy(profilePath, profilePathMy, true);
                }
                return p;
            }
        }
        //------------------------------------------------------------

        public void ShowMessage(IInstantMessage msg, IntPtr ownerHandle)
        {
            if (msg == null)
                return;

            // Re-enters itself on the owner's thread when called from another one; a zero handle,
            // or one with no matching control, shows the form on the calling thread.
            if (ownerHandle != IntPtr.Zero)
            {
                Control owner = Control.FromHandle(ownerHandle);
                if (owner != null && owner.InvokeRequired)
                {
                    owner.Invoke(new MethodInvoker(() => ShowMessage(msg, ownerHandle)));
                    return;
                }
            }
            MessageForm frm = new MessageForm();
            // Only a message with content and a non-empty Id gets a sender line: the localized
            // sender, or ?? when the peer isn't found, plus the receive time in local time.
            if (msg.Content != null && msg.Id != Guid.Empty)
            {
                IPeer peer = PeerServiceSingleton.Get().LoadPeerById(msg.From);
                frm.Title = LocalizedString.Get("msg_title");
                frm.Comment = " ("+ msg.DateReceive.ToLocalTime().ToString()+ ")";
                if (peer != null)
                    frm.Comment = LocalizedString.Get("msg_from_title", peer) + frm.Comment;
                else
                    frm.Comment = LocalizedString.Get("msg_from_title", "??") + frm.Comment;
                frm.Message = msg;
                frm.SendRequired += new EventHandler<MessageAnswerEventArgs>(OnSendRequired);
            }
            else
            {
                frm.Title = LocalizedString.Get("msg_title");
                frm.SendRequired += new EventHandler<MessageAnswerEventArgs>(OnSendRequired);
            }
            // Shown modeless so the call returns at once, then flashed to draw attention.
            frm.Show();
            frm.StartFlash();
        }

        private void OnSendRequired(object sender, MessageAnswerEventArgs e)
        {
            // Replies go to the sender of the source message; failures are traced rather than
            // thrown, so an error never escapes the form's event.
            try
            {
                IPeer p = PeerServiceSingleton.Get().LoadPeerById(e.Source.From);
                if (p != null)
                    p.SendMessage(e.Content);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("oarqrd: " + ex);
            }
        }
    }
}
