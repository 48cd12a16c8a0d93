using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;


namespace dalsavan
{
  partial class Processing
  {

    /// <summary>
    /// Tracé du polynôme de dispersion pour l'EMBARQUE (Ritchey-Chretien)
    /// </summary>
    public void l_compute_polyArIr(double[] etoile, double pixel_size, double lambda_line_ref, double pos_line_ref,
      ref double a4, ref double a3, ref double a2, ref double a1, ref double a0,
      ref double rms, int ordre_final,
      string path, TextBox txtOut)
    {
      // line_pos returns two values in a and b, and b becomes the measured line position;
      // PtSpectrum receives the integer position found by line_pos_emission.
      double a = 0; double b = 0;
      int Start;
      int Stop;
      int PtSpectrum = 0;
      // Number of reference lines; it sizes l, x and anylinew and bounds every loop and fit below,
      // so the table and this count must change together.
      int nbPoints = 13;
      double[] l = new double[nbPoints];
      double[] x = new double[nbPoints];

      txtOut.Text = "";

      int input_fit_order = 2;

      double[] anylinew = new double[nbPoints];

      double[] input_coeff = new double[5];

      MathLib maLib = new MathLib();

      // Tabulated positions are given for a pixel size of 5.4, and fact rescales them to the
      // actual pixel size, e.g. pixel_size 10.8 gives fact 0.5 and turns 1724 into 862.
      double fact = 5.4 / pixel_size;

      // Each entry pairs a wavelength in l with a nominal position in x and a fit weight of 1; the
      // table is not sorted by wavelength (entries 9 and 10 lie below entry 0), which matters for
      // the sampling range at the end.
      l[0] = 6965.431; x[0] = 1724.0 * fact; anylinew[0] = 1.0d;              //ArI
      l[1] = 7067.218; x[1] = 1772.0 * fact; anylinew[1] = 1.0d;              //ArI
      l[2] = 7383.980; x[2] = 1918.0 * fact; anylinew[2] = 1.0d;              //ArI
      l[3] = 7635.106; x[3] = 2036.0 * fact; anylinew[3] = 1.0d;              //ArI
      l[4] = 7724.207; x[4] = 2076.0 * fact; anylinew[4] = 1.0d;              //ArI
      l[5] = 7948.176; x[5] = 2178.0 * fact; anylinew[5] = 1.0d;              //ArI
      l[6] = 8264.522; x[6] = 2326.0 * fact; anylinew[6] = 1.0d;              //ArI
      l[7] = 8521.442; x[7] = 2444.0 * fact; anylinew[7] = 1.0d;              //ArI
      l[8] = 9122.967; x[8] = 2722.0 * fact; anylinew[8] = 1.0d;              //ArI
      l[9] = 6752.834; x[9] = 1624.0 * fact; anylinew[9] = 1.0d;              //ArI
      l[10] = 6871.289; x[10] = 1680.0 * fact; anylinew[10] = 1.0d;              //ArI
      l[11] = 9224.499; x[11] = 2768.0 * fact; anylinew[11] = 1.0d;              //ArI
      l[12] = 9657.786; x[12] = 2968.0 * fact; anylinew[12] = 1.0d;              //ArI

      // The evaluations below always use all five coefficients, so any coefficient above the fit
      // order must be zero; the array is cleared before every fit for that reason.
      input_coeff[4] = input_coeff[3] = input_coeff[2] = input_coeff[1] = input_coeff[0] = 0.0;

      // First fit goes from wavelength to nominal position (l as abscissa, x as ordinate) and
      // gives a quadratic that predicts where each line should fall; the rms it writes is replaced
      // by the later fits.
      maLib.fitPoly(nbPoints, input_fit_order, l, x, anylinew, input_coeff, ref rms);

      // The prediction is shifted so that the first table line lands at pos_line_ref + 1: the fit
      // gives about x[0] for l[0], so pos1 for i = 0 is close to o + 1, and every other line keeps
      // its predicted distance from it.
      double o = pos_line_ref;
      double apos = x[0];

      for (int i = 0; i < nbPoints; i++)
      {
        double pos1 = input_coeff[4] * l[i] * l[i] * l[i] * l[i] + input_coeff[3] * l[i] * l[i] * l[i]
          + input_coeff[2] * l[i] * l[i]
            + input_coeff[1] * l[i] + input_coeff[0] + o - apos + 1;
        // Search half-widths are 10 pixels for the coarse search and 6 for the refinement, halved
        // to 5 and 3 when pixel_size exceeds 8.
        double shift = 2.0;
        if (pixel_size > 8) shift = 1.0;
        Start = (int)(pos1 - shift * 5.0);
        Stop = (int)(pos1 + shift * 5.0);
        // Coarse step over a window cast to int, e.g. pos1 = 862.7 with shift 2 gives Start 852
        // and Stop 872; the PtSpectrum it returns centres the second, narrower window.
        line_pos_emission(etoile, Start, Stop, ref PtSpectrum);

        Start = (int)(PtSpectrum - shift * 3.0);
        Stop = (int)(PtSpectrum + shift * 3.0);
        // The b result replaces the nominal table position, so from here on x holds measured
        // positions in the pixel coordinates of etoile.
        line_pos(etoile, Start, Stop, ref a, ref b);
        x[i] = b;
        anylinew[i] = 1.0d;
      }

      // Second fit reverses the axes (position to wavelength) at first order; its coefficients are
      // kept in c0..c4 as a linear reference for the residual curve saved at the end.
      input_fit_order = 1;

      input_coeff[4] = input_coeff[3] = input_coeff[2] = input_coeff[1] = input_coeff[0] = 0.0;

      maLib.fitPoly(nbPoints, input_fit_order, x, l, anylinew, input_coeff,
                    ref rms);

      double c4 = input_coeff[4];
      double c3 = input_coeff[3];
      double c2 = input_coeff[2];
      double c1 = input_coeff[1];
      double c0 = input_coeff[0];

      // Final fit at the caller's order gives the returned inverse dispersion law a0..a4 and the
      // rms that is printed and returned; with five coefficients the evaluations cover degrees up
      // to 4.
      input_fit_order = ordre_final;

      input_coeff[4] = input_coeff[3] = input_coeff[2] = input_coeff[1] = input_coeff[0] = 0.0;

      maLib.fitPoly(nbPoints, input_fit_order, x, l, anylinew,
                    input_coeff, ref rms);

      a4 = input_coeff[4];
      a3 = input_coeff[3];
      a2 = input_coeff[2];
      a1 = input_coeff[1];
      a0 = input_coeff[0];


      txtOut.Text = (txtOut.Text) + "--------------------------------------------------------------------------\r\n";
      txtOut.Text = (txtOut.Text) + "Loi de dispersion inverse  \r\n";
      txtOut.Text = (txtOut.Text) + "Coefficient a4 : " + (a4).ToString("0.000000E00") + "\r\n";
      txtOut.Text = (txtOut.Text) + "Coefficient a3 : " + (a3).ToString("0.000000E00") + "\r\n";
      txtOut.Text = (txtOut.Text) + "Coefficient a2 : " + (a2).ToString("0.000000E00") + "\r\n";
      txtOut.Text = (txtOut.Text) + "Coefficient a1 : " + (a1).ToString("0.00000") + "\r\n";
      txtOut.Text = (txtOut.Text) + "Coefficient a0 : " + (a0).ToString("0.000") + "\r\n";
      txtOut.Text = (txtOut.Text) + "--------------------------------------------------------------------------\r\n";
      if (Global.LANGUE == "FR")
      {
        txtOut.Text = (txtOut.Text) + "RMS : " + (rms).ToString("0.000000") + " (en angstroms)\r\n";
      }
      else
      {
        txtOut.Text = (txtOut.Text) + "RMS : " + (rms).ToString("0.000000") + " (in angstroms)\r\n";
      }
      txtOut.Text = (txtOut.Text) + "--------------------------------------------------------------------------\r\n";
      txtOut.Text = (txtOut.Text) + "Ecart d'ajustement en longueur d'onde\r\n";

      // Residual table: each measured position is put through the final polynomial and compared
      // with the known wavelength, dlambda = l[i] - lambdafit.
      for (int i = 0; i < nbPoints; i++)
      {
        double lambdafit = input_coeff[4] * x[i] * x[i] * x[i] * x[i] + input_coeff[3] * x[i] * x[i] * x[i]
          + input_coeff[2] * x[i] * x[i] + input_coeff[1] * x[i] + input_coeff[0];
        int nu = i + 1;
        double ecart1 = l[i] - lambdafit;
        // The printed x is one less than the stored position; the fits themselves use the stored
        // value.
        double xx = x[i] - 1.0;
        txtOut.Text = (txtOut.Text) + "point #" + (nu).ToString() + "  x = " + (xx).ToString("0.000") + "  lambda = " + (lambdafit).ToString("0.000")
          + "  dlambda = " + (ecart1).ToString("0.000") + "\r\n";
      }

      txtOut.Text = (txtOut.Text) + "--------------------------------------------------------------------------\r\n";

      // Moves the caret to the end and scrolls so the latest text is visible, then lets the UI
      // repaint before the file is written.
      txtOut.SelectionStart = txtOut.TextLength;
      txtOut.ScrollToCaret();
      Application.DoEvents();

      FileIO fileIO = new FileIO();
      // Both calibration routines write to this same name under path.
      string spectre = path + "@dispersion.dat";
      int ll = 0;
      // First pass only counts the one-pixel steps from x[0] up to, but not including, the last
      // entry's position so the array can be sized; if the last line was measured at or before the
      // first, ll stays 0 and an empty array is saved.
      for (double i = x[0]; i < (x[nbPoints - 1]); i += 1.0)
        ll++;

      double[,] spec = new double[2, ll];
      ll = 0;
      // Second pass must use the same start, bound and increment as the counting loop, or ll would
      // run past the array.
      for (double i = x[0]; i < (x[nbPoints - 1]); i += 1.0)
      {
        double lambdafit = input_coeff[4] * i * i * i * i + input_coeff[3] * i * i * i
            + input_coeff[2] * i * i + input_coeff[1] * i + input_coeff[0];
        double diffp = c4 * i * i * i * i + c3 * i * i * i
        + c2 * i * i + c1 * i + c0;

        spec[0, ll] = lambdafit;
        // Row 0 holds the final-law wavelength at each pixel and row 1 its departure from the
        // linear law, so row 1 shows what the higher-order terms add.
        spec[1, ll] = (lambdafit - diffp);
        ll++;
      }
      fileIO.SauveSpectre(spectre, spec);
    }

    /// <summary>
    /// Tracé du polynôme de dispersion pour la maquette de Nançay
    /// </summary>
    public void l_compute_polyNeonIr(double[] etoile, double pixel_size, double lambda_line_ref, double pos_line_ref,
      ref double a4, ref double a3, ref double a2, ref double a1, ref double a0,
      ref double rms, int ordre_final,
      string path, TextBox txtOut)
    {
      double a = 0; double b = 0;
      int Start;
      int Stop;
      int PtSpectrum = 0;
      // Same procedure as l_compute_polyArIr with a nine-line table sorted by increasing
      // wavelength, so here x[0] and x[8] bound every line in the saved curve.
      int nbPoints = 9;
      double[] l = new double[nbPoints];
      double[] x = new double[nbPoints];

      txtOut.Text = "";

      int input_fit_order = 2;

      double[] anylinew = new double[nbPoints];

      double[] input_coeff = new double[5];

      MathLib maLib = new MathLib();

      double fact = 5.4 / pixel_size;

      l[0] = 6598.9529; x[0] = 1533.0 * fact; anylinew[0] = 1.0d;            //NeI
      l[1] = 6929.4673; x[1] = 1686.0 * fact; anylinew[1] = 1.0d;          //NeI
      l[2] = 7032.4131; x[2] = 1734.0 * fact; anylinew[2] = 1.0d;          //NeI
      l[3] = 7245.1666; x[3] = 1833.0 * fact; anylinew[3] = 1.0d;         //NeI
      l[4] = 7635.106; x[4] = 2014.0 * fact; anylinew[4] = 1.0d;          //ArI
      l[5] = 8377.6065; x[5] = 2357.0 * fact; anylinew[5] = 1.0d;          //NeI
      l[6] = 8495.3598; x[6] = 2412.0 * fact; anylinew[6] = 1.0d;          //NeI
      l[7] = 8783.75; x[7] = 2544.0 * fact; anylinew[7] = 1.0d;          //ArI
      l[8] = 9122.967; x[8] = 2700.0 * fact; anylinew[8] = 1.0d;          //ArI

      input_coeff[4] = input_coeff[3] = input_coeff[2] = input_coeff[1] = input_coeff[0] = 0.0;

      maLib.fitPoly(nbPoints, input_fit_order, l, x, anylinew, input_coeff, ref rms);

      double o = pos_line_ref;
      // Anchor is entry 3 (7245.1666), so that line's predicted position falls at pos_line_ref + 1
      // instead of the first line's.
      double apos = x[3];

      for (int i = 0; i < nbPoints; i++)
      {
        double pos1 = input_coeff[4] * l[i] * l[i] * l[i] * l[i] + input_coeff[3] * l[i] * l[i] * l[i]
          + input_coeff[2] * l[i] * l[i]
            + input_coeff[1] * l[i] + input_coeff[0] + o - apos + 1;
        double shift = 2.0;
        if (pixel_size > 8) shift = 1.0;
        Start = (int)(pos1 - shift * 5.0);
        Stop = (int)(pos1 + shift * 5.0);
        line_pos_emission(etoile, Start, Stop, ref PtSpectrum);

        Start = (int)(PtSpectrum - shift * 3.0);
        Stop = (int)(PtSpectrum + shift * 3.0);
        line_pos(etoile, Start, Stop, ref a, ref b);
        x[i] = b;
        anylinew[i] = 1.0d;
      }

      input_fit_order = 1;

      input_coeff[4] = input_coeff[3] = input_coeff[2] = input_coeff[1] = input_coeff[0] = 0.0;

      maLib.fitPoly(nbPoints, input_fit_order, x, l, anylinew, input_coeff,
                    ref rms);

      double c4 = input_coeff[4];
      double c3 = input_coeff[3];
      double c2 = input_coeff[2];
      double c1 = input_coeff[1];
      double c0 = input_coeff[0];

      input_fit_order = ordre_final;

      input_coeff[4] = input_coeff[3] = input_coeff[2] = input_coeff[1] = input_coeff[0] = 0.0;

      maLib.fitPoly(nbPoints, input_fit_order, x, l, anylinew,
                    input_coeff, ref rms);

      a4 = input_coeff[4];
      a3 = input_coeff[3];
      a2 = input_coeff[2];
      a1 = input_coeff[1];
      a0 = input_coeff[0];


      txtOut.Text = (txtOut.Text) + "--------------------------------------------------------------------------\r\n";
      txtOut.Text = (txtOut.Text) + "Loi de dispersion inverse  \r\n";
      txtOut.Text = (txtOut.Text) + "Coefficient a4 : " + (a4).ToString("0.000000E00") + "\r\n";
      txtOut.Text = (txtOut.Text) + "Coefficient a3 : " + (a3).ToString("0.000000E00") + "\r\n";
      txtOut.Text = (txtOut.Text) + "Coefficient a2 : " + (a2).ToString("0.000000E00") + "\r\n";
      txtOut.Text = (txtOut.Text) + "Coefficient a1 : " + (a1).ToString("0.00000") + "\r\n";
      txtOut.Text = (txtOut.Text) + "Coefficient a0 : " + (a0).ToString("0.000") + "\r\n";
      txtOut.Text = (txtOut.Text) + "--------------------------------------------------------------------------\r\n";
      if (Global.LANGUE == "FR")
      {
        txtOut.Text = (txtOut.Text) + "RMS : " + (rms).ToString("0.000000") + " (en angstroms)\r\n";
      }
      else
      {
        txtOut.Text = (txtOut.Text) + "RMS : " + (rms).ToString("0.000000") + " (in angstroms)\r\n";
      }
      txtOut.Text = (txtOut.Text) + "--------------------------------------------------------------------------\r\n";
      txtOut.Text = (txtOut.Text) + "Ecart d'ajustement en longueur d'onde\r\n";

      for (int i = 0; i < nbPoints; i++)
      {
        double lambdafit = input_coeff[4] * x[i] * x[i] * x[i] * x[i] + input_coeff[3] * x[i] * x[i] * x[i]
          + input_coeff[2] * x[i] * x[i] + input_coeff[1] * x[i] + input_coeff[0];
        int nu = i + 1;
        double ecart1 = l[i] - lambdafit;
        double xx = x[i] - 1.0;
        txtOut.Text = (txtOut.Text) + "point #" + (nu).ToString() + "  x = " + (xx).ToString("0.000") + "  lambda = " + (lambdafit).ToString("0.000")
          + "  dlambda = " + (ecart1).ToString("0.000") + "\r\n";
      }

      txtOut.Text = (txtOut.Text) + "--------------------------------------------------------------------------\r\n";

      txtOut.SelectionStart = txtOut.TextLength;
      txtOut.ScrollToCaret();
      Application.DoEvents();

      FileIO fileIO = new FileIO();
      string spectre = path + "@dispersion.dat";
      int ll = 0;
      for (double i = x[0]; i < (x[nbPoints - 1]); i += 1.0)
        ll++;

      double[,] spec = new double[2, ll];
      ll = 0;
      for (double i = x[0]; i < (x[nbPoints - 1]); i += 1.0)
      {
        double lambdafit = input_coeff[4] * i * i * i * i + input_coeff[3] * i * i * i
            + input_coeff[2] * i * i + input_coeff[1] * i + input_coeff[0];
        double diffp = c4 * i * i * i * i + c3 * i * i * i
        + c2 * i * i + c1 * i + c0;

        spec[0, ll] = lambdafit;
        spec[1, ll] = (lambdafit - diffp);
        ll++;
      }
      fileIO.SauveSpectre(spectre, spec);
    }

    /// <summary>
    /// Réduction ou agrandissement d'une image
    /// </summary>
    public bool scale2D(string path, string entree, string sortie, 
      int methode, double scale_x, double scale_y, int flag_s,
      ref int i_out, ref int j_out, ref FITS_2D header, TextBox txtOut)
    {
      // Largest accepted output width or height in pixels, applied to both explicit and computed
      // sizes.
      const int liMAX = 24576;
      int im = 0;
      int jm = 0;

      // Zero or negative factors are rejected before any file is read, which also keeps the
      // divisions by scale_x and scale_y in the resampling helpers away from zero.
      if ((scale_x <= 0) || (scale_y <= 0))
      {
        if (Global.LANGUE == "FR")
        {
          txtOut.Text = (txtOut.Text) + "Facteur d'échelle invalide.\r\n";
        }
        else
        {
          txtOut.Text = (txtOut.Text) + "Unvalid scale factor.\r\n";
        }
        txtOut.SelectionStart = txtOut.TextLength;
        txtOut.ScrollToCaret();
        Application.DoEvents();
        return false;
      }

      if (Global.LANGUE == "FR")
      {
        txtOut.Text = (txtOut.Text) + "Mise à l'échelle...\r\n";
      }
      else
      {
        txtOut.Text = (txtOut.Text) + "Scaling...\r\n";
      }
      txtOut.SelectionStart = txtOut.TextLength;
      txtOut.ScrollToCaret();
      Application.DoEvents();

      FileIO fileIO = new FileIO();

      string spectre = path + entree + Global.FITS;

      IMAGE p = new IMAGE();

      p.jd = 0;
      p.exposure = 0;

      const int linelgth = 4096;

      // p.sh is preset to 4095 and p.sb to 0 before LoadImage fills the rest of p.
      p.sh = linelgth - 1;
      p.sb = 0;

      // LoadImage fills p and header; a load failure returns false with no message from this
      // method.
      if (!fileIO.LoadImage(spectre, ref p, ref header))
      {
        return false;
      }

      int imax = p.imax;
      int jmax = p.jmax;
 
      double x_max = 0;
      double y_max = 0;

      //modification des paramètres
      if (flag_s == 0)
      {
        // With flag_s == 0 the caller supplies the output size in i_out and j_out and it is only
        // checked here; the scale factors still decide which branch below runs.
        if ((i_out > liMAX) || (j_out > liMAX))
        {
          if (Global.LANGUE == "FR")
          {
            txtOut.Text = (txtOut.Text) + "Imgage trop grande.\r\n";
          }
          else
          {
            txtOut.Text = (txtOut.Text) + "Too large image.\r\n";
          }
          txtOut.SelectionStart = txtOut.TextLength;
          txtOut.ScrollToCaret();
          Application.DoEvents();
          return false;
        }
        if ((i_out == 0) || (j_out == 0))
        {
          if (Global.LANGUE == "FR")
          {
            txtOut.Text = (txtOut.Text) + "L'une des dimensions de l'image est égale à zéro.\r\n";
          }
          else
          {
            txtOut.Text = (txtOut.Text) + "The image has zero dimension.\r\n";
          }
          txtOut.SelectionStart = txtOut.TextLength;
          txtOut.ScrollToCaret();
          Application.DoEvents();
          return false;
        }

      }
      else
      {
        // Otherwise the size comes from the factors, rounded down, e.g. scale 1.5 on a 1000 x 800
        // image gives 1500 x 1200, and it is passed back through i_out and j_out.
        x_max = Math.Floor(scale_x * imax);
        y_max = Math.Floor(scale_y * jmax);
        if ((x_max > liMAX) || (y_max > liMAX))
        {
          if (Global.LANGUE == "FR")
          {
            txtOut.Text = (txtOut.Text) + "L'image est trop grande.\r\n";
          }
          else
          {
            txtOut.Text = (txtOut.Text) + "Image too large.\r\n";
          }
          txtOut.SelectionStart = txtOut.TextLength;
          txtOut.ScrollToCaret();
          Application.DoEvents();
          return false;
        }
        i_out = (int)x_max;
        j_out = (int)y_max;
      }

      //réduction
      if ((scale_x <= 1) && (scale_y <= 1))
      {
        // Reached when neither factor exceeds 1, including 1 x 1; the helpers update p.imax and
        // p.jmax themselves, and method 3 is not offered for reduction, so it falls to the error
        // case.
        switch (methode)
        {
          case 1:
            if (!reduc1(ref p, scale_x, scale_y, imax, jmax, i_out, j_out, ref im, ref jm))
            {
              return false;
            }
            break;

          case 2:
            if (!reduc2(ref p, scale_x, scale_y, imax, jmax, i_out, j_out, ref im, ref jm))
            {
              return false;
            }
            break;


          default:
            if (Global.LANGUE == "FR")
            {
              txtOut.Text = (txtOut.Text) + "Option d'échantillonnage invalide.\r\n";
            }
            else
            {
              txtOut.Text = (txtOut.Text) + "Invalid scaling option.\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            System.Windows.Forms.Application.DoEvents();
            return false;
        }
      }

      //agrandissement
      if (((scale_x >= 1) && (scale_y > 1)) ||
        ((scale_x > 1) && (scale_y >= 1)))
      {
        // Enlargement branch: both factors are at least 1 and at least one is above 1.
        switch (methode)
        {
          case 1:
            if (!agran1(ref p, scale_x, scale_y, imax, jmax, i_out, j_out, ref im, ref jm))
            {
              return false;
            }
            break;

          case 2:
            if (!agran2(ref p, scale_x, scale_y, imax, jmax, i_out, j_out, ref im, ref jm))
            {
              return false;
            }
            break;

          case 3:
            // Method 3 splits the enlargement into an integer part handled by agran3 and a
            // residual handled by linear interpolation; scale is the smaller of the two integer
            // parts.
            int scale = Math.Min((int)(scale_x), (int)(scale_y));
            // Pure integer case with equal factors, e.g. 3 x 3, where agran3 alone does the work.
            if ((scale_x == scale) && (scale_y == scale_x))
            {
              if (!agran3(ref p, scale, imax, jmax, i_out, j_out, ref im, ref jm))
              {
                return false;
              }
              p.imax = im;
              p.jmax = jm;
            }
            else
            {
              // Residual factors stay at 1 or above because scale never exceeds either factor, so
              // the mixed branches below, which test these modified values, are not entered
              // afterwards.
              scale_x = scale_x / scale;
              scale_y = scale_y / scale;
              // If an integer part is 1, e.g. 1.5 x 2.5, linear interpolation handles the whole
              // factor.
              if (scale == 1)
              {

                if (!agran2(ref p, scale_x, scale_y, imax, jmax, i_out, j_out, ref im, ref jm))
                {
                  return false;
                }
                p.imax = im;
                p.jmax = jm;
              }
              else
              {
                // Otherwise interpolate by the residual first, then enlarge by the integer; e.g.
                // 2.5 x 2.5 on 1000 x 800 gives scale 2, residual 1.25, an intermediate 1250 x
                // 1000, then agran3 by 2 toward i_out x j_out, 2500 x 2000 here.
                int im1 = (int)(Math.Floor(scale_x * imax));
                int jm1 = (int)(Math.Floor(scale_y * jmax));
                if (!agran2(ref p, scale_x, scale_y, imax, jmax, im1, jm1, ref im, ref jm))
                {
                  return false;
                }
                p.imax = im;
                p.jmax = jm;
                // agran3 receives the intermediate size im, jm as input and overwrites im, jm with
                // its own result.
                if (!agran3(ref p, scale, im, jm, i_out, j_out, ref im, ref jm))
                {
                  return false;
                }
                p.imax = im;
                p.jmax = jm;
              }
            }
            break;

          default:
            if (Global.LANGUE == "FR")
            {
              txtOut.Text = (txtOut.Text) + "Option d'échantillonnage invalide.\r\n";
            }
            else
            {
              txtOut.Text = (txtOut.Text) + "Invalid scaling option.\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            return false;
        }
      }

      // reduction en x et agrandissement en y
      if ((scale_x < 1) && (scale_y > 1))
      {
        // Width is reduced first with the height kept at jmax, then the height is enlarged from
        // jmax to j_out with the width fixed at i_out; each stage's size is copied into p before
        // the next.
        switch (methode)
        {
          case 1:
            if (!reduc1(ref p, scale_x, 1, imax, jmax, i_out, jmax, ref im, ref jm))
            {
              return false;
            }
            p.imax = im;
            p.jmax = jm;
            if (!agran1(ref p, 1, scale_y, i_out, jmax, i_out, j_out, ref im, ref jm))
            {
              return false;
            }
            p.imax = im;
            p.jmax = jm;
            break;

          case 2:
            if (!reduc2(ref p, scale_x, 1, imax, jmax, i_out, jmax, ref im, ref jm))
            {
              return false;
            }
            p.imax = im;
            p.jmax = jm;
            if (!agran2(ref p, 1, scale_y, i_out, jmax, i_out, j_out, ref im, ref jm))
            {
              return false;
            }
            p.imax = im;
            p.jmax = jm;
            break;

          default:
            if (Global.LANGUE == "FR")
            {
              txtOut.Text = (txtOut.Text) + "Option d'échantillonnage invalide.\r\n";
            }
            else
            {
              txtOut.Text = (txtOut.Text) + "Invalid scaling option.\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            return false;
        }
      }

      // reduction en y et agrandissement en x
      if ((scale_x > 1) && (scale_y < 1))
      {
        // Mirror case: the height is reduced to j_out with the width unchanged, then the width is
        // enlarged from imax to i_out.
        switch (methode)
        {
          case 1:
            if (!reduc1(ref p, 1, scale_y, imax, jmax, imax, j_out, ref im, ref jm))
            {
              return false;
            }
            p.imax = im;
            p.jmax = jm;
            if (!agran1(ref p, scale_x, 1, imax, j_out, i_out, j_out, ref im, ref jm))
            {
              return false;
            }
            p.imax = im;
            p.jmax = jm;
            break;

          case 2:
            if (!reduc2(ref p, 1, scale_y, imax, jmax, imax, j_out, ref im, ref jm))
            {
              return false;
            }
            p.imax = im;
            p.jmax = jm;
            if (!agran2(ref p, scale_x, 1, imax, j_out, i_out, j_out, ref im, ref jm))
            {
              return false;
            }
            p.imax = im;
            p.jmax = jm;
            break;

          default:
            if (Global.LANGUE == "FR")
            {
              txtOut.Text = (txtOut.Text) + "Option d'échantillonnage invalide.\r\n";
            }
            else
            {
              txtOut.Text = (txtOut.Text) + "Invalid scaling option.\r\n";
            }
            txtOut.SelectionStart = txtOut.TextLength;
            txtOut.ScrollToCaret();
            Application.DoEvents();
            return false;
        }
      }

      // ecriture du fichier (resultat)
      spectre = path + sortie + Global.FITS;

      // The header obtained from LoadImage is reused for the output; a write failure returns false
      // without a message.
      if (!fileIO.writeFits32(spectre, p, header))
      {
        return false;
      }

      if (Global.LANGUE == "FR")
      {
        txtOut.Text = (txtOut.Text) + "Ecriture du fichier image : " + spectre + "\r\n";
      }
      else
      {
        txtOut.Text = (txtOut.Text) + "Write image file : " + spectre + "\r\n";
      }
      txtOut.SelectionStart = txtOut.TextLength;
      txtOut.ScrollToCaret();
      Application.DoEvents();

      return true;
    }

    /// <summary>
    /// Binning d'une image
    /// </summary>
    public bool binning_image(string path, string entree, string sortie,
  int bin_factor, ref FITS_2D header, TextBox txtOut)
    {

      // A factor of 1 or less is refused, so the output is always strictly smaller than the input.
      if (bin_factor <= 1)
      {
        if (Global.LANGUE == "FR")
        {
          txtOut.Text = (txtOut.Text) + "Facteur de binning incorrect.\r\n";
        }
        else
        {
          txtOut.Text = (txtOut.Text) + "Unvalid binning factor.\r\n";
        }
        txtOut.SelectionStart = txtOut.TextLength;
        txtOut.ScrollToCaret();
        Application.DoEvents();
        return false;
      }

      if (Global.LANGUE == "FR")
      {
        txtOut.Text = (txtOut.Text) + "Binning...\r\n";
      }
      else
      {
        txtOut.Text = (txtOut.Text) + "Binning...\r\n";
      }
      txtOut.SelectionStart = txtOut.TextLength;
      txtOut.ScrollToCaret();
      Application.DoEvents();

      FileIO fileIO = new FileIO();

      string spectre = path + entree + Global.FITS;

      IMAGE p = new IMAGE();

      p.jd = 0;
      p.exposure = 0;

      const int linelgth = 4096;

      p.sh = linelgth - 1;
      p.sb = 0;

      if (!fileIO.LoadImage(spectre, ref p, ref header))
      {
        return false;
      }

      int imax = p.imax;
      int jmax = p.jmax;

      // Integer division drops leftover columns and rows, e.g. a 1001 x 800 image with factor 3
      // gives 333 x 266 and ignores the last 2 columns and 2 rows.
      int i_out = imax / bin_factor;
      int j_out = jmax / bin_factor;

      int  v_out = i_out * j_out;
      int[] tab = new int[v_out];

      for (int j = 0; j < j_out; j++)
      {
        for (int i = 0; i < i_out; i++)
        {
          int iin = i * bin_factor;
          int jin = j * bin_factor;

          // Each output pixel is the sum, not the mean, of the bin_factor x bin_factor block
          // starting at (i * bin_factor, j * bin_factor); pixels are stored row by row with index
          // i + j * width.
          int val = 0;
          for (int jj = 0; jj < bin_factor; jj++)
          {
            int jin1 = jin + jj;
            if (jin1 > (jmax - 1))break;
            for (int ii = 0; ii < bin_factor; ii++)
            {
              int iin1 = iin + ii;
              if (iin1 > (imax - 1)) break;
              int nbu = iin1 + jin1 * imax;
              val += p.pic[nbu];
            }
          }

          int nbu1 = i + j * i_out;
          tab[nbu1] = val;
        }
      }

      // The summed pixels replace the loaded array and size before writing, and the header is
      // reused as loaded.
      p.pic = new int[v_out];
      p.imax = i_out;
      p.jmax = j_out;
      tab.CopyTo(p.pic, 0);

      // ecriture du fichier (resultat)
      spectre = path + sortie + Global.FITS;

      if (!fileIO.writeFits32(spectre, p, header))
      {
        return false;
      }

      if (Global.LANGUE == "FR")
      {
        txtOut.Text = (txtOut.Text) + "Ecriture du fichier image : " + spectre + "\r\n";
      }
      else
      {
        txtOut.Text = (txtOut.Text) + "Write image file : " + spectre + "\r\n";
      }
      txtOut.SelectionStart = txtOut.TextLength;
      txtOut.ScrollToCaret();
      Application.DoEvents();


      return true;
    }

    /// <summary>
    /// Réduction de l'image par échantillonnage du pixel original le plus proche
    /// Réduction de taille
    /// </summary>
    private bool reduc1(ref IMAGE p, 
      double scale_x, double scale_y, int imax, int jmax, int i_out, int j_out,
      ref int im, ref int jm)
    {
      // Column lookup table with one source column per output column; it is sized from i_out,
      // which is at least i_min.
      int v_out = i_out + 2;
      int[] iin = new int[v_out];

      // Output size is the requested size clipped to the scaled input size, so a caller never gets
      // more pixels than the factor yields.
      int i_min = Math.Min(i_out, (int)(imax * scale_x));
      int j_min = Math.Min(j_out, (int)(jmax * scale_y));

      v_out = i_min * j_min;
      int[] tab = new int[v_out];

      for (int i = 0; i < i_min; i++)
      {
        // Nearest source column by rounding: scale 0.5 maps output column 3 to 3 / 0.5 + 0.5 =
        // 6.5, truncated to 6.
        iin[i] = (int)((double)(i) / scale_x + .5);
      }

      for (int j = 0; j < j_min; j++)
      {
        // Source row chosen by the same rounding, multiplied by imax to give the start of that row
        // in the flat array.
        int jin0 = (int)((double)(j) / scale_y + .5) * imax;
        int jin = j * i_min;

        int i = 0;
        while (i < i_min)
        {
          tab[jin] = p.pic[jin0 + iin[i]];
          i++;
          jin++;
        }
      }

      // The result replaces the pixels and size of p, im and jm return the same size, and the
      // method always returns true.
      v_out = i_min * j_min;
      p.pic = new int[v_out];
      p.imax = i_min;
      p.jmax = j_min;
      tab.CopyTo(p.pic, 0);
      im = i_min;
      jm = j_min;
      return true;
    }

    /// <summary>
    /// Réduction de l'image par moyennage des pixels originaux proches
    /// Réduction de taille
    /// </summary>
    private bool reduc2(ref IMAGE p,
      double scale_x, double scale_y, int imax, int jmax, int i_out, int j_out,
      ref int im, ref int jm)
    {
      // Per source column: the output column it falls in (iin), its weight toward that column (a0)
      // and its weight toward the next one (a1).
      int v_in = imax + 2;
      int[] iin = new int[v_in];
      double[] a0 = new double[v_in];
      double[] a1 = new double[v_in];

      int i_min = Math.Min(i_out, (int)(imax * scale_x));
      int j_min = Math.Min(j_out, (int)(jmax * scale_y));

      // Source column i maps to output coordinate i * scale_x and is split between its floor and
      // the next column by the fractional part; e.g. with scale 0.5, column 3 gives 1.5 and output
      // columns 1 and 2 get 0.25 each, while column 2 gives 1.0 and all 0.5 goes to column 1.
      for (int i = 0; i < imax; i++)
      {
        double xx = i * scale_x;
        iin[i] = (int)xx;
        xx = (1 - (xx - iin[i]));
        a0[i] = xx * scale_x;
        a1[i] = (1 - xx) * scale_x;
      }

      int v_out = i_min * j_min;
      double[] tab = new double[v_out];
      double[] poids = new double[v_out];

      // Each source row is split the same way between output rows jL and jL + 1, with b1 for jL
      // and b0 for jL + 1, so every accepted source pixel spreads over four output pixels.
      for (int j = 0; j < jmax; j++)
      {
        double yy = j * scale_y;
        int jL = (int)(yy);
        // Only rows and columns that still have a next neighbour inside the output are
        // accumulated, so jL + 1 and ii + 1 stay inside the arrays; the last output row and column
        // receive only those spill-over shares.
        if (jL < (j_min - 1))
        {
          int jin = j * imax;
          int iij = jL * i_min;
          int iij1 = jL * i_min;
          yy -= jL;
          double b0 = yy * scale_y;
          double b1 = (1 - yy) * scale_y;
          int i = 0;
          double val = 0;
          while (i < imax)
          {
            int ii = iin[i];
            if (ii < (i_min - 1))
            {
              val = p.pic[jin];
              // tab gathers weighted values and poids the weights themselves; iij and iij1 are the
              // same row offset.
              double var = a0[i] * b1;
              tab[iij + ii] += val * var;
              poids[iij1 + ii] += var;
              var = a1[i] * b1;
              tab[iij + ii + 1] += val * var;
              poids[iij1 + ii + 1] += var;
              var = a0[i] * b0;
              tab[iij + ii + i_min] += val * var;
              poids[iij1 + ii + i_min] += var;
              var = a1[i] * b0;
              tab[iij + ii + i_min + 1] += val * var;
              poids[iij1 + ii + i_min + 1] += var;
            }
            i++;
            jin++;
          }
        }
      }

      v_out = i_min * j_min;
      p.pic = new int[v_out];

      // Dividing by the total weight turns the sums into a weighted mean and cancels the scale
      // factors inside a0, a1, b0 and b1; pixels with no contribution are set to 0, and results
      // are truncated to int.
      for (int j = 0; j < v_out; j++)
      {
        if (poids[j] != 0)
        {
          p.pic[j] = (int)(tab[j] / poids[j]);
        }
        else
        {
          p.pic[j] = 0;
        }
      }
      im = i_min;
      jm = j_min;
      p.imax = i_min;
      p.jmax = j_min;
      return true;
    }

    /// <summary>
    /// Agrandissement de l'image par recopie du pixel original le plus proche
    /// Agrandissement de taille
    /// </summary>
    private bool agran1(ref IMAGE p, double scale_x, double scale_y, int imax, int jmax, int i_out, int j_out,
      ref int im, ref int jm)
    {
      int v_in = i_out + 2;
      int[] iin = new int[v_in];

      // Same clipping as reduc1: the requested size is capped by the scaled input size.
      int i_min = Math.Min(i_out, (int)(imax * scale_x));
      int j_min = Math.Min(j_out, (int)(jmax * scale_y));

      v_in = i_min * j_min;
      int[] tab = new int[v_in];

      for (int i = 0; i < i_min; i++)
      {
        // Source column containing the centre of the output column: scale 2 maps output column 3
        // to 3.5 / 2 = 1.75, so column 1.
        iin[i] = (int)((i + 0.5) / scale_x);
      }

      for (int j = 0; j < j_min; j++)
      {
        // Rows use the same centre rule, and the product with imax is the start of the source row
        // in the flat array.
        int jin0 = (int)((j + 0.5) / scale_y) * imax;
        int jin = j * i_min;

        int i = 0;
        while (i < i_min)
        {
          tab[jin] = p.pic[jin0 + iin[i]];
          i++;
          jin++;
        }
      }

      v_in = i_min * j_min;
      p.pic = new int[v_in];
      p.imax = i_min;
      p.jmax = j_min;
      tab.CopyTo(p.pic, 0);
      im = i_min;
      jm = j_min;
      return true;
    }

    /// <summary>
    /// Agrandissement de l'image par interpolation linéaire
    /// Agrandissement de taille
    /// </summary>
    private bool agran2(ref IMAGE p, double scale_x, double scale_y, int imax, int jmax,
      int i_out, int j_out, ref int im, ref int jm)
    {
      int v_out = i_out + 2;
      int[] iin = new int[v_out];
      double[] iy = new double[v_out];
      double[] ix1 = new double[v_out];

      int i_min = Math.Min(i_out, (int)(imax * scale_x));
      int j_min = Math.Min(j_out, (int)(jmax * scale_y));

      double ydif;
      for (int i = 0; i < i_min; i++)
      {
        // Output column i sits at source coordinate i / scale_x; iy weights the left source column
        // iin and ix1 the right one, e.g. scale 2, i = 3 gives position 1.5 and columns 1 and 2
        // weighted 0.5 each.
        double xx = i / scale_x;
        iin[i] = (int)xx;
        xx = 1 - (xx - iin[i]);
        iy[i] = xx;
        ix1[i] = 1 - xx;
      }

      v_out = i_min * j_min;
      int[] tab = new int[v_out];
      for (int j = 0; j < j_min; j++)
      {
        // Rows use the same mapping: ydif1 weights source row jin1 and ydif the row after it.
        double yy = j / scale_y;
        int jin1 = (int)(yy);
        if (jin1 < jmax)
        {
          ydif = yy - jin1;
          double ydif1 = 1 - ydif;
          int jj = jin1 * imax;
          // At the last source row the offset dj is 0, and at the last column di is 0, so the edge
          // pixel is paired with itself instead of reading beyond the image.
          int dj = (jin1 < (jmax - 1)) ? imax : 0;
          int iij1 = j * i_min;
          int i = 0;
          while (i < i_min)
          {
            int ii = iin[i];
            if (ii < imax)
            {
              int di = (ii < (imax - 1)) ? 1 : 0;
              double p1 = p.pic[jj + ii];
              double p2 = p.pic[jj + ii + di];
              double p3 = p.pic[jj + dj + ii];
              double p4 = p.pic[jj + dj + ii + di];

              // Bilinear blend of p1 at (ii, jin1), p2 in the next column, p3 in the next row and
              // p4 diagonally across, truncated toward zero when stored.
              double a = iy[i] * (ydif1 * p1 + ydif * p3) + ix1[i] * (ydif1 * p2 + ydif * p4);
              tab[iij1] = (int)a;
            }
            i++;
            iij1++;
          }
        }
      }

      // The interpolated image replaces the pixels and size of p, and im, jm report that size so
      // callers can chain the next step.
      v_out = i_min * j_min;
      p.pic = new int[v_out];
      p.imax = i_min;
      p.jmax = j_min;
      tab.CopyTo(p.pic, 0);
      im = i_min;
      jm = j_min;
      return true;
    }


  }
}
