/*
 * Copies the database to a sibling file named with an added ".old" suffix, first deleting any
 * earlier copy, and stores that backup path in the shared context between start and end progress
 * messages.
 */
using Com.EltaNex.Common.Localization;
using Com.EltaNex.Common.ToolBox;
using System;
using System.IO;

namespace ZalreTix.Repair.Steps {

  internal class Backup : BaseStep {

    #region IStep

    public override void Execute() {
      var fullOldDB = Context.DataBasePath + ".old";
      if (File.Exists(fullOldDB)) {
        FileHelper.SetReadWrite(fullOldDB);
        FileHelper.SecureFileDelete(fullOldDB);
      }

      this.Context.RaiseEvent(
        LocalizedString.Get("Lbl.DataBaseBackUp", "..."), true);

      File.Copy(Context.DataBasePath, fullOldDB, true);
      // This is set only after File.Copy succeeds, so a copy that throws leaves OldDataBasePath
      // unchanged.
      Context.OldDataBasePath = fullOldDB;
      FileHelper.SetReadWrite(fullOldDB);
      FileHelper.HideFile(fullOldDB, false);

      this.Context.RaiseEvent(
        LocalizedString.Get("Lbl.DataBaseBackUp", LocalizedString.Get("Button.OK").ToLower()), true);
    }

    #endregion IStep

  }
}
