/*
 * Abstract base for repair steps; holds the context and engine that derived steps use in Execute,
 * so both must be assigned before Execute runs.
 */
using System.Data.SqlServerCe;

namespace ZalreTix.Repair.Steps {

  internal abstract class BaseStep : IStep {

    #region IStep Members

    public IRepairContext Context { get; set; }

    public SqlCeEngine Engine { get; set; }

    #endregion

    #region IStep

    public abstract void Execute();

    #endregion IStep

  }
}
