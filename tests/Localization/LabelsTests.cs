/*
 * Tests label lookup after Labels.Init: fallback to en-GB text, language codes matched ignoring
 * case, an empty code ignored, and the key returned for an unknown label. The language code is
 * static state, so finally resets it to en-GB for later tests.
 */
using Once.VideoAnalyser.Localization;
using Xunit;

namespace Once.Tests.Localization;

public class LabelsTests
{
    [Fact]
    public void Init_loads_the_embedded_labels_and_falls_back_by_code_case_en_GB_then_key()
    {
        // Lookups below rely on the labels that Init loads.
        Labels.Init();
        try
        {
            // Before any code is set, lookups return the English text.
            Assert.Equal("Copy", Labels.GetLabel("CoachBoard_MenuItem_Copy"));

            Labels.SetLanguageCode("de-DE");
            Assert.Equal("de-DE", Labels.GetLanguageCode());
            Assert.Equal("Copy", Labels.GetLabel("CoachBoard_MenuItem_Copy")); // no de-DE text: en-GB

            Labels.SetLanguageCode("en-gb");
            Assert.Equal("en-gb", Labels.GetLanguageCode());
            Assert.Equal("Football", Labels.GetLabel("SportFootball")); // same code ignoring case

            Labels.SetLanguageCode("");
            // An empty code leaves the previous code in place, including its lower-case spelling.
            Assert.Equal("en-gb", Labels.GetLanguageCode()); // empty code is ignored

            // An unknown key comes back unchanged as its own label.
            Assert.Equal("No_Such_Label", Labels.GetLabel("No_Such_Label"));
        }
        finally
        {
            Labels.SetLanguageCode("en-GB");
        }
    }
}
