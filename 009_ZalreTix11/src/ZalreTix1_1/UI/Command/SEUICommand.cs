/*
 * Base type for UI commands, which run through Execute; EmptyCommand does nothing.
 */
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.UI.NextUI;
using Com.EltaNex.UI;

namespace ZalreTix1_1.UI.Command
{
    public abstract class SEUICommand
    {
        public abstract void Execute();
    }

    public class EmptyCommand : SEUICommand
    {
        public override void Execute()
        {
        }
    }
}
