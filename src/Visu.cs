using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace dalsavan
{
    //------------------------------------------
    // Visualisation des images et des profils
    //------------------------------------------
    class Visu
    {
        //------------------------------------------------------------------
        // Image -> bitmap entre les seuils bas (sb) et haut (sh) de l'image
        // rainbow : chaque colonne prend la couleur de sa longueur d'onde,
        // de lambda1 (a gauche) a lambda2 (a droite)
        // La premiere ligne de l'image est en bas du bitmap
        //------------------------------------------------------------------
        public Bitmap Display(IMAGE image, Bitmap bmp, PictureBox picture, bool rainbow, double lambda1, double lambda2)
        {
            int w = image.imax;
            int h = image.jmax;

            double[] rouge = new double[w];
            double[] vert = new double[w];
            double[] bleu = new double[w];
            for (int i = 0; i < w; i++)
            {
                if (rainbow)
                {
                    double lambda = lambda1;
                    if (w > 1) lambda = lambda1 + (lambda2 - lambda1) * i / (w - 1);
                    Couleur(lambda, ref rouge[i], ref vert[i], ref bleu[i]);
                }
                else
                {
                    rouge[i] = 1.0;
                    vert[i] = 1.0;
                    bleu[i] = 1.0;
                }
            }

            double d = image.sh - image.sb;
            if (d == 0) d = 1;

            Bitmap nouveau = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            BitmapData data = nouveau.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            byte[] octets = new byte[data.Stride * h];
            for (int j = 0; j < h; j++)
            {
                int ligne = (h - 1 - j) * data.Stride;
                for (int i = 0; i < w; i++)
                {
                    double v = (image.pic[j * w + i] - image.sb) / d;
                    if (v < 0.0) v = 0.0;
                    if (v > 1.0) v = 1.0;
                    octets[ligne + 3 * i] = (byte)(255.0 * v * bleu[i]);
                    octets[ligne + 3 * i + 1] = (byte)(255.0 * v * vert[i]);
                    octets[ligne + 3 * i + 2] = (byte)(255.0 * v * rouge[i]);
                }
            }
            Marshal.Copy(octets, 0, data.Scan0, octets.Length);
            nouveau.UnlockBits(data);

            if (bmp != null) bmp.Dispose();
            picture.Invalidate();
            return nouveau;
        }

        // Couleur (0 a 1) d'une longueur d'onde en angstroms
        void Couleur(double lambda, ref double r, ref double g, ref double b)
        {
            double l = lambda / 10.0;       // nm
            r = 0.0; g = 0.0; b = 0.0;
            if (l < 380.0) { r = 0.5; b = 0.5; }
            else if (l < 440.0) { r = (440.0 - l) / 60.0; b = 1.0; }
            else if (l < 490.0) { g = (l - 440.0) / 50.0; b = 1.0; }
            else if (l < 510.0) { g = 1.0; b = (510.0 - l) / 20.0; }
            else if (l < 580.0) { r = (l - 510.0) / 70.0; g = 1.0; }
            else if (l < 645.0) { r = 1.0; g = (645.0 - l) / 65.0; }
            else { r = 1.0; }
        }

        //------------------------------------------------------------------
        // Trace du profil (longueur d'onde, intensite) a partir du point x0,
        // avec l'echelle horizontale scale (pixels par point), dans path.
        // L'echelle verticale va de min (en bas) a max (en haut) sur height pixels
        //------------------------------------------------------------------
        public bool PlotProfil3(double[,] profil, int n, GraphicsPath path, int height, int x0, double scale, double min, double max)
        {
            try
            {
                if (n - x0 < 2 || max == min)
                    return false;

                PointF[] points = new PointF[n - x0];
                for (int i = x0; i < n; i++)
                {
                    points[i - x0].X = (float)((i - x0) * scale);
                    points[i - x0].Y = (float)((height - 1) * (1.0 - (profil[i, 1] - min) / (max - min)));
                }
                path.AddLines(points);
            }
            catch (Exception e)
            {
                MessageBox.Show("Erreur : " + e.Message);
                return false;
            }
            return true;
        }

        // Meme trace, min et max etant ceux du profil a partir de x0
        public bool PlotProfil2(double[,] profil, int n, GraphicsPath path, int height, int x0, double scale, ref double min, ref double max)
        {
            if (n - x0 < 2)
                return false;

            min = profil[x0, 1];
            max = profil[x0, 1];
            for (int i = x0; i < n; i++)
            {
                if (profil[i, 1] < min) min = profil[i, 1];
                if (profil[i, 1] > max) max = profil[i, 1];
            }
            return PlotProfil3(profil, n, path, height, x0, scale, min, max);
        }
    }
}
