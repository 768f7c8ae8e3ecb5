/*
 * Base for filters that take a menu list and return the list to show.
 */
using System.Collections.Generic;
using ZalreTix.Common;

namespace ZalreTix.Client.PM
{
	public abstract class PMMenuFilter
	{
	    public abstract IList<PMMenu> Apply(IList<PMMenu> menus);
	}
}//namespace
