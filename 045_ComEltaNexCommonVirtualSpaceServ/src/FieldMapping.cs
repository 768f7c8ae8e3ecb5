/*
 * Declares three scope enums, for fields, methods and actions; in each, the first member none is
 * zero, so a default-initialised value means no scope.
 */
using System.Xml.XPath;
using Com.EltaNex.Common.GroupService;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Configuration;

namespace Com.EltaNex.Common.VirtualSpaceService
{
	public enum FieldScopeEnum { none = 0, argument, instance, thread, global }
	public enum MethodScopeEnum { none = 0, all, joined_groups, group, peer, members, working_peers}
        public enum ActionScopeEnum { none = 0, local, remote, both }		
}
