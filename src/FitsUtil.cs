using System;

namespace dalsavan
{
    /// <summary>
    /// Lecture/ecriture des profils 1D au format FITS BeSS.
    /// Le travail est fait par FileIO (readFits_Bess, writeFits_Bess, writeFits16).
    /// </summary>
    class FitsUtil
    {
        // profil courant : spectre[i, 0] = lambda, spectre[i, 1] = intensite
        public double[,] spectre;

        /// <summary>
        /// Lecture d'un profil FITS BeSS dans spectre[n, 2]
        /// </summary>
        public bool readFits_Bess(string nom, ref int n, ref FITS header)
        {
            FileIO fi = new FileIO();
            bool ok = fi.readFits_Bess(nom, ref n, ref header);
            if (ok) spectre = fi.spectre;
            return ok;
        }

        /// <summary>
        /// Ecriture d'un profil FITS BeSS (intensites data, longueurs d'onde par l'entete)
        /// </summary>
        /// <returns>0 si ok</returns>
        public int writeFits_Bess(string nom, float[] data, FITS header)
        {
            FileIO fi = new FileIO();
            return fi.writeFits_Bess(nom, data, header);
        }

        /// <summary>
        /// Ecriture du profil courant (spectre) au format FITS BeSS
        /// </summary>
        /// <returns>0 si ok</returns>
        public int writeFits_Bess(string nom, FITS header)
        {
            int n = spectre.GetLength(0);
            float[] data = new float[n];
            for (int i = 0; i < n; i++) data[i] = (float)spectre[i, 1];
            return writeFits_Bess(nom, data, header);
        }

        /// <summary>
        /// Ecriture d'un profil en memoire (data[n, 2] : lambda, intensite) dans path + nom + Global.FITS.
        /// L'etalonnage (CRVAL1, CDELT1) est celui des donnees, CRPIX1 celui de l'entete.
        /// </summary>
        public bool WriteMemory2BeSS(double[,] data, string path, string nom, FITS header)
        {
            int n = data.GetLength(0);
            float[] f = new float[n];
            for (int i = 0; i < n; i++) f[i] = (float)data[i, 1];

            if (n > 1) header.cdelt1 = (data[n - 1, 0] - data[0, 0]) / (n - 1);
            header.crval1 = data[0, 0] + (header.crpix1 - 1.0) * header.cdelt1;
            header.naxis = 1;
            header.naxis1 = n;
            header.naxis2 = 0;
            header.bitpix = -32;

            return writeFits_Bess(path + nom + Global.FITS, f, header) == 0;
        }

        /// <summary>
        /// Ecriture d'une image 16 bits (nx x ny) au format FITS
        /// </summary>
        /// <returns>0 si ok, -1 sinon</returns>
        public int writeFits(string nom, short[] data, int nx, int ny)
        {
            IMAGE p = new IMAGE();
            p.imax = nx;
            p.jmax = ny;
            p.pic = new int[nx * ny];
            for (int i = 0; i < nx * ny; i++) p.pic[i] = data[i];

            FITS_2D header = new FITS_2D();
            header.bitpix = 16;
            header.naxis = 2;
            header.naxis1 = nx;
            header.naxis2 = ny;
            header.bscale = 1.0;
            header.bzero = 0.0;
            header.bin1 = 1;
            header.bin2 = 1;
            header.date_obs = "";
            header.date_end = "";
            header.objname = "";
            header.observer = "";
            header.telescop = "";
            header.swcreate = "";
            header.sitename = "";
            header.sitelong = "";
            header.sitelat = "";
            header.siteelev = "";
            header.comment1 = "";
            header.comment2 = "";

            FileIO fi = new FileIO();
            return fi.writeFits16(nom, p, header, false) ? 0 : -1;
        }
    }
}
