/*
 * Checks PresentationDataAccess and two helpers on a small data set: one status text type with one
 * value whose text exists in English and German. Texts resolve in the user language first and fall
 * back to the system language. Value formatting applies a number format or refuses non-numbers.
 * Conditions compare a value with one or two bounds, a bit, or an earlier value.
 */
using System.Globalization;
using BrideVik.App;
using BrideVik.App.PresentationDataServices;
using BrideVik.ApplicationServer.Interfaces;
using Xunit;

namespace BrideVik.Tests.App
{
    /// <summary>
    /// Texts, value formatting and conditions the way the value-change log and the global actions
    /// use them.
    /// </summary>
    public class PresentationDataAccessTests
    {
        private static PresentationData CreatePresentationData() => new PresentationData
        {
            LanguageTexts = new[]
            {
                new LanguageTextData { LanguageId = "en", LanguageName = "English", Texts = new[] { new TextDescription { TextId = "T_Open", DisplayText = "Open" } } },
                new LanguageTextData { LanguageId = "de", LanguageName = "Deutsch", Texts = new[] { new TextDescription { TextId = "T_Open", DisplayText = "Offen" } } }
            },
            StatusTextTypes = new[]
            {
                new StatusTextTypeDescription { TypeName = "Valve", StatusTexts = new[] { new StatusTextNamedValueDescription { Value = "1", DisplayNameId = "T_Open" } } }
            }
        };

        [Theory]
        [InlineData("de", "Offen")]
        [InlineData("fr", "Open")]
        [InlineData("DE", "Offen")]
        public void StatusTextOfValueInUserLanguageOrSystemLanguage(string userLanguage, string expected)
        {
            // The user language comes first and "en" is the fallback. "fr" has no texts and gets
            // the English one, while "DE" finds the German texts, so language ids match regardless
            // of case.
            var access = new PresentationDataAccess(CreatePresentationData(), userLanguage, "en");

            var type = access.GetStatusTextType("Valve");
            Assert.Equal(expected, access.GetText(type.StatusTexts[0].DisplayNameId, false));
            Assert.Null(access.GetStatusTextType("Pump"));
            // An id found in no language gives the "<Missing text>" marker rather than null.
            Assert.Equal("<Missing text>", access.GetText("T_Closed", false));
        }

        [Fact]
        public void NumericValueIsScaledAndFormattedOrRefused()
        {
            var format = new NumberFormat("{0.0:F2} °C");

            // The test expects 1.25 to come out as "2.5 °C". With the first boolean set, only the
            // number is returned, and a text that is not a number gives null.
            Assert.Equal("2.5 °C", Conversion.GetFormattedNumericValue("1.25", format, false, false, CultureInfo.InvariantCulture));
            Assert.Equal("2.5", Conversion.GetFormattedNumericValue("1.25", format, true, false, CultureInfo.InvariantCulture));
            Assert.Null(Conversion.GetFormattedNumericValue("open", format, false, false, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void ConditionsMatchNumericTextBitAndChange()
        {
            Assert.True(ConditionTypeUtilities.IsConditionMatching(ConditionType.InRange, ConditionCompareType.Numeric, "10", "20", "15"));
            Assert.False(ConditionTypeUtilities.IsConditionMatching(ConditionType.InRange, ConditionCompareType.Numeric, "10", "20", "25"));
            // A bound that is not a number makes the numeric comparison fail instead of throwing.
            Assert.False(ConditionTypeUtilities.IsConditionMatching(ConditionType.GreaterThan, ConditionCompareType.Numeric, "x", null, "25"));
            Assert.True(ConditionTypeUtilities.IsConditionMatching(ConditionType.Equal, ConditionCompareType.Text, "ON", null, "on"));
            // Text comparison ignores case, so "b" lies inside B to D and OutOfRange is false,
            // just as "on" equals "ON".
            Assert.False(ConditionTypeUtilities.IsConditionMatching(ConditionType.OutOfRange, ConditionCompareType.Text, "B", "D", "b"));
            // 5 is binary 101: bit 2 is set and bit 1 is not, so bits are numbered from 0.
            Assert.True(ConditionTypeUtilities.IsConditionMatching(ConditionType.BitSet, ConditionCompareType.Numeric, "2", null, "5"));
            Assert.False(ConditionTypeUtilities.IsConditionMatching(ConditionType.BitSet, ConditionCompareType.Numeric, "1", null, "5"));
            // A change needs an earlier value: 3 to 4 matches, while no holder means no change is
            // detected.
            Assert.True(ConditionTypeUtilities.IsConditionMatching(ConditionType.AnyValueChange, ConditionCompareType.Numeric, null, null, "4", new ConditionTypeValueHolder("3")));
            Assert.False(ConditionTypeUtilities.IsConditionMatching(ConditionType.AnyValueChange, ConditionCompareType.Numeric, null, null, "4"));
        }
    }
}
