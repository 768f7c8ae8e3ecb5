/*
 * A console harness that exercises the client's presentation objects by hand. TestFactory maps a
 * typed command, ignoring case, to one static ContactTest method wrapped in a TestDelegate. Most
 * methods read a group index from the console, pick that entry from root.PMGroups, and then print
 * data or run a menu verb through ExecuteMenu. ExecuteMenu finds the menu entry for a verb in the
 * object's own context menus and runs it only when that entry exists and is enabled, so the
 * harness goes through the same enable rules as the UI.
 */
using System;
using ZalreTix.Client.PM;

namespace ZalreTix.Client.Test
{
    public class ContactTest
    {
        /// <summary>
        /// Prints each group with its position. That position is the GROUP INDEX the other methods
        /// ask for.
        /// </summary>
        public static void ShowGroups(PMZalreTix root)
        {
            PMGroupsCollection col = root.PMGroups;

            for (int i = 0; i < col.Count; i++)
            {
                Console.WriteLine("{0} {1}", i, col[i].Name);
            }
        }

        /// <summary>
        /// Prints each contact's name, icon and info tip. Each InfoTip read queries the group
        /// service for that contact.
        /// </summary>
        public static void ShowContacts(PMZalreTix root)
        {
            Console.WriteLine("");

            foreach (PMContact contact in root.PMContacts)
            {
                Console.WriteLine("{0} ic={1}, tips={2}", contact.Name, contact.IconInfo, contact.InfoTip);               
            }

            Console.WriteLine("");
        }

        /// <summary>
        /// Runs the Delete verb on the group's members node. int.Parse throws FormatException on
        /// input that is not a number, and nothing here catches it; the same holds for every method
        /// that reads an index this way.
        /// </summary>
        public static void DeleteGroupMembers(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];

            ExecuteMenu(g.GroupMembers, PMMenuVerb.Delete);
        }

        public static void ShowGroupFolder(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];

            PMFoldersCollection folders = g.GroupContent.Folders;

            foreach (PMFolder folder in folders)
            {
                Console.WriteLine("{0}", folder.Name);
            }
        }

        public static void ShowGroupDocument(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];

            PMDocumentsCollection documents = g.GroupContent.Documents;

            foreach (PMDocument document in documents)
            {
                Console.WriteLine("{0}", document.Name);
            }
        }

        /// <summary>
        /// A null Members collection is reported as not browsable. Otherwise a second index picks
        /// the member, and the send verb runs only if that member's menu has it enabled.
        /// </summary>
        public static void SendMessageMember(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];

            PMMembersCollection members = g.GroupMembers.Members;

            if (members == null)
                Console.WriteLine("Group not browsable");
            else
            {
                Console.Write("MEMBER INDEX:");
                intValue = int.Parse(Console.ReadLine());
                PMMember contact = members[intValue];               
                ExecuteMenu(contact, PMMenuVerb.SendMsgToContact);
            }
        }

        /// <summary>
        /// Writes a separator line before each member. The format places the running index i first
        /// through placeholder {3}, even though i is the last argument.
        /// </summary>
        public static void ShowMembers(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];

            PMMembersCollection users = g.GroupMembers.Members;

            if (users == null)
                Console.WriteLine("Group not browsable");
            else
            {
                Console.WriteLine("");

                int i = 0;
                foreach (PMMember contact in users)
                {
                    Console.WriteLine("...............................................................");
                    Console.WriteLine("{3} > {0}, Ic={1}, Tips={2}", contact.Name, contact.IconInfo, contact.InfoTip, i);
                    i++;
                }

                Console.WriteLine("");
            }
        }

        /// <summary>
        /// Passes null as the selection and prints whatever the returned menu collection's ToString
        /// yields.
        /// </summary>
        public static void ShowMembersMenu(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];
            
            Console.WriteLine(g.GroupMembers.GetContextMenus(null));
        }
        
        /// <summary>
        /// Passes the content node itself as the only selected object.
        /// </summary>
        public static void ShowContentMenuGroup(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];            
            Console.WriteLine(g.GroupContent.GetContextMenus(new IPMObject[] { g.GroupContent }));
        }

        public static void DeleteGroup(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];

            ExecuteMenu(g, PMMenuVerb.Delete);
        }

        /// <summary>
        /// LeaveGroup, SendGroupMessage, JoinGroup and ArchiveGroup all follow the DeleteGroup
        /// pattern, differing only in the verb they run.
        /// </summary>
        public static void LeaveGroup(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());            
            PMGroup g = root.PMGroups[intValue];

            ExecuteMenu(g, PMMenuVerb.LeaveGroup);            
        }

        public static void SendGroupMessage(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];

            ExecuteMenu(g, PMMenuVerb.SendMsgToGroup);
        }

        public static void JoinGroup(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];

            ExecuteMenu(g, PMMenuVerb.JoinGroup);
        }

        public static void ArchiveGroup(PMZalreTix root)
        {
            Console.Write("GROUP INDEX:");
            int intValue = int.Parse(Console.ReadLine());
            PMGroup g = root.PMGroups[intValue];

            ExecuteMenu(g, PMMenuVerb.Archive);
        }

        /// <summary>
        /// The only method that checks its input. TryParse rejects text that is not a number, and
        /// the range check accepts 0 through Count−1. With three messages, for example, 0, 1 and 2
        /// are run and 3 prints the range message.
        /// </summary>
        public static void AnswerMessage(PMZalreTix root)
        {
            PMMessagesCollection col = root.PMReceivedMessages;
            Console.Write("MESSAGE INDEX:");            
            int i;
            
            if (int.TryParse(Console.ReadLine(), out i))
            {
                if (i >= 0 && i < col.Count)
                {
                    PMMessage pmMessage = col[i];
                    PMMenu menu = PMMenu.Find(pmMessage.GetContextMenus(null), PMMenuVerb.AnswerMessage);
                    ExecuteMenu(menu, pmMessage);
                }
                else
                    Console.WriteLine("must be >=0  and < {0}", col.Count);
            }
            else 
                Console.WriteLine("Invalid index");
            
        }

        /// <summary>
        /// Looks up the menu entry for the verb, then runs it through the guarded overload below.
        /// </summary>
        private static void ExecuteMenu(IPMObject obj, PMMenuVerb verb)
        {
            PMMenu menu = PMMenu.Find(obj.GetContextMenus(null), verb);
            ExecuteMenu(menu, obj);
        }

        /// <summary>
        /// Prints a notice instead of running when the verb is absent or disabled. The verb
        /// receives a one-element selection holding just this object and a null state.
        /// </summary>
        private static void ExecuteMenu(PMMenu menu, IPMObject obj)
        {
            if (menu == null || !menu.Enabled)
                Console.WriteLine("*** Not supported operation");
            else
            {
                obj.ExecuteVerb(menu.Verb, new IPMObject[] { obj }, null);
            }
        }       

        /// <summary>
        /// Does nothing when the collection is null. The format prints the index before the
        /// message, which is rendered through its ToString.
        /// </summary>
        public static void ShowReceivedMessages(PMZalreTix root)
        {
            PMMessagesCollection col = root.PMReceivedMessages;

            if (col != null)
            {
                Console.WriteLine("RECEIVED MESSAGES :");

                for (int i = 0; i < col.Count; i++)
                {                    
                    Console.WriteLine("\t{1} - {0}", col[i], i);
                }
            }
        }

        public static void ShowSentMessages(PMZalreTix root)
        {
            PMMessagesCollection col = root.PMSentMessages;

            if (col != null)
            {
                Console.WriteLine("SENT MESSAGES :");

                for (int i = 0; i < col.Count; i++)
                {
                    Console.WriteLine("\t{1} - {0}", col[i], i);
                }
            }
        }

        public static void DeleteContact(PMZalreTix root)
        {            
        }

        public static void RenewAcceptance(PMZalreTix root)
        {   
        }

        public static void SendMessage(PMZalreTix root)
        {                        
        }
    }

    public class TestFactory
    {
        /// <summary>
        /// Each command is compared whole with InvariantCultureIgnoreCase, and the first match
        /// wins. Surrounding spaces are not trimmed, so " show groups" returns null, and null is
        /// also returned for any unknown command. A null cmd throws NullReferenceException.
        /// </summary>
        public TestDelegate CreateTest(string cmd)
        {
            if (cmd.Equals("send contact", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.SendMessage);
            }
            else if (cmd.Equals("show contacts", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.ShowContacts);
            }
            else if (cmd.Equals("send message member", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.SendMessageMember);
            }
            else if (cmd.Equals("show folder group", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.ShowGroupFolder);
            }
            else if (cmd.Equals("show document group", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.ShowGroupDocument);
            }
            else if (cmd.Equals("show menu members", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.ShowMembersMenu);
            }
            else if (cmd.Equals("show group members", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.ShowMembers);
            }
            else if (cmd.Equals("delete group members", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.DeleteGroupMembers);
            }
            else if (cmd.Equals("show menu group", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.ShowContentMenuGroup);
            }
            else if (cmd.Equals("rm group", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.DeleteGroup);
            }
            else if (cmd.Equals("leave group", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.LeaveGroup);
            }
            else if (cmd.Equals("send group", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.SendGroupMessage);
            }
            else if (cmd.Equals("delete contact", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.DeleteContact);
            }
            else if (cmd.Equals("answer message", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.AnswerMessage);
            }
            else if (cmd.Equals("show sent messages", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.ShowSentMessages);
            }
            else if (cmd.Equals("show recv messages", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.ShowReceivedMessages);
            }
            else if (cmd.Equals("renew accept", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.RenewAcceptance);
            }
            else if (cmd.Equals("show groups", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.ShowGroups);
            }
            else if (cmd.Equals("arch group", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.ArchiveGroup);
            }
            else if (cmd.Equals("join group", StringComparison.InvariantCultureIgnoreCase))
            {
                return new TestDelegate(ContactTest.JoinGroup);
            }

            return null;
        }
    }
}
