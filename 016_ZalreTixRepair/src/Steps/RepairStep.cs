/*
 * Runs the SQL CE engine's repair into the temp connection string, recovering corrupted rows.
 * Meanwhile a watcher on the database's folder turns changes to the temp file into size progress
 * messages.
 */
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using System;
using System.IO;

namespace ZalreTix.Repair.Steps {

  internal class RepairStep : BaseStep {

    public override void Execute() {
      // The watcher lives only for the Repair call, so size messages stop once the using block
      // disposes it.
      using (var fsw = new FileSystemWatcher(Path.GetDirectoryName(Context.DataBasePath))) {
        fsw.Changed += fsw_Changed;
        fsw.Filter = "*.sdf";
        fsw.EnableRaisingEvents = true;

        this.Context.RaiseEvent(LocalizedString.Get("Lbl.RepairInProgress", "..."), true);

        this.Engine.Repair(Context.TempConnectionString, System.Data.SqlServerCe.RepairOption.RecoverCorruptedRows);

        this.Context.RaiseEvent(
          LocalizedString.Get("Lbl.RepairInProgress", LocalizedString.Get("Button.OK").ToLower()), true);
      }
    }

    void fsw_Changed(object sender, FileSystemEventArgs e) {
      // Other .sdf files in the folder are ignored. Only the file named TempDataBaseFileName is
      // reported, with its current length formatted for display.
      if (e.Name.Equals(Context.TempDataBaseFileName, StringComparison.InvariantCultureIgnoreCase)) {
        System.IO.FileInfo fi = new FileInfo(e.FullPath);
        var txt = string.Format("      [{0}]", FileHelper.GetSizeUFDisplay(fi.Length));

        // Both flags are false here, unlike the start and end messages, which pass performStep as
        // true.
        Context.RaiseEvent(
          LocalizedString.Get("Lbl.RepairInProgress", txt)
          , false, false);
      }
    }

  }
}
