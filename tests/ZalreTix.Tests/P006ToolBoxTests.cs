using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Xunit;
using Assert = Xunit.Assert;
using TB = Com.EltaNex.Common.ToolBox;

namespace ZalreTix.Tests
{
    public class P006ToolBoxTests
    {
        [Fact]
        public void Assert_ThrowsArgumentErrorsForArgumentsAndInvalidStateForTheRest()
        {
            // Argument checks throw the Argument family of exceptions. State, IsValid and True
            // throw InvalidStateException.
            Assert.Throws<ArgumentNullException>(() => TB.Assert.Argument(null, "a"));
            Assert.Throws<ArgumentException>(() => TB.Assert.String("  ", "s"));
            // Zero is not a natural positive.
            Assert.Throws<ArgumentOutOfRangeException>(() => TB.Assert.NaturalPositive(0, "w"));
            Assert.Throws<InvalidStateException>(() => TB.Assert.State(null, "m_x"));
            Assert.Throws<InvalidStateException>(() => TB.Assert.IsValid(null, "cannot_create"));
            Assert.Throws<InvalidStateException>(() => TB.Assert.True(1 > 2, "idx"));
            TB.Assert.Argument(Guid.Empty, "gid");
            TB.Assert.False(false);
        }

        [Fact]
        public void WriterLock_KeepsOtherThreadsOutUntilDisposed_AndUpgradesAReader()
        {
            ReaderWriterLock rwl = new ReaderWriterLock();
            // Starts true, so the assertion below fails if the reader got in.
            bool readElsewhere = true;
            using (new WriterLock(rwl))
            {
                // A reader on another thread with a 50 ms timeout. ReaderWriterLock signals a
                // timeout with ApplicationException, which sets readElsewhere false.
                Thread t = new Thread(() => { try { new ReaderLock(rwl, 50).Dispose(); } catch (ApplicationException) { readElsewhere = false; } });
                t.Start(); t.Join();
            }
            Assert.False(readElsewhere);
            // Disposing the WriterLock released it.
            Assert.False(rwl.IsWriterLockHeld);

            using (new ReaderLock(rwl))
            {
                // Taken while the reader lock is held, so it is an upgrade. On dispose the reader
                // lock is held again.
                using (new WriterLock(rwl, 1000)) Assert.True(rwl.IsWriterLockHeld);
                Assert.True(rwl.IsReaderLockHeld);
            }
            Assert.False(rwl.IsReaderLockHeld);
        }

        [Fact]
        public void Crypto_AesSymmetricAndRsaRoundTrip()
        {
            // 250 bytes is not a whole number of 16-byte AES blocks, so the padding has to
            // round-trip too.
            byte[] plain = Encoding.UTF8.GetBytes(new string('x', 250));
            byte[] salt = Guid.NewGuid().ToByteArray();
            MemoryStream enc = new MemoryStream();
            using (CryptoStream cs = AES.GetEncryptStream(enc, "pwd", salt)) cs.Write(plain, 0, plain.Length);
            MemoryStream dec = new MemoryStream();
            CryptoStream ds = AES.GetDecryptStream(dec, "pwd", salt);
            // enc was closed along with cs. ToArray still works on a closed MemoryStream.
            byte[] c = enc.ToArray();
            ds.Write(c, 0, c.Length);
            // Without this the last block stays in the CryptoStream and its padding is not
            // removed.
            ds.FlushFinalBlock();
            Assert.Equal(plain, dec.ToArray());

            SymmetricAlgorithm sa = SymmetricAlgorithm.Create("RC2");
            sa.Key = SymmetricHelper.CreatePasswordKey("pwd", "RC2", "SHA1");
            sa.IV = new byte[8];
            // Only bytes 0 to 39 are encrypted, so decryption gives 40 'x'.
            byte[] k = SymmetricHelper.CryptData(sa, plain, 0, 40);
            Assert.Equal(Encoding.UTF8.GetBytes(new string('x', 40)), SymmetricHelper.DeCryptData(sa, k, 0, k.Length));

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
            // The public key encrypts. The private key XML (true) decrypts below.
            byte[] r = new RSAHelper(117).Encrypt(rsa.ToXmlString(false), plain, 0, plain.Length);
            // 250 bytes in pieces of 117 make 3 pieces (117, 117, 16). Each becomes one 128-byte
            // block for a 1024-bit key: 3 × 128 = 384.
            Assert.Equal(3 * 128, r.Length);
            Assert.Equal(plain, new RSAHelper(117).Decrypt(rsa.ToXmlString(true), r, 0, r.Length));
        }

        [Fact]
        public void CryptoManager_CryptsForAGroupOrAPeer_AndRefusesWithoutAKey()
        {
            AbstractCryptoManager cm = AbstractCryptoManager.GetManager();
            Guid gid = Guid.NewGuid(), pid = Guid.NewGuid();
            Rijndael r = Rijndael.Create();
            cm.AddGroup(gid, r.Key, r.IV);
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
            cm.AddPeer(pid, rsa.ToXmlString(true), rsa.ToXmlString(false));
            byte[] plain = Encoding.UTF8.GetBytes("method args");
            // Data for a group and a peer comes back unchanged.
            Assert.Equal(plain, cm.DeCryptData(gid, pid, cm.EncryptData(gid, pid, plain)));
            Assert.Equal(plain, cm.DeCryptData(Guid.Empty, pid, cm.EncryptData(Guid.Empty, pid, plain)));
            // The hash is 16 bytes.
            Assert.Equal(16, cm.ComputeHash(plain).Length);
            cm.RemoveGroup(gid);
            Assert.Null(cm.GetGroup(gid));
            // With the group removed, encrypting for it throws CreditNotFoundException.
            Assert.Throws<CreditNotFoundException>(() => cm.EncryptData(gid, pid, plain));
            cm.AddPeer(pid, "", rsa.ToXmlString(false));
            Assert.Throws<CreditNotFoundException>(() => cm.DeCryptData(Guid.Empty, pid, plain));
        }

        [Fact]
        public void BitMap_WalksItsSetBits_AndSurvivesSerialization()
        {
            BitMap b = new BitMap(70);
            // All 70 bits are set, then bits 0 and 1 cleared: 68 set, 2 clear.
            b.Fill(true);
            b[0] = false; b[1] = false;
            MemoryStream m = new MemoryStream();
            Com.EltaNex.Common.Serialization.SerializationHelper.SerializeObject(m, b);
            // Rewind before reading the object back.
            m.Position = 0;
            BitMap c = (BitMap)Com.EltaNex.Common.Serialization.SerializationHelper.DeserializeObject(m);
            Assert.Equal(68, c.TrueCount);
            Assert.Equal(2, c.FalseCount);
            // The first set bit is bit 2.
            Assert.Equal(2, c.First());
            // Bit 69 is the last one, so nothing is set after it.
            Assert.Equal(-1, c.Next(69));
            Assert.Equal(3, c.SizeIndex);
        }

        [Fact]
        public void BlockingQueue_EnqueueWaitsWhileFull_EvenUnderTheCallersLock()
        {
            BlockingQueue<int> q = new BlockingQueue<int>(1);
            q.Enqueue(1);
            // Takes q's monitor before calling Enqueue, which then has to wait because the queue
            // is full.
            Thread t = new Thread(() => { lock (q) q.Enqueue(2); });
            t.Start();
            // Still blocked after 200 ms, since the queue of one already holds an item.
            Assert.False(t.Join(200));
            // This lock is only obtained if the waiting Enqueue gave up q's monitor. Dequeuing
            // then makes room for 2.
            lock (q) Assert.Equal(1, q.Dequeue());
            Assert.True(t.Join(2000));
            Assert.Equal(2, q.Peek());
        }

        [Fact]
        public void WaitForm_StaysHiddenUntilEverySuspensionIsResumed()
        {
            WaitFormManager.Visible = true;
            // The wait form is the last form opened.
            System.Windows.Forms.Form f = System.Windows.Forms.Application.OpenForms[System.Windows.Forms.Application.OpenForms.Count - 1];
            Assert.True(f.Visible);
            // Suspensions are counted: two suspends need two resumes before the form shows again.
            WaitFormManager.SuspendVisibility();
            WaitFormManager.SuspendVisibility();
            WaitFormManager.ResumeVisibility();
            Assert.False(f.Visible);
            WaitFormManager.ResumeVisibility();
            Assert.True(f.Visible);
            WaitFormManager.CloseWaitForm();
            // Closing disposes the form.
            Assert.True(f.IsDisposed);
            Assert.False(WaitFormManager.Visible);
        }

        [Fact]
        public void FileHelper_OnATempTree()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tb" + Guid.NewGuid().ToString("N"));
            string sub = Path.Combine(dir, "sub");
            Directory.CreateDirectory(sub);
            string f = Path.Combine(sub, "a.txt");
            File.WriteAllText(f, "a");
            // The file stays read-only up to the delete below.
            FileHelper.SetReadOnly(f);
            Assert.True(FileHelper.IsReadOnly(f));
            string empty = Path.Combine(dir, "empty");
            Directory.CreateDirectory(empty);
            // Recursive with EmptyDirectories: the file and the empty folder are listed, but not
            // sub (it holds a file) and not dir.
            Assert.Equal(new[] { empty, f }, FileHelper.GetFilesAndDirectories(new[] { dir }, true, FilesAndDirectoriesOptions.EmptyDirectories).OrderBy(p => p));
            // OnlyTopLevelDirectory gives back the folder passed in, not its contents.
            Assert.Equal(new[] { dir }, FileHelper.GetFilesAndDirectories(new[] { dir }, true, FilesAndDirectoriesOptions.OnlyTopLevelDirectory | FilesAndDirectoriesOptions.IncludeFiles));

            string zip = Path.Combine(dir, "a.zip");
            // Zip entries keep times to 2 seconds, so an even second comes back unchanged.
            DateTime date = new DateTime(2020, 5, 17, 10, 30, 0);
            // The part after '|' is the folder inside the zip. The leading slash is dropped, as
            // the entry name shows.
            FileHelper.CreateZipFile(new[] { f + "|/Group/Sub" }, new[] { date }, zip);
            using (ICSharpCode.SharpZipLib.Zip.ZipFile z = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
            {
                Assert.Equal("Group/Sub/a.txt", z[0].Name);
                Assert.Equal(date, z[0].DateTime);
            }
            // The file is still read-only here, and it is deleted all the same.
            Assert.True(FileHelper.TrySecureFileDelete(f, true));
            Assert.False(File.Exists(f));
            // A drive root is refused.
            Assert.Throws<IllegalPathException>(() => FileHelper.SecureDirDelete(Path.GetPathRoot(dir), true));
            FileHelper.SecureDirDelete(dir, true);
            Assert.False(Directory.Exists(dir));
        }
    }
}
