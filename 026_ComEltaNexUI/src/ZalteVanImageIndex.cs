namespace Com.EltaNex.UI {
  /// <summary>
  /// Values index SEImageKeys and the common image list; keep both in the same order.
  /// </summary>
  public enum ZalteVanImageIndex : int {
    OK =0,Cancel,Save,Find,Up,Down,Left,Right,Sync,History,Lock,Unlock,Add,Warning,Info,Question
  }
}
