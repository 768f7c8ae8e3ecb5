using System;

namespace ZalreTix.Repair.Steps {
  /// <summary>
  /// A progress message of the repair; PerformStep tells whether it advances the progress and
  /// CanLog whether it goes to the log.
  /// </summary>
  internal class RepairChangedArgs : EventArgs {

    public RepairChangedArgs(string message, bool performStep) {
      Message = message;
      PerformStep = performStep;
    }

    public string Message { get; private set; }

    public bool PerformStep { get; private set; }

    public bool CanLog { get; set; }
  }
}
