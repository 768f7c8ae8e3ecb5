using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Threading;
using System.Runtime.CompilerServices;

using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.SearchEngine;
using Com.EltaNex.Common.PeerService;
using Com.EltaNex.Common.VirtualSpaceService;
using Com.EltaNex.Common.DocumentService;
using Com.EltaNex.Common.CalneDex;
using Com.EltaNex.Common.FolderService;
using Com.EltaNex.Common.FileTransfer;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Global;
using Com.EltaNex.Common.TimeService;
using Com.EltaNex.Common.Db;
using Com.EltaNex.Common.Db.Access;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.Exceptions;
using Com.EltaNex.Common.ToolBox.Security.Cryptography;
using Com.EltaNex.Common.CalneDex.Permissions;
using Com.EltaNex.Common.CalneDex.SearchEngine;
using SEInterfaces;

/**
 * NO OPERATIONS ON GROUP FILES
 * BUT ON GROUP OBJECTS
 *
 */
namespace Com.EltaNex.Common.GroupService
{
  #region GroupManager
  /**
   * @~french
   * @brief Gestionnaire de groupe.
   *
   * Virtualiser cette singleton permet de controler toutes les actions sur les groupes.
   */
  [Virtualize]
  public class GroupManager : SEService, IGroupService, ICausalityManager
  {

    /**
     * @~french
     * @brief Nom de l'algorithme de cryptage symétrique par défaut.
     *
     * "Rijndael"
     */
    public static readonly string SYMALGO_NAME;

    /**
     * @~french
     * @brief Nom de l'algorithme de cryptage symétrique utilisée pour les mots de passe.
     *
     * "RC2"
     */
    public static readonly string SYMALGO_NAME_PWD;

    /**
     * @~french
     * @brief Nom de l'algorithme de hash par défaut.
     *
     * "MD5"
     */
    public static readonly string HASH_ALGO_NAME;

    /**
     * @~french
     * @brief Taille par défaut de la clef de l'algorithme de cryptage symétrique.
     */
    public static readonly int SYMALGO_KEY_SIZE;
    /**
     * @~french
     * @brief Taille par défaut d'un bloc de l'algorithme de cryptage symétrique.
     */
    public static readonly int SYMALGO_BLOCK_SIZE;

    static GroupManager()
    {
      SYMALGO_NAME = "Rijndael";
      SYMALGO_NAME_PWD = "RC2";
      HASH_ALGO_NAME = "MD5";
      // Sizes are read from the runtime's Rijndael defaults and stored in bytes. A 256-bit key and
      // a 128-bit block give 32 and 16.
      SymmetricAlgorithm symAlgo = SymmetricAlgorithm.Create(SYMALGO_NAME);
      SYMALGO_KEY_SIZE = symAlgo.KeySize / 8;
      SYMALGO_BLOCK_SIZE = symAlgo.BlockSize / 8;
    }

    /**
     * @~french
     * @brief L'identifiant de cet objet virtuel.
     */
    public Guid m_id;
    private readonly IVirtualSpaceService m_vss;
    private readonly IObjectService m_os;
    private readonly IPeerService m_ps;

    private IFolderService m_folder_service;

    private GroupPeerJoinedHandler m_group_peer_joined;
    private GroupPeerActionAskedHandler m_group_peer_action_asked;
    private GroupWelcomePeerHandler m_group_welcome_peer;
    private GroupPeerLeavedHandler m_group_peer_leaved;
    private GroupPeerRevokedHandler m_group_peer_revoked;
    private GroupPeerUnrevokedHandler m_group_peer_unrevoked;

    private GroupMessageReceivedHandler m_group_message_received;

    private ConfGroupMessageReceivedHandler m_conf_message_received;

    private GroupDataChangedHandler m_group_data_changed;
    public GroupStateChangedHandler m_group_state_changed = null;
    private GroupDeletedHandler m_group_deleted;
    private GroupUndeletedHandler m_group_undeleted;

    private CheckPassWordCallBackDelegate checkPassWordCallBack = null;
     SEInterfaces.PerformProgressCallBack formPeformProgressCallBack;
     SEInterfaces.ProgressInitCallBack formInitProgressCallBack;

    private event GroupDiscoveredHandler m_group_discovered;

    private event EventHandler<GroupDelegationEventArgs> m_group_delegation_changed;

    public void AssertState()
    {
      Assert.State(m_vss,"m_vss");
      Assert.State(m_os,"m_object_service");
      Assert.State(m_ps,"m_peer_service");
      Assert.State(m_folder_service,"m_folder_service");
    }

    private Dictionary<Guid, Guid> askJoinConfIds = new Dictionary<Guid,Guid>();

    /**
     * @~french
     * @brief Constructeur.
     *
     * A ce stade, il y a une vérification de la cohérence des données,
     * une mise à jour en fonction des données locales :
     *  - des membres sont désinscrits s'ils sont membres de groupes où l'on ne participe plus,
     *  - des actions sont appliquées si elles sont en attente et si l'ontasequencing MUST_IGNORE_CAUSALITY est à vrai.
     *
     * @throw ObjectServiceException Impossible de trouver l'enregistrement de ce gestionnaire
     * comme virtualisable par le service de virtualisation au démarrage.
     */
    public GroupManager ()
    {
      try
      {
        CRC32.Init();
        m_vss = VirtualSpaceServiceSingleton.Get();
        m_os = ObjectServiceSingleton.Get();
        m_ps = PeerServiceSingleton.Get();
        // Set before LoadLocalGroupsInformation, since the loading path reaches code that goes
        // through Group.m_manager.
        Group.m_manager = this;

        // m_id has not been assigned at this point, so the manager is cached under Guid.Empty.
        m_os.AddObjectToCache(this.GetType(), m_id, this);
        m_os.RegisterInterceptor( typeof( Group ) );
        m_os.RegisterInterceptor(typeof(CalneDex.Delegation));

        LoadLocalGroupsInformation();

        m_os.RegisterCausalityManager( typeof( GroupManager ), this );
        m_vss.GroupsFound += new EventHandler<SearchResultEventArgs>(m_vss_GroupsFound);
        m_vss.GroupDeletedNotified += new EventHandler<GroupDeletedEventArgs>(m_vss_GroupDeletedNotified);
        m_ps.PeerAcceptationRequest += new EventHandler<PeerEventArgs>(m_ps_PeerAcceptationRequest);
      }
      catch(Exception e)
      {
        // Errors are traced and rethrown, so a failed construction never yields a manager.
        Trace.WriteLine(string.Format("cr_gm: {0}",e));
        throw;
      }
    }

    void LoadLocalGroupsInformation()
    {
      bool? amRegisterd;
      List<IGroup> gL = new List<IGroup>();
      this.GetKnownGroups(gL);
      foreach (IGroup group in gL)
      {
        try
        {
          // Refused groups (false) are skipped. Undecided ones (null) are still monitored, but
          // their key is not registered. An error on one group is traced and the rest still load.
          amRegisterd = group.AmRegistered;
          if (amRegisterd != null && !((bool)amRegisterd)) //isRegistered = false
            continue;

          if (amRegisterd !=null && (bool)amRegisterd && group.AccessGranted)
            Data.AddGroupID(group.Id, group.RealKey, group.RealIV);
          LoadGroupMonitoring(null, group);
        }
        catch (Exception e)
        {
          Trace.WriteLine(string.Format("lgrp: {0}", e));
        }
      }

    }

    ///Stocke la liste des membres des groupes
    private void LoadGroupMonitoring(IDbTransaction tr, IGroup grp)
    {
      if (grp == null)
        return;

      List<Guid> l = new List<Guid>();
      // Left or revoked groups get an empty link list.
      if ((grp.Characteristics & GroupCharacteristic.LEFT) == 0 && (grp.Characteristics & GroupCharacteristic.REVOKED) == 0) {
        GetPeerIdsOfGroup(tr, l, grp.Id, true);
      }
      PeerMonitor.CreateGroupLinks(grp.Id, l);
    }

    public IFolder GetRootFolder(Guid gid)
    {
      AssertState();
      return m_folder_service.LoadFolderById(gid);
    }

    public CheckPassWordCallBackDelegate CheckPassWordCallBack {
      get { return checkPassWordCallBack; }
      set { checkPassWordCallBack = value; }
    }

    /**
     * @~french
     * @brief Retourne le groupe correspondant à l'id indiqué si il existe.
     *
     * Dans le cas contraire il retourne un nouveau groupe inactif avec id indiqué.
     * @param id Identifiant du groupe.
     */
    public IGroup FindOrCreateGroup(Guid id)
    {
      return FindOrCreateGroup(null, id);
    }

    public IGroup FindOrCreateGroup(IDbTransaction tr, Guid id)
    {
      AssertState();
      Group grp = (Group)m_os.FindOrCreate(tr, typeof(Group), id, null);
      return grp;
    }

    /**
     * @~french
     * @brief Methode de création d'un groupe.
     *
     * Cette méthode ne s'appelle pas. C'est #CreateGroup qui se charge de l'appeler à la place.\n
     * Le groupe est créé, les informations complémentaires sont sauvées en base de données
     * après avoir cryptés les informations sensibles.\n
     * @param id L'identifiant du groupe.
     * @param n Le nom du groupe.
     * @param d la description du groupe
     * @param isModerated true si c'est un groupe modéré, false si non modéré
     * @param m Le stub de c'est une Id.
     * @return Retourne le groupe créé.
     * @see #CreateGroup(string,string,Peer[],bool,string)
     */
    public IGroup CreateGroupMode(string n, string d, GroupType gt, List<IPeer> members, IPeer moderator, string password, bool passwordRequired, List<Permission> listCustomPerm, Permission defaultPerm)
    {
      // Creates, joins and invites in one transaction. Permissions are saved afterwards, outside
      // it, so a failure there leaves the group created. listCustomPerm and defaultPerm must not
      // be null.
      Group grp;
      bool accessGranted = false;
      IPeer localPeer = m_ps.Local;

      object[] check;

      List<Guid> peerIds = new List<Guid>();

      //copie des peers dans le tableau
      Assert.String(n, "n");
      Assert.IsValid(members, "peers");
      Assert.True(gt == GroupType.UNMODERATED || moderator != null);

      if (!checkGroupName(n))
        throw new DuplicateNameException("group_name_already_used");

      this.AssertState();

      foreach (IPeer p in members)
      {
        peerIds.Add(p.Id);
        if (p.Id == Data.PeerId)
          accessGranted = true;
      }

      IDbTransaction tr = DbManager.StartActivity();
      try
      {
        grp = (Group)m_os.FindOrCreate(tr, typeof(Group), Guid.NewGuid());
        lock (grp)
        {
          

          //2.0.0
          grp.IsEarly = false;

          grp.Name = n;
          grp.Description = d;
          grp.Type = gt;
          grp.AuthorId = Data.PeerId;
          HashAlgorithm hash = HashAlgorithm.Create(HASH_ALGO_NAME);
          // The stored password is the hex MD5 of its ASCII bytes. Characters outside ASCII become
          // '?' before hashing.
          grp.Password = SymmetricHelper.ArrayToHexString(hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(password)));
          grp.PasswordRequired = passwordRequired;
          grp.AccessGranted = accessGranted;
          grp.GenerateKey();
          // Credit receives the plain key followed by the IV (32 + 16 bytes with the default
          // Rijndael sizes). It must be filled before Key and IV are replaced by their
          // password-encrypted forms below.
          Array.Copy(grp.Key, 0, grp.Credit, 0, grp.Key.Length);
          Array.Copy(grp.IV, 0, grp.Credit, grp.Key.Length, grp.IV.Length);
          SymmetricAlgorithm symAlgo = SymmetricAlgorithm.Create(SYMALGO_NAME_PWD);
          if (grp.PasswordRequired)
          {
            // complete key and IV with password to store them correctly
            byte[] key = SymmetricHelper.CreatePasswordKey(password,SYMALGO_NAME_PWD,"SHA1");
            // With a password, Key and IV are stored RC2-encrypted under a SHA1-derived password
            // key. The RC2 IV is the first 8 bytes of the group id, one RC2 block, so it can be
            // rebuilt from the id alone.
            byte[] idBytes = grp.Id.ToByteArray();
            symAlgo.Key = key;
            byte[] iv = new byte[8];
            Array.Copy(idBytes, 0, iv, 0, 8);
            symAlgo.IV = iv;

            byte[] tmpK = SymmetricHelper.CryptData(symAlgo,grp.Key,0,grp.Key.Length);
            byte[] tmpI = SymmetricHelper.CryptData(symAlgo,grp.IV,0,grp.IV.Length);

            grp.Key = tmpK;
            grp.IV = tmpI;
          }
          // The local peer is joined first. JoinPeer skips other peers while Data.IsMemberGroupID
          // is false, and this join calls Data.AddGroupID for the group.
          if (accessGranted)
          {
            //creation du dossier racine
              m_folder_service.CreateGroupRootFolder(tr, grp.Id, Data.PeerId, grp.Name, grp.Description, null);

            //integration du peer local
            JoinPeer( tr, grp.Id, m_ps.Local, m_ps.Local, null, false );
          }
          else
          {
            Debug.WriteLine("! On ne sauvegarde pas le groupe pour l'instant en local");
          }
          // A confidential group the local peer does not belong to is never saved locally.
          if (accessGranted || grp.Type != GroupType.CONFIDENTIAL)
            m_os.Save(tr, grp);

          // SetModerator changes nothing when the local peer has no active link in the group.
          if (gt != GroupType.UNMODERATED)
          {
            if ( !accessGranted || !m_ps.Local.Equals(moderator) )
              JoinPeer(tr, grp.Id, moderator, m_ps.Local, null, false);
            SetModerator(tr, grp.Id, moderator.Id, Data.PeerId);
          }

          foreach (IPeer pe in members)
          {
            if (!pe.Equals(moderator) && pe.Id != Data.PeerId)
              JoinPeer(tr, grp.Id, pe, m_ps.Local, null, false);
          }

          // One signed check is built with the local peer as signer and accept 'T', and shared by
          // all invitations.
          check = CreateRegistrationSecurityArgs(grp, m_ps.Local, true);

          //Envoi de l'invitation
          foreach (IPeer m in members)
          {
            if (m.Id != Data.PeerId)
            {
              Dictionary<string, object> args = new Dictionary<string, object>();
              args.Add("m", null);
              args.Add("groupCreation", true);
              args.Add("listCustomPerm",listCustomPerm);
              args.Add("defaultPerm",defaultPerm);
              args.Add("check", check);
              m_vss.InvokeMethod(Guid.Empty, Guid.Empty, Data.PeerId, m.Id,typeof(GroupManager) , m_id, GroupManagerMethodIndex.WELCOME_PEER, 
                     grp, m_ps.Local, moderator, members, args);
            }
          }

        }
        //on signifie qu'on m'a accepté
        UpdateGroupRegistration(tr, grp.Id, localPeer.Id, true, grp.DateCreate);
        // Monitor links are created only after commit, so an abort leaves the monitor unchanged.
        DbManager.CompleteActivity(tr);

        //On met à jour le monitoring.
        PeerMonitor.CreateGroupLinks(grp.Id, peerIds);
      }
      catch
      {
        DbManager.AbortActivity(tr);
        throw;
      }

      foreach (Permission p in listCustomPerm)
      {
        // Permissions are bound to the new group id only once it exists.
        p.ConcernedObject = grp.Id;
      }
      defaultPerm.ConcernedObject = grp.Id;

      PermissionManager.SaveOnCreate(grp.Id, listCustomPerm, Guid.Empty, defaultPerm, false);

      GroupStateChangedInvoke(null, true, grp, GroupState.CREATED, null);
      return grp;
    }
    /**
     * @~french
     * @brief Méthode à bas niveau de création d'un groupe.
     *
     * Cette méthode n'effectue aucunes sauvegardes, ne verouille pas non plus l'objet utilisé.\n
     * Le groupe est créé, les informations complémentaires sont sauvées en base de données
     * après avoir cryptés les informations sensibles.\n
     * A ce stade il n'y a pas de vérification de l'existence du groupe=> les paramètres doivent être vérifiés préalablement.
     * @param id L'identifiant du groupe.
     * @param n Le nom du groupe.
     * @param d la description du groupe
     * @param type la nature du groupe
     * @return Retourne le groupe créé.
     */
    private IGroup CreateGroup(Guid gid, string n, string d, string type)
    {
      // An existing group keeps its author and dates; only name, description and type are
      // overwritten. Nothing is saved here.
      if (gid == Guid.Empty || String.IsNullOrEmpty(type) || String.IsNullOrEmpty(n))
        throw new ArgumentNullException();

      AssertState();
      Group grp = LoadGroupById(gid) as Group;

      bool newGroup = false;
      if (grp == null)
      {
        grp = m_os.Create(typeof(Group), gid) as Group;
        newGroup = true;
      }

      lock (grp)
      {
        grp.Name = n;
        grp.Description = d;
        if (newGroup)
        {
          grp.AuthorId = Data.PeerId;
          grp.DateCreate = TimeManager.Now;
          grp.DateUpdate = TimeManager.Now;
          //on crée le groupe comme s'il était non accédé à son contenu,
          //car des actions comme accorder des droits sont possibles sur les membres avant même que l'on vérifie l'accès
          //le groupe passera en état accédé à la première connexion, s'il a accès à son contenu
          grp.AccessGranted = false;
        }

        // Matching ignores case. Any other text, including an unknown type, gives UNMODERATED.
        switch (type.ToLower())
        {
          case "moderated":
            grp.Type = GroupType.MODERATED;
            break;
          case "confidential":
            grp.Type = GroupType.CONFIDENTIAL;
            break;
          default:
            grp.Type = GroupType.UNMODERATED;
            break;
        }

      }

      return grp;
    }


    /**
     * @~french
     * @brief Méthode de création d'un groupe.
     *
     * Les actions suivantes se passent :
     *  - seulement les personnes à qui l'on peut donner accès au groupe sont sélectionnées,
     *  - le groupe est créé en local,
     *  - les membres se voient transmettre la clef du groupe par un échange
     *  à clefs publique/privée,
     *  - les peers sont inscrits en base de données,
     *  - les membres sont inscrits en base de données,
     *  - monitoring des peers membres du groupe.
     * @param n Le nom du groupe.
     * @param d La description du groupe.
     * @param isModerated
     * @param peers Les peers que l'on souhaite ajouter au groupe.
     * @param telStub Stub du groupe.
     */
    public IGroup CreateGroup(string n, string d, GroupType gt, List<IPeer> members, IPeer moderator, string password, bool passwordRequired)
    {
      // Same steps as CreateGroupMode, without permissions in the invitation. The two must be kept
      // in step, including the order of the joins.
      Group grp;
      bool accessGranted = false;
      IPeer localPeer = m_ps.Local;

      object[] check;

      List<Guid> peerIds = new List<Guid>();

      //copie des peers dans le tableau
      Assert.String(n, "n");
      Assert.IsValid(members, "peers");
      Assert.True(gt == GroupType.UNMODERATED || moderator != null);

      if (!checkGroupName(n))
        throw new DuplicateNameException("group_name_already_used");

      this.AssertState();

      foreach (IPeer p in members)
      {
        peerIds.Add(p.Id);
        if (p.Id == Data.PeerId)
          accessGranted = true;
      }

      IDbTransaction tr = DbManager.StartActivity();
      try
      {
        grp = (Group)m_os.FindOrCreate(tr, typeof(Group), Guid.NewGuid());
        lock (grp)
        {

          //2.0.0
          grp.IsEarly = false;

          grp.Name = n;
          grp.Description = d;
          grp.Type = gt;
          grp.AuthorId = Data.PeerId;
          HashAlgorithm hash = HashAlgorithm.Create(HASH_ALGO_NAME);
          grp.Password = SymmetricHelper.ArrayToHexString(hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(password)));
          grp.PasswordRequired = passwordRequired;
          grp.AccessGranted = accessGranted;
          grp.GenerateKey();
          Array.Copy(grp.Key, 0, grp.Credit, 0, grp.Key.Length);
          Array.Copy(grp.IV, 0, grp.Credit, grp.Key.Length, grp.IV.Length);
          SymmetricAlgorithm symAlgo = SymmetricAlgorithm.Create(SYMALGO_NAME_PWD);
          if (grp.PasswordRequired)
          {
            // complete key and IV with password to store them correctly
            byte[] key = SymmetricHelper.CreatePasswordKey(password, SYMALGO_NAME_PWD, "SHA1");
            byte[] idBytes = grp.Id.ToByteArray();
            symAlgo.Key = key;
            byte[] iv = new byte[8];
            Array.Copy(idBytes, 0, iv, 0, 8);
            symAlgo.IV = iv;

            byte[] tmpK = SymmetricHelper.CryptData(symAlgo, grp.Key, 0, grp.Key.Length);
            byte[] tmpI = SymmetricHelper.CryptData(symAlgo, grp.IV, 0, grp.IV.Length);

            grp.Key = tmpK;
            grp.IV = tmpI;
          }
          if (accessGranted)
          {
            //creation du dossier racine
              m_folder_service.CreateGroupRootFolder(tr, grp.Id, Data.PeerId, grp.Name, grp.Description, null);

            //integration du peer local
            JoinPeer(tr, grp.Id, m_ps.Local, m_ps.Local, null, false);
          }
          else
          {
            Debug.WriteLine("! On ne sauvegarde pas le groupe pour l'instant en local");
          }

          if (accessGranted || grp.Type != GroupType.CONFIDENTIAL)
            m_os.Save(tr, grp);

          if (gt != GroupType.UNMODERATED)
          {
            if (!accessGranted || !m_ps.Local.Equals(moderator))
              JoinPeer(tr, grp.Id, moderator, m_ps.Local, null, false);
            
            SetModerator(tr, grp.Id, moderator.Id, Data.PeerId);
          }

          foreach (IPeer pe in members)
          {
            if (!pe.Equals(moderator) && pe.Id != Data.PeerId)
              JoinPeer(tr, grp.Id, pe, m_ps.Local, null, false);
          }

          check = CreateRegistrationSecurityArgs(grp, m_ps.Local, true);

          //Envoi de l'invitation
          foreach (IPeer m in members)
          {
            if (m.Id != Data.PeerId)
            {
              Dictionary<string, object> args = new Dictionary<string, object>();
              args.Add("m", null);
              args.Add("groupCreation", true);
              args.Add("check", check);
              m_vss.InvokeMethod(Guid.Empty, Guid.Empty, Data.PeerId, m.Id, typeof(GroupManager), m_id, GroupManagerMethodIndex.WELCOME_PEER,
                     grp, m_ps.Local, moderator, members, args);
            }
          }

        }
        //on signifie qu'on m'a accepté
        UpdateGroupRegistration(tr, grp.Id, localPeer.Id, true, grp.DateCreate);
        DbManager.CompleteActivity(tr);

        //On met à jour le monitoring.
        PeerMonitor.CreateGroupLinks(grp.Id, peerIds);
      }
      catch
      {
        DbManager.AbortActivity(tr);
        throw;
      }

      GroupStateChangedInvoke(null, true, grp, GroupState.CREATED, Data.PeerId);
      return grp;
    }

    /**
     * @~french
     * @brief Supprime le groupe dont l'Id est indiqué (physiquement).
     *
     * Les actions suivantes se passent :\n
     *  - suppression du groupe en local,
     *  - suppression de tout les liens peer/group en base de données,
     *  - monitoring des peers dissocié du groupe,
     *  - suppression des droits d'accès au groupe et à ses fichiers,
     *  - suppression de tous les invocations de méthodes concernant le groupe.
     *
     * @param gid L'identifiant du groupe.
     */
    internal void Delete(Guid gid, Guid pid)
    {
      Exception exception = null;
      AssertState();
      Group group = m_os.Load(typeof(Group), gid) as Group;
      if (group == null) {
        return;
      }
      IPeer peer;
      Assert.IsValid(peer = m_ps.FindOrCreatePeer(pid));
      lock (group)
      {
        // The local moderator cannot delete while other members remain. A count of one, itself, is
        // allowed.
        if (group.IsModerator(Data.PeerId) && PeerMonitor.GetGroupMembers(group.Id).Count > 1) {
          throw new Exception("CannotDeleteGroupWithMembers");
        }
        Trace.WriteLine(string.Format("(!)> {0} delete group {1}",pid,gid));

        OnInitProgressCallBack(pid, SEInterfaces.ProgressFormType.DELETE, SEInterfaces.ProgressFormStep.STEP_1, 1);

          IDbTransaction tr = DbManager.StartActivity();
        try
        {
     

          m_os.Delete(tr, typeof(Group), gid);

          group.IsDeleted = true;
          group.Characteristics |= GroupCharacteristic.DELETED;
          m_os.Save(tr, group);

          // A false answer from the progress callback cancels the deletion: the transaction is
          // aborted and the method returns. The finally block still raises GroupDeleted without an
          // error and closes the search client.
          if (!OnPerformProgressCallBack(pid, SEInterfaces.ProgressFormType.DELETE, group))
          {
              DbManager.AbortActivity(tr);
              return;
          }

          IList documentsToDelete = new ArrayList();
          // Documents and folders are counted up front, and each count restarts STEP_2 of the
          // progress display.
          m_os.FindObjects(documentsToDelete, tr, typeof(Document), false, true, false, new string[]{ "fk_group_id = @gid" }, new object[] { gid });
          Trace.WriteLine(string.Format("(!)> Prepare delete of {0} docs of group {1}", documentsToDelete.Count, gid));
          OnInitProgressCallBack(pid, SEInterfaces.ProgressFormType.DELETE, SEInterfaces.ProgressFormStep.STEP_2, documentsToDelete.Count);

          IList foldersToDelete = new ArrayList();
          m_os.FindObjects(foldersToDelete, tr, typeof(Folder), false, true, false, new string[] { "fk_group_id = @gid" }, new object[] { gid });
          Trace.WriteLine(string.Format("(!)> Prepare delete of {0} folders of group {1}", foldersToDelete.Count, gid));
          OnInitProgressCallBack(pid, SEInterfaces.ProgressFormType.DELETE, SEInterfaces.ProgressFormStep.STEP_2, foldersToDelete.Count);

          foreach (IDocument doc in documentsToDelete)
          {
            lock (doc)
            {
              FileSystemManager.DeleteFromFS(doc);
              m_os.Destroy(tr, typeof(Document), doc.Id);

              Console.Out.Write("- ");
              if (!OnPerformProgressCallBack(pid, SEInterfaces.ProgressFormType.DELETE, doc))
              {
                  DbManager.AbortActivity(tr);
                  return;
              }

            }
          }
          Console.Out.WriteLine(" > Documents deleted !!");

          // Every folder leaves the file system before any folder record is destroyed.
          foreach (object o in foldersToDelete)
          {
            IFolder folder = (IFolder)o;
            FileSystemManager.DeleteFromFS(folder);
          }
          Console.Out.WriteLine(" > FS Folders deleted !!");
          
          foreach (object o in foldersToDelete)
          {
            IFolder folder = (IFolder)o;
            m_os.Destroy(tr, typeof(Folder), folder.Id);
            ((Folder)folder).Disposed = true;

            Console.Out.Write("- ");
            if (! OnPerformProgressCallBack(pid, SEInterfaces.ProgressFormType.DELETE, folder))
            {
                DbManager.AbortActivity(tr);
                return;
            }
          }

          Console.Out.WriteLine(" > Folders deleted !!");

          PermissionManager.RemoveGroupPermission(tr, gid);
          Console.Out.WriteLine(" > Permissions removed !!");
          m_vss.RedoLogService.DeleteMethodInvocationForGroup(tr, gid, new int[] { GroupManagerMethodIndex.LEAVE });
          Console.Out.WriteLine( " > Invocations removed !!" );

          DbManager.CompleteActivity(tr);

          PeerMonitor.DropGroupLinks(gid, pid);
          Data.RemoveGroupID(gid, pid, peer.Id);
        }
        catch (Exception e)
        {
          if(tr != null)
            DbManager.AbortActivity(tr);
          exception = e;

        }
        finally
        {
          // Runs on success, failure and cancel alike. exception is null unless one was caught.
          GroupDeletedInvoke(exception, group, peer);
          OnInitProgressCallBack(pid, SEInterfaces.ProgressFormType.DELETE, SEInterfaces.ProgressFormStep.STEP_3, 0);

          // fermeture du client de recherche, avec ou sans erreur
          SearchClientFactory.Intance.DeleteGroup(gid);

        }
      }
    }

    /**
     * @~french
     * @brief Methode de suppression d'un groupe sans moderateur.
     *
     * @param gid L'identifiant du groupe.
     */
    internal void DeleteOld(Guid gid, Guid pid)
    {
		AssertState();
      IGroup grp = m_os.Load(typeof(Group),gid) as IGroup;
      if (grp == null)
      {
      }
      else
      {
        IPeer peer;
        Assert.IsValid(peer = m_ps.FindOrCreatePeer(pid));

        lock (grp)
        {
          IDbTransaction tr = DbManager.StartActivity();
          try
          {
            m_os.Delete(tr, typeof(Group), gid);
			// Links and the root folder are kept only when the local peer is revoked and deletes
			// for itself.
			if( !IsRevoked(tr,gid,m_ps.Local.Id) || pid != m_ps.Local.Id ){
				if (grp.RootFolder != null)
					Folder.m_manager.DestroyFolder(grp.Id,grp.RootFolder.Id,peer.Id,false);
				DestroyLinks(tr,gid);
			}

            DbManager.CompleteActivity(tr);
            tr = null;

            //suppression des enregistrements des invocations sur ce groupe.
            m_vss.RedoLogService.DeleteMethodInvocationForGroup(null, gid, new int[] { GroupManagerMethodIndex.LEAVE });

            GroupDeletedInvoke(null, grp, peer);
          }
          catch (Exception e)
          {
            if (tr != null)
              DbManager.AbortActivity(tr);
            // Errors are reported through GroupDeleted and not rethrown.
            GroupDeletedInvoke(e, grp, peer);
          }
        }
      }
    }
    /**
     * @~french
     * @brief Méthode de suppression d'un groupe et des dossiers et fichiers qui y sont suspendus en base de données.
     * Ils sont supprimés physiquement aussi.
     *
     * @param gid L'identifiant du groupe.
     */
    internal void Destroy(Guid gid)
    {
        AssertState();
        IGroup grp = m_os.Load(typeof(Group), gid) as IGroup;

        if (grp == null)
        {
        }
        else
        {
          lock (grp)
          {
            IDbTransaction tr = DbManager.StartActivity();
            try
            {
              // Links go before the group record. Failures are aborted and swallowed, with no
              // event.
              DestroyLinks(tr, gid);
              m_os.Destroy(tr, typeof(Group), gid);
              m_vss.RedoLogService.DeleteMethodInvocationForGroup(tr, gid);
              DbManager.CompleteActivity(tr);

              m_vss.ClearMessagesCache();
            }
            catch
            {
              if (tr != null)
                DbManager.AbortActivity(tr);
            }
           }
        }
    }

    /**
     * @~french
     * @brief Méthode de suppression effective d'un groupe de la base locale.
     *
     * <br/>
     * Les actions suivantes se passent :
     *  - suppression du groupe en local (physiquement),
     *  - suppression de tout les liens peer/group en base de données,
     *  - monitoring des peers dissocié du groupe,
     *  - suppression des droits d'accès au groupe et à ses fichiers,
     *  - suppression de tous les invocations de méthodes concernant le groupe,
     *  - l'action s'arrête au dossier racine du groupe.
     * @param p Le peer.
     * @param grp Le groupe.
     */
    internal void DeleteLocally(Guid gid,Guid pid){
      Delete(gid, pid);
    }

    /// <summary>
    /// Only a refused registration (date_join equal to MinInvalid) can be removed. It is marked
    /// through date_delete2 rather than deleted, and false means no such row exists.
    /// </summary>
    internal bool LogicalDeletePeerLocally(Guid gid, Guid pid){
      AssertState();

	  if( DbManager.ExecuteNonQuerySimple(null,
		  "UPDATE t_peer2group SET date_delete2=@d2 WHERE date_join=@d AND fk_group_id=@gid AND fk_peer_id=@pid",
			DbManager.GetDbParameter("@d2",DateTime.Now),
			DbManager.GetDbParameter("@d",TimeManager.MinInvalid),
			DbManager.GetDbParameter("@gid",gid),
			DbManager.GetDbParameter("@pid",pid)) > 0 )
	  {
      GroupStateChangedInvoke(null, false, LoadGroupById(gid), GroupState.PEER_DELETION, m_ps.LoadPeerById(pid));
		return true;
	  }
	  else return false;
	}
    /// <summary>
    /// With logical false, the refused row is deleted, and permissions, monitor links and the Data
    /// entry for the peer go with it.
    /// </summary>
    internal bool DeletePeerLocally(Guid gid, Guid pid, bool logical){
	  if( logical )
		  return LogicalDeletePeerLocally(gid,pid);
      AssertState();

      if (DbManager.ExecuteNonQuerySimple(null,
          "DELETE FROM t_peer2group WHERE date_join=@d AND fk_group_id=@gid AND fk_peer_id=@pid",
              DbManager.GetDbParameter("@d",TimeManager.MinInvalid),
              DbManager.GetDbParameter("@gid",gid),
              DbManager.GetDbParameter("@pid",pid)) > 0)
      {
        PermissionManager.RemovePermPeerGroup(gid, pid);

        PeerMonitor.DropGroupLinks(gid, pid);
        Data.RemoveGroupID(gid, pid, Data.PeerId);

 		 GroupStateChangedInvoke(null, false, LoadGroupById(gid), GroupState.PEER_DELETION, m_ps.LoadPeerById(pid));
       return true;
      }
      else
        return false;
    }

    /**
     * @~french
     * @brief Méthode de restauration d'un groupe et des dossiers et fichiers qui y sont suspendus.
     *
     * Je pense que cette méthode devra être testée car je n'ai pas réussi à tester l'ensemble de ce qu'elle permet.
     * Cette méthode restaure le groupe en local et le notifie sur le réseau.
     * @param gid Id du groupe.
     */
    internal void Undelete(Guid gid, Guid pid)
    {
      AssertState();

      Group grp;
      // FindOrCreate yields an object even for an unknown id. Failures raise GroupUndeleted with
      // the error, then rethrow.
      Assert.IsValid(grp = (Group)m_os.FindOrCreate(null, typeof(Group), gid, null));

      IPeer peer;
      Assert.IsValid(peer = m_ps.FindOrCreatePeer(pid));

      lock (grp)
      {
        try
        {
          m_os.Undelete(null, typeof(Group), gid);
          grp.IsDeleted = false;
          grp.CommitLocally();
        }
        catch (Exception e)
        {
          GroupUndeletedInvoke(e, grp, peer);
          throw;
        }
        GroupUndeletedInvoke(null, grp, peer);
      }
    }

    public void DiscoverGroups(Guid sid, string pat)
    {
      Assert.String(pat, "pat");
      this.AssertState();

      // lan?
      if (!pat.StartsWith("wan:"))
      {
          // "lan:" sends only DOIT_DISCOVERS to all peers, "wan:" only calls SearchGroup, and no
          // prefix does both. Replace strips every occurrence, so "lan:team" searches "team".
          string p = pat.Replace("lan:", "");
          m_vss.InvokeMethod(Guid.Empty, Guid.Empty, Data.PeerId
          , Guid.Empty, this.GetType()
          , m_id, GroupManagerMethodIndex.DOIT_DISCOVERS,
          sid, Data.PeerId, p);
      }

      // wan
      if (!pat.StartsWith("lan:"))
      {
          string p = pat.Replace("wan:", "");
          m_vss.SearchGroup(sid, p);
      }
    }

    /// <summary>
    /// Null when no link exists or date_join is NULL, since DBNull is not a DateTime.
    /// </summary>
    private static DateTime? GetDateJoin(Guid gid, Guid pid) {
      //useless test
      if (gid == Guid.Empty || pid == Guid.Empty)
        throw new ArgumentNullException();
      object dateJoin = DbManager.ExecuteScalar(null, "SELECT date_join FROM t_peer2group WHERE fk_peer_id=@pid AND fk_group_id=@gid",
        new IDbDataParameter[]
        {
            DbManager.GetDbParameter("@pid",pid),
            DbManager.GetDbParameter("@gid",gid)
        });
      if (dateJoin != null && dateJoin is DateTime)
        return (DateTime?)dateJoin;
      return null;
    }

    /// <summary>
    /// Three states: null for undecided or no link, false for refused (MinInvalid), true for
    /// joined. Leave and Revoke set date_join to NULL, which reads as undecided afterwards.
    /// </summary>
    public bool? IsRegistered(Guid gid, Guid pid)
    {
      //useless test
      if (gid == Guid.Empty || pid == Guid.Empty)
        throw new ArgumentNullException();
      DateTime? dateJoin = GetDateJoin(gid, pid);
      if (dateJoin == null)
        return null;
      return dateJoin != TimeManager.MinInvalid;
    }

    /**
     * @~french
     * @brief Permet de savoir si le peer à volontairement quitté le groupe.
     *
     * @param gid Group ID.
     * @param pid Peer ID.
     
     * @return  True s'il a quitté le groupe, False sinon.
     */
    public bool IsLeft(Guid gid, Guid pid)
    {
      //useless test
      if (gid == Guid.Empty || pid == Guid.Empty)
        throw new ArgumentNullException();

      // True only when date_leave holds a real date; NULL and MinInvalid both read as not left.
      object dateLeave = DbManager.ExecuteScalar(null, "SELECT date_leave FROM t_peer2group WHERE fk_peer_id=@pid AND fk_group_id=@gid",
        new IDbDataParameter[]
        {
            DbManager.GetDbParameter("@pid",pid),
            DbManager.GetDbParameter("@gid",gid)
        });
      //null n'appartient pas au groupe
      if (dateLeave == null || dateLeave is DBNull)
        return false;
      //s'il n'est pas dans l'intervalle
      if (dateLeave is DateTime && (DateTime)dateLeave != TimeManager.MinInvalid)
        return true;
      return false;
    }

    /**
     * @~french 
     * @brief Permet de savoir si la corbeille d'un groupe est vide
     *
     * @param gid Group ID.
     
     * @return  true si la corbeille est vide.
     */
    public bool IsRecycleBinEmpty(Guid gid)
    {      
      bool isEmpty = true;
      if (gid != Guid.Empty)
      {
        // The union returns one count row per table, and any count above zero means the bin holds
        // items. An empty gid reports an empty bin without a query.
        IDataReader r = DbManager.ExecuteReader(null, " select count(*) n from t_document where date_delete != @date0 and fk_group_id = @gid0 union all  select count(*) n from t_folder where date_delete != @date1 and fk_group_id = @gid1 "
          , DbManager.GetDbParameter("@date0", TimeManager.MinInvalid), DbManager.GetDbParameter("@gid0", gid)
          , DbManager.GetDbParameter("@date1", TimeManager.MinInvalid), DbManager.GetDbParameter("@gid1", gid));       

        try
        {
          while (r.Read())
          {
            if (r.GetInt32(0) > 0)
            {
              isEmpty = false;
              break;
            }
          }
        }
        finally
        {
          if (r != null)
            r.Dispose();
        }
      }
      return isEmpty;
    }

    internal object[] CreateRegistrationSecurityArgs(IGroup grp, bool accept)
    {
      return CreateRegistrationSecurityArgs(grp, m_ps.Local, accept);
    }

    /// <summary>
    /// Builds the proof that peer p sent an invitation or a registration answer for grp. Element 0
    /// is the signing time and element 1 the signature over a 41-byte reference: bytes 0–15 hold
    /// the group id, 16–31 the peer id, 32–39 the ticks of element 0, and byte 40 holds 'T' for
    /// accept or 'F' for refuse (16 + 16 + 8 + 1 = 41). GroupRegistration and
    /// SecuredWelcomePeerRemote rebuild exactly this layout to verify it, so offsets, order and
    /// flag characters must change in all three places together.
    /// </summary>
    private object[] CreateRegistrationSecurityArgs(IGroup grp, IPeer p, bool accept)
    {
      object[] ret = new object[2];

      ret[0] = DateTime.Now;

      RSACryptoServiceProvider pubKey = new RSACryptoServiceProvider();
      // The signing key is read from p.Properties, while CheckSign verifies with p.PublicKey. The
      // two must form one key pair for the signature to pass.
      pubKey.FromXmlString(p.Properties);

      byte[] reference = new byte[41];
      Buffer.BlockCopy(grp.Id.ToByteArray(), 0, reference, 0, 16);
      Buffer.BlockCopy(p.Id.ToByteArray(), 0, reference, 16, 16);
      // The receiver recomputes these 8 bytes from the DateTime sent in element 0, so element 0
      // must travel unchanged. Ticks is a long, hence 8 bytes.
      Buffer.BlockCopy(BitConverter.GetBytes(((DateTime)ret[0]).Ticks), 0, reference, 32, 8);
      reference[40] = (byte)(accept ? 'T' : 'F');

      ret[1] = pubKey.SignData(reference, new SHA1CryptoServiceProvider());

      if (ret[1] == null)
      {
        throw new Exception("invalid_sign");
      }

      return ret;
    }

    /// <summary>
    /// Checks sign against refBuffer with p's public key and SHA-1. A mismatch gives false rather
    /// than an exception.
    /// </summary>
    static bool CheckSign(IPeer p, byte[] refBuffer, byte[] sign)
    {
      RSACryptoServiceProvider pubKey = new RSACryptoServiceProvider();
      pubKey.FromXmlString(p.PublicKey);
      return pubKey.VerifyData(refBuffer, new SHA1CryptoServiceProvider(), sign);
    }

    /**
     * @~english
     * @brief Permet la gestion de l'acceptation ou non d'entrée dans un groupe pour un pair.
     *
     * Tout d'abord, le stub du message est recherché avec l'id du groupe et l'id du pair, s'il est trouvé alors
     * l'inscription est faite en base de données, le message est libéré sinon il est ignoré.
     * @param gid Group ID.
     * @param pid Peer ID.
     * @param accept true si le membre a accepté d'entrer dans le groupe, false sinon.
     * @param args tableau qui contient la date de l'invitation et la signature du moderateur sur l'union de l'id du groupe, de l'id du peer, du flag d'acceptation et de la date en binary.
     */
    public void GroupRegistration(Guid gid, Guid pid, bool accept, object[] args)
    {
      // Malformed calls are ignored without a trace: an empty id, or args not exactly [date,
      // signature].
      if (gid == Guid.Empty || pid == Guid.Empty || args == null || args.Length != 2)
        return;
      ThreadMessageHeader h = ThreadMessageHeader.GetHeader();
      // The stored registration date is the local receive time from the message header, not the
      // signing time in args[0].
      DateTime registrationDate = h.Local;

      IGroup g = LoadGroupById(gid);
      //Si on refuse mais que l'on n'a pas accédé
      if (!accept && pid == Data.PeerId)
      {
        // The local peer cannot refuse once it holds the content of a password group or is already
        // registered. The request is dropped so that a later confirmation still applies.
        if ((g.AccessGranted && g.PasswordRequired) || (g.AmRegistered != null && g.AmRegistered.Value))
        {
          Trace.WriteLine("(!)> cant refused because in group " + gid);
          //l'inscription continue car l'action venait directement de l'utilisateur
          //celui-ci recevra à nouveau une confirmation
          return;
        }

        ((Group)g).IsEarly = true;
        // After an accepted local refusal the group is flagged early and committed, before the
        // signature is checked.
        g.CommitLocally();
      }

      IPeer p = m_ps.LoadPeerById(pid);
      if (g == null || p == null || p.Name == Data.NONAME)
      {
        throw new InvalidReplayContextException();
      }
      //Construction du reference array
      byte[] reference = new byte[41];
      // Same 41-byte layout as CreateRegistrationSecurityArgs, with pid as the signer. Only the
      // answering peer's own key validates its answer.
      Buffer.BlockCopy(gid.ToByteArray(), 0, reference, 0, 16);
      Buffer.BlockCopy(pid.ToByteArray(), 0, reference, 16, 16);
      Buffer.BlockCopy(BitConverter.GetBytes(((DateTime)args[0]).Ticks), 0, reference, 32, 8);
      reference[40] = (byte)(accept ? 'T' : 'F');

      //Vérification de la signature
      if (!CheckSign(p,reference, (byte[])args[1]))
      {
        // An invalid signature is only traced: the registration stays as it was and no exception
        // reaches the caller.
        Trace.WriteLine(
            String.Format("!> Invalid Signature in registration of '{0}' to group '{1}'", pid, gid)
            );
      }
      else
      {
        //l'acception descend directement si celle-ci vient de l'utilisateur
        if (!UpdateGroupRegistration(null, gid, pid, accept, registrationDate))
          throw new InvalidReplayContextException();

        p.OnFSChanged(FSChangedArgs.None);

        if (pid == Data.PeerId)
        {
          // dans le cas d'un refus, on supprime les données qui ont été stockées
          if (accept)
          {
            // When the local peer accepts, the author's link is registered with the same date, so
            // the author counts as joined from then.
            UpdateGroupRegistration(null, gid, g.AuthorId, accept, registrationDate);
          }
          else
          {
            // On refusal, the five dictionary entries written by SecuredWelcomePeerRemote for this
            // group are removed in one transaction, either all or none.
            IDbTransaction tr = DbManager.StartActivity();
            try
            {
              // supprimer les membres du groupe la table dictionnaire
              DbManager.DictionnaryService.DeleteItem(tr, gid + "members");
              // supprimer les ACP du groupe la table dictionnaire
              DbManager.DictionnaryService.DeleteItem(tr, gid + "acp");
              // supprimer le MSG du groupe la table dictionnaire
              DbManager.DictionnaryService.DeleteItem(tr, gid + "message");
              // supprimer le modérateur du groupe la table dictionnaire
              DbManager.DictionnaryService.DeleteItem(tr, gid + "moderator");
              // supprimer le flag SecuredWelcomePeerRemote.
              DbManager.DictionnaryService.DeleteItem(tr, gid + "SecuredWelcomePeerRemoteCalled");
              DbManager.CompleteActivity(tr);
            }
            catch(Exception)
            {
                DbManager.AbortActivity(tr);
                throw;
            }
          }
        }

        //on recherche les rlse du groupe que l'on doit acquiter pour la reception
        //de l'inscription
        EntityMapping gmem = m_os.FindEntityMapping(typeof(GroupManager));
        List<RedoLogEntry> rles = new List<RedoLogEntry>();

        IRedoLogService rlss = m_vss.RedoLogService;
        // Pending REGISTER invocations whose arguments match (gid, pid) are deleted. An entry that
        // fails to decrypt is traced and the loop goes on.
        rlss.FindMethodInvocation(rles, gid, Guid.Empty, gmem.TypeId, m_id, gid, GroupManagerMethodIndex.REGISTER, true);

        foreach (RedoLogEntry r in rles)
        {
          try
          {
            object[] unCryptedArg = m_vss.UnCryptArguments(gmem, r);
            if (unCryptedArg != null && (Guid)unCryptedArg[0] == gid && (Guid)unCryptedArg[1] == pid)
            {
              rlss.DeleteMethodInvocationForPeer(null, r.MessageId, gid);
            }
          }
          catch (Exception e)
          {
            Trace.WriteLine("!> GR.MD: " + e);
          }
        }

        GroupStateChangedInvoke(null, false, g, GroupState.PEER_ACCEPTATION, pid);
      }
    }

    /**
     * @~english 
     * @brief Met à jour les informations d'inscription dans le groupe dans la base locale.
     *
     * @param gid Group ID
     * @param pid Peer ID
     * @param accept true si l'inscription est acceptée, false sinon
     * @return  true si l'opération se passe bien, false sinon
     */
    private bool UpdateGroupRegistration(IDbTransaction tr, Guid gid, Guid pid, bool accept, DateTime regDate)
    {
      //On vérifie si le message est toujours valide dans le cas normal
      //l'entrée du membre local est toujours valide normalement
      if (DbManager.ExecuteNonQuerySimple(tr,
        accept ? "UPDATE t_peer2group SET date_join=@d, date_delete2=NULL WHERE fk_peer_id=@pid AND fk_group_id=@gid" :
        "UPDATE t_peer2group SET date_join=@d WHERE fk_peer_id=@pid AND fk_group_id=@gid",
        DbManager.GetDbParameter("@d",(accept?regDate:TimeManager.MinInvalid)),
        DbManager.GetDbParameter("@pid",pid),
        DbManager.GetDbParameter("@gid",gid)) > 0)
      {
        //pas d'accés au contenu du groupe
        if (!accept)
        {
          //si le peer était membre du border count alors le groupe n'est plus vu
          PeerMonitor.DropGroupLinks(gid,pid);

          //pas d'accès au contenu du groupe
          if (pid == Data.PeerId)
          {
            // On a local refusal, REGISTRATION_CANCELED is set only when the moderator stored with
            // the invitation is the local peer; NOT_JOINED is always set.
            IPeer mod = Group.m_manager.GetReceivedModerator(gid);
            Group grp = m_os.Load(tr, typeof(Group), gid) as Group;
            if (grp != null)
            {
              if (mod != null && mod.Id == Data.PeerId)
                grp.Characteristics |= GroupCharacteristic.REGISTRATION_CANCELED;
              grp.Characteristics |= GroupCharacteristic.NOT_JOINED;
              m_os.Save(tr, grp);
            }
          }
        }
        else
        {
          if (pid == Data.PeerId)
          {
            Group grp = m_os.Load(tr, typeof(Group), gid) as Group;
            if (grp != null)
            {
              // Accepting clears LEFT and REVOKED, so a rejoin shows as a plain registration.
              grp.Characteristics |= GroupCharacteristic.REGISTERED;
              grp.Characteristics &= ~GroupCharacteristic.LEFT;
              grp.Characteristics &= ~GroupCharacteristic.REVOKED;
              m_os.Save(tr, grp);
            }
          }
          //ajout des liens
          PeerMonitor.CreateGroupLinks(gid, new Guid[] { pid });
        }
        // False means no link row exists for pid in the group, and nothing else changed. With
        // accept false the stored date is MinInvalid and regDate is not used.
        return true;
      }
      else
        return false;
    }

    public void DiscoverGroupsRemote(Guid sid, Guid pid, string pat)
    {
        Assert.String(pat, "pat");
      AssertState();

      // Only known, INSTALLED peers get an answer, and only with groups where the local peer is a
      // registered, unrevoked member. Nothing is sent when none match. pat reaches LIKE unchanged,
      // so wildcards come from the caller.
      bool isKnown = PeerMonitor.IsKnown(pid);
       
      if (isKnown)
      {
        IPeer peer = m_ps.LoadPeerById(pid);

        if ((peer.Characteristics & PeerCharacteristic.INSTALLED) == PeerCharacteristic.INSTALLED)
        {
          IList grps = CollectionsFactory.CreateArrayList();
          IList cand = CollectionsFactory.CreateArrayList();
          m_os.FindObjects(grps, null, typeof(Group), false, false, false, new string[] { "name LIKE @patt" }, new object[] { pat });
            
          foreach (Group group in grps)
          {
            if (group.IsMember(m_ps.Local))
            {
              bool? amR = group.AmRegistered;
              if (amR != null && (bool)amR && !group.IsRevoked(Data.PeerId))
                cand.Add(group);
            }
          }
          
          if (cand.Count > 0)
          {
            m_vss.InvokeMethod(Guid.Empty, Guid.Empty, Data.PeerId, pid, this.GetType(), m_id, GroupManagerMethodIndex.FOUND_GROUPS, sid, Data.PeerId, cand);
          }
        }
      }
    }

    public void SendDiscoveredGroupsRemote(Guid sid, Guid pid, IList l)
    {
      Assert.Argument(l, "l");
      AssertState();
      GroupDiscoveredInvoke(null, sid, pid, l);
    }

    public event EventHandler<RightsEventArgs> LackOfRights;

    internal void OnLackOfRights(RightsEventArgs args)
    {
      if (LackOfRights != null)
        LackOfRights(this, args);

    }

    internal void CommitChanges(IGroup g)
    {
        string oldName = "??";

        Assert.Argument(g, "g");
        AssertState();
        Group grp = (Group)LoadGroupById(g.Id);
        if (grp == null)
          throw new InvalidReplayContextException();

        lock (grp)
        {
          try
          {
            // The extracted object holds the values before the change. The name check and the
            // folder rename run only when the name differs.
            Group tmp = m_os.ExtractTempObject(null, typeof(Group), g.Id) as Group;
            oldName = tmp.Name;
            if (tmp.Name != g.Name)
            {
              if(!checkGroupName(g.Name))
                throw new DuplicateNameException("group_name_already_used");

              grp.Name = g.Name;
              FileSystemManager.RenameFolderTo(grp.RootFolder, g.Name);
              grp.RootFolder.Name = g.Name;
            }
            m_os.Save(grp.RootFolder);
            m_os.Save(grp);
            grp.RootFolder.OnFSChanged(FSChangedArgs.None);
            grp.OnFSChanged(FSChangedArgs.None);
          }
          catch (Exception e)
          {
            GroupDataChangedInvoke(e, grp, oldName);
            throw;
          }
          GroupDataChangedInvoke(null, grp, oldName);
          // Pending COMMIT_CHANGES invocations for the group are dropped once the change is
          // stored.
          EntityMapping em = m_os.FindEntityMapping(typeof(GroupManager));
          m_vss.RedoLogService.DeleteMethodInvocation(g.Id, Guid.Empty, Guid.Empty,
              em.TypeId, this.m_id, Guid.Empty, GroupManagerMethodIndex.COMMIT_CHANGES, true);
        }
    }

    internal void CommitLocally(IGroup g)
    {
      Assert.Argument(g, "g");
      AssertState();
      try
      {

        // g serves as the template when the group is not cached.
        Group grp = (Group)m_os.FindOrCreate(null, typeof(Group), g.Id, g);
        lock (grp)
        {
          m_os.Save(null, grp);
        }
        GroupStateChangedInvoke(null, true, g, GroupState.COMMIT, null);
      }
      catch (Exception e)
      {
        GroupStateChangedInvoke(e, true, g, GroupState.COMMIT, null);
        throw;
      }
    }

    internal void AbortChanges(IGroup g)
    {
        Assert.Argument(g, "g");
        AssertState();
        // Always throws; changes cannot be rolled back here.
        throw new InvalidOperationException(LocalizedString.Get("invalid_operation"));
    }

    public void SendGroupInformation(IGroup g, byte[] group_sig, string m)
    {
    }

    internal void SendMessage(Guid gid, Guid fpid, string m, Guid mid)
    {
        Assert.String(m, "m");
        this.AssertState();

        // Messages for groups the local peer does not belong to are dropped unless the local peer
        // sent them.
        if (!Data.IsMemberGroupID(gid) && fpid!=Data.PeerId)
        {
            return;
        }

        ThreadMessageHeader h = ThreadMessageHeader.GetHeader();
        IInstantMessage im = m_ps.StoreInstantMessage(mid,gid, fpid, Guid.Empty, Guid.Empty, m, h.Local);

        //cas où l'on recoit le message âprès l'envoi
        if (im == null || h.LocalCall)
            return;

        // No event for a local send or when StoreInstantMessage returns null.
        GroupMessageReceivedInvoke(null, im);
    }

    internal void SendMessageForConf(Guid gid, Guid fpid,Guid confid,  string m, Guid mid)
    {
        
        Assert.String(m, "message");
        this.AssertState();

        ThreadMessageHeader h = ThreadMessageHeader.GetHeader();
        IInstantMessage im = m_ps.StoreInstantMessage(mid, gid, fpid, Guid.Empty, confid, m, h.Local);

        //cas où l'on recoit le message âprès l'envoi
        if (im == null || h.LocalCall)
            return;

        ConfGroupMessageReceivedInvoke(null, im);
    }


     
    internal void FindInstantMessages(List<IInstantMessage> l, Guid gid)
    {
      Assert.Argument(l, "l");
      AssertState();
      m_os.FindObjects(l, null, typeof(InstantMessage), false, false, false, new string[] { "fk_group_id = @gid" }, gid);
    }

    /**
     * @~english
     * @brief Puts everything in place for peer joining.
     * @param g group object
     * @param p peer object
     * 
     * @see Group#JoinPeer(Peer)
     */
    internal void Join(Guid gid,IPeer pe, IPeer acpe, string m, bool notify)
    {
      IPeer p = m_ps.FindOrCreatePeer(null, pe.Id, pe);
      IPeer acp = m_ps.FindOrCreatePeer(null, acpe.Id, acpe);

      JoinPeer(null, gid, p, acp, m, notify);

      //ajout des liens
      PeerMonitor.CreateGroupLinks(gid, new Guid[]{p.Id});
      //pour eviter que les messages tiennent trop de place on doit les supprimer
      //ils ne sont plus utilises une fois l'action executee
      EntityMapping em = m_os.FindEntityMapping(typeof(GroupManager));
      // Of the entries found, only LEAVE and REVOKE ones whose argument 1 is this peer are
      // deleted. Decryption errors are printed and skipped.
      List<RedoLogEntry> rles = new List<RedoLogEntry>();
      IRedoLogService rlss = m_vss.RedoLogService;
      //on supprime les départs et révocations précédents de ce peer
      rlss.FindMethodInvocation(rles, gid, Guid.Empty, em.TypeId, m_id, gid, -1, true);
      foreach (RedoLogEntry r in rles)
      {
        try
        {
          if (r.MethodIndex != GroupManagerMethodIndex.LEAVE && r.MethodIndex != GroupManagerMethodIndex.REVOKE)
            continue;
          object[] unCryptedArg = m_vss.UnCryptArguments(em, r);
          if (unCryptedArg != null && (Guid)unCryptedArg[1] == p.Id)
          {
            rlss.DeleteMethodInvocationForPeer(null, r.MessageId, gid);
          }
        }
        catch (Exception e)
        {
          Console.Out.WriteLine("Error in unrevoke: {0}", e);
        }
      }
    }

    /**
     * @~english 
     * @brief Methode permettant d'inscrire un nouveau peer dans les differentes variables contenant la base des peers.
     * Un monitoring sera effectué sur ce peer et les messages seront envoyés à ce peer.
     * Il possede maintenant l'historique du groupe
     * @param p le peer à poser
     * */
    private void JoinPeer(IDbTransaction tr,Guid gid, IPeer p, IPeer acp, string m, bool notify)
    {
      Assert.IsValid(p, "Peer");
      Assert.IsValid(acp, "ac peer");

      AssertState();

      // Another peer is joined only when the local peer is itself a member. Otherwise the call
      // returns silently, with no event even when notify is set.
      if (!p.Equals(m_ps.Local) && ! Data.IsMemberGroupID( gid))
      {
        Trace.WriteLine(String.Format("Peer {0} '{1}' cannot be joined to group {2}", p.Name, p.Id, gid));
        return;
      }

      Assert.IsValid(p = m_ps.FindOrCreatePeer(tr,p.Id, p));
      Assert.IsValid(acp = m_ps.FindOrCreatePeer(tr, acp.Id, acp));

      IGroup grp;
      Assert.IsValid(grp = FindOrCreateGroup(tr, gid));

      lock (grp)
      {
        try
        {
          // The link is written when none is active or when the row carries a delete mark. AddLink
          // returns false when it revived an existing row, and only then are acknowledgements
          // reset for a remote peer.
          if ( IsLinkExisted(tr,gid,p.Id) == Guid.Empty || 
			  IsDeletedInGroup(tr,gid,p.Id) )
          {
            // dans le cas où l'on synchronise le groupe, il ne
            // faut pas reset les acquittements car cela duplique
            // les actions dans le journal, le peer ne connaissait pas le groupe
            // donc il les aura pas vu
            if (!AddLink(tr,gid, p.Id, acp.Id))
              if (p.Id != Data.PeerId)
                m_vss.RedoLogService.ResetGroupMethodInvocationAckForPeer(p.Id, gid, true);

          }

          // The local group id is registered with the real key and IV only when content access is
          // granted.
          if (p.Equals(m_ps.Local))
          {
            if (grp.AccessGranted)
              Data.AddGroupID(grp.Id, grp.RealKey, grp.RealIV);
            else
              Data.AddGroupID(grp.Id);
          }
          else
          {
            if (p.Characteristics == PeerCharacteristic.UNKNOWN)
            {
              p.Characteristics |= PeerCharacteristic.WHATEVER;
              Peer.m_manager.CommitLocally(tr, p);
            }
          }
        }
        catch (Exception e)
        {
          GroupPeerJoinedInvoke(e, grp, p, acp, m);
          throw;
        }

      }

      // Raised outside the lock and only when notify is set; failures are reported whatever notify
      // holds.
      if (notify)
        GroupPeerJoinedInvoke(null, grp, p, acp, m);
    }

    /**
     * @brief Méthode permettant de donner l'accès au contenu du groupe à un nouveau pair.
     * @param g propriétaire du groupe
     * @param pto pair désigné pour la réception
     * 
     * @see Group#Welcome(Peer)
     */
    internal void WelcomePeer(IGroup g, IPeer pto, string m)
    {
      Assert.Argument(g, "group");
      Assert.Argument(pto, "peer");
      this.AssertState();

      IPeer mod;
      List<IPeer> members = new List<IPeer>();

      GetPeersOfGroup(null, members, g.Id);

      bool contained = false;
      foreach (Peer p in members)
      {
        if (p.Equals(pto))
        {
          contained = true;
          break;
        }
      }
      // pto is appended to the member list when missing, so the welcome always lists it.
      if (!contained)
      {
        Trace.WriteLine(String.Format("! the welcome Peer {0} is not in the group !", pto.Name));
        members.Add(pto);
      }

      // If an invocation to pto for this group is already logged, it is sent again with its own
      // object id, method and arguments instead of a new welcome.
      IRedoLogEntry previnv = m_vss.RedoLogService.GetMethodInvocation(pto.Id, g.Id);
      if (previnv != null)
        m_vss.InvokeMethod(Guid.Empty, Guid.Empty, Data.PeerId, pto.Id,
            typeof(GroupManager), previnv.ObjectId, previnv.MethodIndex, previnv.UnCryptArguments());
      else
      {
        mod = g.HasModerator ? g.GetModerator() : null;
        Dictionary<string, object> args = new Dictionary<string, object>();
        args.Add("m", m);
        args.Add("groupCreation", true);
        args.Add("check", CreateRegistrationSecurityArgs(g, m_ps.Local, true));
        m_vss.InvokeMethod(Guid.Empty, Guid.Empty, Data.PeerId, pto.Id, 
            typeof(GroupManager), m_id, 
            GroupManagerMethodIndex.WELCOME_PEER, g, m_ps.Local, mod, members, args);
      }
    }

    internal void SecuredWelcomePeerRemote(IGroup grp, IPeer acp, IPeer mod, List<IPeer> members, Dictionary<string, object> args)
    {
      string m = (string)args["m"];
      ThreadMessageHeader h = ThreadMessageHeader.GetHeader();
      Guid from = h.From;
      bool groupCreation = (bool)args["groupCreation"];

      IPeer localPeer = m_ps.Local;
		// The inviting peer must already be stored locally and INSTALLED; otherwise the invitation
		// is dropped with only a trace.
		IPeer acPeer = (IPeer)m_os.Load(typeof(Peer), acp.Id);
      if (acPeer == null)
      {
          Trace.WriteLine(string.Format("We dont know who is the peer {0}", acp.Id));
        return;
      }
      if (!((acPeer.Characteristics & PeerCharacteristic.INSTALLED) == PeerCharacteristic.INSTALLED))
      {
        Trace.WriteLine(string.Format("{0} is not accepted yet", acp.Id));
        return;
      }
      IPeer modPeer = null;
      if (mod!=null)
        modPeer = m_ps.FindOrCreatePeer(null, mod.Id, mod);


      Group g = (Group)m_os.Load(typeof(Group), grp.Id);

      // A group already joined (not early, and its id registered in Data) ignores a repeated
      // welcome.
      if (g != null && !g.IsEarly && Data.IsMemberGroupID(grp.Id))
      {
        Console.Out.WriteLine("Group already created");
        return;
      }
      //Si le groupe est real pending alors qu'un objet existe
      if (g != null && !g.IsEarly && !g.IsDeleted && DbManager.DictionnaryService.GetItem(null, g.Id + "SecuredWelcomePeerRemoteCalled") != null)
      {
        // A stored "SecuredWelcomePeerRemoteCalled" entry means an earlier welcome waits for
        // SecuredWelcomePeerRemoteChecked. Only the entry's presence matters, not its value.
        Console.Out.WriteLine("Group just created ...");
        return;
      }

      if ( grp.AuthorId == Guid.Empty )
      {
          Trace.WriteLine(String.Format("\r\n !> Author id  of the group '{0}' ('{1}') not set => cannot make security check\r\n", grp.Id, grp.AuthorId ));
      }

      // Without the author's key the signature cannot be checked. The author is therefore looked
      // up among the members, marked WHATEVER and saved. If grp.Author is still null, the welcome
      // is dropped.
      if (grp.Author == null || string.IsNullOrEmpty(grp.Author.PublicKey) )
      {
          IPeer p;
          foreach (IPeer pe in members)
          {
              p = pe;
              if(p.Id == grp.AuthorId)
              {
                  p.Characteristics |= PeerCharacteristic.WHATEVER;
                  m_os.Save(null, p);
                  break;
              }
          }
          if (grp.Author == null)
          {
              Trace.WriteLine(String.Format("\r\n !> Creator of the group '{0}' ('{1}') not known => cannot make security check\r\n", grp.Id, grp.AuthorId));
              return;
          }
      }
      // An invitation without a "check" array is refused. Unlike GroupRegistration, a failed check
      // here ends the welcome.
      if (args.ContainsKey("check") && args["check"] is object[])
      {
        object[] check = (object[])args["check"];


        RSACryptoServiceProvider pubKey = new RSACryptoServiceProvider();
        pubKey.FromXmlString(grp.Author.PublicKey);

        // The author's creation proof is checked with the same 41-byte layout. The author id sits
        // at 16 and the flag is always 'T', matching CreateRegistrationSecurityArgs(grp,
        // m_ps.Local, true) on the creating side. Verification uses the author's public key,
        // whichever peer relayed the invitation.
        byte[] reference = new byte[41];
        Buffer.BlockCopy(grp.Id.ToByteArray(), 0, reference, 0, 16);
        Buffer.BlockCopy(grp.AuthorId.ToByteArray(), 0, reference, 16, 16);
        Buffer.BlockCopy(BitConverter.GetBytes(((DateTime)check[0]).Ticks), 0, reference, 32, 8);
        reference[40] = (byte)'T';

        bool signOK = pubKey.VerifyData(reference, new SHA1CryptoServiceProvider(), (byte[])check[1]);

        if (!signOK)
        {
			Trace.WriteLine(String.Format( "\r\n !> Invalid Signature in creation of '{0}' by '{1}'\r\n", grp.Id, acp.Id ));
          return;
        }
      }
      else
      {
        Trace.WriteLine(String.Format(" !> No security check for creation of '{0}' by '{1}'",grp.Id,acp.Id));
        return;
      }
      //on recherche les départs du peer local que l'on doit acquiter pour la reception
      //du welcome
      List<RedoLogEntry> rles = new List<RedoLogEntry>();
      IRedoLogService rlss = m_vss.RedoLogService;
      EntityMapping gmem = m_os.FindEntityMapping(typeof(GroupManager));
      // Earlier LEAVE entries naming the local peer as argument 1 are deleted for this group. When
      // an entry cannot be decrypted, probgroupId stays true and the entry is deleted as well.
      // Entries naming another peer are kept.
      rlss.FindMethodInvocation(rles, grp.Id, Guid.Empty, gmem.TypeId, m_id, grp.Id, GroupManagerMethodIndex.LEAVE,true);
      foreach (RedoLogEntry r in rles)
      {
		if( r.MethodIndex == GroupManagerMethodIndex.LEAVE ){
          bool probgroupId=true;
		  try{
			object[] unCryptedArg = r.UnCryptArguments();
			if( (Guid)unCryptedArg[1] != Data.PeerId)
				probgroupId = false;
		  }
		  catch{}
			if(probgroupId)
				rlss.DeleteMethodInvocationForPeer(null, r.MessageId, g.Id);
        }
      }

      // Reloaded after the log cleanup. A live group that already has a registration state, or
      // that lists the local peer as member, is left unchanged.
      g = (Group)m_os.Load(typeof(Group), grp.Id);
      if (g != null)
      if (!g.IsDeleted && (g.AmRegistered != null || g.IsMember(localPeer)))
      {
        return;
      }



      bool exception = false;
      try
      {
        g = (Group)m_os.FindOrCreate(typeof(Group), grp.Id,grp);
        lock (g)
        {
          g.Characteristics &= ~GroupCharacteristic.UNREGISTERED;
          g.Characteristics &= ~GroupCharacteristic.LEFT;

          // A deleted group the local peer had left is restored through Undelete; in every other
          // case it is only committed locally.
          if (g.IsDeleted && IsLeft(g.Id,localPeer.Id))
            g.Undelete();
          else
            g.CommitLocally();

          // keys aren't available so gather as you can
          if (!g.PasswordRequired)
          {
            // Credit holds the key followed by the IV, in bytes [0, Key.Length) and [Key.Length,
            // Key.Length + IV.Length). Only groups without a password take the received key and IV
            // as usable and get access here.
            Array.Copy(g.Key, 0, g.Credit, 0, g.Key.Length);
            Array.Copy(g.IV, 0, g.Credit, g.Key.Length, g.IV.Length);
            g.AccessGranted = true;
          }

          if (!groupCreation)
          {
              Trace.WriteLine("GroupCreation disable no more allowed!");
          }

          //2.1.0
          if (args.ContainsKey("listCustomPerm") && args.ContainsKey("defaultPerm"))
          {
              ((FolderManager)FolderServiceSingleton.Get()).RemovePermissionRedoLogOfGroup(g.Id);
              ((DocumentManager)DocumentServiceSingleton.Get()).RemovePermissionRedoLogOfGroup(g.Id);

              // Permissions sent by CreateGroupMode replace the pending permission log entries for
              // folders and documents. An empty custom list or a null default saves nothing.
              List<Permission> listCustomPerm = (List<Permission>)args["listCustomPerm"] ;
              Permission defaultPerm = (Permission)args["defaultPerm"];

              if (defaultPerm != null && listCustomPerm.Count != 0)
              {
                  foreach (Permission p in listCustomPerm)
                  {
                      p.ConcernedObject = g.Id;
                  }
                  defaultPerm.ConcernedObject = g.Id;
                  PermissionManager.save(g.Id, listCustomPerm, Guid.Empty, defaultPerm, false);
              }
          }

          IDbTransaction tr = DbManager.StartActivity();
          Assert.IsValid(tr);
          try
          {
            IPeer ap = m_ps.LoadPeerById(g.AuthorId);
            if (ap != null && ap.IsDeleted)
            {
              //undelete the peer
			  ((PeerManager)m_ps).Undelete(tr, ap.Id, Data.PeerId);
              // No need to get it again because Undelete Use the same reference of the peer in cache
            }

            // The local peer joins the stored member list unless it is the author, so the links
            // and the "members" entry include it.
            if (localPeer.Id != g.AuthorId && !members.Contains(localPeer))
                     members.Add(localPeer);

            foreach (IPeer ptmp in members)
            {
              IPeer p = m_ps.LoadPeerById(tr, ptmp.Id);
              if (p == null)
                p = m_ps.FindOrCreatePeer(tr, ptmp.Id, ptmp);

              //L'auteur devient visible
              if (ap == null && p.Id == g.AuthorId)
              {
                p.Characteristics |= PeerCharacteristic.WHATEVER;
                m_os.Save(tr, p);
                ap = p;
              }

              if (p.Id != Data.PeerId)
              {
                if (p.Characteristics == PeerCharacteristic.UNKNOWN)
                {
                    p.Characteristics |= PeerCharacteristic.WHATEVER;
                    m_os.Save(tr, p);
                }
              }

              // modif oct 2008 on doit add les peers dans le groupe pour synchroniser les peers qui avaient accepté l'invitation précédemment
              if (IsLinkExisted(tr, g.Id, p.Id) == Guid.Empty)
                AddLink(tr, g.Id, p.Id, acp.Id);
            }

            // enregistrement des 4 infos en base de données
            DbManager.DictionnaryService.SaveItem(tr, g.Id + "members", members);
            // Together with "members", these entries are read back and deleted by
            // SecuredWelcomePeerRemoteChecked, or deleted by a refusal in GroupRegistration. Keys
            // are the group id followed by a fixed suffix.
            DbManager.DictionnaryService.SaveItem(tr, g.Id + "acp", acp);
            if (m != null)
              DbManager.DictionnaryService.SaveItem(tr, g.Id + "message", m);
            if (modPeer != null)
              DbManager.DictionnaryService.SaveItem(tr, g.Id + "moderator", modPeer);
            // sauvegarde du flag SecuredWelcomePeerRemoteCalled.
            DbManager.DictionnaryService.SaveItem(tr, g.Id + "SecuredWelcomePeerRemoteCalled", string.Empty);


            DbManager.CompleteActivity(tr);
            tr = null;
          }
          catch (Exception)
          {
            DbManager.AbortActivity(tr);
            exception = true;
            throw;
          }


          GroupStateChangedInvoke(null, false, g, GroupState.CREATED, null);

        }
      }
      catch (Exception)
      {
        exception = true;
        throw;
      }
      finally
      {
        // Only a welcome that threw nothing is logged as a WELCOME_PEER invocation and linked in
        // the monitor. The links cover the members, the sending peer and the local peer, each
        // once.
        if (!exception)
        {
          m_vss.LogMethodInvocation(g.Id, Guid.Empty, Data.PeerId, Data.PeerId, typeof(GroupManager), m_id,
                GroupManagerMethodIndex.WELCOME_PEER, g, localPeer, modPeer, members, args);
          List<Guid> tj = new List<Guid>();
          foreach (IPeer p in members)
            tj.Add(p.Id);
          if (!tj.Contains(from))
            tj.Add(from);
          if (!tj.Contains(Data.PeerId))
            tj.Add(Data.PeerId);

          PeerMonitor.CreateGroupLinks(g.Id, tj);
        }
      }
    }

    public SEInterfaces.PerformProgressCallBack FormPeformProgressCallBack
    {
        get { return formPeformProgressCallBack; }
        set { formPeformProgressCallBack = value; }
    }

    public SEInterfaces.ProgressInitCallBack FormInitProgressCallBack {
        get { return formInitProgressCallBack; }
        set { formInitProgressCallBack = value; }
    }

    private void OnInitProgressCallBack(Guid pid, SEInterfaces.ProgressFormType formType, SEInterfaces.ProgressFormStep step,int n)
    {
        if(pid == Data.PeerId)
            if (FormInitProgressCallBack != null)
                FormInitProgressCallBack(formType, step, n);
    }

    private bool OnPerformProgressCallBack(Guid pid, SEInterfaces.ProgressFormType formType, IFSObject fsObject)
    {
        bool ret = true;
        // Callbacks run only for the local peer's own operations. Otherwise, or without a callback
        // or object, the result is true and the work goes on.
        if (pid == Data.PeerId)
            if (FormPeformProgressCallBack != null && fsObject!=null)
                ret = FormPeformProgressCallBack(formType, fsObject);
        return ret;
    }

    public void SecuredWelcomePeerRemoteChecked(IGroup group)
    {
      Assert.IsValid(group);

      Group grp = (Group)group;
      // Without a pending welcome, the group is completed from its own fields. This means a root
      // folder for the author, the author registered at the creation date, the key registered when
      // access is granted, then synchronization.
      if (DbManager.DictionnaryService.GetItem(null, grp.Id + "SecuredWelcomePeerRemoteCalled") == null)
      {
        //creation du dossier racine
          m_folder_service.CreateGroupRootFolder(null, grp.Id, grp.AuthorId, grp.Name, grp.Description, null);

        // modif octobre - on réinscrit le peer propriétaire du groupe
        UpdateGroupRegistration(null, grp.Id, grp.AuthorId, true, grp.DateCreate);


        if (grp.AccessGranted)
          Data.AddGroupID(grp.Id, grp.RealKey, grp.RealIV);

        grp.CommitLocally();

        // synchonisation
        m_vss.AskForSynchronizationGroup(grp.Id, Data.PeerId);
      }
      else
      {
        // Otherwise the stored entries are consumed in one transaction, each deleted as it is
        // read. Without "members", the list comes from the database. lock(this) is also the lock
        // taken by the synchronized event accessors.
        lock (this)
        {
          IDbTransaction t = DbManager.StartActivity();
          try
          {
            // récupération des données dans la base de données
            IDictionnaryItem i;
            IPeer m_mod = null;
            IPeer m_acp = null;
            List<IPeer> member = null;
            string message = null;


            if ((i = DbManager.DictionnaryService.GetItem(t,group.Id + "moderator")) != null)
            {
              m_mod = (IPeer)i.ItemData;
              DbManager.DictionnaryService.DeleteItem(t,group.Id + "moderator");
            }
            if ((i = DbManager.DictionnaryService.GetItem(t,group.Id + "message")) != null)
            {
              message = (string)i.ItemData;
              DbManager.DictionnaryService.DeleteItem(t,group.Id + "message");
            }
            if ((i = DbManager.DictionnaryService.GetItem(t,group.Id + "acp")) != null)
            {
              m_acp = (IPeer)i.ItemData;
              DbManager.DictionnaryService.DeleteItem(t,group.Id + "acp");
            }
            if ((i = DbManager.DictionnaryService.GetItem(t,group.Id + "members")) != null)
            {
              member = (List<IPeer>)i.ItemData;
              DbManager.DictionnaryService.DeleteItem(t,group.Id + "members");
            }
            else
            {
              member = new List<IPeer>();
              GetPeersOfGroup(t, member, group.Id);
            }
            DbManager.DictionnaryService.DeleteItem(t, group.Id + "SecuredWelcomePeerRemoteCalled");

            CompletGroupCreation(t, grp, m_acp, m_mod, member, message,group.DateCreate);
            DbManager.CompleteActivity(t);
            PeerMonitor.CreateGroupLinks(grp.Id, new Guid[] { Data.PeerId });

            //synchonisation
            m_vss.AskForSynchronizationGroup(grp.Id, Data.PeerId);
          }
          catch(Exception)
          {
              DbManager.AbortActivity(t);
              throw;
          }
        }
      }
    }

    internal void WelcomePeerRemote(IGroup g, IPeer acp, IPeer moderator, List<IPeer> members, string m)
    {
      IDbTransaction tr = DbManager.StartActivity();
      try
      {
        CompletGroupCreation(tr,g, acp, moderator, members, m,((IFSObject)g).DateCreate);
        DbManager.CompleteActivity(tr);
      }
      catch (Exception e)
      {
        DbManager.AbortActivity(tr);
        GroupWelcomePeerInvoke(e, false, g, members);
        throw;
      }
    }

    private IGroup CompletGroupCreation(IDbTransaction t, IGroup g, IPeer acp, IPeer moderator, List<IPeer> members, string m, DateTime regDate)
    {
      Assert.Argument(g, "g");
      Assert.Argument(acp, "ack peer");
      Assert.Argument(members, "members");
      AssertState();
      IPeer peer;

      //on vérifie que le groupe en cache n'est pas déjà chargé en local (ex: un commit de cet objet qui rentre en même temps que celui
      //venant de l'extérieur
      Group grp;
      // A cached instance is preferred, so that a commit arriving at the same time and this
      // welcome update one object. The incoming g is merged into it with UpdateWith.
      if ((grp = (Group)m_os.FindObjectInCache(typeof(Group), g.Id)) == null)
        grp = (Group)g;

      lock (grp)
      {
        //2.0.0 : prise en compte du passage d'un groupe en mode normal
        if (!ReferenceEquals(grp, g))
          grp.UpdateWith(g);

        m_os.InsertObject(t, typeof(Group), grp.Id, grp);

        // The local peer is joined first so that the moderator and member joins below pass
        // JoinPeer's membership check.
        JoinPeer(t, grp.Id, m_ps.Local, acp, m, false);

        if (moderator != null)
        {
          if (!m_ps.Local.Equals(moderator))
          {
            m_os.FindOrCreate(t, typeof(Peer), moderator.Id, moderator);
            JoinPeer(t, grp.Id, moderator, acp, m, false);
          }
          SetModerator(t, grp.Id, moderator.Id, acp.Id);
        }

        foreach (IPeer p in members)
        {
          if (!p.Equals(moderator) && p.Id != Data.PeerId)
          {
            Assert.IsValid(peer = m_ps.FindOrCreatePeer(t, p.Id, p));
            m_os.Save(t, peer);

            // A member deleted locally is undeleted before being joined.
            if (peer.IsDeleted)
                ((PeerManager)m_ps).Undelete(t, p.Id, Data.PeerId);

            JoinPeer(t, grp.Id, peer, acp, m, false);
          }
        }

        //creation du dossier racine
        m_folder_service.CreateGroupRootFolder(t, grp.Id,grp.AuthorId, grp.Name, grp.Description, null);

        //on ajoute le groupe à la liste des id connues localement
        if (grp.AccessGranted)
        {
          Data.AddGroupID(grp.Id, grp.RealKey, grp.RealIV);
        }

        // The welcome event is raised inside the transaction, before the author's registration is
        // written and before commit.
        GroupWelcomePeerInvoke(null, false, grp, members);

        //on signifie qu'on m'a accepté
        UpdateGroupRegistration(t, g.Id, g.AuthorId, true,regDate);
      }
      return grp;
    }

    internal void Leave(Guid gid, Guid pid, string m, Guid mid)
    {
      Guid from = ThreadMessageHeader.GetHeader().From;
      AssertState();
      IGroup grp;
      Assert.IsValid(grp = FindOrCreateGroup(gid));
      IPeer left;
      Assert.IsValid(left = m_ps.FindOrCreatePeer(pid));
      IPeer sender = m_ps.FindOrCreatePeer(from);

      // In an unmoderated group, a remote peer's leave is accepted only when that peer sent it.
      // The local peer's own leave is always accepted.
      if (pid != Data.PeerId && grp.Type == GroupType.UNMODERATED && pid!= sender.Id)
      {
        Trace.WriteLine(String.Format("!> Cannot Leave because 'From Peer' = {0} <> 'Left Peer' = {1} "
            ,ThreadMessageHeader.GetHeader().From,pid));
        return;
      }

      // A peer whose registration was refused cannot leave.
      bool? acceptedR = IsRegistered(gid,pid);
      if (acceptedR != null && !(bool)acceptedR)
      {
        Trace.WriteLine(String.Format("!> Cannot Leave because  'From Peer' = {0} refused"
            ,ThreadMessageHeader.GetHeader().From));
        return;
      }

      try
      {
        IGroup g = grp;
        lock (g)
        {
          // leaved=0 in the filter makes a repeated leave update no row. It then returns with no
          // event and no cleanup.
          if (DbManager.ExecuteNonQuerySimple(null,
              "UPDATE t_peer2group SET leaved=1, date_leave=@u, date_join=null WHERE fk_peer_id=@pid AND fk_group_id=@gid AND leaved=0",
              DbManager.GetDbParameter("@u", TimeManager.Now), DbManager.GetDbParameter("@pid", pid), DbManager.GetDbParameter("@gid", gid)) == 0)
          {
            Console.Out.WriteLine("(!)> alry lft");
            return;
          }

          PermissionManager.RemovePermPeerGroup(gid, pid);
          if (pid == Data.PeerId)
          {
            ((Group)grp).AmRegistered = false;
            grp.AccessGranted = false;
            grp.Characteristics |= GroupCharacteristic.LEFT;
            grp.CommitLocally();
            FreeConfId(gid);
          }

          PeerMonitor.DropGroupLinks(gid, pid);
        }
      }
      catch (Exception e)
      {
        GroupPeerLeavedInvoke(e, grp, left, m);
        throw;
      }

      EntityMapping em = m_os.FindEntityMapping(typeof(GroupManager));
      IRedoLogService rlss = m_vss.RedoLogService;

      try
      {
        rlss.DeleteMethodInvocation(Guid.Empty, pid, Guid.Empty, em.TypeId, 
        m_id, Guid.Empty, GroupManagerMethodIndex.WELCOME_PEER, true);

        if (pid != Data.PeerId)
        {
          m_vss.ClearMessagesCache();

          rlss.ResetGroupMethodInvocationAckForPeer(pid, grp.Id, false);
        }

        CleanInvocationAfterGroupQuit(grp, pid, em, rlss);
      }
      finally
      {
        // The group id leaves Data even when the log cleanup throws.
        Data.RemoveGroupID(gid, pid, pid);
      }

      CleanInvocationAfterGroupQuit(grp, pid, em, rlss);

      GroupPeerLeavedInvoke(null, grp, left, m);
    }

    private void CleanInvocationAfterGroupQuit(IGroup g, Guid pid, EntityMapping em, IRedoLogService rls)
    {
      List<RedoLogEntry> rles = new List<RedoLogEntry>();
      rls.FindMethodInvocation(rles, g.Id, Guid.Empty, em.TypeId, m_id, g.Id, -1, true);
      // ^^ Searches for method invocations for the specified group (ObjectId), and to all peers.
      foreach (RedoLogEntry r in rles)
      {
        try
        {
          if (r.MethodIndex != GroupManagerMethodIndex.KICKOUT &&
              r.MethodIndex != GroupManagerMethodIndex.UNREVOKE &&
              r.MethodIndex != GroupManagerMethodIndex.REGISTER &&
              r.MethodIndex != GroupManagerMethodIndex.JOIN)
            continue;
          // For REGISTER, argument 1 is the peer id; for the other kinds it is a Peer object.
          // Entries that fail to decrypt are printed and kept.
          object[] unCryptedArg = m_vss.UnCryptArguments(em, r);
          if (unCryptedArg != null &&
              ((r.MethodIndex == GroupManagerMethodIndex.REGISTER && (Guid)unCryptedArg[1] == pid) ||
              (unCryptedArg[1] is Peer && ((Peer)unCryptedArg[1]).Id == pid))
              )
          {
            rls.DeleteMethodInvocationForPeer(null, r.MessageId, g.Id);
          }
        }
        catch (Exception e)
        {
          Console.Out.WriteLine("Error in cleaning invocation: {0}", e);
        }
      }
    }

    internal void Revoke(Guid gid, Guid pid, Guid acid, string m, Guid mid)
    {
      AssertState();
      IGroup grp;
      Assert.IsValid(grp = FindOrCreateGroup(gid));
      IPeer p;
      Assert.IsValid(p = m_ps.FindOrCreatePeer(pid));
      IPeer ac;
      Assert.IsValid(ac = m_ps.FindOrCreatePeer(acid));

      // can the moderator be removed ? - this case should be available to change the moderator !?

      try
      {
        // Rows flagged is_moderator are not revoked by this update, but permissions are removed
        // for the peer either way.
        DbManager.ExecuteNonQuerySimple(null,
              "UPDATE t_peer2group SET date_join=NULL,revoked=1, date_revoke=@u, "
              + "fk_peer_revoke_id=@prid WHERE fk_peer_id=@pid AND fk_group_id=@gid AND is_moderator=0",
              DbManager.GetDbParameter("@u",TimeManager.Now),
              DbManager.GetDbParameter("@prid",acid),
              DbManager.GetDbParameter("@pid",pid),
              DbManager.GetDbParameter("@gid",gid));

        // suppresion des droits d'accès au fichier et aux dossiers du groupe
        PermissionManager.RemovePermPeerGroup(gid, pid);
      }
      catch (Exception e)
      {
        GroupPeerRevokedInvoke(e, grp, p, ac, m);
        throw;
      }

      // When the local peer is revoked, access is withdrawn only for password groups, and its
      // registration becomes undecided (null).
      if (pid == Data.PeerId)
      {
        ((Group)grp).AmRevoked = true;
        ((Group)grp).AmRegistered = null;
        if (grp.PasswordRequired)
        {
          grp.AccessGranted = false;
        }
        grp.Characteristics |= GroupCharacteristic.REVOKED;
        grp.CommitLocally();
        FreeConfId(gid);
      }

      PeerMonitor.DropGroupLinks(gid, pid);
      Data.RemoveGroupID(gid, pid, acid);

      // event pour client
      GroupPeerRevokedInvoke(null, grp, p, ac, m);

      EntityMapping em = m_os.FindEntityMapping(typeof(GroupManager));
      IRedoLogService rlss = m_vss.RedoLogService;

      if (pid != Data.PeerId)
      {
        rlss.ResetGroupMethodInvocationAckForPeer(pid, grp.Id, false);
      }

      CleanInvocationAfterGroupQuit(grp, pid, em, rlss);
    }

    private void DestroyLinks(IDbTransaction tr,Guid gid){
      AssertState();

      DbManager.ExecuteNonQuerySimple(tr,
            "DELETE FROM t_peer2group WHERE fk_group_id=@gid",
            DbManager.GetDbParameter("@gid",gid));
    }

	internal void Unrevoke(Guid gid, IPeer peer, Guid acid, string m, Guid mid)
	{
	  AssertState();
	  IGroup grp;
	  Assert.IsValid(grp = FindOrCreateGroup(gid));
	  IPeer p;
	  Assert.IsValid(p = m_ps.FindOrCreatePeer(null, peer.Id, peer));
	  IPeer ac;
	  Assert.IsValid(ac = m_ps.FindOrCreatePeer(acid));

	  // if group is deleted, we must first undelete it, this will correct a group - peer inconsistency
	  if (grp.IsDeleted)
	  {
		Undelete(grp.Id, m_ps.Local.Id);
	  }

	  int n;
	  try
	  {
		// update if peer was only revoked
		n = DbManager.ExecuteNonQuerySimple(null,
					"UPDATE t_peer2group SET revoked=0, date_revoke=null, "
					+ "fk_peer_revoke_id=null, is_moderator=0 WHERE fk_peer_id=@pid AND fk_group_id=@gid",
					DbManager.GetDbParameter("@pid", p.Id), DbManager.GetDbParameter("@gid", gid));

		// insert a registration of peer if it was not registered before (accepted or refused)
		if (n == 0 && Data.PeerId != p.Id) {
			// n counts updated link rows. Zero means no link existed, and a remote peer then gets
			// a new one; the local peer is never joined here.
			JoinPeer(null, gid, p, ac, m, false);
		}

		if (Data.PeerId == p.Id)
		{
			((Group)grp).AmRevoked = false;
			// recieving nofication of unrevoke will asked the sunscription to group's monitoring
			LoadGroupMonitoring(null, grp);
		}
		else
		{
			// Remote peers get monitor links back and their acknowledgements reset for the group.
			PeerMonitor.CreateGroupLinks(grp.Id, new Guid[] { p.Id });
			// if we are not the peer then we must reset the acknowledgment
			m_vss.RedoLogService.ResetGroupMethodInvocationAckForPeer(p.Id, grp.Id, true);
		}

	  }
	  catch (Exception e)
	  {
		GroupPeerUnrevokedInvoke(e, grp, p, ac, m);
		throw;
	  }

	  // set access granted if it must be
	  if (p.Id.Equals(Data.PeerId) && grp.AccessGranted)
	  {
		Data.AddGroupID(gid, grp.RealKey, grp.RealIV);
		m_vss.AskForSynchronizationGroup(gid,peer.Id);
	  }

	  // The unrevoked event is raised only when an existing link was updated.
	  if (n > 0)
	  GroupPeerUnrevokedInvoke(null, grp, p, ac, m);

	  EntityMapping em = m_os.FindEntityMapping(typeof(GroupManager));
	  List<RedoLogEntry> rles = new List<RedoLogEntry>();
	  IRedoLogService rlss = m_vss.RedoLogService;
	  // Logged REVOKE entries whose argument 1 is this peer are deleted.
	  rlss.FindMethodInvocation(rles, grp.Id, Guid.Empty, em.TypeId, m_id, grp.Id, GroupManagerMethodIndex.REVOKE, true);
	  foreach (RedoLogEntry r in rles)
	  {
		try
		{
		  object[] unCryptedArg = m_vss.UnCryptArguments(em, r);
		  if (unCryptedArg != null && (Guid)unCryptedArg[1] == peer.Id)
		  {
			rlss.DeleteMethodInvocationForPeer(null, r.MessageId, grp.Id);
		  }
		}
		catch (Exception e)
		{
		  Console.Out.WriteLine("Error in unrevoke: {0}", e);
		}
	  }
	}

	internal void UnrevokeRemote(Guid gid, IPeer peer, Guid acid, string m, Guid mid)
	{
	  Unrevoke(gid, peer, acid, m, Guid.Empty);
	}

    internal void AskFor(Guid gid, Guid confid, IPeer p, GroupAction a, object[] parameters)
    {
      // parameters[0] is the message and parameters[1] the signature; fewer than two elements
      // throw. The reference is 49 bytes: group id at 0–15, peer id at 16–31, conference id at
      // 32–47 and the action at 48. The action value must therefore fit in one byte. A bad
      // signature only goes to the debug output and the request is dropped.
      if (parameters == null || parameters.Length <= 1)
        throw new ArgumentNullException();
      //Construction du reference array
      byte[] reference = new byte[49];
      Buffer.BlockCopy(gid.ToByteArray(), 0, reference, 0, 16);
      Buffer.BlockCopy(p.Id.ToByteArray(), 0, reference, 16, 16);
      Buffer.BlockCopy(confid.ToByteArray(), 0, reference, 32, 16);
      reference[48] = (byte)a;

      if (!CheckSign(p, reference, (byte[])parameters[1]))
      {
        Debug.WriteLine(
            String.Format("Invalid Signature in registration of '{0}' to group '{1}'", p.Id, gid)
            );
      }
      else
        AskForAction(gid, confid, p, a, parameters[0] as string);
    }

    internal void RelayAskForActionForPeer(Guid pid, Guid gid, Guid confid, GroupAction a, Dictionary<string, object> parameters)
    {
		m_vss.VolatileInvoke( Guid.NewGuid(), Guid.Empty, Data.PeerId, pid, typeof( GroupManager ), m_id,
					GroupManagerMethodIndex.ASKFOR_FOR_PEER, new object[] { pid, gid, confid, a, parameters }, true);
    }

    internal void AskForActionForPeer(Guid pid, Guid gid, Guid confid, GroupAction a, Dictionary<string, object> parameters)
    {
      // Calls without a message id in the header are ignored.
      Guid mid = ThreadMessageHeader.GetHeader().Id;
      if (mid == Guid.Empty)
        return;

      IGroup grp = FindOrCreateGroup(gid);
      if (grp != null)
      {
        IPeer peer;

        switch (a)
        {
          // A JOIN answer frees the group's conference id and marks the group UNREGISTERED.
          case GroupAction.JOIN:
            FreeConfId(gid);
            grp.Characteristics |= GroupCharacteristic.UNREGISTERED;
            grp.CommitLocally();
            break;
        }

        peer = Peer.m_manager.LoadPeerById(pid);
        try
        {
          GroupPeerActionAskedInvoke(null, confid ,grp, peer, a, string.Empty);
        }
        catch (Exception e)
        {
          GroupPeerActionAskedInvoke(e, confid,grp, peer, a, string.Empty);
        }
      }
    }

    internal Guid GenerateConfId(Guid gid)
    {
      Guid confid;

      // One conference id per group. Repeated calls return the same id until FreeConfId, which
      // Leave, Revoke and a JOIN answer call.
      lock (askJoinConfIds)
      {
        if (!askJoinConfIds.ContainsKey(gid))
        {
          confid = Guid.NewGuid();
          askJoinConfIds.Add(gid, confid);
        }
        else
          confid = askJoinConfIds[gid];
      }
      return confid;
    }

    internal void FreeConfId(Guid gid)
    {
      lock (askJoinConfIds)
      {
        if (askJoinConfIds.ContainsKey(gid))
          askJoinConfIds.Remove(gid);
      }
    }

    internal void AskForAction(Guid gid, Guid confid, IPeer peer, GroupAction a, string message)
    {
      Guid from = ThreadMessageHeader.GetHeader().From;
      ThreadMessageHeader h =  ThreadMessageHeader.GetHeader();
      Guid mid = h.Id;
      // A local call or a missing header id gets a fresh id for the volatile invocations below.
      if (h.LocalCall || mid == Guid.Empty)
        mid = Guid.NewGuid();
      
        Console.Out.WriteLine(" > A4A: " + mid);
      Assert.Argument(peer, "p");
      Assert.String(message, "message");
      AssertState();

      IGroup grp = FindOrCreateGroup(gid);

      IPeer p = m_ps.LoadPeerById(peer.Id);
      bool isNotKnown = ( p == null );

      IPeer pe = (IPeer)m_os.FindOrCreate(typeof(Peer), peer.Id, peer);

      // A peer stored for the first time is flagged WHATEVER and committed.
      if ( isNotKnown )
	  {
		  pe.Characteristics |= PeerCharacteristic.WHATEVER;
		  pe.CommitLocally();
	  }

      bool redirect;
      // The local peer's own UNREVOKE, LEAVE and DELETE requests are always broadcast to the
      // group.
      if (Data.PeerId == peer.Id)
      {
        switch (a)
        {
        case GroupAction.UNREVOKE:
        case GroupAction.LEAVE:
        case GroupAction.DELETE:
            redirect = true;
            break;
        default:
            redirect = false;
            break;
        }
      }
      else
        redirect = false;

	  if( redirect )
		{
			m_vss.VolatileInvoke( mid, grp.Id,
					from, Guid.Empty,
					typeof( GroupManager ), m_id,
					GroupManagerMethodIndex.ASKFOR,
					new object[] { gid, confid, peer, a, message }, true );
		}
		else
		{
			bool amTheMod = grp.IsModerator(m_ps.Local);
			// With another peer as moderator, the request is only broadcast; no local event is
			// raised.
			if( grp.HasModerator && !amTheMod )
			{
				 m_vss.VolatileInvoke( mid, grp.Id,
							  from, Guid.Empty,
							  typeof( GroupManager ), m_id,
							  GroupManagerMethodIndex.ASKFOR,
							  new object[] { gid, confid, peer, a, message }, true );
			}
			else
			{
			  // As moderator, or without one, the request is broadcast for unmoderated groups or
			  // while a delegation is active. The local event is raised in every case, and a
			  // handler exception is reported through a second call carrying the error.
			  if (grp.Type == GroupType.UNMODERATED ||
					  FindDelegation(grp.Id, TimeManager.Now) != Guid.Empty)
			  {
				m_vss.VolatileInvoke( mid, grp.Id,
							from, Guid.Empty,
							typeof( GroupManager ), m_id,
							GroupManagerMethodIndex.ASKFOR,
							new object[] { gid, confid, peer, a, message }, true );
			  }
				try
				{
				  GroupPeerActionAskedInvoke(null, confid, grp, peer, a, message);
				}
				catch( Exception e )
				{
					GroupPeerActionAskedInvoke( e, confid, grp, peer, a, message );
				}
			}
		}
    }

    internal bool IsRevoked(IDbTransaction tr, Guid gid, Guid pid)
    {
      AssertState();

      object oRevoked = DbManager.ExecuteScalar(tr,
        "SELECT pk_peer2group_id FROM t_peer2group WHERE fk_peer_id=@pid AND fk_group_id=@gid AND revoked<>0",
          DbManager.GetDbParameter("@pid",pid), DbManager.GetDbParameter("@gid",gid));

      return oRevoked != null && !(oRevoked is DBNull);
    }

    internal bool IsDeletedInGroup(IDbTransaction tr, Guid gid, Guid pid)
    {
      AssertState();

      object oDeleted = DbManager.ExecuteScalar(tr,
        "SELECT pk_peer2group_id FROM t_peer2group WHERE fk_peer_id=@pid AND fk_group_id=@gid AND date_delete2 IS NOT null",
          DbManager.GetDbParameter("@pid",pid), DbManager.GetDbParameter("@gid",gid));

      return oDeleted != null && !(oDeleted == DBNull.Value);
    }

    internal bool IsInGroup(Guid gid, Guid pid)
    {
      AssertState();

      object oInG = DbManager.ExecuteScalar(null,
        "SELECT pk_peer2group_id FROM t_peer2group WHERE fk_peer_id=@pid AND fk_group_id=@gid AND revoked=0 AND leaved=0",
          DbManager.GetDbParameter("@pid", pid), DbManager.GetDbParameter("@gid", gid));

      return oInG != null && !(oInG == DBNull.Value);
    }

    /// <summary>
    /// Only active links count, that is neither left nor revoked. The result is the link's primary
    /// key, or Guid.Empty.
    /// </summary>
    private Guid IsLinkExisted(IDbTransaction tr,Guid gid,Guid pid)
    {
      AssertState();

      object oLet = DbManager.ExecuteScalar(tr,
        "SELECT pk_peer2group_id FROM t_peer2group WHERE fk_peer_id=@pid "
        + "AND fk_group_id=@gid AND leaved=0 AND revoked=0",
          DbManager.GetDbParameter("@pid",pid), DbManager.GetDbParameter("@gid",gid));

      if (oLet == null || oLet is DBNull)
        return Guid.Empty;
      return (Guid)oLet;
    }

    private bool AddLink(IDbTransaction tr,Guid gid,Guid pid,Guid acid)
    {
      AssertState();

      // An existing row is reset to undecided, with the left, revoked, join and delete fields
      // cleared. A row with date_join NULL is inserted only when none exists, and true means an
      // insert happened.
      if (DbManager.ExecuteNonQuerySimple(tr,
        "UPDATE t_peer2group SET revoked=0, date_revoke=null, "
        + "fk_peer_revoke_id=null, leaved=0, date_leave=null, date_join=null, date_delete2=null "
        + "WHERE fk_peer_id=@pid AND fk_group_id=@gid",
            DbManager.GetDbParameter("@pid",pid), DbManager.GetDbParameter("@gid",gid)) == 0)
      {
          DbManager.ExecuteInsertQuery(tr, 
              "INSERT INTO t_peer2group (pk_peer2group_id, fk_peer_id, fk_group_id, fk_peer_join_id, date_join) values (@lid, @pid, @gid, @pjid, null)",
            new IDbDataParameter[]{
              DbManager.GetDbParameter("@lid",Guid.NewGuid()),
              DbManager.GetDbParameter("@pid",pid), 
              DbManager.GetDbParameter("@gid",gid),
              DbManager.GetDbParameter("@pjid",acid)});

        return true;
      }
      else
        return false;
    }

    /**
     * @~french
     * @brief Obtient un objet groupe en fournissant son identifiant.
     *
     * @param id L'identifiant du groupe.
     * @return Retourne le groupe souhaité sinon null.
     */
    /// <summary>
    /// The name g can be kept under locally: its own, or, when another group holds that name
    /// already, followed by its author's name (g is renamed so).
    /// </summary>
    public string ResolveName(IGroup g, IPeer author)
    {
      // Example: "Docs" held by another group, with author "p1", gives "Docs (p1)". Only the
      // in-memory name changes, and without an author the clash remains.
      IGroup other = LoadGroupByName(g.Name);
      if (other != null && other.Id != g.Id && author != null)
        ((Group)g).Name = String.Format("{0} ({1})", g.Name, author.Name);
      return g.Name;
    }

    /// <summary>The group removed from the local database (Destroy).</summary>
    public void Drop(IGroup g)
    {
      Destroy(g.Id);
    }

    /// <summary>The ids of the group's documents that are not deleted.</summary>
    public List<Guid> GetAllDocuments(Guid gid)
    {
      return GetIdsInGroup("SELECT pk_document_id FROM t_document WHERE fk_group_id=@gid AND date_delete=@deleted", gid);
    }

    /// <summary>The ids of the group's folders that are not deleted.</summary>
    public List<Guid> GetAllFolders(Guid gid)
    {
      return GetIdsInGroup("SELECT pk_folder_id FROM t_folder WHERE fk_group_id=@gid AND date_delete=@deleted", gid);
    }

    public int CountDocumentsAndFolders(Guid gid)
    {
      return GetAllDocuments(gid).Count + GetAllFolders(gid).Count;
    }

    private List<Guid> GetIdsInGroup(string sql, Guid gid)
    {
      AssertState();
      List<Guid> ids = new List<Guid>();
      // date_delete equal to MinInvalid marks rows that are not deleted.
      using (DbDataReader r = DbManager.ExecuteReader(null, sql,
        DbManager.GetDbParameter("@gid", gid), DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid)))
      {
        while (r.Read())
          ids.Add(r.GetGuid(0));
      }
      return ids;
    }

    public IGroup LoadGroupById(Guid id)
    {
      return m_os.Load( typeof( Group ), id ) as IGroup;
    }

    public IGroup LoadGroupByName(string n)
    {
      DbDataReader r = null;
      IGroup g = null;

      Assert.Argument(n, "n");
      AssertState();
      try
      {
        Guid gid = Guid.Empty;
        // Only non-deleted groups count; with several matches the first row read wins.
        using (r = DbManager.ExecuteReader(null, "SELECT pk_group_id FROM t_group WHERE name=@n AND date_delete=@deleted",
          DbManager.GetDbParameter("@n", n), DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid)))
        {
          if (r.Read())
          {
            DbManager.AssertDbNull(r, 0);
            gid = r.GetGuid(0);
          }
          r.Close();
        }
        r = null;
        if (gid != Guid.Empty)
          g = LoadGroupById(gid);
      }
      catch
      {
        if (r != null && !r.IsClosed)
          r.Close();
        throw;
      }
      return g;
    }

    internal void SetModerator(IDbTransaction tr, Guid gid, Guid pid, Guid acid)
    {
		//ce peer appartient pas au groupe
		if( IsLinkExisted(tr,gid,Data.PeerId)==Guid.Empty )
			return;
      // Reached only when the local peer holds an active link in the group; otherwise nothing is
      // changed.
      AssertState();

      IGroup grp;
      Assert.IsValid(grp = FindOrCreateGroup(tr, gid));
      IPeer peer;
      Assert.IsValid(peer = m_ps.FindOrCreatePeer(tr, pid, null));
      IPeer acpeer;
      Assert.IsValid(acpeer = m_ps.FindOrCreatePeer(tr, acid, null));

      // A moderated group keeps one moderator. All active flags are cleared first, then set on pid
      // with acid recorded. If pid has no active link, NoModeratorException is thrown with the
      // flags already cleared inside tr.
      if (grp.Type == GroupType.UNMODERATED)
        throw new InvalidGroupException();
      //une seule manière de faire un changement de moderateur
      DbManager.ExecuteNonQuerySimple(tr, "UPDATE t_peer2group SET is_moderator=0 WHERE fk_group_id=@gid AND revoked=0",
              DbManager.GetDbParameter("@gid", grp.Id));

      if (DbManager.ExecuteNonQuerySimple(tr,
          "UPDATE t_peer2group SET is_moderator=1, fk_peer_moderator_id=@peid WHERE "
          + "fk_group_id=@gid AND fk_peer_id=@pid AND revoked=0 AND leaved=0",
          DbManager.GetDbParameter("@peid", acpeer.Id), DbManager.GetDbParameter("@gid", grp.Id),
            DbManager.GetDbParameter("@pid", peer.Id)) == 0)
        throw new NoModeratorException();

    }

    internal bool IsModerator(Guid gid, Guid pid)
    {
        AssertState();
        object oMod = DbManager.ExecuteScalar(null,
          "SELECT 1 FROM t_peer2group WHERE fk_peer_id=@pid AND fk_group_id=@gid AND is_moderator<>0",
            DbManager.GetDbParameter("@pid", pid), DbManager.GetDbParameter("@gid", gid));
        if (oMod != null && !(oMod is DBNull))
          return true;
        // An active delegate counts as moderator too.
        return IsDelegate(gid, pid);
    }

    internal bool IsDelegate(Guid gid, Guid pid)
    {
      AssertState();
      // A delegation is active when begin_date <= now <= end_date, both ends included.
      object oDel = DbManager.ExecuteScalar(null,
        "SELECT 1 FROM t_delegation WHERE begin_date<=@begin AND "
        + "end_date>=@end AND fk_group_id=@gid AND fk_peer_id=@pid",
          DbManager.GetDbParameter("@begin", TimeManager.Now), DbManager.GetDbParameter("@end", TimeManager.Now),
          DbManager.GetDbParameter("@gid", gid), DbManager.GetDbParameter("@pid", pid));
      if (oDel != null && !(oDel is DBNull))
        return true;
      return false;
    }

    internal void SetDelegation(Guid gid, Guid did, Guid pid, DateTime begin, DateTime end, string comment)
    {
      Assert.Date(begin, "begin");
      Assert.Date(end, "end");
      Assert.String(comment, "comment");
      AssertState();
      IDbTransaction tr;
      CalneDex.IDelegation del;
      IGroup grp;
      Assert.IsValid(grp = FindOrCreateGroup(gid));
      IPeer peer;
      Assert.IsValid(peer = m_ps.FindOrCreatePeer(pid));

      del = null;

      tr = DbManager.StartActivity();
      try
      {
        Assert.True(grp.HasModerator);
        // A delegation already covering begin or end turns the call into a no-op: the empty
        // transaction is committed and no event is raised.
        if (FindDelegation(gid, begin) != Guid.Empty || FindDelegation(gid, end) != Guid.Empty)
        {
          DbManager.CompleteActivity(tr);
          return;
        }
        Assert.Create(del = (CalneDex.IDelegation)m_os.FindOrCreate(tr, typeof(CalneDex.Delegation), did));
        del.GroupId = gid;
        del.PeerId = pid;
        del.Begin = begin;
        del.End = end;
        del.Comment = comment;
        m_os.Save(tr, del);
        DbManager.CompleteActivity(tr);
      }
      catch (Exception e)
      {
        DbManager.AbortActivity(tr);
        GroupDelegationChangedInvoke(e, grp, peer, del, ChangeType.ADD);
        throw;
      }

      peer.OnFSChanged(FSChangedArgs.None);

      GroupDelegationChangedInvoke(null, grp, peer, del, ChangeType.ADD);
    }

    internal Guid FindDelegation(Guid gid, DateTime dt)
    {
      Assert.Date(dt, "dt");
      AssertState();
      object oDel = DbManager.ExecuteScalar(null,
        "SELECT pk_delegation_id FROM t_delegation WHERE begin_date<=@begin AND "
        + "end_date>=@end AND fk_group_id=@gid",
          DbManager.GetDbParameter("@begin",dt), DbManager.GetDbParameter("@end",dt), DbManager.GetDbParameter("@gid",gid));

      // Guid.Empty when no delegation covers dt.
      if (oDel == null)
        oDel = Guid.Empty;
      return (Guid)oDel;
    }

    internal CalneDex.Delegation FindDelegationById(Guid did)
    {
      if (did == Guid.Empty)
        return null;
      else
        return m_os.Load(null, typeof(CalneDex.Delegation), did) as CalneDex.Delegation;
    }

    internal Guid GetPeerByDelegation(Guid did)
    {
      Guid ret = Guid.Empty;
      if (did != Guid.Empty)
      {
        object p = DbManager.ExecuteScalar(null, "SELECT fk_peer_id FROM t_delegation WHERE pk_delegation_id=@delegation_id",
            DbManager.GetDbParameter("@delegation_id", did));
        if (p != null)
          ret = (Guid)p;
      }
      return ret;
    }

    internal void RemoveDelegation(Guid gid, DateTime dt)
    {
      IGroup grp = null;
      IPeer peer = null;

      Assert.Date(dt, "dt");
      AssertState();
      try
      {
        Assert.IsValid(grp = FindOrCreateGroup(gid));

        // Removes the delegation covering dt; with none, no event is raised.
        Guid did = FindDelegation(gid, dt);
        if (did != Guid.Empty)
        {
          CalneDex.Delegation del = FindDelegationById(did);
          m_os.Destroy(typeof(CalneDex.Delegation), did);
          peer = m_ps.LoadPeerById(del.PeerId);
          peer.OnFSChanged(FSChangedArgs.None);

          GroupDelegationChangedInvoke(null, grp, peer, del, ChangeType.REMOVE);
        }
      }
      catch (Exception e)
      {
        GroupDelegationChangedInvoke(e, grp, peer, null, ChangeType.REMOVE);
        throw;
      }
    }

    internal void FindDelegation(IList l, Guid gid)
    {
      Assert.Argument(l, "l");
      Assert.Argument(gid, "gid");
      AssertState();
      // Lists delegations that have not ended, including ones not yet begun.
      m_os.FindObjects(l, null, typeof(CalneDex.Delegation), false, false, false, new string[] { "end_date > @end", "fk_group_id = @gid" }, TimeManager.Now, gid);
    }

    internal IPeer GetModerator(Guid gid)
    {
      IPeer ret = null;
      AssertState();

      IDelegation del;
      // The explicit moderator wins, then the delegate active now, otherwise null.
      object oMod = DbManager.ExecuteScalar(null,
        "SELECT fk_peer_id FROM t_peer2group WHERE fk_group_id=@gid AND is_moderator<>0",
          DbManager.GetDbParameter("@gid",gid));
      if (oMod != null && !(oMod is DBNull)){
        ret = m_ps.FindOrCreatePeer(null, (Guid)oMod, null);
        return ret;
      }

      Guid did = FindDelegation(gid, TimeManager.Now);
      if (did != Guid.Empty)
      {
        del = (IDelegation)m_os.Load(null, typeof(CalneDex.Delegation), did);
        if (del != null)
          ret = m_ps.FindOrCreatePeer(null, del.PeerId, null);
      }
      return ret;
    }

    internal IPeer GetReceivedModerator(Guid gid)
    {
        IDictionnaryItem dicItem;
        try
        {
            // The moderator stored with a pending welcome. Read errors are traced and yield null.
            dicItem = DbManager.DictionnaryService.GetItem(null, gid + "moderator");
            if (dicItem != null && dicItem.ItemData != null)// si la description existe
                return dicItem.ItemData as IPeer;
        }
        catch (Exception ie)
        {
            Trace.WriteLine("grcvmod: " + ie);
        }
        return null;
    }

    /**
     * @~french
     * @brief Obtient tous les groupes connus localement.
     * @return Retourne la liste des groupes qui sont dans la base de données locale.
     */
    public void GetKnownGroups(IList l)
    {
      Assert.State(m_os, "m_object_service");
      m_os.FindObjects(l, null, typeof(Group), new string[] { "name" }, false, false, true, null, null);
    }

    public bool IsKnownGroup(Guid gid)
    {
      // The in-memory monitor answers first; the database is asked only on a miss.
      bool ret = PeerMonitor.KnowGroup(gid);
      if (!ret)
      {
        List<IGroup> l = new List<IGroup>();
        m_os.FindObjects(l, null, typeof(Group), false, false, false, new string[] { "pk_group_id = @gid" }, gid);
        ret = l.Count == 1;
      }
      return ret;
    }

    /**
     * @~french
     * @brief Obtient le nombre de groupes d'un pair.
     * @param pid Le pair dont on compte les groupes.
     * @return Retourne le nombre de groupes rejoints par le pair sélectionné.
     */
    public int GetGroupsOfPeerCount(Guid pid)
    {
      // Counts joined links only: date_join later than MinInvalid excludes refused links, and NULL
      // never compares true, which excludes undecided ones.
      return (int)DbManager.ExecuteScalar(null,
          "SELECT count(pk_group_id) FROM t_group INNER JOIN t_peer2group ON t_group.pk_group_id ="
          + "t_peer2group.fk_group_id WHERE fk_peer_id=@pid AND revoked=0 AND leaved=0 "
              + "AND date_delete=@deleted AND date_join>@min ",
              DbManager.GetDbParameter("@pid",pid),DbManager.GetDbParameter("@deleted",TimeManager.MinInvalid),DbManager.GetDbParameter("@min",TimeManager.MinInvalid));
    }

    public void GetGroupsOfPeer(IList l, IPeer p, bool onlyJoinedGroup)
    {
      if (l == null || p == null)
        return;
		StringBuilder q = new StringBuilder(
          "SELECT pk_group_id FROM t_group INNER JOIN t_peer2group ON t_group.pk_group_id ="
          + "t_peer2group.fk_group_id WHERE fk_peer_id=@pid AND revoked=0 AND leaved=0 "
              + "AND date_delete=@deleted AND (date_delete2 IS NULL OR date_delete2=@deleted2)");
	  List<IDbDataParameter> param = new List<IDbDataParameter>();
      param.Add(DbManager.GetDbParameter("@pid", p.Id));
      param.Add(DbManager.GetDbParameter("@deleted", TimeManager.MinInvalid));
      param.Add(DbManager.GetDbParameter("@deleted2", TimeManager.MinInvalid));

      // Without onlyJoinedGroup, undecided and refused registrations are listed too.
      if (onlyJoinedGroup)
      {
        q.Append(" AND date_join>@min ");
        param.Add(DbManager.GetDbParameter("@min", TimeManager.MinInvalid));
      }
      q.Append(" order by t_group.name ");
      using (DbDataReader r = DbManager.ExecuteReader(null, q.ToString(), param.ToArray()))
      {
        while (r.Read())
        {
          DbManager.AssertDbNull(r, 0);
          l.Add(LoadGroupById(r.GetGuid(0)));
        }
        r.Close();
      }
    }

    public void GetGroupsOfPeer(IList l, IPeer p)
    {
      GetGroupsOfPeer(l,p,true);
    }

    internal void GetPeersOfGroup(IDbTransaction tr, List<IPeer> l, Guid gid)
    {
      List<Guid> ids = new List<Guid>();
      GetPeerIdsOfGroup(tr, ids, gid, true);
      foreach(Guid pid in ids)
        l.Add(m_ps.LoadPeerById(tr, pid));
    }

    internal void GetPeerIdsOfGroup(IDbTransaction tr, List<Guid> l, Guid gid, bool all)
    {
      StringBuilder q = new StringBuilder("SELECT fk_peer_id FROM t_peer2group WHERE fk_group_id=@gid AND revoked=0 AND leaved=0 AND date_delete2 is null");

      Assert.Argument(l, "l");
      // Reached from the constructor, so only these two services are asserted. m_folder_service is
      // set later through FolderService, and AssertState would fail here.
      Assert.State(m_os, "m_object_service");
      Assert.State(m_ps, "m_peer_service");

      // One parameter, or two when the refused filter is added. With all false, refused peers are
      // dropped but undecided ones (NULL) kept.
      IDbDataParameter[] p= new IDbDataParameter[all?1:2];
      p[0]=DbManager.GetDbParameter("@gid",gid);

      if (!all)
      {
        q.Append(" AND (date_join IS NULL OR date_join!=@invalid)");
        p[1]=DbManager.GetDbParameter("@invalid",TimeManager.MinInvalid); 
      }

      using (DbDataReader r = DbManager.ExecuteReader(tr, q.ToString(), p)) 
      {
        while (r.Read())
        {	
            DbManager.AssertDbNull( r, 0 );
            l.Add( r.GetGuid( 0 ) );
        }
        r.Close();
      }
    }

    internal void GetRevokedPeersOfGroup(IList l, IGroup g)
    {
      Assert.Argument(l, "l");
      Assert.Argument(g, "g");
      AssertState();
      IList pl = CollectionsFactory.CreateArrayList();
      // Only peers not deleted are listed; GetLeavedPeersOfGroup has no such filter.
      using (DbDataReader r = DbManager.ExecuteReader(null, "SELECT pk_peer_id FROM t_peer INNER JOIN t_peer2group ON t_peer.pk_peer_id ="
              + "t_peer2group.fk_peer_id WHERE fk_group_id=@gid AND revoked<>0 AND date_delete="
              + "@deleted",DbManager.GetDbParameter("@gid",g.Id),DbManager.GetDbParameter("@deleted",TimeManager.MinInvalid)))
      {
        try
        {
          while (r.Read())
          {
              DbManager.AssertDbNull(r, 0);
              pl.Add(r.GetGuid(0));
          }
          r.Close();
        }
        finally
        {
          if(r!=null)r.Dispose();
        }
      }

      foreach(Guid pid in pl)
        l.Add(m_ps.LoadPeerById(pid));
    }

    internal void GetLeavedPeersOfGroup(IList l, IGroup g)
    {
      Assert.Argument(l, "l");
      Assert.Argument(g, "g");
      AssertState();
      IList pl = CollectionsFactory.CreateArrayList();
      using (DbDataReader r = DbManager.ExecuteReader(null, "SELECT pk_peer_id FROM t_peer INNER JOIN t_peer2group ON t_peer.pk_peer_id ="
              + "t_peer2group.fk_peer_id WHERE fk_group_id=@gid AND leaved<>0",DbManager.GetDbParameter("@gid",g.Id)))
      {
        try
        {
          while (r.Read())
          {
            DbManager.AssertDbNull(r, 0);
            pl.Add(r.GetGuid(0));
          }
          r.Close();
        }
        finally
        {
          if (r != null) r.Dispose();
        }
      }

      foreach (Guid pid in pl)
        l.Add(m_ps.LoadPeerById(pid));
    }

    private bool checkGroupName(string n)
    {
      return m_os.FindObjectByName(null, typeof(Group), n, true, false) == null;
    }

    /**
     * @~french
     * @brief Propriété donnant l'identifiant du gestionnaire de groupe.
     * @return L'identifiant du gestionnaire de groupe.
     */
    public Guid Id
    {
      get { return m_id; }
      set { m_id = value; }
    }

    public IFolderService FolderService
    {
      get { return m_folder_service; }
      set { m_folder_service = value; }
    }

    /**
     * @~french
     * @brief Méthode permettant l'abonnement à un nouveau pair.
     * @param handler Le délégué à la méthode à appeler.
     */
    public event GroupPeerJoinedHandler GroupPeerJoined
    { add{ m_group_peer_joined+=value;}
      remove{ m_group_peer_joined-=value;} }
    public event GroupWelcomePeerHandler GroupWelcomePeer
    { add{ m_group_welcome_peer+=value;}
      remove{ m_group_welcome_peer-=value;} }
    public event GroupPeerLeavedHandler GroupPeerLeaved
    { add{ m_group_peer_leaved+=value;}
      remove{ m_group_peer_leaved-=value;} }
    public event GroupPeerRevokedHandler GroupPeerRevoked
    { add{ m_group_peer_revoked+=value;}
      remove{ m_group_peer_revoked-=value;} }

    public event GroupPeerUnrevokedHandler GroupPeerUnrevoked
    { add { m_group_peer_unrevoked+=value;}
      remove{ m_group_peer_unrevoked-=value;} }

    public event GroupMessageReceivedHandler GroupMessageReceived
    {
      add { m_group_message_received += value; }
      remove { m_group_message_received -= value; }
    }

    public event ConfGroupMessageReceivedHandler GroupConfMessageReceived
    {
        add { m_conf_message_received += value; }
        remove { m_conf_message_received -= value; }
    }

    private event GroupRefreshHandler m_group_refresh;

    public event GroupRefreshHandler GroupRefresh
    {
      // Synchronized accessors lock on this instance.
      [MethodImpl( MethodImplOptions.Synchronized )]
      add { m_group_refresh += value; }
      [MethodImpl( MethodImplOptions.Synchronized )]
      remove { m_group_refresh -= value; }
    }

    public event GroupDataChangedHandler GroupDataChanged
    {
      add{ m_group_data_changed+=value;}
      remove{ m_group_data_changed-=value;} }
    public event GroupStateChangedHandler GroupStateChanged
    {
      add { m_group_state_changed += value; }
      remove { m_group_state_changed -= value; } }
    public event GroupDeletedHandler GroupDeleted
    {
      add{ m_group_deleted+=value;}
      remove{ m_group_deleted-=value;} }
    public event GroupUndeletedHandler GroupUndeleted
    {
      add{ m_group_undeleted+=value;}
      remove{ m_group_undeleted-=value;} }

    private event EventHandler<EmptyBinEventArgs> m_emptyBin;
    public event EventHandler<EmptyBinEventArgs> EmptyBin
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { m_emptyBin += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { m_emptyBin -= value; }
    }
    public void OnEmptyBin(IGroup group)
    {
        if(group!=null && m_emptyBin!=null)
            m_emptyBin(this, new EmptyBinEventArgs(group));
    }


    /**
     * @~english
     * @brief Subscribion to group discovery.
     * @param handler the delegate of the method to call.
     */
    public event GroupDiscoveredHandler GroupDiscovered
    {
      add { m_group_discovered += value; }
      remove { m_group_discovered -= value; }
    }

    public event EventHandler<GroupDelegationEventArgs> GroupDelegationChanged
    {
      add { m_group_delegation_changed += value; }
      remove { m_group_delegation_changed -= value; }
    }

    public event GroupPeerActionAskedHandler GroupPeerJoinAsked
    {
      add { m_group_peer_action_asked += value; }
      remove { m_group_peer_action_asked -= value; }
    }

    /**
     * @~french
     * @brief Méthode de gestion de la recherche de groupes.
     *
     * Cette méthode est lancée chaque fois qu'un client réseau répond suite à une recherche.\n
     * Les actions que peuvent engendrer cette méthode sont :
     *  - stocker le résultat en local,
     *  - aviser l'utilisateur,
     *  - stocker en base de données,
     *  - monitoring des groupes.
     * @param sender Le SearchClient qui a retourné des informations.
     * @param e Le paramètre d'évènement qui contient les informations de la recherche qui a fonctionné.
     * @see Com.EltaNex.Common.FileTransfer.SearchResultEventArgs
     */
    private void m_vss_GroupsFound(object sender, SearchResultEventArgs e)
    {
      if (e == null) return;
      List<Dictionary<string, string>> result = e.Result;
      ArrayList groups = new ArrayList(result.Count);
      Guid gid;
      foreach (Dictionary<string, string> it in result)
      {
        // Each result needs "id", "name", "description" and "type", and a missing key throws.
        // Groups the local peer already belongs to are not rebuilt.
        gid = new Guid(it["id"]);
        if (!Data.IsMemberGroupID(gid))
          groups.Add(CreateGroup(gid, it["name"],it["description"],it["type"]));
      }

      GroupDiscoveredInvoke(null, Guid.Empty, e.FromPeerId, groups);

    }

    /**
     * @~french
     * @brief Méthode gérant la notification de suppression d'un groupe.
     *
     * Les actions peuvent être :
     *  - validation ou non de la notification avec des questions vers l'utilisateur,
     *  - suppression effective du groupe,
     *  - retirer le pair du groupe,
     *  - notifier l'utilisateur.
     * @param sender
     * @param e Les données de la demande de suppression.
     * @see Com.EltaNex.Common.GroupService.GroupDeletedEventArgs
     */
    void m_vss_GroupDeletedNotified(object sender, GroupDeletedEventArgs e)
    {
      Group group = m_os.Load(null,typeof(Group),e.GroupId) as Group;

      // Notifications for unknown, deleted, revoked or left groups are ignored.
      if(group!=null && !group.IsDeleted && !group.AmRevoked && !group.AmLeft)
	  {
		// dateJoin is the notifying peer's join date, not the local one.
		DateTime? dateJoin = GetDateJoin(e.GroupId, e.PeerId);
		bool isModerator = group.HasModerator && group.GetModerator().Id == e.PeerId;
		GroupCharacteristic flags = e.GroupCharacteristic;
		// Without DELETED the notice reports a loss and is accepted.
		if( (flags & GroupCharacteristic.DELETED) == 0) // perte
		{
          e.Accept = true;
		}
		else
		if( (flags & GroupCharacteristic.LEFT) == GroupCharacteristic.LEFT
		  || (flags & GroupCharacteristic.REVOKED) == GroupCharacteristic.REVOKED ) // le groupe a été supprimé par l'utilisateur expulsé
		{
		  //Le groupe est connu
				//Résolution du Conflict de non concordance je me suis fait retirer
				//par un acte.
		  if (dateJoin!=null) // acceptation
		  {
			// For LEFT or REVOKED, a known join date accepts the deletion. Otherwise NOT_JOINED
			// records a refusal, and anything else keeps the peer invited.
			AcceptGroupDeletion(isModerator, e);
		  }
		  else // jamais reçu la confirmation de group
		  {
		   	if((flags & GroupCharacteristic.NOT_JOINED) == GroupCharacteristic.NOT_JOINED)
		    {
		      PeerRefusedGroup(e);
		    }
		    else
              InvitePeerInGroup(e);
		  }
		}
		else // synchronisé sans droit d'accès
		{
		  if((flags & GroupCharacteristic.NOT_JOINED) == GroupCharacteristic.NOT_JOINED)
          {
            PeerRefusedGroup(e);
		  }
        else
		  if (dateJoin == null) // jamais reçu la confirmation de group
		  {
            InvitePeerInGroup(e);
		  }
		  else //resolution du Conflict de non concordance je me suis fait retirer par un acte.
		  {
           Trace.WriteLine(string.Format("(!)> GDNotif: {0} has deleted {1} ({2}/{3})"
			   ,e.PeerId,e.GroupId,flags,dateJoin));
			AcceptGroupDeletion(isModerator,e);
		  }
		}
	  }
    }

    /**
     * @~french
     * @brief Méthode gérant l'acceptation ou non de la suppression d'un groupe.
     *
     * Les actions sont la suppression du groupe, retirer le pair du groupe, aviser les interfaces graphiques.
     * @param isModerator Si la personne qui est l'auteur de la suppression est le modérateur.
     * @param e Les données sur la suppression du groupe.
     * @see Com.SearchEvlution.Common.GroupService.GroupDeletedEventArgs
     */
    void AcceptGroupDeletion(bool isModerator, GroupDeletedEventArgs e)
    {
      Trace.WriteLine(string.Format("!> Accept deletion of peer '{0}' of group '{1}'. (flag={2})", e.PeerId, e.GroupId,e.GroupCharacteristic));
      Guid mid;
      // If the notifier is the moderator, the local peer is revoked with the moderator as actor,
      // both remotely and locally. Otherwise the notifier's leave is logged and applied.
      if (isModerator)
      {
        mid = Guid.NewGuid();
        m_vss.InvokeMethod(mid, e.GroupId, Data.PeerId, e.PeerId, typeof(GroupManager), m_id,
            GroupManagerMethodIndex.REVOKE, e.GroupId, Data.PeerId, e.PeerId, Localization.LocalizedString.Get("Message.Group.Revoked"), mid);
        Revoke(e.GroupId, Data.PeerId, e.PeerId, Localization.LocalizedString.Get("Message.Group.Revoked"), mid);
      }
      else
      {
        mid = Guid.NewGuid();
        m_vss.InvokeMethod(mid, e.GroupId, e.PeerId, Data.PeerId , typeof(GroupManager), m_id,
              GroupManagerMethodIndex.LEAVE, e.GroupId, e.PeerId, Localization.LocalizedString.Get("default_msg"), mid);

        Thread.BeginThreadAffinity();
        try
        {
          // The header gives Leave this mid and the notifier as sender, which passes its own-leave
          // check in unmoderated groups. Thread affinity holds while the header is set, and the
          // finally clears it.
          ThreadMessageHeader.GetHeader().Id = mid;
          ThreadMessageHeader.GetHeader().From = e.PeerId;
          Leave(e.GroupId, e.PeerId, Localization.LocalizedString.Get("default_msg"), mid);
        }
        finally
        {
          ThreadMessageHeader.ResetHeader();
          Thread.EndThreadAffinity();
        }
      }
    }

    /**
     * @~french
     * @brief Méthode gérant le refus d'un pair dans un groupe.
     *
     * Cette méthode inscrit l'utilisateur dans le groupe en base de données,
     * et indique que l'utilisateur ne veut actuellement pas faire partie du groupe.
     * @param e Les données nécessaires provenant de la suppression du groupe.
     * @see Com.EltaNex.Common.GroupService.GroupDeletedEventArgs
     */
    void PeerRefusedGroup(GroupDeletedEventArgs e)
    {
		// With accept false the stored date is always MinInvalid; the date computed here is not
		// written.
		UpdateGroupRegistration(null, e.GroupId, e.PeerId, false,e.LeftDate!=TimeManager.MinInvalid?e.LeftDate:TimeManager.Now);
		IGroup grp = LoadGroupById(e.GroupId);
		if( grp != null ) GroupStateChangedInvoke(null, true, grp, GroupState.PEER_ACCEPTATION, e.PeerId);
    }

    /**
     * @~french
     * @brief Méthode gérant l'acceptation d'un pair dans un groupe.
     *
     * Le pair ne peut pas être en attente de message de groupe.
     * @param e Les données sur la suppression du groupe.
     * @see Com.EltaNex.Common.GroupService.GroupDeletedEventArgs
     */
    void InvitePeerInGroup(GroupDeletedEventArgs e)
    {
      // Refusing keeps the peer in the group as still invited.
      e.Accept = false;
      Trace.WriteLine("!> Don't Accept deletion of peer '" + e.PeerId + "' of group " + e.GroupId);
    }

    /// <summary>
    /// Takes back the local peer's refusal of a group: the registration is undecided again.
    /// </summary>
    public void CancelRefuse(Guid gid)
    {
      AssertState();
      // Only a refused link (MinInvalid) is reset to NULL; other states stay as they are.
      DbManager.ExecuteNonQuerySimple(null, "UPDATE t_peer2group SET date_join=NULL WHERE fk_peer_id=@pid AND fk_group_id=@gid AND date_join=@d",
        DbManager.GetDbParameter("@pid", Data.PeerId),
        DbManager.GetDbParameter("@gid", gid),
        DbManager.GetDbParameter("@d", TimeManager.MinInvalid));
      Group grp = m_os.Load(null, typeof(Group), gid) as Group;
      if (grp == null)
        return;
      grp.Characteristics &= ~GroupCharacteristic.NOT_JOINED;
      grp.AmRegistered = null;
      m_os.Save(null, grp);
      GroupStateChangedInvoke(null, true, grp, GroupState.PEER_ACCEPTATION, Data.PeerId);
    }

    private void m_ps_PeerAcceptationRequest(object sender, PeerEventArgs pe)
    {
      if (pe.Exception != null)
      {
      }
      else
      {
        try
        {
          // Local group data is reloaded when a peer becomes INSTALLED. Errors are only traced.
          if ((pe.Peer.Characteristics & PeerCharacteristic.INSTALLED) == PeerCharacteristic.INSTALLED)
          {
            LoadLocalGroupsInformation();
          }
        }
        catch (Exception e)
        {
          Trace.WriteLine("!> GM_PAR: " + e);
        }
      }
    }
    /**
     * @~french
     * @brief Méthode interne à appeler lors d'un aboutissement
     * à l'ajout d'un nouveau peer dans un groupe
     * @param e une erreur si besoin
     * @param g le groupe lui même
     * @param p le peer ajouté
     */
    public void GroupPeerJoinedInvoke(Exception e, IGroup g, IPeer p, IPeer ac ,string m)
    { if(m_group_peer_joined!=null)
    m_group_peer_joined(e, ThreadMessageHeader.GetHeader().LocalCall, g, p, ac, m);}

    public void GroupPeerActionAskedInvoke(Exception e, Guid confid, IGroup g, IPeer p, GroupAction a, string m)
    {
      if (m_group_peer_action_asked != null)
        m_group_peer_action_asked(e, ThreadMessageHeader.GetHeader().LocalCall, confid ,g, p, a,m);
    }

    /**
     * @~french
     * @brief Méthode interne à appeler lors d'un aboutissement
     * à l'acceptation d'un peer dans un groupe
     * @param e erreur
     * @param l la liste des peers créés ou nous étants affiliés comme membres d'un groupe
     */
    public void GroupWelcomePeerInvoke(Exception e, bool local,IGroup g, List<IPeer> l)
    { if(m_group_welcome_peer!=null)
    m_group_welcome_peer(e, local,g, l);}
    /**
     * @~french
     * @brief Méthode interne à appeler lors d'un aboutissement
     * au départ d'un peer dans un groupe
     * @param e une erreur éventuelle
     * @param g le groupe
     * @param p le peer quittant le groupe
     */
    public void GroupPeerLeavedInvoke(Exception e, IGroup g, IPeer p,string m)
    { if(m_group_peer_leaved!=null)
    m_group_peer_leaved(e, ThreadMessageHeader.GetHeader().LocalCall, g, p, m);}
    /**
     * @~french
     * @brief Méthode interne à appeler lors d'un aboutissement
     * à la révocation d'un peer dans un groupe
     * @param e une erreur éventuelle
     * @param g le groupe
     * @param p le peer révoqué
     */
    public void GroupPeerRevokedInvoke(Exception e, IGroup g, IPeer p, IPeer ac,string m)
    { if(m_group_peer_revoked!=null)
    m_group_peer_revoked(e, ThreadMessageHeader.GetHeader().LocalCall, g, p, ac, m);}

    public void GroupPeerUnrevokedInvoke(Exception e, IGroup g, IPeer p, IPeer ac, string m)
    {
      if (m_group_peer_unrevoked != null)
        m_group_peer_unrevoked(e, ThreadMessageHeader.GetHeader().LocalCall, g, p, ac, m);
    }

    public void GroupMessageReceivedInvoke(Exception e, IInstantMessage im)
    {
      if (m_group_message_received != null)
      {
        m_group_message_received(e, ThreadMessageHeader.GetHeader().LocalCall, im);
      }
    }

    public void ConfGroupMessageReceivedInvoke(Exception e, IInstantMessage im)
    {
        if (m_conf_message_received != null)
        {
            m_conf_message_received(e, ThreadMessageHeader.GetHeader().LocalCall, im);
        }
    }
    /**
     * @brief Méthode interne à appeler lors d'un aboutissement
     * à la modification des données d'un groupe.
     * @param e une erreur éventuelle
     * @param g le groupe
     */
    public void GroupDataChangedInvoke(Exception e, IGroup g, string oldName)
    {
      if (m_group_data_changed != null)
        m_group_data_changed(e, ThreadMessageHeader.GetHeader().LocalCall, g, oldName);
    }

    public void GroupStateChangedInvoke(Exception e, bool local, IGroup g, GroupState state, object objState)
    {
      if (m_group_state_changed != null)
        m_group_state_changed(e, local, g, state, objState);
    }
    /**
     * @~french
     * @brief Méthode interne à appeler lors d'un aboutissement
     * à la suppression d'un groupe.
     * @param e une erreur
     * @param g le groupe
     * @param ac le peer à l'origine de la suppression
     */
    public void GroupDeletedInvoke(Exception e, IGroup g, IPeer ac)
    { if(m_group_deleted!=null)
    m_group_deleted(e, ThreadMessageHeader.GetHeader().LocalCall, g, ac);}
    /**
     * @~french
     * @brief Méthode interne à appeler lors d'un aboutissement
     * à la restauration d'un groupe.
     * @param e une erreur
     * @param g le groupe
     * @param ac le peer à l'origine de la restauration.
     */
    public void GroupUndeletedInvoke(Exception e, IGroup g, IPeer ac)
    { if(m_group_undeleted!=null)
    m_group_undeleted(e, ThreadMessageHeader.GetHeader().LocalCall, g, ac);}

    public void GroupRefreshInvoke(IGroup g)
    {
      if (m_group_refresh != null)
        m_group_refresh(g);
    }

    /**
     * @~french
     * @brief Méthode interne à appeler lors d'un aboutissement
     * à la découverte d'un nouveau groupe.
     * @param e une erreur
     * @param l la liste des groupes que l'on vient de découvrir
     */
    public void GroupDiscoveredInvoke(Exception e, Guid sid, Guid pid, IList ml)
    {
      if (m_group_discovered != null)
        m_group_discovered(e, ThreadMessageHeader.GetHeader().LocalCall, sid, ml, pid);
    }

    public void GroupDelegationChangedInvoke(Exception e, IGroup g, IPeer p, CalneDex.IDelegation d, ChangeType ct)
    {
      if (m_group_delegation_changed != null)
        m_group_delegation_changed(this, new GroupDelegationEventArgs(e, g, p, d, ct));
    }

    #region ICausalityManager Members

    /// <summary>
    /// Decides whether an incoming REVOKE, KICKOUT or UNREVOKE may be applied; every other method
    /// passes. Earlier log entries for the same peer are gathered: REVOKE and KICKOUT within this
    /// group, UNREVOKE from any group. The superseded ones are deleted here.
    /// </summary>
    public bool CheckCausality(Guid mid, Guid gid,
        Guid fid, Guid tid, DateTime dt, Guid oid, EntityMapping em, MethodMapping mm, object[] args)
    {
	if( mm.MethodIndex != GroupManagerMethodIndex.REVOKE &&
		mm.MethodIndex != GroupManagerMethodIndex.KICKOUT &&
		mm.MethodIndex != GroupManagerMethodIndex.UNREVOKE )
	  return true;
      bool ret = true;
      List<RedoLogEntry> rles = new List<RedoLogEntry>();
      IRedoLogService rls = RedoLogServiceSingleton.Get();
        switch(mm.MethodIndex)
		{
		case GroupManagerMethodIndex.REVOKE:
          rls.FindMethodInvocation(rles, gid, Guid.Empty, em.TypeId, oid, Guid.Empty, GroupManagerMethodIndex.REVOKE, true);
          rls.FindMethodInvocation(rles, gid, Guid.Empty, em.TypeId, oid, Guid.Empty, GroupManagerMethodIndex.KICKOUT, true);
          rls.FindMethodInvocation(rles, Guid.Empty, Guid.Empty, em.TypeId, oid, Guid.Empty, GroupManagerMethodIndex.UNREVOKE, true);

		  foreach(var it in rles)
          {
            RedoLogEntry ir = it;
            try
            {
              object[] unCryptedArg = m_vss.UnCryptArguments(em, ir);
              // For REVOKE, args[1] is the revoked peer's id and args[4] the mid argument. An
              // UNREVOKE already logged with the same mid rejects this revoke (false). Other
              // REVOKE and KICKOUT entries for the peer are deleted, and UNREVOKE entries only
              // when argument 0 names the same group.
              if ((unCryptedArg[1] is IPeer && ((IPeer)unCryptedArg[1]).Id.Equals((Guid)args[1]))
                  || (unCryptedArg[1] is Guid && ((Guid)unCryptedArg[1]).Equals((Guid)args[1]))
                 )
              {
                //le journal contient déjà un avertissement de révocation, il faut le supprimer
                if (ir.MethodIndex == GroupManagerMethodIndex.UNREVOKE
                    && ((Guid)unCryptedArg[4]).Equals((Guid)args[4]) )
                {
                  ret = false;
                }
                else
                 if (ir.MethodIndex != GroupManagerMethodIndex.UNREVOKE ||
                     ((Guid)unCryptedArg[0]).Equals((Guid)args[0]))
                    rls.DeleteMethodInvocationForPeer(null, ir.MessageId, Guid.Empty);
              }


            }
            catch (CryptographicException ce)
            {
              // Only decryption failures are skipped; any other exception ends the check.
              Console.Out.WriteLine("cannot uncrypt rle args: {0}", ce);
            }
          }

          break;
		case GroupManagerMethodIndex.KICKOUT:
		case GroupManagerMethodIndex.UNREVOKE:
          rls.FindMethodInvocation(rles, gid, Guid.Empty, em.TypeId, oid, Guid.Empty, GroupManagerMethodIndex.REVOKE, true);
          rls.FindMethodInvocation(rles, gid, Guid.Empty, em.TypeId, oid, Guid.Empty, GroupManagerMethodIndex.KICKOUT, true);
          rls.FindMethodInvocation(rles, Guid.Empty, Guid.Empty, em.TypeId, oid, Guid.Empty, GroupManagerMethodIndex.UNREVOKE, true);
          foreach (var it in rles)
          {
            RedoLogEntry ir = it;
            try
            {
              object[] unCryptedArg = m_vss.UnCryptArguments(em, ir);
              // For KICKOUT and UNREVOKE, args[1] is an IPeer. Every earlier entry for that peer
              // is deleted, except that an incoming UNREVOKE leaves earlier KICKOUT entries in
              // place.
              if ((unCryptedArg[1] is IPeer && ((IPeer)unCryptedArg[1]).Equals((IPeer)args[1]))
                  || (unCryptedArg[1] is Guid && ((Guid)unCryptedArg[1]).Equals(((IPeer)args[1]).Id))
                 )
              {
                //le journal contient déjà un avertissement de révocation, il faut le supprimer
                if (mm.MethodIndex != GroupManagerMethodIndex.UNREVOKE || ir.MethodIndex != GroupManagerMethodIndex.KICKOUT)
                    rls.DeleteMethodInvocationForPeer(null, ir.MessageId, Guid.Empty);
              }
            }
            catch (CryptographicException ce)
            {
              Console.Out.WriteLine("cannot uncrypt rle args: {0}", ce);
            }
          }
          break;
        }

        return ret;
    }

       #endregion
  }

  #endregion
}
