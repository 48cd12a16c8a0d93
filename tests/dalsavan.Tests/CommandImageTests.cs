/*
 * Checks image commands typed in the command box by reading back what they write in the shared
 * CommandSession folder. The long theory only requires that each named output exists and loads as
 * an image. The facts compare pixel values with CommandSession.Img, the formula the fixture's img
 * was built from, or with small images made on the spot. Every test goes through RunClean, so any
 * message box or "Invalid parameter" text in the output box fails it. All tests of the class share
 * one fixture, window and folder, so outputs are written under o_ names kept apart from the input
 * images.
 */
using System.IO;
using Xunit;

namespace dalsavan.Tests
{
    // Image commands typed into the command box: each writes its result image in the working folder.
    public class CommandImageTests : IClassFixture<CommandSession>
    {
        readonly CommandSession s;
        public CommandImageTests(CommandSession session) { s = session; }

        /// <summary>
        /// The expected name is not always the output argument. Sequence commands on i1..i3 with a
        /// count of 3 append the last index, so "sub2 i im2 o_sub2 3" is checked as o_sub23.
        /// cfa2rgb appends a colour suffix, so o_rgb is checked as o_rgb_B. Only the file's
        /// presence and readability are tested here, not its values.
        /// </summary>
        [Theory]
        [InlineData("crop0 img o_crop0 5 5 30 30", "o_crop0")]
        [InlineData("add2 i 3 o_add2", "o_add2")]
        [InlineData("soust img im2 o_soust", "o_soust")]
        [InlineData("sub2 i im2 o_sub2 3", "o_sub23")]
        [InlineData("soust2 i im2 o_soust2 3", "o_soust23")]
        [InlineData("div img im2 100 o_div", "o_div")]
        [InlineData("prod img im2 0.01 o_prod", "o_prod")]
        [InlineData("divfit img o_divfit", "o_divfit")]
        [InlineData("subsky img o_subsky 2", "o_subsky")]
        [InlineData("subsky2 img o_subsky2 2 100", "o_subsky2")]
        [InlineData("trans img o_trans 1.5 2", "o_trans")]
        [InlineData("rot img o_rot 32 24 10", "o_rot")]
        [InlineData("keystone img o_key 0.01 24", "o_key")]
        [InlineData("l_sky img o_lsky 5 10 35 40", "o_lsky")]
        [InlineData("l_sky2 img o_lsky2 5 10 35 40", "o_lsky2")]
        [InlineData("tilt img o_tilt 32 0.5", "o_tilt")]
        [InlineData("slant img o_slant 24 0.5", "o_slant")]
        [InlineData("slantx img o_slantx 24 0.5", "o_slantx")]
        [InlineData("slanty img o_slanty 32 0.5", "o_slanty")]
        [InlineData("smile img o_smile 24 1000", "o_smile")]
        [InlineData("l_gainx img o_gainx 5 5 30 30", "o_gainx")]
        [InlineData("dithering i 3 o_dith 0", "o_dith")]
        [InlineData("scale img o_scale 2 2 1", "o_scale")]
        [InlineData("fill_area img o_fa 5 10 5 10", "o_fa")]
        [InlineData("scan i 3 o_scan 20 20 10 10", "o_scan")]
        [InlineData("trans_flat img o_tf 1", "o_tf")]
        [InlineData("smean i o_smean 3", "o_smean")]
        [InlineData("smedian i o_smedian 3", "o_smedian")]
        [InlineData("cregister sun o_creg 1000 3", "o_creg3")]
        [InlineData("circle2 sun o_circ 1000", "o_circ")]
        [InlineData("disk1 img o_d1 32 24 10", "o_d1")]
        [InlineData("disk2 img o_d2 32 24 10", "o_d2")]
        [InlineData("synthe_sun img o_sun 32 24 10 656 1", "o_sun")]
        [InlineData("fft2d img o_fft", "o_fft")]
        [InlineData("pregister i o_preg 3", "o_preg3")]
        [InlineData("unsharp img o_uns 2 1", "o_uns")]
        [InlineData("unsharp2 img o_uns2 2 1", "o_uns2")]
        [InlineData("extend img o_ext 10 10", "o_ext")]
        [InlineData("clipmax img o_cmax 500", "o_cmax")]
        [InlineData("clipmin img o_cmin 500", "o_cmin")]
        [InlineData("mult2 i o_m2 2 3", "o_m23")]
        [InlineData("shift img o_shift 3", "o_shift")]
        [InlineData("median img o_med 3", "o_med")]
        [InlineData("median_opt img o_medopt 3", "o_medopt")]
        [InlineData("draw_airy o_airy 64 64 32 32 1000 200 0.5 0.5", "o_airy")]
        [InlineData("gauss2 img o_g2 1.5", "o_g2")]
        [InlineData("gauss_opt img o_go 1.5 10", "o_go")]
        [InlineData("frame img o_frame 5", "o_frame")]
        [InlineData("cmos i o_cmos 3 3", "o_cmos3")]
        [InlineData("cmos_full i o_cf 3 off dark 3 3", "o_cf3")]
        [InlineData("cmos_full2 i o_cf2 3 off dark 3 3", "o_cf23")]
        [InlineData("cfa2rgb img o_rgb", "o_rgb_B")]
        [InlineData("cfa2rgb2 i o_rgb2 3", "o_rgb2_B3")]
        [InlineData("max i o_max 3", "o_max")]
        [InlineData("fill img o_fill 5 5 10 10 0", "o_fill")]
        [InlineData("fill_left img o_fl 5 0", "o_fl")]
        [InlineData("fill_right img o_fr 5 0", "o_fr")]
        [InlineData("log img o_log", "o_log")]
        public void ImageCommandWritesItsImage(string line, string output)
        {
            // The output box text becomes the assertion message, so a missing file shows what the
            // command printed; Read then asserts that FileIO.LoadImage accepts the file.
            string o = s.RunClean(line);
            Assert.True(File.Exists(s.F(output)), o);
            CommandSession.Read(s.F(output));
        }

        // add / sub: pixel by pixel sum and difference of two images
        [Fact]
        public void AddAndSubCombineTwoImages()
        {
            s.RunClean("add img im2 o_add");
            s.RunClean("sub img im2 o_sub");
            // im2 is 10 + i, so at i = 7 it holds 17. Img(7, 30) = 100 + 7 + 60 plus a trace term
            // of 2000 * exp(-36 / 8) ≈ 22.2, with a negligible star term, which truncates to 189.
            // So o_add must be 206 and o_sub 172.
            Assert.Equal(CommandSession.Img(7, 30) + 17, CommandSession.Pixel(s.F("o_add"), 7, 30));
            Assert.Equal(CommandSession.Img(7, 30) - 17, CommandSession.Pixel(s.F("o_sub"), 7, 30));
        }

        // mult / offset: a coefficient, a constant
        [Fact]
        public void MultAndOffset()
        {
            s.RunClean("mult img 2 o_mult");
            s.RunClean("offset img 100 o_offset");
            // Img(3, 4) = 100 + 3 + 8 = 111, since both the trace and the star terms are near zero
            // there, so o_mult must be 222 and o_offset 211.
            Assert.Equal(2 * CommandSession.Img(3, 4), CommandSession.Pixel(s.F("o_mult"), 3, 4));
            Assert.Equal(CommandSession.Img(3, 4) + 100, CommandSession.Pixel(s.F("o_offset"), 3, 4));
        }

        // put writes a pixel (1-based coordinates), get shows it in the output box
        [Fact]
        public void PutThenGet()
        {
            s.RunClean("put img o_put 3 4 1234");
            // Pixel takes 0-based column and row, so the put at (3, 4) is read at (2, 3); get
            // takes the same 1-based (3, 4) as put.
            Assert.Equal(1234, CommandSession.Pixel(s.F("o_put"), 2, 3));
            Assert.Contains("V = 1234", s.RunClean("get o_put 3 4"));
        }

        // crop keeps a window of the given size around the centre; binxy halves both sides
        [Fact]
        public void CropAndBinningSizes()
        {
            s.RunClean("crop img o_crop 32 24 20 10");
            IMAGE c = CommandSession.Read(s.F("o_crop"));
            // imax is the width and jmax the height: a 20 x 10 crop of the 64 x 48 image, then bin
            // 2 turns 64 x 48 into 32 x 24.
            Assert.Equal(20, c.imax);
            Assert.Equal(10, c.jmax);
            s.RunClean("binxy img o_bin 2");
            IMAGE b = CommandSession.Read(s.F("o_bin"));
            Assert.Equal(32, b.imax);
            Assert.Equal(24, b.jmax);
        }

        // l_gainx brings every line to the level of the zone: rows of 100, 200 ... 600 all come out at 100
        [Fact]
        public void GainxLevelsEveryLine()
        {
            // Row j holds 100 * (j + 1), from 100 on the first row to 600 on the last. The zone is
            // given as 1 1 2 2, and the last pixel (7, 5), 600 before the command, must come out
            // at 100.
            CommandSession.Image(s.Dir + "rows", 8, 6, (i, j) => 100 * (j + 1));
            s.RunClean("l_gainx rows o_rows 1 1 2 2");
            Assert.Equal(100, CommandSession.Pixel(s.F("o_rows"), 7, 5));
        }

        // divfit keeps the level of a frame whose pixels add up past 2^31
        [Fact]
        public void DivfitKeepsTheLevelOfABrightFrame()
        {
            // The 300 x 300 frame at 40000 adds up to 90000 * 40000 = 3.6e9, past 2^31 ≈ 2.15e9.
            // The centre pixel must stay within 100 of 40000.
            CommandSession.Image(s.Dir + "bright", 300, 300, (i, j) => 40000);
            s.RunClean("divfit bright o_dfb");
            Assert.InRange(CommandSession.Pixel(s.F("o_dfb"), 150, 150), 39900, 40100);
        }

        // scale's bilinear mode fills the last row and column from the edge pixels (im2 is 10 + i)
        [Fact]
        public void ScaleFillsTheLastRowAndColumn()
        {
            s.RunClean("scale im2 o_sc2 2 2 2");
            // A factor of 2 on both axes turns 64 x 48 into 128 x 96, so (127, 95) is the last
            // column and row. im2's last column is 10 + 63 = 73, and that edge value is what must
            // be found there.
            Assert.Equal(73, CommandSession.Pixel(s.F("o_sc2"), 127, 95));
        }

        // commands that answer in the output box
        [Theory]
        [InlineData("coef 1 2", "A / B = 0.5")]
        [InlineData("circle sun 1000", "XC = 33.00 - YC = 33.00")]
        [InlineData("detect_bord big 1 10", "A1 = ")]
        [InlineData("poly_line img 5 5 30 30", "RMS = ")]
        public void CommandAnswersInOutputBox(string line, string expected)
        {
            // Only a substring is checked. coef 1 2 gives 1 / 2. sun is a disk centred at 0-based
            // (32, 32), and the reported 33.00 is that centre plus one.
            Assert.Contains(expected, s.RunClean(line));
        }

        // save writes the displayed image
        [Fact]
        public void SaveWritesDisplayedImage()
        {
            // save writes whatever buffer_display and header_2D_courant hold, so both are set
            // directly on the window instead of loading through the image tab.
            s.W.Set("buffer_display", CommandSession.Read(s.F("img")));
            s.W.Set("header_2D_courant", CommandSession.Header);
            s.RunClean("save o_save");
            Assert.Equal(CommandSession.Img(5, 6), CommandSession.Pixel(s.F("o_save"), 5, 6));
        }
    }
}
