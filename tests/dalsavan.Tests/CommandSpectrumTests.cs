/*
 * Runs spectrum commands on the fixture's synthetic profiles (sp, sp2, sp3, s1..s3, ord26..ord40)
 * and on its 2D images img and big, then checks the files they leave in the working folder. The
 * long theory deletes each expected file first, then requires that the command recreates it with a
 * nonzero length. Two facts check values: where l_shift puts the deep line, and the SNR l_snr
 * gives on every sample. A last theory checks text shown in the output box.
 */
using System.IO;
using Xunit;

namespace dalsavan.Tests
{
    // Spectrum commands (l_*, polarimetry, CCF) typed into the command box: each writes its profile
    // (BeSS FITS, or .dat text where the output name says so) in the working folder.
    public class CommandSpectrumTests : IClassFixture<CommandSession>
    {
        /// <summary>
        /// Fixture shared by all tests of the class: one window, one working folder and its input
        /// profiles.
        /// </summary>
        readonly CommandSession s;
        public CommandSpectrumTests(CommandSession session) { s = session; }

        /// <summary>
        /// Names ending in .dat or .lst are taken as written verbatim; any other name gets the FITS
        /// extension through F. So "o_ladd.dat" maps to Dir + "o_ladd.dat", while "o_lerase" maps
        /// to Dir + "o_lerase" + Global.FITS.
        /// </summary>
        string Out(string output) { return output.EndsWith(".dat") || output.EndsWith(".lst") ? s.Dir + output : s.F(output); }

        /// <summary>
        /// Commands working on the s sequence name their output with an index, so l_norm over 3
        /// files is checked as o_norm3, and l_copyadd as o_cpa1. The polarimetry and Stokes lines
        /// take no output name and are checked under fixed names such as _polar_P. dispersion
        /// writes dispersion.lst from the polynomial the fixture typed (A0 = 6500, A1 = 1).
        /// </summary>
        [Theory]
        [InlineData("l_add img o_ladd 20 28", "o_ladd.dat")]
        [InlineData("l_opt img o_lopt 20 28", "o_lopt.dat")]
        [InlineData("l_opt5 img o_lopt5 20 28", "o_lopt5.dat")]
        [InlineData("l_opt6 img o_lopt6 20 28 1", "o_lopt6.dat")]
        [InlineData("l_noise img o_noise 20 28", "o_noise.dat")]
        [InlineData("l_synthe_flat img o_sf 5 50 20 28", "o_sf.dat")]
        [InlineData("l_drizzle big o_driz", "o_driz.dat")]
        [InlineData("l_copyadd s o_cpa 3 2", "o_cpa1")]
        [InlineData("l_rename s o_ren 3", "o_ren3")]
        [InlineData("l_shift2 sp o_lshift2 1.5", "o_lshift2.dat")]
        [InlineData("l_job sp 2 o_ljob", "o_ljob.dat")]
        [InlineData("l_erase sp o_lerase 6550 6570", "o_lerase")]
        [InlineData("l_merge sp sp3 o_merge", "o_merge")]
        [InlineData("l_continuum sp o_cont", "o_cont.dat")]
        [InlineData("l_resample sp o_res 1", "o_res")]
        [InlineData("l_wave_scale sp o_ws 1.001", "o_ws")]
        [InlineData("l_power sp o_pow 2", "o_pow")]
        [InlineData("l_norm s o_norm 3 6520 6540", "o_norm3")]
        [InlineData("l_fill o_lfill 6500 6600 1 1", "o_lfill")]
        [InlineData("l_expand sp o_lexp 20 1", "o_lexp")]
        [InlineData("l_put sp o_lput 6563 2", "o_lput")]
        [InlineData("l_fill2 sp o_lfill2 1", "o_lfill2")]
        [InlineData("l_name2name s o_n2n 3 1", "o_n2n3")]
        [InlineData("l_planck o_planck 5800 4000 7000 10", "o_planck")]
        [InlineData("dispersion", "dispersion.lst")]
        [InlineData("l_pad sp o_pad 6400 6800", "o_pad")]
        [InlineData("l_band sp o_band 6520 6600", "o_band")]
        [InlineData("l_band2 s 3 6520 6600 0 0 o_band2", "o_band2.dat")]
        [InlineData("l_ew s 3 6550 6575 5 0 o_ew", "o_ew.dat")]
        [InlineData("l_temperature s 3 6510 6520 6600 6610 0 o_temp", "o_temp.dat")]
        [InlineData("l_register s sp o_reg 3 6540 6590", "o_reg3")]
        [InlineData("l_scale_abs sp o_sa 2", "o_sa")]
        [InlineData("l_invert sp o_inv", "o_inv")]
        [InlineData("l_swap sp o_swap", "o_swap")]
        [InlineData("l_swap_dat sp o_swapdat", "o_swapdat.dat")]
        [InlineData("l_vacuum2air sp o_v2a", "o_v2a.dat")]
        [InlineData("l_air2vacuum sp o_a2v", "o_a2v.dat")]
        [InlineData("polar_45 s1 s2 s3 sp", "_polar_P")]
        [InlineData("polar_60 s1 s2 s3", "_polar_A")]
        [InlineData("stockes s1 s2 s3", "_stockes_Qn")]
        [InlineData("stockes2 s1 s2", "_polar_p")]
        [InlineData("l_histo sp o_histo 2 1", "o_histo")]
        [InlineData("l_blackbody o_bb 5 0 5800 0", "o_bb")]
        [InlineData("l_ccf sp o_ccf 1", "o_ccf.dat")]
        [InlineData("l_ccf_fpi sp o_ccffpi", "o_ccffpi.dat")]
        [InlineData("l_ccf2 ord o_ccf2 0", "o_ccf2full.dat")]
        [InlineData("l_abs sp o_abs", "o_abs")]
        [InlineData("l_erase_z sp o_ez", "o_ez")]
        [InlineData("l_copyadd0 s o_cpa0 3", "o_cpa01")]
        [InlineData("l_w2p sp o_w2p", "o_w2p")]
        [InlineData("l_zeeman o_z 1", "o_zV1")]
        [InlineData("l_wavelet sp o_wav", "o_wav")]
        [InlineData("l_sinc sp o_sinc 2", "o_sinc")]
        [InlineData("l_fft sp o_lfft", "o_lfft")]
        [InlineData("l_sin sp o_lsin 10", "o_lsin")]
        [InlineData("l_log sp o_llog", "o_llog")]
        [InlineData("l_mag sp o_lmag", "o_lmag")]
        [InlineData("l_convertdat sp o_cd 2", "o_cd.dat")]
        [InlineData("l_limit_mag sp sp 100 o_lim", "o_lim")]
        [InlineData("l_gauss sp o_lg 2", "o_lg")]
        [InlineData("l_rsb sp sp 1 1 2 o_rsb", "o_rsb")]
        [InlineData("perror sp o_perr 1 1", "o_perr.dat")]
        public void SpectrumCommandWritesItsProfile(string line, string output)
        {
            string file = Out(output);
            // File.Delete does nothing when the file is absent. Deleting first means the existence
            // check below can only pass on a file written by this run.
            File.Delete(file);
            s.RunClean(line);
            Assert.True(File.Exists(file), file);
            Assert.NotEqual(0, new FileInfo(file).Length);
        }

        // l_shift moves the profile by the value given (A): the line at 6563 comes to 6564.5
        [Fact]
        public void ShiftMovesTheLine()
        {
            s.RunClean("l_shift sp o_lshift 1.5");
            double min = 9, at = 0;
            foreach (string l in File.ReadAllLines(s.Dir + "o_lshift.dat"))
            {
                string[] c = l.Split(' ');
                // Columns are wavelength then flux, split on a single space and parsed with the
                // invariant culture so the decimal point is read the same under any locale. The
                // samples lie on a 0.5 A grid from 6450, and a shift of 1.5 stays on it, so the
                // exact comparison with 6564.5 can hold.
                double x = double.Parse(c[0], System.Globalization.CultureInfo.InvariantCulture), y = double.Parse(c[1], System.Globalization.CultureInfo.InvariantCulture);
                if (x > 6540 && y < min) { min = y; at = x; }
            }
            Assert.Equal(6564.5, at);
        }

        // l_snr: signal over noise on every sample, the last one included (sp over itself, 1 s, 1 s, 2 pixels: 120)
        [Fact]
        public void SnrOnEverySample()
        {
            s.RunClean("l_snr sp sp 1 1 2 o_snr");
            double[,] snr = new double[1, 1];
            // The array passed by ref is replaced by the file's contents: its second dimension
            // counts samples, and row 1 holds the values tested. The 401 samples must all be kept,
            // index 400 included, each equal to 120 within 3 decimals.
            Assert.True(new FileIO().ChargeSpectreFits(s.F("o_snr"), ref snr));
            Assert.Equal(401, snr.GetLength(1));
            for (int i = 0; i < 401; i++) Assert.Equal(120, snr[1, i], 3);
        }

        // l_correl shows the shift between two profiles, l_mean the mean and median of a band
        [Theory]
        [InlineData("l_correl sp sp2", "Delta X = ")]
        [InlineData("l_mean sp 6520 6540", ": 0.9900")]
        public void SpectrumCommandAnswersInOutputBox(string line, string expected)
        {
            // In 6520..6540 the continuum 1 + 0.0005 * (l - 6550) runs from 0.985 to 0.995, and
            // both lines are many widths away, so the mean is 0.9900. sp2 is sp with its lines
            // moved by 1 A, so l_correl must report a Delta X.
            Assert.Contains(expected, s.RunClean(line));
        }
    }
}
