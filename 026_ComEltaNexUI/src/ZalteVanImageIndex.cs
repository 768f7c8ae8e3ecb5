/*
 * Names positions in the common image list: values 0 to 15 follow the fixed key table, and later
 * members get keys built from their own names.
 */
namespace Com.EltaNex.UI {
  public enum ZalteVanImageIndex : int {
    /// <summary>
    /// Values count up from 0, so inserting or reordering members shifts the image every existing
    /// value refers to.
    /// </summary>
    OK =0,Cancel,Save,Find,Up,Down,Left,Right,Sync,History,Lock,Unlock,Add,Warning,Info,Question,
    // names the callers use; their images are "image." + name
    Accept,AcceptIcon,AcceptImageIndex,ArrowBack,ArrowLeft,ArrowRight,ArrowUp,Arrow_Left,AskJoin
    ,AskLeave,BACK,Back,BackArrow,ButtonCancel,ButtonOK,CancelImageIndex,Check,CheckInCheckOut
    ,CheckSmall,Close,Cross,DELETE_FORM,Delete,DocumentBack,EnterPassPhrase,IconAbort,IconSearch
    ,IconStop,Information,LEFT_RETURN,LoadProfile,Next,No,OFF,OK_FORM_APPLY,ON,Ok,Ok16Img
    ,OkImageIndex,OkSmall,Okay,Previous,PrinterSetup,RIGHT_RETURN,RenewUserAdd,Replace,Return,SAVE
    ,SaveUser,SearchGo,Stop,TargetSearch,Tick,UserAdd,Valid,Validate,Validation_greenlight
    ,Validation_orangelight,Validation_redlight,Yes,button_cancel_image,button_ok_image
    ,eArrowLeftBack,eArrowRightNext,eCancel,eKeyPassword,eSave,eValidate,imgCancel,uparrow
  }
}
