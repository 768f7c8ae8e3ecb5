using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CeLib;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.CalneDex.Remotable;
using Com.EltaNex.Common.Configuration;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.P2P;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.Common.VirtualSpaceService;
using SEInterfaces;
using SEInterfaces.Remotable;

namespace ZalreTix.Tests
{
    /// <summary>
    /// CoreHost &lt;data folder&gt; &lt;scenario&gt;: the core started as the desktop's SESrv starts it
    /// (InitPrimaryLayer, InitVss, InitSEComponents) on a new database in the data folder, then the
    /// scenario; prints "RESULT " and what it saw, exits 0 (the services' threads are foreground).
    /// </summary>
    static class CoreHost
    {
        static IPeer me;
        static string dir;

        static void Main(string[] args)
        {
            dir = args[0];
            if (args[1] == "wan")
                AppConfigManager.UserDataPath = dir; // the profile's settings (relay, meeting point), as the wizard names them
            me = CoreStart.Start(dir);
            List<string> seen = new List<string>();
            if (args[1] == "wan")
                Wan(seen, args[2], args[3]);
            else if (args[1] == "documents")
                Documents(seen);
            else if (args[1] == "invite")
                Invite(seen);
            else if (args[1] == "permissions")
                Permissions(seen);
            else if (args[1] == "password")
                Password(seen);
            else if (args[1] == "recyclebin")
                RecycleBin(seen);
            else if (args[1] == "remote")
                RemoteGroups(seen);
            else
                Refusals(seen);
            Console.WriteLine("RESULT " + string.Join("|", seen));
            Console.Out.Flush();
            Environment.Exit(0);
        }


        static IGroup NewGroup(string name)
        {
            return GroupServiceSingleton.Get().CreateGroup(name, "", GroupType.NORMAL, new List<IPeer> { me }, null, "", false);
        }

        static IDocument NewDocument(IFolder f, string name, string text)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, text);
            return f.AddDocument(file, "", null);
        }

        static void Documents(List<string> seen)
        {
            IGroup g = NewGroup("Team");
            IFolder specs = g.RootFolder.AddFolder("Specs", "", null);
            IDocument d = NewDocument(specs, "a.txt", "hello");
            // the folder and document come back from the database through the mapping
            seen.Add(g.AccessGranted.ToString());
            seen.Add(FolderServiceSingleton.Get().LoadFolderById(specs.Id).Name);
            seen.Add(specs.Documents.Count.ToString());

            using (MemoryStream c = new MemoryStream())
            {
                d.CheckOut(c, null, "editing");
                seen.Add(Encoding.UTF8.GetString(c.ToArray()));
            }
            seen.Add(d.IsCheckOutByPeer(me.Id).ToString());
            IRelease v1 = d.CheckIn(new MemoryStream(Encoding.UTF8.GetBytes("hello v1")), "v1");
            seen.Add(v1.Sequence.ToString());
            seen.Add(d.IsCheckedOut.ToString());
            seen.Add(DocumentServiceSingleton.Get().LoadDocumentById(d.Id).ReleaseHistory.Count.ToString());
            // the checked-in release is the reference, also as read back from the database; the
            // first release's content is rebuilt from it
            IRelease stored = (IRelease)ObjectServiceSingleton.Get().ExtractTempObject(null, typeof(Release), v1.Id);
            seen.Add(((stored.Characteristics & RelCharact.Reference) == RelCharact.Reference).ToString());
            using (MemoryStream c = new MemoryStream())
            {
                d.GetRelease(c, d.ReleaseHistory.Find(r => r.Sequence == 0));
                seen.Add(Encoding.UTF8.GetString(c.ToArray()));
            }

            d.Delete();
            seen.Add(d.IsDeleted.ToString());
            seen.Add(g.DeletedObject.Exists(o => o.Id == d.Id).ToString());
            d.Undelete();
            seen.Add(d.IsDeleted.ToString());
            seen.Add(g.DeletedObject.Count.ToString());
        }

        /// <summary>
        /// A right set for a peer on a folder holds for the documents in it that have none of their own;
        /// the default right of the group (every peer) holds for the others. Rights: read, write, delete, change right.
        /// </summary>
        static void Permissions(List<string> seen)
        {
            IGroup g = NewGroup("Rights");
            IFolder specs = g.RootFolder.AddFolder("Specs", "", null);
            IDocument d = NewDocument(specs, "p.txt", "p");
            Guid bob = Guid.NewGuid(), carol = Guid.NewGuid();
            PermissionManager.AddOrUpdatePermission(new Permission(specs.Id, bob, 1 << (int)RightEnum.Read));
            Permission pb = PermissionManager.GetPermission(d.Id, SEObjectTypes.Document, bob);
            Permission pc = PermissionManager.GetPermission(d.Id, SEObjectTypes.Document, carol);
            seen.Add(pb.hasPerm(RightEnum.Read) + "," + pb.hasPerm(RightEnum.Write) + "," + pb.hasPerm(RightEnum.Delete));
            seen.Add(pc.Perm == PermissionManager.GetPermission(g.RootFolder.Id, SEObjectTypes.Folder, Guid.Empty).Perm ? "default" : pc.Perm.ToString());
            // a right of the document's own wins over the folder's
            PermissionManager.AddOrUpdatePermission(new Permission(d.Id, bob, (1 << (int)RightEnum.Read) | (1 << (int)RightEnum.Delete)));
            seen.Add(PermissionManager.GetPermission(d.Id, SEObjectTypes.Document, bob).hasPerm(RightEnum.Delete).ToString());
        }

        /// <summary>
        /// A document deleted in one group: that group's recycle bin holds it, the other group's is empty.
        /// </summary>
        static void RecycleBin(List<string> seen)
        {
            IGroup g = NewGroup("Bin"), other = NewGroup("Clean");
            NewDocument(g.RootFolder, "r.txt", "r").Delete();
            seen.Add(GroupServiceSingleton.Get().IsRecycleBinEmpty(g.Id) + "," + GroupServiceSingleton.Get().IsRecycleBinEmpty(other.Id));
        }

        /// <summary>
        /// The remote group service (what the desktop's remote factory gives Explorer): the known groups
        /// asked by type, public (an unmoderated group), not public (a moderated one) and both.
        /// </summary>
        static void RemoteGroups(List<string> seen)
        {
            NewGroup("Open");
            GroupServiceSingleton.Get().CreateGroup("Board", "", GroupType.MODERATED, new List<IPeer> { me }, me, "", false);
            IRemoteGroupService rgs = RemoteGroupService.Get();
            foreach (TypeOfGroup t in new[] { TypeOfGroup.PUBLIC, TypeOfGroup.NOT_PUBLIC, TypeOfGroup.PUBLIC | TypeOfGroup.NOT_PUBLIC })
            {
                List<string> names = new List<IRemoteGroup>(rgs.GetKnownGroups(t)).ConvertAll(g => g.Name);
                names.Sort();
                seen.Add(string.Join(",", names));
            }
        }

        /// <summary>
        /// A group with a password, created and joined: its key and IV stored encrypted with the password;
        /// RealKey and RealIV the clear ones, as the password check decrypts them (043 GroupLogic).
        /// </summary>
        static void Password(List<string> seen)
        {
            IGroup g = GroupServiceSingleton.Get().CreateGroup("Vault", "", GroupType.NORMAL, new List<IPeer> { me }, null, "harbour123", true);
            SymmetricAlgorithm sa = SymmetricAlgorithm.Create("RC2");
            sa.Key = SymmetricHelper.CreatePasswordKey("harbour123", "RC2", "SHA1");
            byte[] iv = new byte[8];
            Array.Copy(g.Id.ToByteArray(), iv, 8);
            sa.IV = iv;
            seen.Add(g.PasswordRequired + "," + g.AccessGranted + "," + g.IsMember(me));
            seen.Add(Convert.ToBase64String(SymmetricHelper.DeCryptData(sa, g.Key, 0, g.Key.Length)) == Convert.ToBase64String(g.RealKey) ? "key" : "other key");
            seen.Add(Convert.ToBase64String(SymmetricHelper.DeCryptData(sa, g.IV, 0, g.IV.Length)) == Convert.ToBase64String(g.RealIV) ? "iv" : "other iv");
        }

        static void Invite(List<string> seen)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
            IPeer bob = PeerServiceSingleton.Get().CreatePeer(Guid.NewGuid(), "bob", "", "peer B", rsa.ToXmlString(false));
            bob.CommitLocally();
            IGroup g = GroupServiceSingleton.Get().CreateGroup("Pair", "", GroupType.NORMAL, new List<IPeer> { me, bob }, null, "", false);
            seen.Add(g.IsMember(bob).ToString());

            // what A does to the group's folders and documents is logged for B (redo log), by method index
            IFolder specs = g.RootFolder.AddFolder("Specs", "", null);
            IDocument d = NewDocument(specs, "c.txt", "shared");
            d.CheckOut(new MemoryStream(), null, "editing");
            d.CheckIn(new MemoryStream(Encoding.UTF8.GetBytes("shared v1")), "v1");
            d.Delete();
            NewDocument(specs, "e.txt", "other").CheckOut(new MemoryStream(), null, "editing");
            Guid folders = ObjectServiceSingleton.Get().FindEntityMapping(typeof(FolderManager)).TypeId;
            Guid documents = ObjectServiceSingleton.Get().FindEntityMapping(typeof(DocumentManager)).TypeId;
            List<string> logged = new List<string>();
            using (DbDataReader r = DbManager.ExecuteReader(null, "SELECT type_id, method_id FROM t_redo_log WHERE fk_group_id=@gid AND (type_id=@f OR type_id=@d) ORDER BY invoke_date",
                DbManager.GetDbParameter("@gid", g.Id), DbManager.GetDbParameter("@f", folders), DbManager.GetDbParameter("@d", documents)))
                while (r.Read())
                    logged.Add((r.GetGuid(0) == folders ? "F" : "D") + r.GetInt32(1));
            seen.Add(string.Join(",", logged));
        }

        /// <summary>
        /// wan &lt;other's name&gt; &lt;shared folder&gt;: what SESrv does with a new profile: its WAN registration (the wizard's
        /// RegisterOnWAN), the peer monitor's start, behind the checks the networking and the Ready state;
        /// then, once on the relay, the registration's status, the Find pane's searches of the other's name
        /// and of a name nobody has, the found peer (once the other has searched too: a known peer is no
        /// longer listed) taken as a trusted contact and the link to it.
        /// </summary>
        static void Wan(List<string> seen, string other, string shared)
        {
            try { seen.Add(PeerMonitor.RegisterOnWAN(me.Name, me.Description, me.PublicKey) ? "registered" : "not registered"); }
            catch (Exception e) { seen.Add("registration failed: " + e.Message); }
            PeerMonitor.Start();
            VirtualSpaceServiceSingleton.Get().StartNetworking();
            Data.State = Data.SEState.Ready;
            for (int i = 0; i < 300 && !Com.EltaNex.Relay.RalsaTix.IsConnectedToRelay; i++)
                Thread.Sleep(100);
            seen.Add("relay " + Com.EltaNex.Relay.RalsaTix.IsConnectedToRelay);
            seen.Add("status " + PeerMonitor.IsRegisterOnWeb(Data.PeerId));
            IPeer found = null;
            for (int i = 0; i < 300 && found == null; i++, Thread.Sleep(100))
                foreach (Dictionary<string, string> peer in PeerMonitor.SearchPeerOnWAN(other))
                    found = PeerServiceSingleton.Get().CreatePeer(new Guid(peer["id"]), peer["name"], null, peer["description"], peer["pk"]);
            seen.Add("found " + (found == null ? "none" : found.Name));
            seen.Add("nobody " + PeerMonitor.SearchPeerOnWAN("nobody-has-this-name").Count);
            File.WriteAllText(Path.Combine(shared, me.Name + ".searched"), "");
            for (int i = 0; i < 600 && !File.Exists(Path.Combine(shared, other + ".searched")); i++)
                Thread.Sleep(100);
            if (found == null)
                return;
            // taken as a contact after the other has taken us (as an accepted request goes): two peers
            // dialling each other at once through the relay fail each other's identity check
            for (int i = 0; i < 300 && !File.Exists(Path.Combine(shared, other + ".trusted")); i++)
                Thread.Sleep(100);
            Thread.Sleep(2000);
            found.Characteristics |= PeerCharacteristic.TRUSTED_PEER;
            found.CommitLocally();
            bool linked = false;
            for (int i = 0; i < 300 && !linked; i++, Thread.Sleep(100))
            {
                StringWriter links = new StringWriter();
                TextWriter stdout = Console.Out;
                Console.SetOut(links);
                SEP2PConnectionManager.Instance.Dump();
                Console.SetOut(stdout);
                linked = Regex.IsMatch(links.ToString(), "o " + found.Id + " (=>=>|<=<=) Relay");
            }
            seen.Add(linked ? "linked" : "no link");
            // the link stays until the other has seen it too
            File.WriteAllText(Path.Combine(shared, me.Name + ".done"), "");
            for (int i = 0; i < 300 && !File.Exists(Path.Combine(shared, other + ".done")); i++)
                Thread.Sleep(100);
        }

        static void Refusals(List<string> seen)
        {
            IGroup g = NewGroup("Names");
            IDocument d = NewDocument(g.RootFolder, "b.txt", "b");
            g.RootFolder.AddFolder("Docs", "", null);
            // a check-in needs a check-out by this peer
            try { d.CheckIn(new MemoryStream(new byte[] { 1 }), "no"); } catch (Exception e) { seen.Add(e.GetType().Name); }
            seen.Add(d.ReleaseHistory.Count.ToString());
            // a name stands once in a folder, a group name once
            try { g.RootFolder.AddFolder("Docs", "", null); } catch (Exception e) { seen.Add(e.GetType().Name); }
            try { NewDocument(g.RootFolder, "b.txt", "again"); } catch (Exception e) { seen.Add(e.GetType().Name); }
            try { NewGroup("Names"); } catch (Exception e) { seen.Add(e.GetType().Name); }
        }
    }
}
