/*
 * Contract for a repair step: Execute, plus its context and engine.
 */
using System.Data.SqlServerCe;

namespace ZalreTix.Repair.Steps {
  internal interface IStep {
    void Execute();

    IRepairContext Context { get; set; }

    SqlCeEngine Engine { get; set; }
  }
}
