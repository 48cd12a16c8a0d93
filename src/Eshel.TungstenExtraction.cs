/*
 * Extracts one order of an echelle image into a one-dimensional profile. extract_order_tung shifts
 * each column along the order's trace polynomial into p2, fits and subtracts an inter-order
 * background sampled halfway to the neighbouring orders, and shifts each row to remove the slant.
 * It then sums a central band, either with l_opt6 (profile-weighted, profile taken from p_tung) or
 * with l_add. The two l_opt overloads do an unweighted profile fit, taking the profile from the
 * image itself or from a second frame. Images are flat int arrays indexed row * width + column,
 * and row and column bounds passed between methods are 1-based.
 */
namespace dalsavan
{
	using System;
	using System.Windows.Forms;




	partial class Eshel
	{

		/// <summary>
		/// Returns false on user stop, when a background row is negative, when a polynomial fit
		/// fails, when the summing step fails, or on any exception. On success profil holds the
		/// extracted order and p2 the shifted, background-subtracted image. ordre[n - 1] and
		/// ordre[n + 1] are read, so order n needs an entry on both sides.
		/// </summary>
		private bool extract_order_tung(int[] p, int[] p_tung, int imax, int jmax, int n, ORDRE[] ordre, ESHEL param_init, int[] p2, int imax2, int jmax2, double[,] profil, int mode_interpol, TextBox txtOut)
		{

			try
			{
				int a, degre;
				double x, y;
				int yy1, yy2;


				degre = 5;
				Interpol I = new Interpol();
				// For each column a, the degree 5 trace polynomial gives the order position y, and
				// -(y - pos_y) is passed to translate_col_eshel as the shift for that column.
				// Example: y = 412.3 with pos_y = 400 gives a shift of -12.3. The loop stops at
				// imax - 2, so the last column is not shifted.
				for (a = 0; a < imax - 1; a++)
				{
					// DoEvents keeps the form responsive and lets a stop request from the UI be
					// seen between columns.
					Application.DoEvents();
					if (Form1.StopPgm)
					{
						// Messages follow Global.LANGUE: French for "FR", English otherwise.
						if (Global.LANGUE == "FR")
						{
							txtOut.Text = txtOut.Text + "Arrêt utilisateur." + Environment.NewLine;
						}
						else
						{
							txtOut.Text = txtOut.Text + "User stop." + Environment.NewLine;
						}
						txtOut.SelectionStart = txtOut.TextLength;
						txtOut.ScrollToCaret();
						Application.DoEvents();

						return false;
					}
					y = 0;
					for (int i = 0; i <= degre; i++)
					{
						y = y + ordre[n].poly_order[i] * Math.Pow(a, i);

					}
					x = y - ordre[n].pos_y;
					this.translate_col_eshel(p, imax, jmax, a, (-1.0) * x, ordre, n, p2, imax2, jmax2, mode_interpol);
				}

				// yy1 and yy2 are rows of p2 offset from the centre row jmax2 / 2 by half an order
				// gap. Normally yy1 uses the gap to order n - 1 and yy2 the gap to n + 1. A flag
				// of 2 on n + 1 makes yy1 use the n + 1 gap, and a flag of 2 on n - 1 makes yy2
				// use the n - 1 gap. Example: jmax2 = 100, pos_y 440, 400, 370 for n - 1, n, n + 1
				// gives yy1 = 50 - 20 = 30 and yy2 = 50 + 15 = 65.
				if (ordre[n + 1].flag == 2)
				{
					yy1 = jmax2 / 2 - (ordre[n].pos_y - ordre[n + 1].pos_y) / 2;
				}
				else
				{
					yy1 = jmax2 / 2 - (ordre[n - 1].pos_y - ordre[n].pos_y) / 2;

				}

				if (ordre[n - 1].flag == 2)
				{
					yy2 = jmax2 / 2 + (ordre[n - 1].pos_y - ordre[n].pos_y) / 2;
				}
				else
				{
					yy2 = jmax2 / 2 + (ordre[n].pos_y - ordre[n + 1].pos_y) / 2;
				}
				// Only a negative row stops the extraction here. The message shows n + 1 as the
				// order number.
				if ((yy1 < 0) || (yy2 < 0))
				{
					int fictitious_order = n + 1;
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Impossible d'extraire l'ordre (opération de soustraction du fond) : " + fictitious_order.ToString(), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else
					{
						MessageBox.Show("Unable to extract order (background soustraction operation) : " + fictitious_order.ToString(), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					return false;
				}
				MathUtil M = new MathUtil();
				double fm, m, m2;
				// ax, ay and r are sized to the order's column span. Each background loop visits
				// columns min_x - 1 to max_x - 2, so it stores at most max_x - min_x points.
				int i1 = Math.Abs(ordre[n].max_x - ordre[n].min_x + 1);
				double[] ax = new double[i1];
				double[] ay = new double[i1];
				double[] r = new double[i1];


				degre = 5;
				fm = 0;
				i1 = 0;
				// The first pass takes the mean of row yy1 over the span. The second pass keeps
				// only pixels below that mean plus 1000, so much brighter pixels do not enter the
				// fit. Example: mean 250 gives a cut at 1250.
				for (a = ordre[n].min_x - 1; a < ordre[n].max_x - 1; a++)
				{
					fm = fm + p2[yy1 * imax2 + a];
					i1++;
				}
				fm = fm / i1;

				i1 = 0;
				m = 0;
				m2 = 0;
				fm = fm + 1000;
				for (a = ordre[n].min_x - 1; a < ordre[n].max_x - 1; a++)
				{
					if (p2[yy1 * imax2 + a] < fm)
					{
						ax[i1] = a;
						ay[i1] = p2[yy1 * imax2 + a];
						m = m + ay[i1];
						m2 = m2 + ay[i1] * ay[i1];
						// Every kept point gets weight 1.
						r[i1] = 1;
						i1++;
					}
				}
				// m1 and s1 are the mean and standard deviation of the kept pixels. Math.Abs keeps
				// the square root away from a slightly negative rounding result.
				double m1 = (double)m / i1;
				double s1 = Math.Sqrt(Math.Abs(m2 / i1 - m1 * m1));
				double ret = 0;
				double[] c1 = new double[degre + 1];
				for (int i = 0; i <= degre; i++)
				{
					c1[i] = 0;
				}

				// fitPoly gets the kept points with degree 5 and fills c1. The coefficients
				// multiply powers of the 0-based column, as the evaluation further down shows. A
				// false return aborts the extraction.
				if (!M.fitPoly(i1, degre, ax, ay, r, c1, ref ret))
				{
					int fictitious_order = n + 1;
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Erreur d'ajutement du fond inter-ordre : " + fictitious_order.ToString(), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else
					{
						MessageBox.Show("Fitting error during inter-order evaluation : " + fictitious_order.ToString(), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					return false;
				}

				// The same two passes on row yy2 give the second polynomial c2. ax, ay and r are
				// reused and overwritten.
				fm = 0;
				i1 = 0;
				for (a = ordre[n].min_x - 1; a < ordre[n].max_x - 1; a++)
				{
					fm = fm + p2[yy2 * imax2 + a];
					i1++;
				}
				fm = fm / i1;
				i1 = 0;
				m = 0;
				m2 = 0;
				fm = fm + 1000;
				for (a = ordre[n].min_x - 1; a < ordre[n].max_x - 1; a++)
				{
					if (p2[yy2 * imax2 + a] < fm)
					{
						ax[i1] = a;
						ay[i1] = p2[yy2 * imax2 + a];
						r[i1] = 1;
						m = m + ay[i1];
						m2 = m2 + ay[i1] * ay[i1];
						i1++;
					}
				}
				double m3 = (double)m / i1;
				double s3 = Math.Sqrt(Math.Abs(m2 / i1 - m3 * m3));
				ret = 0;
				double[] c2 = new double[degre + 1];
				for (int i = 0; i <= degre; i++)
				{
					c2[i] = 0;
				}
				if (!M.fitPoly(i1, degre, ax, ay, r, c2, ref ret))
				{
					int fictitious_order = n + 1;
					if (Global.LANGUE == "FR")
					{
						MessageBox.Show("Erreur d'ajutement du fond inter-ordre : " + fictitious_order.ToString(), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else
					{
						MessageBox.Show("Fitting error during inter-order evaluation : " + fictitious_order.ToString(), Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					return false;
				}

				double gain_intra_ordre = (s1 + s3) / 2d;

				// Each column j gets the mean of both polynomials at j, truncated to int, and that
				// value is subtracted from every row of the column. The polynomials are evaluated
				// over all imax2 columns, including those outside the span they were fitted on.
				// Example: off1 = 120.6 and off2 = 131.2 give moff1 = 125.
				for (int j = 0; j < imax2; j++)
				{
					double off1 = 0;
					for (int i = 0; i <= degre; i++)
					{
						off1 = off1 + (c1[i] * Math.Pow(j, i));
					}
					double off2 = 0;
					for (int i = 0; i <= degre; i++)
					{
						off2 = off2 + (c2[i] * Math.Pow(j, i));
					}
					int moff1 = (int)((off1 + off2) / 2d);

					for (int k = 0; k < jmax2; k++)
					{
						int ind = k * imax2 + j;
						p2[ind] = p2[ind] - moff1;
					}
				}

				// The slant is converted from degrees to radians. Row k is shifted by (k + 1 -
				// jmax2 / 2) * tan(slant), so row jmax2 / 2 - 1 does not move. Example: jmax2 =
				// 100 and a slant of 1° move row 59 by 10 * 0.01746 ≈ 0.17 pixel.
				x = ordre[n].slant * Math.PI / 180d;

				int j1 = jmax2 / 2;
				for (int k = 0; k < jmax2; k++)
				{
					double d1 = (k + 1 - j1) * Math.Tan(x);
					translate_line_eshel(p2, imax2, jmax2, k, d1, mode_interpol);
				}
  

                // yy4 and yy5 bound the summing band around the centre row. Both are passed as
                // 1-based inclusive row limits. Because of integer halving, wide_y = 10 and wide_y
                // = 11 both give rows 45 to 55 when jmax2 = 100, which is 11 rows.
                int yy3 = param_init.wide_y;
				int yy4 = jmax2 / 2 - yy3 / 2;
				int yy5 = jmax2 / 2 + yy3 / 2;

		

				// With bin_opt, l_opt6 takes p2 as the data and p_tung as the profile source.
				// Otherwise l_add sums the band. Both write into profil, and a false from either
				// aborts the extraction.
				if (param_init.bin_opt)
				{
					if (!this.l_opt6(p2, p_tung, imax2, jmax2, profil, yy4, yy5,ordre[n].min_x,ordre[n].max_x, param_init.opt_coef, param_init.RON, param_init.gain))
						return false;
				}
				else
				{

					if (!this.l_add(p2, imax2, jmax2, yy4, yy5,ordre[n].min_x, ordre[n].max_x, profil))
						return false;
				}


				// The three test3 blocks write marker values into p2 after profil is filled, so
				// they change only the image. They put 10000 on rows yy1 - 2 and yy2, 20000 on
				// rows yy4 - 2 and yy5, and 30000 down columns min_x - 1 and max_x - 1.
				if (param_init.test3)
				{
					int j3 = yy1 - 1;
					int j4 = yy2 - 1;

					for (int k = 0; k < imax2; k++)
					{
						int ind = (j3 - 1) * imax2 + k;
						p2[ind] = 10000;
						ind = (j4 + 1) * imax2 + k;
						p2[ind] = 10000;
					}
				}
 
				if (param_init.test3)
				{
					int j3 = yy4 - 1;
					int j4 = yy5 - 1;

					for (int k = 0; k < imax2; k++)
					{
						int ind = (j3 - 1) * imax2 + k;
						p2[ind] = 20000;
						ind = (j4 + 1) * imax2 + k;
						p2[ind] = 20000;
					}
				}

				if (param_init.test3)
				{

					for (int k = 0; k < jmax2; k++)
					{
                      
						int ind = k * imax2 + ordre[n].min_x - 1;
                        p2[ind] = 30000;

						ind = k * imax2 + ordre[n].max_x - 1;
                        p2[ind] = 30000;

                  

					}
				}  


				/////////////////fin///////////////////////////////




				return true;
			}
			catch (Exception ex)
			{
				// Any exception, such as an index outside an array, is shown and reported as a
				// failed extraction.
				MessageBox.Show("Erreur : " + ex);
				return false;
			}

		}



		// -----------------------------------------------------------------------------
		// -----------------------------------------------------------------------------
		// -----------------------------------------------------------------------------
		// -----------------------------------------------------------------------------
		// L_OPT
		// -----------------------------------------------------------------------------
		// -----------------------------------------------------------------------------
		// -----------------------------------------------------------------------------
		// -----------------------------------------------------------------------------

		public bool l_opt6(int[] p, int[] p2, int imax, int jmax, double[,] profil,
		int lmin, int lmax, int px1, int px2, double coef, double RON, double gain)
		{
			// Extracts rows lmin..lmax of p (1-based, inclusive) for columns px1..px2, with the
			// spatial profile taken from p2. Reversed bounds are swapped and columns are clamped
			// to 1..imax. The rows must lie in 1..jmax and span at least 5 rows, otherwise a
			// message is shown and false returned.
			if (px2 < px1)
			{
				int j1 = px2;
				px2 = px1;
				px1 = j1;
			}

			if (px2 > imax)
			{
				px2 = imax;
			}

			if (px1 < 1)
			{
				px1 = 1;
			}
			int i, j, k, width, n_cos, m;
			double S, s, v, sum, c1, c2;

			// width is a half window. The median uses 2 * 12 + 1 = 25 columns, and coso holds 25
			// pixels from each of four rows.
			width = 12;
			int[] med = new int[2 * width + 1];
			int[] coso = new int[4 * (2 * width + 1)];
			n_cos = 0;

			if (lmax < lmin)
			{
				int i1 = lmax;
				lmax = lmin;
				lmin = i1;
			}
			if ((lmax > jmax) || (lmin < 1) || (lmax - lmin < 4))
			{
				MessageBox.Show("ERREUR : erreur interne dans L_OPT");
				return false;
			}

			// back receives the edge columns and var the interior columns. Each column is written
			// in only one of them and the other stays 0, so their sum in the output gives the
			// right value.
			double[] back = new double[imax];
			double[] var = new double[imax];
			double[] profile = new double[lmax - lmin + 1];
			double[] sig = new double[lmax - lmin + 1];
			double[] flag = new double[lmax - lmin + 1];

			// The first 13 columns (px1 - 1 to px1 + 11) have no full median window. Their profile
			// is the raw p2 column with negatives set to 0, normalised to sum 1. back[i] = Σ
			// profile·p / Σ profile² is the least-squares scale of the profile to the data. A
			// column summing to 0 turns NaN on normalising, and the NaN test then gives 0.
			for (i = px1 - 1; i < px1 + width; i++)
			{
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					profile[j] = p2[k * imax + i];
					j++;
				}
				sum = 0;
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					if (profile[j] < 0) profile[j] = 0;
					sum = sum + profile[j];
					j++;
				}
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					profile[j] = profile[j] / sum;
					j++;
				}
				sum = 0;
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					sum = sum + profile[j] * profile[j];
					j++;
				}
				c2 = sum;
				c1 = 0;
				if ((c2 != 0) && (!double.IsNaN(c2)))
				{
					j = 0;
					for (k = lmin - 1; k < lmax; k++)
					{
						s = p[k * imax + i];
						v = profile[j];
						c1 = c1 + v * s;
						j++;
					}
					back[i] = c1 / c2;
				}
				else
				{
					back[i] = 0;
				}
			}

			// The last 12 columns (px2 - 12 to px2 - 1) are handled the same way.
			for (i = px2 - width; i < px2; i++)
			{
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					profile[j] = p2[k * imax + i];
					j++;
				}
				sum = 0;
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					if (profile[j] < 0)
						profile[j] = 0;
					sum = sum + profile[j];
					j++;
				}
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					profile[j] = profile[j] / sum;
					j++;
				}
				sum = 0;
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					sum = sum + profile[j] * profile[j];
					j++;
				}
				c2 = sum;
				c1 = 0;
				if ((c2 != 0) && (!double.IsNaN(c2)))
				{
					j = 0;
					for (k = lmin - 1; k < lmax; k++)
					{
						s = p[k * imax + i];
						v = profile[j];
						c1 = c1 + v * s;
						j++;
					}
					back[i] = c1 / c2;
				}
				else
				{
					back[i] = 0;
				}
			}

			// For interior columns, each profile value is the median of 25 neighbouring p2 pixels
			// along the row, which smooths the profile before it is normalised.
			for (i = px1 + width; i < px2 - width; i++)
			{
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					for (int l = 0, ii = -width; ii <= width; ii++, l++)
					{
						med[l] = p2[k * imax + i + ii];
					}
					profile[j] = hmedian(ref med);

					j++;
				}
				sum = 0;
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					if (profile[j] < 0)
						profile[j] = 0;
					sum = sum + profile[j];

					j++;
				}
				j = 0;
				for (k = lmin - 1; k < lmax; k++)
				{
					profile[j] = profile[j] / sum;
					j++;
				}
				n_cos = 0;

				// The noise sample takes 25 pixels around column i from two rows just above the
				// band (0-based lmin - 2 and lmin - 3) and two just below it (lmax and lmax + 1).
				// Row indices are clamped to the image.
				k = Math.Max(lmin - 2, 0);
				for (int ii = -width; ii <= width; ii++, n_cos++)
				{
					coso[n_cos] = p[k * imax + i + ii];
				}
				k = Math.Max(lmin - 3, 0);
				for (int ii = -width; ii <= width; ii++, n_cos++)
				{
					coso[n_cos] = p[k * imax + i + ii];
				}
				k = Math.Min(lmax, jmax - 1);
				for (int ii = -width; ii <= width; ii++, n_cos++)
				{
					coso[n_cos] = p[k * imax + i + ii];
				}
				k = Math.Min(lmax + 1, jmax - 1);
				for (int ii = -width; ii <= width; ii++, n_cos++)
				{
					coso[n_cos] = p[k * imax + i + ii];
				}

				// S² is the spread of the sample with RON / gain removed in quadrature, and m is
				// S² truncated to int. Example: hsigma 5 and RON / gain 3 give S = 4 and m = 16.
				S = Math.Sqrt(Math.Pow(hsigma(ref coso), 2d) - Math.Pow(RON / gain, 2d));
				m = (int)(S * S);

				s = RON / gain;
				// This runs six passes of weighted fitting. Pass 0 weights each row by its profile
				// value, so var[i] becomes the plain sum of p over rows with a non-zero profile.
				// Later passes use the variance |var·profile + m| / gain + s², built from the
				// previous pass's estimate.
				for (int it = 0; it < 6; it++)
				{
					sum = 0;
					j = 0;

					for (k = lmin - 1; k < lmax; k++)
					{
						if (it == 0)
						{
							sig[j] = profile[j];
						}
						else
						{
							c1 = Math.Abs(var[i] * profile[j] + m) / gain + Math.Pow(s, 2d);
							sig[j] = c1;
						}
						j++;
					}

					j = 0;
					for (k = lmin - 1; k < lmax; k++)
					{
						flag[j] = 1;
						j++;
					}

					// From pass 1 on, a row whose squared residual exceeds coef² · sig gets flag 0
					// and is left out of this pass. Flags are reset at the start of each pass, so
					// a rejected row can return.
					if (it != 0)
					{
						j = 0;
						for (k = lmin - 1; k < lmax; k++)
						{
							c1 = p[k * imax + i] - (var[i] * profile[j]);
							if ((c1 * c1) > (coef * coef * sig[j]))
							{
								flag[j] = 0;
							}
							j++;
						}
					}
					c1 = 0;
					c2 = 0;
					j = 0;
					// var[i] = Σ flag·profile·p/sig / Σ flag·profile²/sig. Rows with sig 0 are
					// skipped, and a zero or NaN denominator gives 0.
					for (k = lmin - 1; k < lmax; k++)
					{
						if (sig[j] != 0)
						{
							c1 = c1 + (flag[j] * profile[j] * p[k * imax + i] / sig[j]);
							c2 = c2 + (flag[j] * profile[j] * profile[j] / sig[j]);
						}
						j++;
					}

					if ((c2 != 0) && (!double.IsNaN(c2)))
					{
						var[i] = c1 / c2;
					}
					else
					{
						var[i] = 0;
					}
				}
			}

			// Row 0 of profil gets the 1-based column number and row 1 the extracted value, one
			// entry per column from px1 to px2. profil needs at least px2 - px1 + 1 columns.
			j = 0;
			for (i = px1 - 1; i < px2; i++)
			{
				profil[0, j] = i + 1;
				profil[1, j] = var[i] + back[i];
				j++;
			}

			return true;
		}

		// ++++++++++++++++++++++++++++++++++++++++++++++++++++++
		public bool l_opt(int[] p, int imax, int jmax, int lmin, int lmax, int xmin, int xmax, double[,] profil)
		{
	
			// Fits the profile without weighting, taking it from p itself. Row and column bounds
			// are handled as in l_opt6, and the output layout is the same.
			int i;
			int j, k;
			double result, back_ksigma, back_sum;
			Processing P = new Processing();


			if (lmax < lmin)
			{
				int j1 = lmax;
				lmax = lmin;
				lmin = j1;
			}
			if ((lmax > jmax) || (lmin < 1) || (lmax - lmin < 4))
			{
				MessageBox.Show("ERREUR : problème interbe dans L_OPT");
				return false;
			}
			if (xmax < xmin)
			{
				int j2 = xmax;
				xmax = xmin;
				xmin = j2;
			}
			if (xmax > imax) xmax = imax;
			if (xmin < 1) xmin = 1;

			double[] polar_back = new double[imax];

			double[] profile = new double[lmax - lmin + 1];

			// The first 4 columns (xmin - 1 to xmin + 2) use their own raw column as the profile,
			// with negatives set to 0 and normalised to sum 1.
			for (i = xmin - 1; i < xmin + 3; i++)					// first columns
			{
				result = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					profile[k] = p[j * imax + i];
				}
				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					if (profile[k] < 0) profile[k] = 0;
					back_sum = back_sum + profile[k];
				}
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					profile[k] = profile[k] / back_sum;
				}
				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					back_sum = back_sum + profile[k] * profile[k];
				}
				back_ksigma = back_sum;
				// & evaluates both sides. A NaN sum from a column totalling 0 fails the test and
				// gives 0.
				if ((back_ksigma != 0) & !double.IsNaN(back_ksigma))
				{
					for (k = 0, j = lmin - 1; j < lmax; j++, k++)
					{
						result = result + profile[k] * p[j * imax + i];
					}
					polar_back[i] = result / back_ksigma;
				}
				else
				{
					polar_back[i] = 0;
				}
			}

			// The last 4 columns (xmax - 4 to xmax - 1) are handled the same way.
			for (i = xmax - 4; i < xmax; i++)						// last columns
			{
				result = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					profile[k] = p[j * imax + i];
				}
				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					if (profile[k] < 0) profile[k] = 0;
					back_sum = back_sum + profile[k];
				}
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					profile[k] = profile[k] / back_sum;
				}
				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					back_sum = back_sum + profile[k] * profile[k];
				}
				back_ksigma = back_sum;
				if ((back_ksigma != 0) & !double.IsNaN(back_ksigma))
				{
					for (k = 0, j = lmin - 1; j < lmax; j++, k++)
					{
						result = result + (profile[k]) * p[j * imax + i];
					}
					polar_back[i] = result / back_ksigma;
				}
				else
				{
					polar_back[i] = 0;
				}
			}
			int[] x = new int[9];

			// Interior columns xmin + 3 to xmax - 5 take each profile value from the median of 9
			// neighbouring pixels via Processing.hmedian.
			for (i = xmin + 3; i < xmax - 4; i++)		// between
			{
				result = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					x[0] = p[j * imax + i - 4];
					x[1] = p[j * imax + i - 3];
					x[2] = p[j * imax + i - 2];
					x[3] = p[j * imax + i - 1];
					x[4] = p[j * imax + i];
					x[5] = p[j * imax + i + 1];
					x[6] = p[j * imax + i + 2];
					x[7] = p[j * imax + i + 3];
					x[8] = p[j * imax + i + 4];
					profile[k] = P.hmedian(ref x);
				}

				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					if (profile[k] < 0) profile[k] = 0;
					back_sum = back_sum + profile[k];
				}
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					profile[k] = profile[k] / back_sum;
				}
				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					back_sum = back_sum + profile[k] * profile[k];
				}
				back_ksigma = back_sum;
				if ((back_ksigma != 0) & !double.IsNaN(back_ksigma))
				{
					for (k = 0, j = lmin - 1; j < lmax; j++, k++)
					{
						result = result + profile[k] * p[j * imax + i];
					}
					polar_back[i] = result / back_ksigma;
				}
				else
				{
					polar_back[i] = 0;
				}
			}

			// The output holds the 1-based column in row 0 and the fitted scale in row 1, for
			// columns xmin to xmax.
			j = 0;
			for (i = xmin - 1; i < xmax; i++)
			{
				profil[0, j] = i + 1;
				profil[1, j] = polar_back[i];
				j++;
			}


			return true;
		}

		// ++++++++++++++++++++++++++++++++++++++++++++++++++++++

		public bool l_opt(int[] p_objet, int[] p_tung, int imax, int jmax, int lmin, int lmax, int xmin, int xmax, double[,] profil)
		{
		
			// Works like the single-image l_opt, but the profile comes from p_tung while the scale
			// is measured on p_objet. Both images are indexed with the same imax.
			int i, j, k;
			double res, back_ksigma, back_sum;
			Processing P = new Processing();


			if (lmax < lmin)
			{
				int i1 = lmax;
				lmax = lmin;
				lmin = i1;
			}
			if ((lmax > jmax) || (lmin < 1) || (lmax - lmin < 4))
			{
				MessageBox.Show("ERREUR : problème interbe dans L_OPT");
				return false;
			}

			if (xmax < xmin)
			{
				int i2 = xmax;
				xmax = xmin;
				xmin = i2;
			}

			if (xmax > imax) xmax = imax;
			if (xmin < 1) xmin = 1;

			double[] polar_back = new double[imax];

			double[] profile = new double[lmax - lmin + 1];

			// The edge columns take their raw profile from p_tung.
			for (i = xmin - 1; i < xmin + 3; i++)
			{
				res = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					profile[k] = p_tung[j * imax + i];
				}
				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					if (profile[k] < 0) profile[k] = 0;
					back_sum = back_sum + profile[k];
				}
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					profile[k] = profile[k] / back_sum;
				}
				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					back_sum = back_sum + profile[k] * profile[k];
				}
				back_ksigma = back_sum;
				if ((back_ksigma != 0) & !double.IsNaN(back_ksigma))
				{
					for (k = 0, j = lmin - 1; j < lmax; j++, k++)
					{
						res = res + profile[k] * p_objet[j * imax + i];
					}
					polar_back[i] = res / back_ksigma;
				}
				else
				{
					polar_back[i] = 0;
				}
			}

			for (i = xmax - 4; i < xmax; i++)
			{
				res = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					profile[k] = p_tung[j * imax + i];
				}
				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					if (profile[k] < 0) profile[k] = 0;
					back_sum = back_sum + profile[k];
				}
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					profile[k] = profile[k] / back_sum;
				}
				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					back_sum = back_sum + profile[k] * profile[k];
				}
				back_ksigma = back_sum;
				if ((back_ksigma != 0) & !double.IsNaN(back_ksigma))
				{
					for (k = 0, j = lmin - 1; j < lmax; j++, k++)
					{
						res = res + (profile[k]) * p_objet[j * imax + i];
					}
					polar_back[i] = res / back_ksigma;
				}
				else
				{
					polar_back[i] = 0;
				}
			}

			int[] x = new int[9];

			// The interior profile is the median of 9 p_tung pixels around column i on each row.
			for (i = xmin + 3; i < xmax - 4; i++)
			{
				res = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					x[0] = p_tung[j * imax + i - 4];
					x[1] = p_tung[j * imax + i - 3];
					x[2] = p_tung[j * imax + i - 2];
					x[3] = p_tung[j * imax + i - 1];
					x[4] = p_tung[j * imax + i];
					x[5] = p_tung[j * imax + i + 1];
					x[6] = p_tung[j * imax + i + 2];
					x[7] = p_tung[j * imax + i + 3];
					x[8] = p_tung[j * imax + i + 4];
					profile[k] = P.hmedian(ref x);
				}

				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					if (profile[k] < 0) profile[k] = 0;
					back_sum = back_sum + profile[k];
				}
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					profile[k] = profile[k] / back_sum;
				}
				back_sum = 0;
				for (k = 0, j = lmin - 1; j < lmax; j++, k++)
				{
					back_sum = back_sum + profile[k] * profile[k];
				}
				back_ksigma = back_sum;
				if ((back_ksigma != 0) & !double.IsNaN(back_ksigma))
				{
					for (k = 0, j = lmin - 1; j < lmax; j++, k++)
					{
						// The least-squares scale is Σ profile·p_objet / Σ profile². Example:
						// profile 0.2, 0.6, 0.2 and data 10, 30, 10 give 22 / 0.44 = 50, which
						// equals the data total.
						res = res + profile[k] * p_objet[j * imax + i];
					}
					polar_back[i] = res / back_ksigma;
				}
				else
				{
					polar_back[i] = 0;
				}
			}

			// The output is written in the same layout as the other overload.
			j = 0;
			for (i = xmin - 1; i < xmax; i++)
			{
				profil[0, j] = i + 1;
				profil[1, j] = polar_back[i];
				j++;
			}


			return true;
		}

		// -------------------------------------------------------------------------------------



	}//Class
}
