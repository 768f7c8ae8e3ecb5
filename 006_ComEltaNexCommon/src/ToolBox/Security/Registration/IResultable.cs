namespace Com.EltaNex.Common.ToolBox.Security.Registration {

   using System;
   using System.Windows.Forms;

   /// <summary>
   /// Delegate for close activate Application
   /// </summary>
   public delegate void CloseActivateApplicationCallBack(object state);

   /// <summary>
   /// Interface to manage to regiter controller
   /// </summary>
   public interface IResultable : IDisposable {

      /// <summary>
      /// called to Retreive the DialogResult depending on the current update of UI
      /// </summary>
      DialogResult Result { get; }


      /// <summary>
      /// The control that the registration form displays for this step.
      /// </summary>
      UserControl ControlUI { get; }

      /// <summary>
      /// Gives access to the form that hosts ControlUI.
      /// </summary>
      RegistrationForm RegistrationForm { get; }

      /// <summary>
      /// Refregh the view 
      /// </summary>
      void RefreshView();
   }
}
