/*
 * Checks that the crontab editor's resource keys give their English text, both as properties and
 * through ResourceManager, even when the culture is German.
 */
using System.Globalization;
using CrontabBuilder.Resources;
using Xunit;

namespace GameSaveSyncer.Tests
{
    public class CrontabResourceTests
    {
        [Fact]
        public void KeyGivesItsTextAlsoUnderACultureWithoutTranslation()
        {
            Assert.Equal("Mon", UserControl_CrontabEditorControl.XAML_MondayShort_Text);
            Assert.Equal("Cron expression:", UserControl_CrontabEditorControl.ResourceManager.GetString("XAML_CronExpressionWithColon_Text"));

            UserControl_CrontabEditorControl.Culture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("Mon", UserControl_CrontabEditorControl.XAML_MondayShort_Text);
            }
            finally
            {
                // Culture is static, so it is reset here for the other tests.
                UserControl_CrontabEditorControl.Culture = null;
            }
        }
    }
}
