using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    public class MainWindowTests
    {
        // The language and file type chosen on the settings tab are saved on closing and shown at the next start.
        [Fact]
        public void LanguageAndFileTypeAreKeptAcrossStarts()
        {
            var settings = dalsavan.Properties.Settings.Default;
            string langue = settings.LANGUE, fits = settings.FITS;
            try
            {
                using (var w = new MainWindow())
                {
                    w.Check("radioAnglais");
                    w.Check("radioFITS");
                }
                using (var w = new MainWindow(false))
                {
                    Assert.True(w.Get<RadioButton>("radioAnglais").Checked);
                    Assert.True(w.Get<RadioButton>("radioFITS").Checked);
                    Assert.Equal(".fits", Global.FITS);
                    Assert.Equal("US", Global.LANGUE);
                }
            }
            finally
            {
                settings.LANGUE = langue;
                settings.FITS = fits;
                settings.Save();
                Global.LANGUE = langue;
                Global.FITS = fits;
            }
        }
    }
}
