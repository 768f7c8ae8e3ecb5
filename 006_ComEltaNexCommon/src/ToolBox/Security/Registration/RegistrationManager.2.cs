namespace Com.EltaNex.Common.ToolBox.Security.Registration {

   using System;

   /// <summary>
   /// Notification callback
   /// </summary>
   public delegate void NotifyCallBack(String title, String content);

   /// <summary>
   /// Licence status of the application
   /// </summary>
   public enum LicensedStatus {
      /// <summary>
      /// The values are not consecutive, so casts from stored integers must use exactly these
      /// numbers.
      /// </summary>
      SignedLicensed = 1,
      DemoLicensed = 2,
      NotLicensed = 4,
      DemoExpired = 5,
      TempSignedLicensed = 9,
      TempDemoLicensed = 10,
   }

   /// <summary>
   /// Kind of time registration error
   /// </summary>
   public enum TimeRegistrationExceptionType {
      /// <summary>
      /// Raised when the system clock is judged invalid for licence checks.
      /// </summary>
      SystemDateInvalid = 0,
      /// <summary>
      /// Raised when a temporary certificate has gone past its allowed period.
      /// </summary>
      TempCertificateExceeded = 1,
   }
}
