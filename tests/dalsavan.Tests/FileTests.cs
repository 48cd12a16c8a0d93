/*
 * Tests the program's file handling through the main window's command box, buttons and dialogs,
 * and through FileIO and FitsUtil called directly. The cases cover saving and reloading FITS
 * images, the message for a missing image, spectra saved in FITS and .dat, 32-to-16-bit and format
 * conversions, renaming a spectrum series, raw camera files, SER video and ZIP extraction. The
 * helpers build the inputs in memory: Image makes a patterned image, Dng a minimal DNG file and
 * Ser a SER video. Answer must be armed before the click that opens a modal dialog, so that its
 * timer can fill in the dialog and close it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    public class FileTests
    {
        // a small image whose pixels all differ
        static IMAGE Image(int w, int h, int scale)
        {
            // The pixel values are (i · 37 mod 1000) · scale, so they range over 0 to 999 · scale;
            // scale 60 gives values up to 59940.
            var img = new IMAGE { imax = w, jmax = h, pic = new int[w * h], sh = 4095 };
            for (int i = 0; i < w * h; i++) img.pic[i] = (i * 37 % 1000) * scale;
            return img;
        }

        // the command box: Enter runs ExecuteCommand
        static string Command(MainWindow w, string command)
        {
            // Calls the window's ExecuteCommand by name, then returns the info box text, where a
            // successful command ends with "Ok." and a newline.
            w.Call("ExecuteCommand", command);
            return w.Text("txtOutInfo21");
        }

        static IMAGE Load(string name)
        {
            var img = new IMAGE();
            var h = new FITS_2D();
            // Checked first, so that a missing output shows its file name instead of a load
            // failure.
            Assert.True(File.Exists(name), name);
            Assert.True(new FileIO().LoadImage(name, ref img, ref h));
            return img;
        }

        // answers the next modal dialog of type T, then presses its OK
        static void Answer<T>(Action<T> fill) where T : Form
        {
            // A modal dialog blocks the click, but timer ticks still run in its message loop and
            // find the dialog every 50 ms.
            var t = new Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                var f = Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
                if (f == null) return;
                // The timer stops at the first visible T, so each Answer handles a single dialog.
                t.Stop();
                fill(f);
                // Setting DialogResult closes the modal form and makes it return OK.
                f.DialogResult = DialogResult.OK;
            };
            t.Start();
        }

        // A FITS image in memory is saved by the typed command "save", reopened by the Load button and shown.
        [Fact]
        public void FitsImageSavedReopenedAndShown()
        {
            using (var w = new MainWindow())
            {
                string dir = MainWindow.NewFolder();
                w.Text("txtPath", dir);
                var img = Image(40, 30, 1);
                w.Set("buffer_display", img);
                // "save img" writes buffer_display under the name img in the txtPath folder.
                Assert.EndsWith("Ok." + Environment.NewLine, Command(w, "save img"));

                // The buffer is emptied, so the checks that follow can only pass on data read back
                // from the file.
                w.Set("buffer_display", new IMAGE());
                w.Text("txtLoadName", "img");
                w.Click("btnLoad");
                var back = (IMAGE)w.Get<object>("buffer_display");
                Assert.Equal(40, back.imax);
                Assert.Equal(30, back.jmax);
                Assert.Equal(img.pic, back.pic);
                // Loading must also build the display bitmap and enable the image's save button.
                Assert.NotNull(w.Get<System.Drawing.Bitmap>("m_bmpBuffer"));
                Assert.True(w.Get<Button>("btnSaveImage").Enabled);
            }
        }

        // A file name that doesn't exist gives the program's own message, and the image shown stays as it was.
        [Fact]
        public void MissingImageGivesTheProgramsMessage()
        {
            using (var w = new MainWindow())
            {
                w.Text("txtPath", MainWindow.NewFolder());
                w.Text("txtLoadName", "absente");
                w.Click("btnLoad");
                // The message must name the file and read as "not found" in either language.
                Assert.Contains(MainWindow.Messages, m => m.Contains("absente") && (m.Contains("introuvable") || m.Contains("not found")));
                // A new window starts with an empty IMAGE, so a failed load must leave pic null.
                Assert.Null(((IMAGE)w.Get<object>("buffer_display")).pic);
            }
        }

        // A BeSS spectrum opened by "Load Norm" is saved by "Save Profil" under a new name, in FITS and in the
        // text .dat format; both reopen with the same values, the FITS one with its header intact.
        [Fact]
        public void SpectrumSavedAndReopenedInBothFormats()
        {
            using (var w = new MainWindow())
            {
                string dir = MainWindow.NewFolder();
                w.Text("txtPath", dir);
                int n = 300;
                var data = new float[n];
                // Values 1 + 0.001 · i · (i mod 7), which vary from sample to sample without a
                // simple pattern.
                for (int i = 0; i < n; i++) data[i] = 1.0f + 0.001f * i * (i % 7);
                var h = new FITS
                {
                    bitpix = -32, naxis = 1, naxis1 = n, crpix1 = 1, crval1 = 6500.0, cdelt1 = 0.25,
                    objname = "alf Lyr", date_obs = "2021-08-12T21:34:56", exptime = 600, observer = "J. Dupont",
                    bss_inst = "LHIRES III", bss_site = "Paris", cunit1 = "Angstrom", ctype1 = "Wavelength",
                    bunit = "ADU", btype = "Intensity", o_cal = "Neon", s_cal = "Flat", origin = "i-Spec",
                    bss_vhel = -12.5, bss_cosm = "", bss_tell = "", bss_norm = "", bss_ord = "", version = "",
                    comment1 = "first", comment2 = "", bss_resolution = "", bss_wave_resolution = "",
                    bss_typical_resolution = "", objra = "18 36 56", objdec = "+38 47 01", sptype = "A0V",
                    exptime2 = "", jd_mid = 2459439.4012, resolution = 12000,
                };
                // With crpix1 = 1 the sample i lies at 6500 + 0.25 · i Å, from 6500 to 6574.75
                // over the 300 samples.
                Assert.Equal(0, new FitsUtil().writeFits_Bess(dir + "in" + Global.FITS, data, h));

                w.Text("txtLoadNameNorm", "in");
                w.Check("radio_FITS");
                w.Click("btnLoadNorm");
                // Armed before each click, because the SaveProfil dialog blocks until the timer
                // answers it; the two saves differ only in Type, giving the two formats under the
                // name vega.
                Answer<SaveProfil>(d => { d.Nom = "vega"; d.Type = 0; });
                w.Click("btnSaveProfil");
                Answer<SaveProfil>(d => { d.Nom = "vega"; d.Type = 1; });
                w.Click("btnSaveProfil");

                foreach (bool fits in new[] { true, false })
                {
                    // Cleared before each load, so every check reads the profile that this load
                    // produced.
                    w.Set("profil_courant", null);
                    w.Text("txtLoadNameNorm", "vega");
                    w.Check(fits ? "radio_FITS" : "radio_DAT");
                    w.Click("btnLoadNorm");
                    var back = w.Get<double[,]>("profil_courant");
                    Assert.Equal(n, back.GetLength(0));
                    for (int i = 0; i < n; i++)
                    {
                        Assert.Equal(6500.0 + 0.25 * i, back[i, 0], 4);
                        Assert.Equal(data[i], back[i, 1], 5);
                    }
                }
                // Reloaded as FITS last, so header_courant holds the header read from the FITS
                // copy.
                w.Check("radio_FITS");
                w.Click("btnLoadNorm");
                // header_courant is a non-public field of Form1 and is read by reflection from the
                // wrapped form.
                var hb = (FITS)typeof(Form1).GetField("header_courant", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(w.Form);
                foreach (var f in typeof(FITS).GetFields())
                    Assert.True(Equals(f.GetValue(h), f.GetValue(hb)), f.Name + ": " + f.GetValue(h) + " / " + f.GetValue(hb));
            }
        }

        // "32to16" converts a numbered series of 32-bit FITS images into 16-bit FITS images with the same values.
        [Fact]
        public void Convert32To16Series()
        {
            using (var w = new MainWindow())
            {
                string dir = MainWindow.NewFolder();
                w.Text("txtPath", dir);
                // Scale 30 gives values up to 29970 and scale 60 values up to 59940, so only the
                // second image goes past 32767.
                var a1 = Image(20, 10, 30);
                var a2 = Image(20, 10, 60);
                var io = new FileIO();
                w.Set("buffer_display", a1);
                Command(w, "save a1");
                w.Set("buffer_display", a2);
                Command(w, "save a2");

                // Converts the series a1, a2 into b1, b2 (count 2).
                Assert.EndsWith("Ok." + Environment.NewLine, Command(w, "32to16 a b 2"));
                int bitpix = 0, imax = 0, jmax = 0;
                // Reads the header of b2 to check that the output really holds 16-bit pixels.
                Assert.True(io.GetFitsHeaderInfo(dir + "b2" + Global.FITS, ref bitpix, ref imax, ref jmax, 1));
                Assert.Equal(16, bitpix);
                Assert.Equal(a1.pic, Load(dir + "b1" + Global.FITS).pic);
                // BZERO = 0: values above 32767 are held at 32767
                Assert.Equal(a2.pic.Select(v => Math.Min(v, 32767)), Load(dir + "b2" + Global.FITS).pic);
            }
        }

        // ConvertFormat (the "Convert Format" tab): a numbered .dat series to BeSS FITS and back, values kept;
        // ConvertFitsToFits rewrites an image as a standard 32-bit FITS.
        [Fact]
        public void ConvertFormats()
        {
            string dir = MainWindow.NewFolder();
            var txt = new TextBox();
            var io = new FileIO();
            for (int k = 1; k <= 2; k++)
            {
                // Two spectra: d1 and d2 hold wavelength 4000 + 2 · i and intensity k + 0.01 · i
                // over 50 samples; SauveSpectre must return 0.
                io.spectre = new double[50, 2];
                for (int i = 0; i < 50; i++) { io.spectre[i, 0] = 4000 + 2.0 * i; io.spectre[i, 1] = k + 0.01 * i; }
                Assert.Equal(0, io.SauveSpectre(dir + "d" + k + ".dat", 50));
            }
            // The series d1..d2 goes to FITS files f1..f2 (true), then f1..f2 back to text files
            // e1..e2 (false).
            Assert.True(new FileIO().ConvertFormat(dir, "d", "f", 2, true, txt));
            Assert.True(new FileIO().ConvertFormat(dir, "f", "e", 2, false, txt));
            for (int k = 1; k <= 2; k++)
            {
                var r = new FileIO(); int n = 0; var h = new FITS();
                Assert.True(r.readFits_Bess(dir + "f" + k + Global.FITS, ref n, ref h));
                Assert.Equal(50, n);
                // The regular wavelength grid must come out as a start of 4000 and a step of 2.
                Assert.Equal(4000.0, h.crval1, 6);
                Assert.Equal(2.0, h.cdelt1, 6);
                var d = new FileIO();
                Assert.Equal(0, d.ChargeSpectre(dir + "e" + k + ".dat", 2, ref n));
                for (int i = 0; i < 50; i++)
                {
                    Assert.Equal(4000 + 2.0 * i, d.spectre[i, 0], 4);
                    Assert.Equal(k + 0.01 * i, d.spectre[i, 1], 5);
                }
            }

            var img = Image(12, 9, 1);
            // a cleared header, as the window's Clear_Header_2D leaves it
            object h2 = new FITS_2D();
            foreach (var f in typeof(FITS_2D).GetFields().Where(f => f.FieldType == typeof(string))) f.SetValue(h2, "");
            Assert.True(io.writeFits16(dir + "i16" + Global.FITS, img, (FITS_2D)h2, false));
            var h3 = (FITS_2D)h2;
            // The 16-bit image i16 is rewritten as i32, and its header must report 32 bits with
            // the same pixels.
            Assert.True(io.ConvertFitsToFits(dir + "i16" + Global.FITS, dir + "i32" + Global.FITS, ref h3, txt));
            int bitpix = 0, imax = 0, jmax = 0;
            Assert.True(io.GetFitsHeaderInfo(dir + "i32" + Global.FITS, ref bitpix, ref imax, ref jmax, 1));
            Assert.Equal(32, bitpix);
            Assert.Equal(img.pic, Load(dir + "i32" + Global.FITS).pic);
        }

        // RenommeSpectre (the "Rename Spectre" button): a BeSS series in1..in3 renamed out1..out3, header and data kept.
        [Fact]
        public void RenameSpectrumSeries()
        {
            string dir = MainWindow.NewFolder();
            var fu = new FitsUtil();
            for (int k = 1; k <= 3; k++)
            {
                // Each file differs in start wavelength, object name and constant data value k, so
                // a swapped file would show up.
                var h = new FITS { naxis1 = 20, crpix1 = 1, crval1 = 6000 + k, cdelt1 = 0.5, objname = "star" + k, date_obs = "2021-01-0" + k };
                Assert.Equal(0, fu.writeFits_Bess(dir + "in" + k + Global.FITS, Enumerable.Repeat((float)k, 20).ToArray(), h));
            }
            var header = new FITS();
            var txt = new TextBox();
            // Renames the files numbered 1 to 3 from in to out.
            Assert.True(new FileIO().RenommeSpectre(dir, "in", "out", 1, 3, ref header, txt));
            for (int k = 1; k <= 3; k++)
            {
                var r = new FileIO(); int n = 0; var h = new FITS();
                Assert.True(r.readFits_Bess(dir + "out" + k + Global.FITS, ref n, ref h));
                Assert.Equal("star" + k, h.objname);
                Assert.Equal(6000.0 + k, h.crval1, 6);
                Assert.Equal(20, n);
                // The last sample of each series still holds the constant k.
                Assert.Equal((double)k, r.spectre[19, 1]);
            }
            // Nothing is written past the end of the range.
            Assert.False(File.Exists(dir + "out4" + Global.FITS));
        }

        // a 32 x 24 DNG (RGGB, 16-bit, Canon EOS 60D, 1/60 s, 2020-01-02 03:04:05) that dcraw reads
        static byte[] Dng()
        {
            // Even-row, even-column sites get 1000 added to (r · W + c) · 10, so the highest value
            // is 7340 + 1000 = 8340.
            const int W = 32, H = 24;
            var data = new byte[W * H * 2];
            for (int r = 0; r < H; r++)
                for (int c = 0; c < W; c++)
                {
                    int v = (r * W + c) * 10 + ((r % 2 == 0 && c % 2 == 0) ? 1000 : 0);
                    // Each 16-bit sample is stored low byte first, matching the "II" byte order of
                    // the header.
                    data[2 * (r * W + c)] = (byte)v; data[2 * (r * W + c) + 1] = (byte)(v >> 8);
                }
            byte[] make = Encoding.ASCII.GetBytes("Canon\0"), model = Encoding.ASCII.GetBytes("Canon EOS 60D\0"),
                dt = Encoding.ASCII.GetBytes("2020:01:02 03:04:05\0");
            // tag, type, count, value (bytes, or null for the strip offset)
            var tags = new (int t, int typ, int cnt, byte[] v)[]
            {
                (254, 4, 1, BitConverter.GetBytes(0)), (256, 3, 1, BitConverter.GetBytes((short)W)),
                (257, 3, 1, BitConverter.GetBytes((short)H)), (258, 3, 1, BitConverter.GetBytes((short)16)),
                (259, 3, 1, BitConverter.GetBytes((short)1)), (262, 3, 1, BitConverter.GetBytes((ushort)32803)),
                (271, 2, make.Length, make), (272, 2, model.Length, model), (273, 4, 1, null),
                (277, 3, 1, BitConverter.GetBytes((short)1)), (278, 3, 1, BitConverter.GetBytes((short)H)),
                (279, 4, 1, BitConverter.GetBytes(data.Length)), (306, 2, dt.Length, dt),
                (33421, 3, 2, new byte[] { 2, 0, 2, 0 }), (33422, 1, 4, new byte[] { 0, 1, 1, 2 }),
                (33434, 5, 1, new byte[] { 1, 0, 0, 0, 60, 0, 0, 0 }), (34855, 3, 1, BitConverter.GetBytes((short)400)),
                (50706, 1, 4, new byte[] { 1, 4, 0, 0 }), (50708, 2, model.Length, model),
            };
            // Offset where the blob area starts: an 8-byte header, 2 bytes for the tag count, 12
            // per entry and 4 for the next-IFD offset. With 19 tags this is 242.
            int extra = 8 + 2 + 12 * tags.Length + 4;
            var blobs = new MemoryStream();
            var ifd = new MemoryStream();
            var wr = new BinaryWriter(ifd);
            wr.Write((short)tags.Length);
            int stripAt = 0;
            foreach (var g in tags)
            {
                wr.Write((ushort)g.t); wr.Write((short)g.typ); wr.Write(g.cnt);
                // StripOffsets (273) is not known until the blobs are laid out, so the position of
                // its value field is saved and patched later.
                if (g.v == null) { stripAt = (int)ifd.Position; wr.Write(0); }
                else if (g.v.Length <= 4) { var b = new byte[4]; Array.Copy(g.v, b, Math.Min(4, g.v.Length)); wr.Write(b); }
                else { wr.Write(extra + (int)blobs.Length); blobs.Write(g.v, 0, g.v.Length); if (blobs.Length % 2 == 1) blobs.WriteByte(0); }
            }
            // Next-IFD offset of 0: the file has a single IFD.
            wr.Write(0);
            var ifdBytes = ifd.ToArray();
            // The pixel strip follows the blobs, so its offset is 242 plus the blob length.
            Array.Copy(BitConverter.GetBytes(extra + (int)blobs.Length), 0, ifdBytes, stripAt, 4);
            var f = new MemoryStream();
            // Little-endian TIFF header: "II", magic 42, and the first IFD at offset 8, right
            // where the IFD bytes are written next.
            f.Write(new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0 }, 0, 8);
            f.Write(ifdBytes, 0, ifdBytes.Length);
            blobs.WriteTo(f);
            f.Write(data, 0, data.Length);
            return f.ToArray();
        }

        // A raw camera file goes through dcraw to FITS: "loadraw" (colour image), "loadraw2" (CFA split in four),
        // "Raw CFA" (sensor values as they are), then "splitcfa" on that CFA image.
        [Fact]
        public void RawCameraFileToFits()
        {
            using (var w = new MainWindow())
            {
                string dir = MainWindow.NewFolder();
                w.Text("txtPath", dir);
                File.WriteAllBytes(dir + "shot.dng", Dng());

                // "loadraw" converts the raw file into the colour image rgb in the working folder.
                string o = Command(w, "loadraw shot.dng rgb");
                Assert.EndsWith("Ok." + Environment.NewLine, o);
                var rgb = Load(dir + "rgb" + Global.FITS);
                Assert.True(rgb.imax > 0 && rgb.jmax > 0);
                var h = new FITS_2D();
                Assert.True(new FileIO().readFitsHeader(dir + "rgb" + Global.FITS, ref h));
                // The DateTime tag must come out in the FITS date form, and the camera model must
                // reach comment1.
                Assert.Equal("2020-01-02T03:04:05", h.date_obs);
                Assert.Contains("EOS 60D", h.comment1);

                o = Command(w, "loadraw2 shot.dng cfa");
                Assert.EndsWith("Ok." + Environment.NewLine, o);
                Assert.DoesNotContain("Invalid", o);
                // "loadraw2" names its outputs from the cfa prefix; the test only requires that at
                // least one such file exists.
                var files = Directory.GetFiles(dir, "cfa*" + Global.FITS);
                Assert.NotEmpty(files);

                // "Raw CFA" on the dropped file list keeps the sensor values; "splitcfa" parts them in four planes
                w.Get<ListBox>("listRawDrop").Items.Add(dir + "shot.dng");
                w.Text("txtRawOut", "raw");
                w.Click("btnRawCFA");
                var raw = Load(dir + "raw1" + Global.FITS);
                // Expected sensor values as a sorted multiset. Row parity is (i / 32) mod 2, and
                // since W = 32 is even the column parity is i mod 2; the comparison ignores where
                // each value sits.
                var sensor = Enumerable.Range(0, 32 * 24).Select(i => i * 10 + ((i / 32) % 2 == 0 && i % 2 == 0 ? 1000 : 0)).OrderBy(v => v);
                Assert.Equal(sensor, raw.pic.OrderBy(v => v));
                Assert.EndsWith("Ok." + Environment.NewLine, Command(w, "splitcfa raw s 1"));
                // "splitcfa" writes four half-size planes, 16 × 12, whose values together must be
                // exactly the sensor values.
                var planes = Enumerable.Range(1, 4).Select(c => Load(dir + "s_C" + c + "-1" + Global.FITS)).ToList();
                Assert.All(planes, pl => { Assert.Equal(16, pl.imax); Assert.Equal(12, pl.jmax); });
                Assert.Equal(sensor, planes.SelectMany(pl => pl.pic).OrderBy(v => v));
            }
        }

        // a SER video of n frames w x h in 16 bits; frame k holds k*100 + (x + 3 y)
        static void Ser(string name, int w, int h, int n)
        {
            using (var b = new BinaryWriter(File.Create(name)))
            {
                // A 178-byte SER header: the 14-byte identifier, seven ints (three zero fields,
                // width, height, bit depth 16, frame count), 120 zero bytes of text fields and two
                // 8-byte times of 0.
                b.Write(Encoding.ASCII.GetBytes("LUCAM-RECORDER"));
                b.Write(0); b.Write(0); b.Write(0); b.Write(w); b.Write(h); b.Write(16); b.Write(n);
                b.Write(new byte[120]); b.Write(0L); b.Write(0L);
                for (int k = 1; k <= n; k++)
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++) b.Write((ushort)(k * 100 + x + 3 * y));
            }
        }

        // "SER Ok" writes each frame of a SER video as a FITS image; the info button reports its size.
        [Fact]
        public void SerVideoFramesToFits()
        {
            using (var w = new MainWindow())
            {
                string dir = MainWindow.NewFolder();
                w.Text("txtPath", dir);
                Ser(dir + "video.ser", 6, 4, 3);
                w.Text("txtSEREntree", "video");
                w.Text("txtSERSortie", "f");
                // Each frame of the video becomes f1, f2, f3 in the working folder.
                w.Click("btnSEROk");
                for (int k = 1; k <= 3; k++)
                {
                    var img = Load(dir + "f" + k + Global.FITS);
                    Assert.Equal(6, img.imax);
                    Assert.Equal(4, img.jmax);
                    // Pixel i of frame k lies at x = i mod 6, y = i / 6; values are compared
                    // sorted, independent of row order.
                    var expected = Enumerable.Range(0, 24).Select(i => k * 100 + i % 6 + 3 * (i / 6)).OrderBy(v => v);
                    Assert.Equal(expected, img.pic.OrderBy(v => v));
                }
                // Only as many images as the header's frame count are written.
                Assert.False(File.Exists(dir + "f4" + Global.FITS));

                w.Text("txtSEREntree2", "video");
                w.Click("btnSEREntree2");
                // The info button reports the frame size as "6 X 4".
                Assert.Contains("6 X 4", w.Text("txtOut101"));
            }
        }

        // "unzip" extracts each file of a ZIP archive into the working folder.
        [Fact]
        public void ZipArchiveExtracted()
        {
            using (var w = new MainWindow())
            {
                string dir = MainWindow.NewFolder();
                w.Text("txtPath", dir);
                string src = MainWindow.NewFolder();
                Directory.CreateDirectory(src + "sub");
                foreach (var name in new[] { "sub/a.txt", "b.dat" }) File.WriteAllText(src + name, "content of " + name);
                // the framework's ZipFile (its assembly is not referenced by the test project)
                System.Reflection.Assembly.Load("System.IO.Compression.FileSystem, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089")
                    .GetType("System.IO.Compression.ZipFile").GetMethod("CreateFromDirectory", new[] { typeof(string), typeof(string) })
                    .Invoke(null, new object[] { src, dir + "pack.zip" });
                Assert.EndsWith("Ok." + Environment.NewLine, Command(w, "unzip pack.zip"));
                // The entry stored under sub/ must come out directly in the working folder, so the
                // extraction must drop the folder part of entry paths.
                Assert.Equal("content of sub/a.txt", File.ReadAllText(dir + "a.txt"));
                Assert.Equal("content of b.dat", File.ReadAllText(dir + "b.dat"));
            }
        }
    }
}
