namespace Zalbevan
{
   /// <summary>
   /// Conversions use StringExtensions.CultureInfo instead of the current thread culture, so
   /// results do not depend on machine settings.
   /// </summary>
   public static class CharExtensions
   {
      // upper case char -> english culture
      public static char ToUpper(this char c) => char.ToUpper(c, StringExtensions.CultureInfo);

      // lower case char -> english culture
      public static char ToLower(this char c) => char.ToLower(c, StringExtensions.CultureInfo);

      // case insensitive -> english culture
      public static bool EqualsNoCase(this char @this, char that) => @this == that.ToLower() || @this == that.ToUpper();
   }
}
