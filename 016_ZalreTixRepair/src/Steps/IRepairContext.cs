/*
 * Defines the state a repair run shares with its steps: the step list with Add and Execute,
 * progress events, database and temp paths, connection strings, size limits, password and the
 * corruption level.
 */
using Com.EltaNex.Common.ToolBox;
using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;

namespace ZalreTix.Repair.Steps {
  internal interface IRepairContext : IEnumerable<IStep> {

    void Add(IStep step);

    void Execute();
    event EventHandler<RepairChangedArgs> Changed;
    void RaiseEvent(string message, bool performStep);
    void RaiseEvent(string message, bool performStep, bool log);

    string DataBasePath { get; set; }
    string OldDataBasePath { get; set; }

    TimeSpan ElaspedTime { get; }

    string Password { get; set; }

    int MaxDataBaseSize { get; }

    string SourceConnectionString { get; set; }

    int MaxTempSize { get; }

    string TempConnectionString { get; }

    CorruptionLevel CorruptLevel { get; set; }

    string TempDataBaseFileName { get; }
  }

  /// <summary>
  /// The verify step sets this: Low when the engine's Verify passes, High when it fails.
  /// </summary>
  internal enum CorruptionLevel {
    Low,
    High
  }
}
