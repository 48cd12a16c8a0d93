using Xunit;

namespace dalsavan.Tests
{
    public class SettingsTests
    {
        // A value saved by Save() is read back by a new instance, as at the next start.
        [Fact]
        public void SavedValueIsReadBackByNewInstance()
        {
            var settings = dalsavan.Properties.Settings.Default;
            string old = settings.AnimTitre;
            settings.AnimTitre = "Titre test";
            settings.Save();
            try
            {
                Assert.Equal("Titre test", new dalsavan.Properties.Settings().AnimTitre);
            }
            finally
            {
                // The old title is written back and saved even when the assertion fails, so the
                // stored user setting is left as it was.
                settings.AnimTitre = old;
                settings.Save();
            }
        }
    }
}
