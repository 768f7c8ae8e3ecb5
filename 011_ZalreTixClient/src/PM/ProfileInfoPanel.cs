/*
 * Implements IProfileInfoPanel as a set of boolean flags plus a title and image name. The flags
 * say which profile actions and fields apply and whether LAN and WAN registration have completed.
 * ToString summarises the backup, accept/refuse and renew flags as short text. TimeBombMessage
 * reads the shared time-bomb state from PMZalreTix.Root each time and turns it into a localized
 * message.
 */
using System;
using System.Text;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Client.PM
{
    class ProfileInfoPanel : IProfileInfoPanel
    {
        #region IProfileInfoPanel Members

        private bool isCanceledContact;
        public bool CancelRefuse
        {
            get => isCanceledContact;
            set => isCanceledContact = value;
        }

        private bool inMyContacts;
        public bool AddToMyContacts
        {
            get => inMyContacts;
            set => inMyContacts = value;
        }

        /// <summary>
        /// Title and ImageName start as empty strings, not null, so readers get "" until they are
        /// set.
        /// </summary>
        private string title = string.Empty;
        public string Title
        {
            get => title;
            set => title = value;
        }

        private string imageName = string.Empty;
        public string ImageName
        {
            get => imageName;
            set => imageName = value;
        }

        private bool username;
        public bool UserName
        {
            get => username;
            set => username = value;
        }
        private bool description;
        public bool Description
        {
            get => description;
            set => description = value;
        }
        private bool backupProfile;
        public bool BackUpProfile
        {
            get => backupProfile;
            set => backupProfile = value;
        }
        private bool modifyProfile;
        public bool ModifyProfile
        {
            get => modifyProfile;
            set => modifyProfile = value;
        }        
        
        private bool renewAcceptationRequest;
        public bool RenewAcceptationRequest
        {
            get => renewAcceptationRequest;
            set => renewAcceptationRequest = value;
        }            
        
        private bool workingDirectory;
        public bool WorkingDirectory
        {
            get => workingDirectory;
            set => workingDirectory = value;
        }
        
        private bool wanRegistered;
        private bool lanRegistered;

        /// <summary>
        /// used to record if wan registration has completed
        /// </summary>
        public bool WanRegistered
        {
            get => wanRegistered;
            set => wanRegistered = value;
        }
        /// <summary>
        /// used to record is Lan registration has completed
        /// </summary>
        public bool LanRegistered
        {
            get => lanRegistered;
            set => lanRegistered = value;
        }

        private bool isAcceptOrRefuseEnabled;

        public bool AcceptOrRefuseContact
        {
            get => isAcceptOrRefuseEnabled;
            set => isAcceptOrRefuseEnabled = value;
        }

        #endregion

        /// <summary>
        /// All six assignments restate the bool default of false. The flags not listed here rely on
        /// that same default.
        /// </summary>
        public ProfileInfoPanel()
        {
            AcceptOrRefuseContact = false;
            LanRegistered = false;
            WanRegistered = false;
            WorkingDirectory = false;
            RenewAcceptationRequest = false;
            CancelRefuse = false;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // The backup marker always appears, with the sign placed differently: a backup profile
            // with accept/refuse on and renew off gives "[BACKUP PROFILE] (+) [ACCEPT - REFUSE]".
            // With renew also on, "[RENEW] " follows directly with no space between them.
            sb.Append(BackUpProfile ? "[BACKUP PROFILE] (+) " : "[BACKUP PROFILE (-)] ");
            if (AcceptOrRefuseContact)
                sb.Append("[ACCEPT - REFUSE]");
            if (RenewAcceptationRequest)
                sb.Append("[RENEW] ");
            return sb.ToString();
        }

        public string TimeBombMessage
        {
            get
            {
                // Any exception raised while reading the time-bomb state is caught, and its
                // message becomes the returned text, so the getter does not pass exceptions on.
                try
                {
                    // The checks run in order. A state that is both invalid and expired reports
                    // invalid, and days remaining are formatted only when neither check holds.
                    if (PMZalreTix.Root.TimeBomb.HasInvalidState)
                        return LocalizedString.Get("Message.Pro.InvalidState");
                    if (PMZalreTix.Root.TimeBomb.HasExpired)
                        return LocalizedString.Get("Message.Pro.Expired");
                    // ExpiresInMessage is used as the localization key, with DaysRemaining passed
                    // as its format argument.
                    return LocalizedString.Get(PMZalreTix.Root.TimeBomb.ExpiresInMessage, PMZalreTix.Root.TimeBomb.DaysRemaining);
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
        }
    }
}
