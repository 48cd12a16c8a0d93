/*
 * Holds an interleaved 8- or 16-bit image in a byte array and moves it between files and native
 * code. Loading tries the built-in uncompressed TIFF reader first and falls back to
 * System.Drawing, which gives 8-bit BGRA marked by IsBGR. Save always writes a single-strip,
 * little-endian, uncompressed TIFF, and swaps red and blue on a copy when IsBGR is set. LockBits
 * pins the array and exposes its address through Scan0 until UnlockBits releases the pin, so
 * callers must pair the two calls and use Scan0 only between them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace dalsavan
{
    // Image 8 ou 16 bits par canal en memoire : rangees contigues de Width * ChannelCount valeurs, sans remplissage.
    // Lue et ecrite en TIFF non compresse ; les autres images sont lues par System.Drawing (8 bits BGRA).
    class BitmapEx
    {
        /// <summary>
        /// Owned pixel buffer of Width * Height * ChannelCount * BitDepth/8 bytes, with no row
        /// padding; for example, 100 x 50 RGBA at 16 bits gives 40000 bytes.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Pin created by LockBits and released by UnlockBits.
        /// </summary>
        private GCHandle handle;

        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// Set to 8 or 16 by these constructors; Save divides it by 8 to get bytes per sample.
        /// </summary>
        public int BitDepth { get; private set; }
        public int ChannelCount { get; private set; }
        /// <summary>
        /// Set only by the System.Drawing path, where samples sit in B, G, R, A order; Save
        /// reorders them to RGB.
        /// </summary>
        public bool IsBGR { get; private set; }
        /// <summary>
        /// IntPtr.Zero until LockBits and again after UnlockBits; valid only while the array is
        /// pinned.
        /// </summary>
        public IntPtr Scan0 { get; private set; }

        // Image RGBA 16 bits
        public BitmapEx(int width, int height)
        {
            Width = width;
            Height = height;
            BitDepth = 16;
            ChannelCount = 4;
            IsBGR = false;
            // Zero-filled, 8 bytes per pixel: four channels of two bytes each.
            data = new byte[width * height * ChannelCount * 2];
        }

        public BitmapEx(string filename)
        {
            // The TIFF reader assigns no property before all its checks pass, so when it returns
            // false the fallback starts from untouched defaults.
            if (!ReadTiff(filename))
            {
                using (FileStream fs = File.OpenRead(filename))
                using (Bitmap bmp = new Bitmap(fs))
                {
                    Width = bmp.Width;
                    Height = bmp.Height;
                    BitDepth = 8;
                    ChannelCount = 4;
                    IsBGR = true;
                    data = new byte[Width * Height * 4];
                    // Converting to Format32bppArgb gives 4 bytes per pixel from any source
                    // format, laid out B, G, R, A in memory on little-endian machines.
                    BitmapData bd = bmp.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    // Stride may include padding while data has none, so each row is copied to its
                    // own offset of j * Width * 4.
                    for (int j = 0; j < Height; j++)
                        Marshal.Copy(bd.Scan0 + j * bd.Stride, data, j * Width * 4, Width * 4);
                    bmp.UnlockBits(bd);
                }
            }
        }

        public void LockBits()
        {
            // Pinned so the garbage collector cannot move the array while native code uses Scan0.
            handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            Scan0 = handle.AddrOfPinnedObject();
        }

        public void UnlockBits()
        {
            handle.Free();
            Scan0 = IntPtr.Zero;
        }

        // TIFF non compresse, un seul bandeau, ordre des octets Intel
        public void Save(string filename)
        {
            // Offsets are computed before writing: the 8-byte header, then the IFD at 8, then the
            // BitsPerSample array (only for C > 2), then the pixels. For example, C = 4 gives 11
            // entries, ifdSize 138, bpsOffset 146 and dataOffset 154.
            int C = ChannelCount;
            // Two or four channels are taken to include alpha, which needs the extra ExtraSamples
            // entry.
            bool extra = (C == 2 || C == 4);
            int nEntries = extra ? 11 : 10;
            int ifdSize = 2 + nEntries * 12 + 4;
            int bpsOffset = 8 + ifdSize;
            int dataOffset = bpsOffset + (C > 2 ? 2 * C : 0);

            using (BinaryWriter w = new BinaryWriter(File.Create(filename)))
            {
                // "II" plus 42 marks a little-endian TIFF, and the uint 8 points to the IFD
                // written right after it.
                w.Write((byte)'I'); w.Write((byte)'I');
                w.Write((ushort)42);
                w.Write((uint)8);

                // Entries go out in ascending tag order, as TIFF requires.
                w.Write((ushort)nEntries);
                Entry(w, 256, 4, 1, (uint)Width);
                Entry(w, 257, 4, 1, (uint)Height);
                // Three or four depths do not fit in the 4-byte value field, so they are written
                // at bpsOffset. One or two are packed inline; for example, two 16-bit channels
                // give 16 | 16 << 16 = 0x00100010.
                if (C > 2) Entry(w, 258, 3, C, (uint)bpsOffset);
                else Entry(w, 258, 3, C, C == 1 ? (uint)BitDepth : (uint)(BitDepth | (BitDepth << 16)));
                // Compression 1 means uncompressed.
                Entry(w, 259, 3, 1, 1);
                // Photometric 2 is RGB; 1 is grey with zero as black.
                Entry(w, 262, 3, 1, C >= 3 ? 2u : 1u);
                Entry(w, 273, 4, 1, (uint)dataOffset);
                Entry(w, 277, 3, 1, (uint)C);
                // RowsPerStrip equal to Height, plus a byte count covering the whole buffer,
                // declares a single strip at dataOffset.
                Entry(w, 278, 4, 1, (uint)Height);
                Entry(w, 279, 4, 1, (uint)data.Length);
                // PlanarConfiguration 1 means interleaved samples.
                Entry(w, 284, 3, 1, 1);
                // ExtraSamples 2 declares the last channel as unassociated alpha.
                if (extra) Entry(w, 338, 3, 1, 2);
                // A zero next-IFD offset ends the IFD chain.
                w.Write((uint)0);

                if (C > 2)
                    for (int i = 0; i < C; i++) w.Write((ushort)BitDepth);
                byte[] output = data;
                // The swap is done on a clone so the in-memory buffer keeps BGR order. Channel 0
                // and channel 2 trade places in each pixel, so 8-bit B, G, R, A becomes R, G, B,
                // A; at 16 bits both bytes of a sample move together.
                if (IsBGR && C >= 3)
                {
                    output = (byte[])data.Clone();
                    int bpc = BitDepth / 8;
                    for (int i = 0; i + C * bpc <= output.Length; i += C * bpc)
                        for (int b = 0; b < bpc; b++)
                        {
                            byte t = output[i + b]; output[i + b] = output[i + 2 * bpc + b]; output[i + 2 * bpc + b] = t;
                        }
                }
                w.Write(output);
            }
        }

        /// <summary>
        /// Writes one 12-byte IFD entry. A single SHORT takes two bytes plus two zero pad bytes;
        /// anything else writes the 32-bit value or offset as given.
        /// </summary>
        private static void Entry(BinaryWriter w, int tag, int type, int count, uint value)
        {
            w.Write((ushort)tag);
            w.Write((ushort)type);
            w.Write((uint)count);
            if (type == 3 && count == 1)
            {
                w.Write((ushort)value);
                w.Write((ushort)0);
            }
            else
            {
                w.Write(value);
            }
        }

        // Lit un TIFF non compresse 8 ou 16 bits, pixels entrelaces ; faux si ce n'en est pas un
        private bool ReadTiff(string filename)
        {
            // The whole file is read into memory so tag offsets can index it directly.
            byte[] f = File.ReadAllBytes(filename);
            if (f.Length < 8) return false;
            bool le;
            // The byte-order mark decides how u16 and u32 assemble bytes.
            if (f[0] == 'I' && f[1] == 'I') le = true;
            else if (f[0] == 'M' && f[1] == 'M') le = false;
            else return false;

            Func<long, int> u16 = o => le ? f[o] | (f[o + 1] << 8) : (f[o] << 8) | f[o + 1];
            Func<long, long> u32 = o => le ? (long)(uint)(f[o] | (f[o + 1] << 8) | (f[o + 2] << 16) | (f[o + 3] << 24))
                                           : (long)(uint)((f[o] << 24) | (f[o + 1] << 16) | (f[o + 2] << 8) | f[o + 3]);
            if (u16(2) != 42) return false;

            // Only the first IFD is read. Missing tags keep these defaults: 1 bit, no compression,
            // one sample, interleaved, photometric 1.
            long ifd = u32(4);
            int n = u16(ifd);
            int width = 0, height = 0, bits = 1, compression = 1, spp = 1, planar = 1, photometric = 1;
            long[] offsets = null, counts = null;
            for (int e = 0; e < n; e++)
            {
                long p = ifd + 2 + 12 * e;
                int tag = u16(p);
                int type = u16(p + 2);
                int count = (int)u32(p + 4);
                // Type 3 (SHORT) is 2 bytes; every other type is read as 4 bytes.
                int size = (type == 3) ? 2 : 4;
                // Values fitting in 4 bytes are stored inline at p + 8; larger arrays sit at the
                // offset stored there. For example, three SHORT depths take 6 bytes and so are
                // read through an offset.
                long vp = (count * size > 4) ? u32(p + 8) : p + 8;
                Func<int, long> val = k => (type == 3) ? u16(vp + 2 * k) : u32(vp + 4 * k);
                switch (tag)
                {
                    case 256: width = (int)val(0); break;
                    case 257: height = (int)val(0); break;
                    // Only the first BitsPerSample value is kept, which applies one depth to all
                    // channels.
                    case 258: bits = (int)val(0); break;
                    case 259: compression = (int)val(0); break;
                    case 262: photometric = (int)val(0); break;
                    case 277: spp = (int)val(0); break;
                    case 284: planar = (int)val(0); break;
                    // Strip offsets and byte counts are kept as arrays, so files with several
                    // strips can be read.
                    case 273:
                        offsets = new long[count];
                        for (int k = 0; k < count; k++) offsets[k] = val(k);
                        break;
                    case 279:
                        counts = new long[count];
                        for (int k = 0; k < count; k++) counts[k] = val(k);
                        break;
                }
            }
            // Accepts only uncompressed, interleaved, 8- or 16-bit, non-palette images with strip
            // tags and a non-zero size; anything else returns false so the caller tries
            // System.Drawing.
            if (compression != 1 || planar != 1 || (bits != 8 && bits != 16) || photometric == 3
                || offsets == null || counts == null || width == 0 || height == 0) return false;

            Width = width;
            Height = height;
            BitDepth = bits;
            ChannelCount = spp;
            // TIFF stores colour as RGB, so no reordering is flagged.
            IsBGR = false;
            data = new byte[width * height * spp * (bits / 8)];
            int pos = 0;
            // Strips are concatenated in order until the buffer is full; Math.Min trims a final
            // strip longer than the space left.
            for (int s = 0; s < offsets.Length && pos < data.Length; s++)
            {
                int len = (int)Math.Min(counts[s], data.Length - pos);
                Array.Copy(f, offsets[s], data, pos, len);
                pos += len;
            }
            // Big-endian 16-bit samples are byte-swapped, so 16-bit data read from TIFF is always
            // little-endian, matching the "II" written by Save.
            if (bits == 16 && !le)
            {
                for (int i = 0; i + 1 < data.Length; i += 2)
                {
                    byte t = data[i]; data[i] = data[i + 1]; data[i + 1] = t;
                }
            }
            return true;
        }
    }
}
