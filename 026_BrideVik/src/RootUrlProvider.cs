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

      /// <summary>
      /// Base address of the product's web site: documentation and software version infos.
      /// </summary>
      public static string UnifiedEBaseUrl
      {
         get { return @"https://www.unified-e.example"; }
      }
   }
}
