// Stand-in for the native libdcraw wrapper DLL (LIBDCRAW: Libdcraw32 / Libdcraw64 / DataInfo),
// which decoded camera raw files for the program on Windows. Here the decoding is handed on to
// Debian's `dcraw` program: `dcraw -i -v` gives the camera facts, `dcraw -D -4 -t 0 -c` the
// undemosaiced 16-bit sensor values (PGM on stdout).
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace LIBDCRAW
{
    // Facts on the raw image, as read by fileRaw2Cfa
    public struct DataInfo
    {
        public char[] make;
        public char[] model;
        public float iso_speed;
        public float shutter;       // seconds
        public long timestamp;      // seconds since 1970-01-01
        public uint filters;        // CFA pattern, dcraw coding (0x94949494 = RGGB ...)
        public int width;
        public int height;
    }

    public class Libdcraw32
    {
        private const string DCRAW = "dcraw";

        public string getDLLVersion()
        {
            return "dcraw";
        }

        /// <summary>
        /// Decodes a raw file into its CFA values (row after row, bottom row first as the program expects, width x height).
        /// Returns 0 if done, -1 otherwise.
        /// </summary>
        public int fileRaw2Cfa(string name, ref DataInfo info, out int[] pic)
        {
            pic = null;
            try
            {
                if (Path.DirectorySeparatorChar == '/') name = name.Replace('\\', '/');

                // camera facts
                string text;
                using (Process p = Start("-i -v \"" + name + "\""))
                {
                    text = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0) return -1;
                }

                string make = "", model = "";
                foreach (string line in text.Split('\n'))
                {
                    int c = line.IndexOf(':');
                    if (c < 0) continue;
                    string k = line.Substring(0, c).Trim();
                    string v = line.Substring(c + 1).Trim();
                    switch (k)
                    {
                        case "Camera":
                            int s = v.IndexOf(' ');
                            make = s < 0 ? v : v.Substring(0, s);
                            model = s < 0 ? "" : v.Substring(s + 1);
                            break;
                        case "ISO speed":
                            info.iso_speed = (float)Number(v);
                            break;
                        case "Shutter":
                            string t = v.Replace("sec", "").Trim();
                            if (t.StartsWith("1/")) info.shutter = (float)(1.0 / Number(t.Substring(2)));
                            else info.shutter = (float)Number(t);
                            break;
                        case "Timestamp":
                            DateTime d;
                            string ts = System.Text.RegularExpressions.Regex.Replace(v, " +", " ");
                            if (DateTime.TryParseExact(ts, "ddd MMM d HH:mm:ss yyyy", CultureInfo.InvariantCulture,
                                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d))
                                info.timestamp = (long)(d - new DateTime(1970, 1, 1)).TotalSeconds;
                            break;
                        case "Filter pattern":
                            string f = v.Replace("/", "").Replace(" ", "");
                            if (f.Length >= 4)
                            {
                                uint b = 0;
                                for (int i = 0; i < 4; i++) b |= (uint)Couleur(f[i]) << (2 * i);
                                info.filters = b | b << 8 | b << 16 | b << 24;
                            }
                            break;
                    }
                }
                info.make = make.ToCharArray();
                info.model = model.ToCharArray();

                // sensor values: binary PGM (P5), 16 bits big-endian
                using (Process p = Start("-D -4 -t 0 -c \"" + name + "\""))
                {
                    Stream st = p.StandardOutput.BaseStream;
                    if (Token(st) != "P5") return -1;
                    int w = int.Parse(Token(st));
                    int h = int.Parse(Token(st));
                    int max = int.Parse(Token(st));
                    int nb = max > 255 ? 2 : 1;
                    byte[] data = new byte[w * h * nb];
                    int lu = 0;
                    while (lu < data.Length)
                    {
                        int r = st.Read(data, lu, data.Length - lu);
                        if (r <= 0) break;
                        lu += r;
                    }
                    p.WaitForExit();
                    if (lu < data.Length) return -1;

                    pic = new int[w * h];
                    for (int i = 0; i < w * h; i++)
                        pic[(h - 1 - i / w) * w + i % w] = nb == 2 ? (data[2 * i] << 8) | data[2 * i + 1] : data[i];
                    info.width = w;
                    info.height = h;
                }
                return 0;
            }
            catch (Exception)
            {
                pic = null;
                return -1;
            }
        }

        private static Process Start(string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(DCRAW, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            psi.EnvironmentVariables["TZ"] = "UTC";   // timestamp printed as UTC
            Process p = Process.Start(psi);
            p.ErrorDataReceived += (o, e) => { };
            p.BeginErrorReadLine();
            return p;
        }

        // dcraw colour code: 0 = R, 1 = G, 2 = B
        private static int Couleur(char c)
        {
            switch (char.ToUpper(c))
            {
                case 'R': return 0;
                case 'B': return 2;
                default: return 1;
            }
        }

        private static double Number(string s)
        {
            double d;
            double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            return d;
        }

        // next token of the PGM header (blanks and # comments between)
        private static string Token(Stream st)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int c;
            while ((c = st.ReadByte()) >= 0)
            {
                if (c == '#') { while ((c = st.ReadByte()) >= 0 && c != '\n') { } continue; }
                if (char.IsWhiteSpace((char)c)) { if (sb.Length > 0) break; continue; }
                sb.Append((char)c);
            }
            return sb.ToString();
        }
    }

    public class Libdcraw64 : Libdcraw32
    {
    }
}
