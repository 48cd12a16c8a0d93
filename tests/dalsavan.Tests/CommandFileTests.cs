using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace dalsavan.Tests
{
    // Commands that read other file types (ppm, jpeg, ascii, camera raw, SER video, zip), write other types
    // (tiff, 16-bit FITS), work on sequences or folders, and the command box's own messages.
    public class CommandFileTests : IClassFixture<CommandSession>
    {
        readonly CommandSession s;

        public CommandFileTests(CommandSession session)
        {
            s = session;
            // xUnit builds a new instance for each test, but the fixture and its folder are
            // shared. pic.ppm tells whether the files have already been made.
            if (!File.Exists(s.Dir + "pic.ppm")) MakeFiles(s.Dir);
        }

        static void MakeFiles(string d)
        {
            MemoryStream ppm = new MemoryStream();
            // Binary PPM of 4 x 3 pixels, maximum value 255.
            byte[] hdr = Encoding.ASCII.GetBytes("P6 4 3\n255\n");
            ppm.Write(hdr, 0, hdr.Length);
            // 36 = 4 x 3 pixels x 3 bytes (RGB). k * 7 reaches at most 245, so no byte wraps.
            for (int k = 0; k < 36; k++) ppm.WriteByte((byte)(k * 7));
            File.WriteAllBytes(d + "pic.ppm", ppm.ToArray());

            using (var bmp = new System.Drawing.Bitmap(8, 6))
            {
                for (int x = 0; x < 8; x++)
                    for (int y = 0; y < 6; y++)
                        bmp.SetPixel(x, y, System.Drawing.Color.FromArgb(x * 30, y * 40, 100));
                bmp.Save(d + "pic.jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
            }

            // 4 values a row, 3 rows, matching "loadascii asc ... 4 3". Pixel (2, 1) is 6.
            File.WriteAllText(d + "asc.dat", "0 1 2 3\n4 5 6 7\n8 9 10 11\n");

            // 786432 bytes: dcraw takes it, by its size, for an AVT F-080C frame (1024 x 768, 8 bits)
            byte[] raw = new byte[786432];
            // A fixed seed gives the same frame on every run.
            new Random(1).NextBytes(raw);
            File.WriteAllBytes(d + "cam.raw", raw);

            // SER video: 178-byte header, 3 frames of 8 x 6, 8 bits
            using (BinaryWriter bw = new BinaryWriter(File.Create(d + "vid.ser")))
            {
                // 14-byte file ID + 7 ints (28) + 120 bytes + 2 longs (16) = 178 header bytes.
                bw.Write(Encoding.ASCII.GetBytes("LUCAM-RECORDER"));
                bw.Write(0); bw.Write(0); bw.Write(0); bw.Write(8); bw.Write(6); bw.Write(8); bw.Write(3);
                bw.Write(new byte[120]); bw.Write(0L); bw.Write(0L);
                // 3 frames x 48 pixels, one byte each.
                for (int k = 0; k < 3 * 48; k++) bw.Write((byte)(k % 200));
            }

            WriteZip(d + "z.zip", "inzip.txt", Encoding.ASCII.GetBytes("hello"));
        }

        // a zip with one stored (uncompressed) entry
        static void WriteZip(string file, string name, byte[] data)
        {
            // CRC-32 as the zip format stores it: reflected polynomial 0xEDB88320, started and
            // finished with an all-ones XOR. It goes into both the local and the central header.
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            crc ^= 0xFFFFFFFF;
            byte[] n = Encoding.ASCII.GetBytes(name);
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                // Local file header: signature, version 20, flags 0, method 0 (stored), and time
                // and date together as one int 0. The (short) casts pick the 2-byte overload of
                // BinaryWriter.Write. A bare literal would write 4 bytes and shift every later
                // field.
                w.Write(0x04034b50); w.Write((short)20); w.Write((short)0); w.Write((short)0); w.Write(0);
                // A stored entry has equal compressed and uncompressed sizes. The extra field
                // length is 0.
                w.Write(crc); w.Write(data.Length); w.Write(data.Length); w.Write((short)n.Length); w.Write((short)0);
                w.Write(n); w.Write(data);
                // The central directory's offset, recorded again in the end record.
                int cd = (int)w.BaseStream.Position;
                // Central directory header: signature, version made by, version needed, flags,
                // method, then time and date.
                w.Write(0x02014b50); w.Write((short)20); w.Write((short)20); w.Write((short)0); w.Write((short)0); w.Write(0);
                w.Write(crc); w.Write(data.Length); w.Write(data.Length); w.Write((short)n.Length); w.Write((short)0); w.Write((short)0);
                // Disk number, internal and external attributes, then local header offset 0, since
                // the one entry starts the file.
                w.Write((short)0); w.Write((short)0); w.Write(0); w.Write(0); w.Write(n);
                // Central directory size in bytes, needed by the end record.
                int cdSize = (int)w.BaseStream.Position - cd;
                // End of central directory: disk numbers 0 and 0, and 1 entry on this disk out of
                // 1 in all.
                w.Write(0x06054b50); w.Write((short)0); w.Write((short)0); w.Write((short)1); w.Write((short)1);
                w.Write(cdSize); w.Write(cd); w.Write((short)0);
            }
        }

        [Theory]
        [InlineData("loadppm pic o_ppm", "o_ppm")]
        [InlineData("loadjpeg pic o_jpg", "o_jpg")]
        [InlineData("loadascii asc o_asc 4 3 1", "o_asc")]
        [InlineData("loadraw cam.raw o_raw", "o_raw")]
        [InlineData("loadraw2 cam.raw o_raw2", "o_raw2_C4")]
        [InlineData("readser vid o_ser", "o_ser3")]
        [InlineData("convertmicro img o_convm", "o_convm")]
        [InlineData("convertmicro2 i o_cm2 3", "o_cm23")]
        [InlineData("convert_index i o_ci 3", "o_ci3")]
        [InlineData("32to16 i o_16 3", "o_163")]
        [InlineData("splitcfa i o_split 1", "o_split_C4-1")]
        [InlineData("crop_files {0}src 5 5 30 30", "b")]
        public void FileCommandWritesItsImage(string line, string output)
        {
            // crop_files is the only line with {0}, which becomes the working folder. Lines
            // without braces pass through string.Format unchanged. For commands over a sequence of
            // 3, the file checked is the one numbered 3.
            s.RunClean(string.Format(line, s.Dir));
            // Read asserts that LoadImage succeeds, so a missing or unreadable output fails the
            // test.
            CommandSession.Read(s.F(output));
        }

        // convert / convert2 write 16-bit .fit files whatever the file type chosen; savetiff a .tif
        [Theory]
        [InlineData("convert img o_conv", "o_conv.fit")]
        [InlineData("convert2 i o_c2 3", "o_c23.fit")]
        [InlineData("savetiff img img img o_tiff", "o_tiff.tif")]
        [InlineData("unzip z.zip", "inzip.txt")]
        public void FileCommandWritesItsFile(string line, string output)
        {
            // Deleting first keeps a file from an earlier run from passing the check.
            File.Delete(s.Dir + output);
            s.RunClean(line);
            Assert.True(File.Exists(s.Dir + output), output);
        }

        // loadjpeg keeps the picture upright as loadppm does: the image's first row is the JPEG's bottom one (R + G + B = 0 + 200 + 100)
        [Fact]
        public void LoadJpegUpright()
        {
            s.RunClean("loadjpeg pic o_jpg2");
            // The band of ±40 around 300 allows for JPEG loss.
            Assert.InRange(CommandSession.Pixel(s.F("o_jpg2"), 0, 0), 260, 340);
        }

        // loadascii reads the values row by row, times the coefficient
        [Fact]
        public void LoadAsciiValues()
        {
            s.RunClean("loadascii asc o_asc2 4 3 2");
            // Pixel (2, 1) of asc.dat is 6, times the coefficient 2.
            Assert.Equal(2 * 6, CommandSession.Pixel(s.F("o_asc2"), 2, 1));
        }

        // clear, once confirmed, deletes the temporary files (@*) of the working folder and nothing else
        [Fact]
        public void ClearDeletesTemporaryFiles()
        {
            File.WriteAllText(s.Dir + "@tmp.dat", "1 1");
            // The preset answer confirms the box without a user. The finally resets it so later
            // tests don't inherit it.
            MainWindow.Answer = DialogResult.Yes;
            // Run, not RunClean: a confirmation box is expected here.
            try { s.Run("clear"); }
            finally { MainWindow.Answer = null; }
            // Dir ends with '/', which the message does not show.
            Assert.Contains(s.Dialogs, d => d.Contains(s.Dir.TrimEnd('/')));
            Assert.False(File.Exists(s.Dir + "@tmp.dat"));
            Assert.True(File.Exists(s.F("img")));
        }

        // test_rv and test_p show their results in message boxes
        [Theory]
        [InlineData("test_rv", "V helio = -28.009")]
        [InlineData("test_p", "-> 0.75")]
        public void TestCommandsShowTheirResults(string line, string expected)
        {
            s.Run(line);
            Assert.Contains(s.Dialogs, d => d.Contains(expected));
        }

        // a command given too few parameters shows its own syntax message; one given a word for a number, the bad parameter message
        [Theory]
        [InlineData("crop img o_x 1 2")]
        [InlineData("l_shift sp")]
        [InlineData("mult img x o_bad")]
        public void SyntaxMessage(string line)
        {
            string o = s.Run(line);
            // Syntax messages go to the output box, never to a message box.
            Assert.Empty(s.Dialogs);
            string c = line.Split(' ')[0];
            Assert.Contains(c + " [", o);
            // " x " marks the case of a word given for a number. The text of either language is
            // accepted.
            if (line.Contains(" x "))
                Assert.True(o.Contains("Invalid parameter.") || o.Contains("Paramètre incorrect."), o);
            else
                Assert.True(o.Contains("Invalid parameters number.") || o.Contains("Nombre de paramètres invalide."), o);
        }
    }
}
