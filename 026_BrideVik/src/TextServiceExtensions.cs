/*
 * Extension methods that build IMultiLanguageText values from an ITextService. Some look up texts
 * by id and optionally wrap them with format parameters; others take a literal format or invariant
 * string and skip the lookup. Every method throws on a null service, and the id-based ones return
 * null for a null or empty id.
 */
using System;
using System.Linq;

namespace BrideVik
{
   public static class TextServiceExtensions
   {
      //********************************************************************
      public static IMultiLanguageText GetParametrizedText(this ITextService textService, String textId, params Object[] parameters)
      {
         if (textService == null)
         {
            throw new ArgumentNullException("textService");
         }
         if (String.IsNullOrEmpty(textId))
         {
            return null;
         }
         var text = textService.GetText(textId);
         // Null or empty parameters return the looked-up text unchanged; otherwise a wrapper
         // carries the text together with the parameters.
         if (parameters == null || !parameters.Any())
         {
            return text;
         }
         return new ParametrizedMultiLanguageText(text, parameters);
      }
      public static String GetString(this ITextService textService, String textId, params Object[] parameters)
      {
         if (textService == null)
         {
            throw new ArgumentNullException("textService");
         }
         if (String.IsNullOrEmpty(textId))
         {
            return null;
         }
         // Without parameters, Text is read from the plain lookup; otherwise it comes from the
         // wrapper that GetParametrizedText builds.
         if (!SharedUtilities.AnyAllowNull(parameters))
         {
            return textService.GetText(textId).Text;
         }
         return textService.GetParametrizedText(textId, parameters).Text;
      }
      public static IMultiLanguageText GetFormattedText(this ITextService textService, String format, params Object[] parameters)
      {
         if (textService == null)
         {
            throw new ArgumentNullException("textService");
         }
         // The service is only null-checked here: the format string itself becomes the text, with
         // no lookup by id.
         return new ParametrizedMultiLanguageText(format, parameters);
      }
      public static IMultiLanguageText GetInvariantText(this ITextService textService, String text)
      {
         if (textService == null)
         {
            throw new ArgumentNullException("textService");
         }
         // No parameters are passed, so the wrapper holds the given string as it is, with no
         // lookup.
         return new ParametrizedMultiLanguageText(text, null);
      }
   }
}
