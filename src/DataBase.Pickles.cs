using System;

namespace dalsavan
{
    partial class DataBase
    {
        // Catalogues d'etoiles de reference (remplis par init_pickles2, init_elodie, init_uves, init_noa)
        public string[] pickles2 = new string[99];
        public string[] elodie = new string[8], elodie_nom = new string[8], elodie_type = new string[8],
            elodie_magnitude = new string[8], elodie_ad = new string[8], elodie_dec = new string[8];
        public string[] uves = new string[8], uves_nom = new string[8], uves_type = new string[8],
            uves_magnitude = new string[8], uves_ad = new string[8], uves_dec = new string[8];
        /// <summary>
        /// Within each catalogue all arrays share one length (8 or 57), so a single index runs
        /// across them.
        /// </summary>
        public string[] noa = new string[57], noa_nom = new string[57], noa_type = new string[57],
            noa_magnitude = new string[57], noa_ad = new string[57], noa_dec = new string[57];

        // Spectres Pickles integres (base complete absente) : un par type de pickles_type, [longueur d'onde, intensite]
        public double[][,] pickles;
        // Types des spectres integres, dans l'ordre de la liste de SelectDataBase
        public string[] pickles_type = { "O5V", "O9V", "B0V", "B1V", "B3V", "B8V", "B9V", "A0V", "A2V", "A3V",
            "A5V", "A7V", "F0V", "F2V", "F5V", "F8V", "G0V", "G2V", "G5V", "G8V", "K0V" };

        // Forme la plus simple : corps noir a la temperature du type spectral, 1150-25000 A par pas de 5 A,
        // normalise a 1 a 5556 A
        public void init_pickles()
        {
            Eshel eshel = new Eshel();
            pickles = new double[pickles_type.Length][,];
            // 4771 points: (25000 - 1150) / 5 = 4770 steps, plus one so that the last sample falls
            // exactly on 25000 A.
            int n = (25000 - 1150) / 5 + 1;
            for (int k = 0; k < pickles_type.Length; k++)
            {
                double t = temperature(pickles_type[k]);
                // Dividing by the value at 5556 A makes every spectrum equal 1 there, whatever its
                // temperature.
                double norme = eshel.compute_black_body(5556.0, t);
                pickles[k] = new double[n, 2];
                for (int i = 0; i < n; i++)
                {
                    pickles[k][i, 0] = 1150.0 + 5.0 * i;
                    pickles[k][i, 1] = eshel.compute_black_body(pickles[k][i, 0], t) / norme;
                }
            }
        }

        // Temperature effective d'un type spectral (classe et sous-classe, ex. "G2V")
        private double temperature(string type)
        {
            string classes = "OBAFGKM";
            // There is one more temperature than there are classes, because the entry after a
            // class bounds its interpolation. M therefore runs toward 2400.
            double[] t = { 45000.0, 30000.0, 9800.0, 7300.0, 5950.0, 5250.0, 3850.0, 2400.0 };
            // A first letter outside OBAFGKM gives -1 and throws IndexOutOfRangeException.
            int c = classes.IndexOf(type[0]);
            // The subclass digit is taken in tenths, e.g. "G2V": 5950 + (5250 - 5950) * 0.2 = 5810
            // K. The second character must be a digit.
            double s = char.GetNumericValue(type[1]) / 10.0;
            return t[c] + (t[c + 1] - t[c]) * s;
        }
    }
}
