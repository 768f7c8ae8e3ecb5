/*
 * Checks the database with the engine's Verify, records the result as the context's corruption
 * level, and reports the start and the outcome.
 */
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;

namespace ZalreTix.Repair.Steps {
  internal class verify : BaseStep {

    #region IStep

    public override void Execute() {
      this.Context.RaiseEvent(
        LocalizedString.Get("Lbl.CorruptLevel", "..."), true);

      var bOK = this.Engine.Verify();
      // A passing Verify maps to Low, a failing one to High.
      this.Context.CorruptLevel = bOK ? CorruptionLevel.Low : CorruptionLevel.High;

      this.Context.RaiseEvent(
        LocalizedString.Get("Lbl.CorruptLevel", LocalizedString.Get(bOK ? "Lbl.Low" : "Lbl.High")), true);
    }

    #endregion IStep

  }
}
