using System;
using System.Windows.Forms;

namespace dalsavan
{
    //------------------------------------------------------------------
    // Dates juliennes et correction heliocentrique / barycentrique
    // des vitesses radiales (formules de Meeus, Astronomical Algorithms)
    //------------------------------------------------------------------
    class Vhelio
    {
        const double DEG = Math.PI / 180.0;
        const double UA = 149597870.7;              // km
        const double TL_UA = 0.0057755183;          // temps de lumiere pour 1 UA (jours)

        // Jour julien d'une date (jour avec fraction, mois, annee)
        public double date2jd(double jour, int mois, int annee)
        {
            double y = annee;
            double m = mois;
            if (m <= 2)
            {
                y = y - 1;
                m = m + 12;
            }
            double b = 0.0;
            if (annee * 10000.0 + mois * 100.0 + jour >= 15821015.0)
            {
                double a = Math.Floor(y / 100.0);
                b = 2.0 - a + Math.Floor(a / 4.0);
            }
            return Math.Floor(365.25 * (y + 4716.0)) + Math.Floor(30.6001 * (m + 1.0)) + jour + b - 1524.5;
        }

        // Jour julien d'une date
        public double date2jd(DateTime date)
        {
            double jour = date.Day + (date.Hour + date.Minute / 60.0 + (date.Second + date.Millisecond / 1000.0) / 3600.0) / 24.0;
            return date2jd(jour, date.Month, date.Year);
        }

        // Date (jour avec fraction, mois, annee) d'un jour julien
        public void jd2date(double jd, ref double jour, ref int mois, ref int annee)
        {
            jd = jd + 0.5;
            double z = Math.Floor(jd);
            double f = jd - z;
            double a = z;
            if (z >= 2299161.0)
            {
                double alpha = Math.Floor((z - 1867216.25) / 36524.25);
                a = z + 1.0 + alpha - Math.Floor(alpha / 4.0);
            }
            double b = a + 1524.0;
            double c = Math.Floor((b - 122.1) / 365.25);
            double d = Math.Floor(365.25 * c);
            double e = Math.Floor((b - d) / 30.6001);
            jour = b - d - Math.Floor(30.6001 * e) + f;
            mois = (int)(e < 14.0 ? e - 1.0 : e - 13.0);
            annee = (int)(mois > 2 ? c - 4716.0 : c - 4715.0);
        }

        // Sexagesimal -> decimal (signe : +1 ou -1)
        public double dms2dd(double signe, double d, double m, double s)
        {
            return signe * (Math.Abs(d) + m / 60.0 + s / 3600.0);
        }

        //------------------------------------------------------------------
        // Precession J2000 -> date (IAU 1976, Meeus ch. 21)
        // t : siecles juliens depuis J2000, ra : heures decimales, dec : degres
        // Sorties : alpha, delta a l'equinoxe de la date (radians)
        //------------------------------------------------------------------
        public void precession(double t, double ra, double dec, ref double alpha, ref double delta)
        {
            double zeta = (2306.2181 * t + 0.30188 * t * t + 0.017998 * t * t * t) / 3600.0 * DEG;
            double z = (2306.2181 * t + 1.09468 * t * t + 0.018203 * t * t * t) / 3600.0 * DEG;
            double theta = (2004.3109 * t - 0.42665 * t * t - 0.041833 * t * t * t) / 3600.0 * DEG;
            double a0 = ra * 15.0 * DEG;
            double d0 = dec * DEG;
            double pa = Math.Cos(d0) * Math.Sin(a0 + zeta);
            double pb = Math.Cos(theta) * Math.Cos(d0) * Math.Cos(a0 + zeta) - Math.Sin(theta) * Math.Sin(d0);
            double pc = Math.Sin(theta) * Math.Cos(d0) * Math.Cos(a0 + zeta) + Math.Cos(theta) * Math.Sin(d0);
            alpha = Math.Atan2(pa, pb) + z;
            delta = Math.Asin(pc);
            alpha = alpha - 2.0 * Math.PI * Math.Floor(alpha / (2.0 * Math.PI));
        }

        //------------------------------------------------------------------
        // jour, mois, annee : date TU (jour avec fraction)
        // ra : ascension droite J2000 (heures decimales), dec : declinaison J2000 (degres)
        // longitude (degres, positive a l'est), latitude (degres), altitude (metres)
        // Sorties :
        //   rv        : correction heliocentrique de vitesse radiale (km/s, a ajouter a la vitesse mesuree)
        //   bjd       : jour julien barycentrique
        //   rjd       : jour julien reduit (JD - 2400000)
        //   hauteur   : hauteur de l'objet sur l'horizon (degres)
        //   masse_air : masse d'air
        //   vb        : correction barycentrique de vitesse radiale (km/s)
        //   hjd       : jour julien heliocentrique
        //   ra_date   : ascension droite a la date (heures decimales)
        //------------------------------------------------------------------
        public void compute_helio(double jour, int mois, int annee, double ra, double dec, double longitude, double latitude, double altitude,
            ref double rv, ref double bjd, ref double rjd, ref double hauteur, ref double masse_air, ref double vb, ref double hjd, ref double ra_date)
        {
            double jd = date2jd(jour, mois, annee);
            double t = (jd - 2451545.0) / 36525.0;

            // precession J2000 -> date
            double alpha = 0.0, delta = 0.0;
            precession(t, ra, dec, ref alpha, ref delta);

            // direction de l'objet (equatorial de la date)
            double sx = Math.Cos(delta) * Math.Cos(alpha);
            double sy = Math.Cos(delta) * Math.Sin(alpha);
            double sz = Math.Sin(delta);

            // Soleil : longitude vraie et distance (Meeus ch. 25)
            double l0 = 280.46646 + 36000.76983 * t + 0.0003032 * t * t;
            double m = (357.52911 + 35999.05029 * t - 0.0001537 * t * t) * DEG;
            double e = 0.016708634 - 0.000042037 * t - 0.0000001267 * t * t;
            double c = (1.914602 - 0.004817 * t - 0.000014 * t * t) * Math.Sin(m)
                + (0.019993 - 0.000101 * t) * Math.Sin(2.0 * m) + 0.000289 * Math.Sin(3.0 * m);
            double sol = (l0 + c) * DEG;
            double nu = m + c * DEG;
            double r = 1.000001018 * (1.0 - e * e) / (1.0 + e * Math.Cos(nu));
            double pi = (102.93735 + 1.71946 * t + 0.00046 * t * t) * DEG;   // perihelie de la Terre
            double eps = (23.4392911 - 0.0130042 * t) * DEG;

            // Terre heliocentrique : position (UA) et vitesse (km/s), ecliptique
            double xh = -r * Math.Cos(sol);
            double yh = -r * Math.Sin(sol);
            double k = 2.0 * Math.PI * UA / (365.259636 * 86400.0) / Math.Sqrt(1.0 - e * e);
            double vxh = k * (Math.Sin(sol) - e * Math.Sin(pi));
            double vyh = k * (-Math.Cos(sol) + e * Math.Cos(pi));

            // Terre autour du barycentre Terre-Lune
            double lune = (218.3164477 + 481267.88123421 * t) * DEG;
            double vlune = 2.0 * Math.PI * 384400.0 / (27.321661 * 86400.0) / 82.30;
            vxh = vxh + vlune * Math.Sin(lune);
            vyh = vyh - vlune * Math.Cos(lune);

            // Soleil autour du barycentre : Jupiter, Saturne, Uranus, Neptune (orbites circulaires)
            double[] lp0 = { 34.39644, 49.95424, 313.23810, 304.87997 };
            double[] dlp = { 3034.74612, 1222.49362, 428.48202, 218.45945 };
            double[] ap = { 5.20289, 9.53668, 19.18916, 30.06992 };
            double[] mp = { 1.0 / 1047.3486, 1.0 / 3497.898, 1.0 / 22902.98, 1.0 / 19412.24 };
            double xs = 0.0, ys = 0.0, vxs = 0.0, vys = 0.0;
            for (int i = 0; i < 4; i++)
            {
                double lp = (lp0[i] + dlp[i] * t) * DEG;
                double vp = dlp[i] * DEG / 36525.0 * ap[i] * UA / 86400.0;
                xs -= mp[i] * ap[i] * Math.Cos(lp);
                ys -= mp[i] * ap[i] * Math.Sin(lp);
                vxs += mp[i] * vp * Math.Sin(lp);
                vys -= mp[i] * vp * Math.Cos(lp);
            }

            // projections sur la direction de l'objet (ecliptique -> equatorial)
            double ce = Math.Cos(eps), se = Math.Sin(eps);
            double ph = xh * sx + yh * ce * sy + yh * se * sz;
            double pbar = (xh + xs) * sx + (yh + ys) * ce * sy + (yh + ys) * se * sz;
            double vh = vxh * sx + vyh * ce * sy + vyh * se * sz;
            double vbar = (vxh + vxs) * sx + (vyh + vys) * ce * sy + (vyh + vys) * se * sz;

            // rotation de la Terre : temps sideral local et angle horaire
            double tsl = 280.46061837 + 360.98564736629 * (jd - 2451545.0) + 0.000387933 * t * t - t * t * t / 38710000.0 + longitude;
            double h = tsl * DEG - alpha;
            double phi = latitude * DEG;
            double u = Math.Atan(0.99664719 * Math.Tan(phi));
            double rcos = Math.Cos(u) + altitude / 6378140.0 * Math.Cos(phi);
            double vrot = -0.46510 * rcos * Math.Cos(delta) * Math.Sin(h);

            rv = vh + vrot;
            vb = vbar + vrot;
            hjd = jd + TL_UA * ph;
            bjd = jd + TL_UA * pbar;
            rjd = jd - 2400000.0;
            ra_date = alpha / DEG / 15.0;

            // hauteur et masse d'air (Kasten & Young)
            hauteur = Math.Asin(Math.Sin(phi) * Math.Sin(delta) + Math.Cos(phi) * Math.Cos(delta) * Math.Cos(h)) / DEG;
            double zd = 90.0 - hauteur;
            masse_air = 1.0 / (Math.Cos(zd * DEG) + 0.50572 * Math.Pow(96.07995 - zd, -1.6364));
        }

        // Essai des calculs sur des cas connus
        public void test_compute_helio()
        {
            // Meeus, exemple 7.a : 1957 octobre 4.81 = JD 2436116.31
            double jd = date2jd(4.81, 10, 1957);
            double jour = 0.0;
            int mois = 0, annee = 0;
            jd2date(jd, ref jour, ref mois, ref annee);

            // Paris, 2020-03-15 22h TU, AD = 5h30m, DEC = +45
            double rv = 0, bjd = 0, rjd = 0, hauteur = 0, masse = 0, vb = 0, hjd = 0, ra_date = 0;
            double ra = dms2dd(1.0, 5, 30, 0.0);
            double dec = dms2dd(1.0, 45, 0, 0.0);
            compute_helio(15.0 + 22.0 / 24.0, 3, 2020, ra, dec, 2.33, 48.85, 100.0,
                ref rv, ref bjd, ref rjd, ref hauteur, ref masse, ref vb, ref hjd, ref ra_date);

            string s = "1957/10/4.81 : JD = " + jd.ToString("0.00") + " (2436116.31)\r\n"
                + "JD " + jd.ToString("0.00") + " -> " + annee.ToString() + "/" + mois.ToString() + "/" + jour.ToString("0.00") + "\r\n\r\n"
                + "2020/03/15 22:00 TU, 5h30m +45d, Paris :\r\n"
                + "V helio = " + rv.ToString("0.000") + " km/s (-28.01)\r\n"
                + "V bary = " + vb.ToString("0.000") + " km/s (-28.01)\r\n"
                + "HJD = " + hjd.ToString("0.00000") + " (2458924.41655)\r\n"
                + "BJD = " + bjd.ToString("0.00000") + " (2458924.41659)\r\n"
                + "Hauteur = " + hauteur.ToString("0.00") + " (47.79)\r\n"
                + "Masse d'air = " + masse.ToString("0.000") + " (1.350)";
            MessageBox.Show(s, Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
