/*
 * Holds the display state of a group editing panel: a title and image name, flags for which group
 * fields apply, the moderator id, a group type index, and two fixed sets of buttons. The
 * constructor sets up the three buttons of the members view, with Save disabled and Rights hidden.
 * The static Empty property builds a panel for creating a group: it sets up the properties view
 * buttons, enables Save and takes the local peer as moderator. Both button arrays are readonly and
 * handed out as they are, so callers reconfigure buttons in place rather than replacing them.
 */
using System;
using Com.EltaNex.Common.Localization;

namespace ZalreTix.Client.PM
{
    public class GroupPanelInfo
    {
        /// <summary>
        /// Slots by index: 0 sends "properties", 1 sends "save" and 2 sends "rights". The
        /// constructor writes to all three indexes, so the array needs exactly three entries.
        /// </summary>
        private readonly ButtonInfoPanel[] membersButtons = new ButtonInfoPanel[]
                {
                    new ButtonInfoPanel(),
                    new ButtonInfoPanel(),
                    new ButtonInfoPanel()
                };
        /// <summary>
        /// Only Empty configures these. On a panel made with the constructor, both entries stay as
        /// ButtonInfoPanel creates them.
        /// </summary>
        private readonly ButtonInfoPanel[] propertiesButtons = new ButtonInfoPanel[]
                {
                    new ButtonInfoPanel(),
                    new ButtonInfoPanel()
                };

        private bool membersRightsEnabled;

        public GroupPanelInfo()
        {
            Title = string.Empty;
            ImageName = string.Empty;
            GroupDescription = true;
            PasswordRequired = false;
            // The Rights button is enabled but not visible, so it stays hidden until a caller sets
            // Visible.
            membersButtons[2].Enabled = true;
            membersButtons[2].Visible = false;
            membersButtons[2].Text = LocalizedString.Get("Button.Rights");
            membersButtons[2].ImageName = "image.Right";
            membersButtons[2].CommandName = "rights";
            // Save starts visible but disabled. Empty turns it on for a new group.
            membersButtons[1].Enabled = false;
            membersButtons[1].Visible = true;
            membersButtons[1].Text = LocalizedString.Get("Button.Save");
            membersButtons[1].ImageName = "image.Save";
            membersButtons[1].CommandName = "save";
            membersButtons[0].Visible = true;
            membersButtons[0].Enabled = true;
            membersButtons[0].Text = LocalizedString.Get("Button.Properties");
            membersButtons[0].ImageName = "image.Back";
            membersButtons[0].CommandName = "properties";
        }

        /// <summary>
        /// Stays Guid.Empty until set. Empty fills it with the local peer id.
        /// </summary>
        private Guid moderator = Guid.Empty;

        public Guid Moderator
        {
            get { return moderator; }
            set { moderator = value; }
        }

        /// <summary>
        /// Starts true, unlike the other bool fields, which default to false.
        /// </summary>
        private bool selectMembers = true;

        private int _index;

        public int GroupTypeIndex
        {
            get => _index;
            set => _index = value;
        }

        public bool MembersRightsEnabled
        {
            get { return membersRightsEnabled; }
            set { membersRightsEnabled = value; }
        }

        /// <summary>
        /// Returns the array itself and not a copy, so edits to its buttons change this panel's
        /// state.
        /// </summary>
        public ButtonInfoPanel[] PropertiesButtons
        {
            get { return propertiesButtons; }
        }

        public ButtonInfoPanel[] MembersButtons
        {
            get { return membersButtons; }
        }

        public bool SelectMembers
        {
            get { return selectMembers; }
            set { selectMembers = value; }
        }
        private bool passwordRequired;

        public bool PasswordRequired
        {
            get => passwordRequired;
            set => passwordRequired = value;
        }
        private bool groupName;

        public bool GroupName
        {
            get => groupName;
            set => groupName = value;
        }
        private bool groupDescription;

        public bool GroupDescription
        {
            get => groupDescription;
            set => groupDescription = value;
        }
        private string imageName;

        public string ImageName
        {
            get => imageName;
            set => imageName = value;
        }
        private string title;

        public string Title
        {
            get => title;
            set => title = value;
        }

        /// <summary>
        /// Builds a new instance on every read, so changes made by one caller never reach another.
        /// Reading it calls the peer service, so PMZalreTix.Root must already be set up.
        /// </summary>
        public static GroupPanelInfo Empty
        {
            get
            {
                var pi = new GroupPanelInfo
                {
                    Title = LocalizedString.Get("Title.CreateGroup"),
                    ImageName = "image.Info",
                };
                // Slot 0 is enabled but hidden, so the properties view shows only the "members"
                // button in slot 1.
                pi.propertiesButtons[0].Enabled = true;
                pi.propertiesButtons[0].Visible = false;
                pi.propertiesButtons[1].Visible = true;
                pi.propertiesButtons[1].Enabled = true;
                pi.propertiesButtons[1].Text = LocalizedString.Get("Button.Users");
                pi.propertiesButtons[1].ImageName = "image.Right";
                pi.propertiesButtons[1].CommandName = "members";

                pi.membersButtons[1].Enabled = true; // Save
                // This restates the field's default of false.
                pi.membersRightsEnabled = false;
                pi.GroupName = true;
                // If the peer lookup throws, the exception leaves the getter and no panel is
                // returned.
                pi.moderator = PMZalreTix.Root.PeerService.GetLocalPeer().Id;
                return pi;
            }
        }
    }
}
