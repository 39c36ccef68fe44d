namespace BrideVik
{
   /// <summary>
   /// Provider for base urls.
   /// </summary>
   public static class RootUrlProvider
   {
      /// <summary>
      /// Returns the same constant on every read; nothing here makes it configurable.
      /// </summary>
      public static string CalvaTecBaseUrl
      {
         get { return @"https://www.hmi-vendor.example"; }
      }
   }
}
