/*
 * A step whose Execute does nothing.
 */
namespace ZalreTix.Repair.Steps {
  internal class FreeSpaceStep : BaseStep {

    #region IStep

    public override void Execute() {
    }

    #endregion IStep

  }
}
