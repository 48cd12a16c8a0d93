/*
 * Aligns a numbered series of FITS images on the first one, and fits a smooth background model to
 * an image. The translation path finds one star's integer position with compute_stat and refines
 * it with compute_psf on a 10-pixel box. It then shifts each later image by its offset from the
 * reference center with translate_interpol and logs the shifts to shift.lst. The three-point path
 * hands each image pair to coregister_3points, which measures three centers per image, solves an
 * affine map with SolveLin and resamples the second image through interpol_image. The subsky
 * overloads sample random small boxes, keep those with a spread below four times the median
 * spread, fit them with MathLib, write the model as @synthe and pass it to AddDif.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
    partial class Processing
    {
        /// <summary>
        /// Recalage d'une série d'images
        /// </summary>
        /// <param name="path">Répertoire de travail</param>
        /// <param name="nom_in">Nom des images à recaler</param>
        /// <param name="nom_out">Nom des images recalées</param>
        /// <param name="n">Nombre d'images</param>
        /// <param name="xx1">Coordonnée X du coin bas gauche du rectangle de mesure de la position de l'image</param>
        /// <param name="yy1">Coordonnée Y du coin bas gauche du rectangle de mesure de la position de l'image</param>
        /// <param name="xx2">Coordonnée X du coin haut droite du rectangle de mesure de la position de l'image</param>
        /// <param name="yy2">Coordonnée Y du coin haut droite du rectangle de mesure de la position de l'image</param>
        public bool registration(string path, string nom_in, string nom_out, int n, int xx1, int yy1, int xx2, int yy2,	bool interpolateur, 
			                     ref FITS_2D header, TextBox txtOut)
		{
		    // Image 1 is the reference. Its star center (x, y) is measured once inside the user
		    // rectangle. Each later image is searched in a box of the rectangle's size, centered
		    // on where the star was found in the previous image. The image is moved by reference
		    // minus current center and saved under nom_out with the same index. Any failure
		    // returns false, and an exception is shown in a message box.
		    try
		    {

                // Initialisation 
                if (n < 1)
                {
                    // n below 1 is refused before any file is touched, so the later loops always
                    // run with at least the reference image.
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Nombre d'images incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid image number.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Taille de la fenêtre de recherche du LBR
                int dimx = 10;
                // These two sizes set the span of every refinement box handed to compute_psf in
                // this method, in both the reference pass and the loop.
                int dimy = 10;

                // The corners may be given in either order; swapping makes xx1 <= xx2 and yy1 <=
                // yy2. For example, xx1 = 150 and xx2 = 100 become 100 and 150.
                if (xx1 > xx2)
                {
                    int tmp = xx1;
                    xx1 = xx2;
                    xx2 = tmp;
                }
                if (yy1 > yy2)
                {
                    int tmp = yy1;
                    yy1 = yy2;
                    yy2 = tmp;
                }

                // These are inclusive pixel counts of the user rectangle: xx1 = 100 and xx2 = 149
                // give largeurx = 50. They set the size of the search box reused on every later
                // image.
                int largeurx = xx2 - xx1 + 1;
                int largeury = yy2 - yy1 + 1;

                string nom_entree;
                // Every input from 1 to n must exist before anything is written. A missing file
                // therefore stops the run before any output file or shift.lst is created.
                for (int i = 1; i <= n; i++)
                {
                    nom_entree = path + nom_in + i.ToString() + Global.FITS;
                    if (!File.Exists(nom_entree))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("L'image " + nom_entree + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("Image " + nom_entree + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                IMAGE image;

                // A struct local must be fully assigned before it can be passed by ref to
                // LoadImage. That is why each field is set here, even though the load replaces the
                // content.
                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = 4095;
                image.sb = 0;

                // On charge déja la première image
                FileIO fileIO = new FileIO();
                nom_entree = path + nom_in + "1" + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de l'image " + nom_entree + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Load image " + nom_entree + "\r\n";

                // Moving the caret to the end keeps the newest log line visible. DoEvents lets the
                // form repaint while this long loop runs on the UI thread.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

				// LoadImage fills both image and header. The header it leaves behind is the one
				// written with the matching output file.
				if (!fileIO.LoadImage(nom_entree, ref image, ref header))
					return false;

                // Width and height of the current image bound every box below, so no window
                // reaches outside the pixel grid.
                int largeur = image.imax;
                int hauteur = image.jmax;

                // Every output of compute_stat and compute_psf is passed by ref, so each variable
                // needs a value before the first call.
                double sky = 0, noise = 0, moypx = 0, moypy = 0, Imax = 0, flux = 0;
                int psfx = 0, psfy = 0, Dmax = 0, pctmax = 0;
                double mmx = 0, mmy = 0, x = 0, y = 0;
                double psf_a = 0, psf_b = 0, psf_c = 0, psf_d = 0;
                int vx1 = 0;


                // The first measurement uses the user rectangle directly. The integer position
                // returned in psfx, psfy becomes the rough star center.
                if (!compute_stat(image, xx1, yy1, xx2, yy2, ref sky, ref noise, ref Imax,
                                  ref psfx, ref psfy, ref flux, ref Dmax, ref pctmax, ref moypx, ref moypy, ref vx1))
                    return false;

                // Compute PSF center
                mmx = psfx;
                mmy = psfy;

                // This is a dimx-wide box starting half a box before the rough center. For
                // example, psfx = 200 gives dx = 195 and fx = 205.
                int dx = (int)mmx - dimx / 2;
                int fx = dx + dimx;
                int dy = (int)mmy - dimy / 2;
                int fy = dy + dimy;
                // Clamping slides the box back inside the image. psfx = 3 gives dx = -2, which
                // becomes dx = 1, fx = 10. With largeur = 640 and psfx = 638, fx = 643 becomes fx
                // = 640 and dx = 631.
                if (dx < 1) { dx = 1; fx = dimx; }
                if (fx > largeur) { dx = largeur - dimx + 1; fx = largeur; }
                if (dy < 1) { dy = 1; fy = dimy; }
                if (fy > hauteur) { dy = hauteur - dimy + 1; fy = hauteur; }

                // The refined center lands in x and y. These are never reassigned afterwards, so
                // every later shift is measured against this reference point.
                if (!compute_psf(image, dx, dy, fx, fy, ref psf_a, ref psf_b, ref x, ref y, ref psf_c, ref psf_d))
                    return false;

                // Seeding mmx, mmy with the reference center places image 2's search box where the
                // star sat in image 1.
                mmx = x;
                mmy = y;

                // Sauvegarde de l'image recalée
                nom_entree = path + nom_out + "1" + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + nom_entree + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Save image " + nom_entree + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

				// Image 1 is written to the output name unchanged, so the output series is
				// complete and starts with the reference itself.
				if (!fileIO.writeFits32(nom_entree, image, header))
					return false;

                // shift.lst lists one line per image in order. The first line holds zero shifts
                // for the reference image.
                StreamWriter output = new StreamWriter(path + "shift.lst");
                string ligne = "0.000  0.000";
                output.WriteLine(ligne);

                // Recalage des images suivantes en prenant comme référence la première
                for (int i = 2; i <= n; i++)
                {
                    // Each later image replaces the content of image and header. Only the current
                    // image is held in memory at a time.
                    nom_entree = path + nom_in + i.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Chargement de l'image " + nom_entree + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Load image " + nom_entree + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

					if (!fileIO.LoadImage(nom_entree, ref image, ref header))
						return false;
                    largeur = image.imax;
                    hauteur = image.jmax;

                    // The search box has the user rectangle's size and is centered on the previous
                    // image's refined center. For example, mmx = 310.6 with largeurx = 50 gives dx
                    // = 285 and fx = 335.
                    dx = (int)mmx - largeurx / 2;
                    fx = dx + largeurx;
                    dy = (int)mmy - largeury / 2;
                    fy = dy + largeury;
                    // The same edge clamping as for the refinement box, but using the rectangle
                    // size. The box therefore stays largeurx by largeury pixels inside the frame.
                    if (dx < 1) { dx = 1; fx = largeurx; }
                    if (fx > largeur) { dx = largeur - largeurx + 1; fx = largeur; }
                    if (dy < 1) { dy = 1; fy = largeury; }
                    if (fy > hauteur) { dy = hauteur - largeury + 1; fy = hauteur; }

                    // The rough peak is searched in the shifted box, not in the user rectangle. A
                    // star drifting steadily is still followed from one image to the next.
                    if (!compute_stat(image, dx, dy, fx, fy, ref sky, ref noise, ref Imax,
                                      ref psfx, ref psfy, ref flux, ref Dmax, ref pctmax, ref moypx, ref moypy, ref vx1))
                        return false;

                    // Compute PSF center
                    mmx = psfx;
                    mmy = psfy;

                    // The refinement box is rebuilt around the new rough peak, with the same
                    // 10-pixel span and clamping as for the reference.
                    dx = (int)mmx - dimx / 2;
                    fx = dx + dimx;
                    dy = (int)mmy - dimy / 2;
                    fy = dy + dimy;
                    if (dx < 1) { dx = 1; fx = dimx; }
                    if (fx > largeur) { dx = largeur - dimx + 1; fx = largeur; }
                    if (dy < 1) { dy = 1; fy = dimy; }
                    if (fy > hauteur) { dy = hauteur - dimy + 1; fy = hauteur; }

                    // The refined center goes into mmx, mmy. It serves both for this image's shift
                    // and as the search center for the next image.
                    if (!compute_psf(image, dx, dy, fx, fy, ref psf_a, ref psf_b, ref mmx, ref mmy, ref psf_c, ref psf_d))
                        return false;

                    // The shift is reference minus current. For example, x = 120.40 and mmx =
                    // 122.15 give shiftx = -1.75, which moves the star back onto the reference
                    // position.
                    double shiftx = x - mmx;
                    double shifty = y - mmy;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Recentrage (" + shiftx.ToString("0.00") + ", " + shifty.ToString("0.00") + ")\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Register (" + shiftx.ToString("0.00") + ", " + shifty.ToString("0.00") + ")\r\n";
                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // The image is moved in place through ref. interpolateur is forwarded as is to
                    // select how translate_interpol resamples.
                    translate_interpol(shiftx, shifty, interpolateur, ref image);

                    // Sauvegarde de l'image recalée
                    nom_entree = path + nom_out + i.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + nom_entree + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Save image " + nom_entree + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

					// The shifted image is saved with the header loaded for this same input.
					if (!fileIO.writeFits32(nom_entree, image, header))
						return false;

                    double x0 = shiftx;
                    double y0 = shifty;

                    // The shifts are formatted with three decimals and a single space between
                    // them. ToString with a format uses the current culture, so the decimal
                    // separator follows the system settings.
                    ligne = x0.ToString("0.000") + " " + y0.ToString("0.000");
                    output.WriteLine(ligne);

                }

                // The list is flushed and closed only after the last image has been handled.
                output.Flush();
                output.Close();

                // The final "Ok." line marks that every image was processed without an early
                // return.
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                return true;

            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e); return false; }

		}

        /// <summary>
        /// Recalage d'une série d'images sur la dérivée des images au second ordre, avec méthode des 3 points
        /// </summary>
        /// <param name="path">Répertoire de travail</param>
        /// <param name="nom_in">Nom des images à recaler</param>
        /// <param name="nom_out">Nom des images recalées</param>
        /// <param name="n">Nombre d'images</param>
        /// <param name="position_x">positions x des 3 points pour la méthode des 3 points</param>
        /// <param name="position_y">positions y des 3 points pour la méthode des 3 points</param>
        /// <param name="largeur">largeur du cadre pour la méthode des 3 points</param>
		public bool registration3p(string path, string nom_in, string nom_out, int n, int []position_x, int []position_y, int largeur,
									bool interpolateur, ref FITS_2D header, TextBox txtOut)
		{

            // Image 1 is copied to the output series as the reference. Each later image i is then
            // aligned on it by coregister_3points, using the same three start positions and box
            // size for every pair. The resulting coefficients are logged.
            try
            {
                // Initialisation 
                if (n < 1)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Nombre d'images incorrect.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Invalid image number.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                string nom_entree;
                // All inputs are checked first, so a missing file stops the run before any output
                // is written.
                for (int i = 1; i <= n; i++)
                {
                    nom_entree = path + nom_in + i.ToString() + Global.FITS;
                    if (!File.Exists(nom_entree))
                    {
                        if (Global.LANGUE == "FR")
                            MessageBox.Show("L'image " + nom_entree + " est introuvable.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        else
                            MessageBox.Show("Image " + nom_entree + " not found.", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                // A struct local must be definitely assigned before being passed by ref, hence the
                // explicit field values.
                IMAGE image;

                image.pic = null;
                image.date = null;
                image.imax = 0;
                image.jmax = 0;
                image.jd = 0;
                image.exposure = 0;
                image.sh = 4095;
                image.sb = 0;

                // On charge déja la première image
                FileIO fileIO = new FileIO();
                nom_entree = path + nom_in + "1" + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de l'image " + nom_entree + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Load image " + nom_entree + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

				// The reference image is loaded here only to be saved unchanged as output number
				// 1. Pair alignment reloads it from disk for each pair.
				if (!fileIO.LoadImage(nom_entree, ref image, ref header))
					return false;

                // The output name for the reference uses index 1, matching the numbering of the
                // aligned images.
                string nom_sortie = path + nom_out + "1" + Global.FITS;
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + nom_sortie + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Save image " + nom_sortie + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

				if (!fileIO.writeFits32(nom_sortie, image, header))
					return false;

                // L'image de référence sera l'image 001, donc on voit si la première image est 001
                // car ceci va nous simplifier le travail en supposant que les masques r002.fts, r003.fts, .. existent déja
                nom_entree = nom_in + "1";

                // Recalage des images suivantes en prenant comme référence la première
                for (int i = 2; i <= n; i++)
                {
                    string nom_image = path + nom_in + i.ToString() + Global.FITS;
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Chargement de l'image " + nom_image + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Load image " + nom_image + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();

                    // nom1 and nom2 carry neither path nor extension because coregister_3points
                    // adds path in front and Global.FITS after. The reference name is built the
                    // same way, as nom_in + "1".
                    nom_sortie = path + nom_out + i.ToString() + Global.FITS;
                    string nom1 = nom_in + i.ToString();
                    string nom2 = nom_out + i.ToString();

                    double AA = 0, BB = 0, CC = 0, DD = 0, EE = 0, FF = 0;

					// With muet set to true, coregister_3points writes no progress lines of its
					// own. It loads both images, resamples image i onto the reference and writes
					// nom2 itself. The six coefficients come back through the ref arguments.
					if (!coregister_3points(path, nom_entree, nom1, nom2, position_x, position_y, largeur, ref AA, ref BB, ref CC, ref DD, ref EE, ref FF, 
					                        interpolateur, true, ref header, txtOut))
						return false;

                    // The affine coefficients are logged with three decimals. The save message
                    // that follows is printed after coregister_3points has already written the
                    // file.
                    txtOut.Text = txtOut.Text + "A = " + AA.ToString("0.000") + "  -  B = " + BB.ToString("0.000") + "  -  C = " + CC.ToString("0.000") + "\r\n";
                    txtOut.Text = txtOut.Text + "D = " + DD.ToString("0.000") + "  -  E = " + EE.ToString("0.000") + "  -  F = " + FF.ToString("0.000") + "\r\n";
                    // Sauvegarde de l'image recalée
                    if (Global.LANGUE == "FR")
                        txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + nom_sortie + "\r\n";
                    else
                        txtOut.Text = txtOut.Text + "Save image " + nom_sortie + "\r\n";

                    txtOut.SelectionStart = txtOut.TextLength;
                    txtOut.ScrollToCaret();
                    Application.DoEvents();
                }

                // This line is reached only when every pair from 2 to n succeeded.
                txtOut.Text = txtOut.Text + "Ok. \r\n";
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                return true;
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e); return false; }
        }

        // ###############################################################################################
        /// <summary>
        /// Recalage de 2 images sur la dérivée des images au second ordre, avec méthode des 3 points
        /// </summary>
        /// <param name="path">Répertoire des images</param>
        /// <param name="nom_in1">Nom de l'image de référence</param>
        /// <param name="nom_in2">Nom de l'image à recaler</param>
        /// <param name="nom_out">Nom de l'image de sortie</param>
        /// <param name="position_x">positions x des 3 points pour la méthode des 3 points</param>
        /// <param name="position_y">positions y des 3 points pour la méthode des 3 points</param>
        /// <param name="largeur">largeur du cadre pour la méthode des 3 points</param>
        /// <param name="AA">Paramètre A de la matrice de rotation</param>
        /// <param name="BB">Paramètre B de la matrice de rotation</param>
        /// <param name="CC">Paramètre C de la matrice de rotation</param>
        /// <param name="DD">Paramètre D de la matrice de rotation</param>
        /// <param name="EE">Paramètre E de la matrice de rotation</param>
        /// <param name="FF">Paramètre F de la matrice de rotation</param>
        /// <param name="muet">Alerte (true) ou non (false) en cas d'erreur</param>
        public bool coregister_3points(string path, string nom_in1, string nom_in2, string nom_out, int[] position_x, int[] position_y, int largeur,
			                           ref double AA, ref double BB, ref double CC, ref double DD, ref double EE, ref double FF, 
			                           bool interpolateur, bool muet, ref FITS_2D header, TextBox txtOut)
        {
            // Chargement des 2 images
            IMAGE imag1;
            // The reference and moving images are loaded, and three star centers are measured in
            // each. An affine map from reference to moving coordinates is solved from the three
            // pairs. The moving image is then resampled through that map, so its stars land on the
            // reference positions. Unlike the callers, this method has no try block, so exceptions
            // go up to the caller.
            imag1.pic = null;
            imag1.date = null;
            imag1.imax = 0;
            imag1.jmax = 0;
            imag1.jd = 0;
            imag1.exposure = 0;
            imag1.sh = 4095;
            imag1.sb = 0;

            FileIO fileIO = new FileIO();

            // Progress lines are written only when muet is false.
            string nom_entree = path + nom_in1 + Global.FITS;
            if (!muet)
            {
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de l'image 1 " + nom_entree + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Load image #1 " + nom_entree + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();


            }
			// LoadImage fills header from the reference image here.
			if (!fileIO.LoadImage(nom_entree, ref imag1, ref header))
				return false;

            int largeur1 = imag1.imax;
            int hauteur1 = imag1.jmax;

            // The half-size of the search box around each start position. For example, largeur =
            // 31 gives bords = 16, so the box spans position - 16 to position + 16.
            int bords = largeur / 2 + 1;

            // Span of the refinement box passed to compute_psf, as in registration.
            int dimx = 10;
            int dimy = 10;
            IMAGE imag2;
            imag2.pic = null;
            imag2.date = null;
            imag2.imax = 0;
            imag2.jmax = 0;
            imag2.jd = 0;
            imag2.exposure = 0;
            imag2.sh = 4095;
            imag2.sb = 0;

            // The moving image is read from the same directory with the same naming rule.
            nom_entree = path + nom_in2 + Global.FITS;
            if (!muet)
            {
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Chargement de l'image 2 " + nom_entree + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Load image #2 " + nom_entree + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }

			// This second load replaces header, so the written output carries the moving image's
			// header.
			if (!fileIO.LoadImage(nom_entree, ref imag2, ref header))
				return false;

            int largeur2 = imag2.imax;
            int hauteur2 = imag2.jmax;

            // 1re étape détecter les centre des masques de l'image
            double[] xx1 = new double[3];
            // Index i of these arrays matches position_x[i] and position_y[i]. Both position
            // arrays therefore need at least three entries.
            double[] yy1 = new double[3];
            double[] xx2 = new double[3];
            double[] yy2 = new double[3];

            // First pass: refined centers of the three points in the reference image.
            for (int i = 0; i < 3; i++)
            {
                // A box of 2 * bords around the given start. For example, position 500 with bords
                // 16 gives 484 to 516.
                int x1 = position_x[i] - bords;
                int x2 = position_x[i] + bords;
                int y1 = position_y[i] - bords;
                int y2 = position_y[i] + bords;

                // Near an edge the box is cut to bords pixels from that edge. With position 5 and
                // bords 16, x1 becomes 1 and x2 becomes 16.
                if (x1 < 1) { x1 = 1; x2 = bords; }
                if (x2 > largeur1) { x1 = largeur1 - bords + 1; x2 = largeur1; }
                if (y1 < 1) { y1 = 1; y2 = bords; }
                if (y2 > hauteur1) { y1 = hauteur1 - bords + 1; y2 = hauteur1; }

                double sky = 0, noise = 0, Imax = 0, flux = 0, moypx = 0, moypy = 0;
                int psfx = 0, psfy = 0, Dmax = 0, pctmax = 0, vx1 = 0;
				// compute_stat gives the integer peak psfx, psfy inside the box. It is only a
				// starting point for the sub-pixel fit.
				if (!compute_stat(imag1, x1, y1, x2, y2,
				                  ref sky, ref noise, ref Imax, ref psfx, ref psfy, ref flux, ref Dmax, ref pctmax, ref moypx, ref moypy, ref vx1))
					return false;

                // Compute PSF center
                double mmx = psfx;
                double mmy = psfy;
                // The refinement box starts half a box before the peak and is clamped to the frame
                // like the other boxes.
                x1 = (int)mmx - dimx / 2;
                x2 = x1 + dimx;
                y1 = (int)mmy - dimy / 2;
                y2 = y1 + dimy;
                if (x1 < 1) { x1 = 1; x2 = dimx; }
                if (x2 > largeur1) { x1 = largeur1 - dimx + 1; x2 = largeur1; }
                if (y1 < 1) { y1 = 1; y2 = dimy; }
                if (y2 > hauteur1) { y1 = hauteur1 - dimy + 1; y2 = hauteur1; }

                double x = 0, y = 0;
                double psf_a = 0, psf_b = 0, psf_c = 0, psf_d = 0;
				// compute_psf returns the refined center in x and y, which are stored for point i.
				if (!compute_psf(imag1, x1, y1, x2, y2, ref psf_a, ref psf_b, ref x, ref y, ref psf_c, ref psf_d))
					return false;

                // The refined centers are kept as doubles so the affine solve works on sub-pixel
                // positions.
                xx1[i] = x;
                yy1[i] = y;
            }

            // Second pass on the moving image with the same start positions. A star must lie
            // within about bords pixels of its given position in both images to fall inside its
            // box.
            for (int i = 0; i < 3; i++)
            {
                int x1 = position_x[i] - bords;
                int x2 = position_x[i] + bords;
                int y1 = position_y[i] - bords;
                int y2 = position_y[i] + bords;
                // Clamping here uses largeur1 and hauteur1, so the moving image is expected to
                // have the reference image's dimensions.
                if (x1 < 1) { x1 = 1; x2 = bords; }
                if (x2 > largeur1) { x1 = largeur1 - bords + 1; x2 = largeur1; }
                if (y1 < 1) { y1 = 1; y2 = bords; }
                if (y2 > hauteur1) { y1 = hauteur1 - bords + 1; y2 = hauteur1; }

                double sky = 0, noise = 0, Imax = 0, flux = 0, moypx = 0, moypy = 0;
                int psfx = 0, psfy = 0, Dmax = 0, pctmax = 0, vx1 = 0;
				// compute_stat now reads imag2, so the peak found belongs to the moving image.
				if (!compute_stat(imag2, x1, y1, x2, y2,
				                  ref sky, ref noise, ref Imax, ref psfx, ref psfy, ref flux, ref Dmax, ref pctmax, ref moypx, ref moypy, ref vx1))
					return false;

                // Compute PSF center
                double mmx = psfx;
                double mmy = psfy;
                // The refinement box is built exactly as in the first pass, so both images are
                // measured the same way.
                x1 = (int)mmx - dimx / 2;
                x2 = x1 + dimx;
                y1 = (int)mmy - dimy / 2;
                y2 = y1 + dimy;
                if (x1 < 1) { x1 = 1; x2 = dimx; }
                // The same reference-size clamping applies to the refinement box of the moving
                // image.
                if (x2 > largeur1) { x1 = largeur1 - dimx + 1; x2 = largeur1; }
                if (y1 < 1) { y1 = 1; y2 = dimy; }
                if (y2 > hauteur1) { y1 = hauteur1 - dimy + 1; y2 = hauteur1; }

                double x = 0, y = 0;
                double psf_a = 0, psf_b = 0, psf_c = 0, psf_d = 0;
				// The refined center of point i in the moving image fills xx2 and yy2.
				if (!compute_psf(imag2, x1, y1, x2, y2, ref psf_a, ref psf_b, ref x, ref y, ref psf_c, ref psf_d))
					return false;

                xx2[i] = x;
                yy2[i] = y;
            }
            // Trouver la matrice de rotation
            double x_11 = xx1[0];
            // In these names, the first digit is the point number and the second is the image (1 =
            // reference, 2 = moving).
            double y_11 = yy1[0];
            double x_12 = xx2[0];
            double y_12 = yy2[0];
            double x_21 = xx1[1];
            double y_21 = yy1[1];
            double x_22 = xx2[1];
            double y_22 = yy2[1];
            double x_31 = xx1[2];
            double y_31 = yy1[2];
            double x_32 = xx2[2];
            double y_32 = yy2[2];

            MathUtil math = new MathUtil();

            
            // This is a row-major 3x3 matrix whose rows are [x, y, 1] for each reference point.
            // Solving a * [A, B, C] = moving x gives the map x2 = A*x1 + B*y1 + C. The three
            // points must not be collinear, otherwise the system has no unique solution.
            double [] a = new double [9];
            double [] b = new double [3];
            a[0] = x_11; a[1] = y_11; a[2] =  1;
            a[3] = x_21; a[4] = y_21; a[5] =  1;
            a[6] = x_31; a[7] = y_31; a[8] =  1;
            b[0] = x_12; b[1] = x_22; b[2] = x_32;
            // The solution is read back from b, which is then refilled for the second equation.
            math.SolveLin(a, b, 3, 1);
            double A = b[0],
            B = b[1],
            C = b[2];

            // 2e equation
            b[0] = y_12; b[1] = y_22; b[2] = y_32;
            // The same matrix a is passed again with the moving y coordinates. This gives D, E, F
            // for y2 = D*x1 + E*y1 + F.
            math.SolveLin(a, b, 3, 1);

            double D = b[0],
                   E = b[1],
                   F = b[2];

            // Saving the table
            AA = A;
            // The coefficients are handed back through the ref parameters so the caller can log
            // them.
            BB = B;
            CC = C;
            DD = D;
            EE = E;
            FF = F;

            // interpolateur selects 5 or 0 as the last argument of interpol_image.
            int ww = (interpolateur) ? 5 : 0;

            // A separate buffer the size of the pixel array receives the resampled values.
            // interpol_image reads imag2 throughout the loop, and writing in place would let later
            // samples read pixels that were already replaced.
            int[] table_pix_interpol = new int[imag2.pic.Length];
            int[] t = table_pix_interpol;
            int ii, jj;
            double dx, dy;
            int k = 0;

            // For each output pixel (ii, jj), the moving image is sampled at the position the
            // affine map gives. For example, A = 1, B = 0, C = 2.5, D = 0, E = 1, F = -1 makes
            // pixel (10, 20) read from (12.5, 19).
            for (jj = 0; jj < hauteur2; jj++)
            {
                for (ii = 0; ii < largeur2; ii++, k++)
                {
                    // k advances with ii inside jj, which follows a row-major pixel order of width
                    // largeur2.
                    dx = A * ii + B * jj + C;
                    dy = D * ii + E * jj + F;
                    interpol_image(dx, dy, ref imag2, ref t[k] , ww);
                }
            }

            // Only after the full pass are the buffer values copied into imag2's pixel array.
            for (int i = 0; i < imag2.pic.Length; i++)
                imag2.pic[i] = t[i];

            nom_entree = path + nom_out + Global.FITS;
            if (!muet)
            {
                if (Global.LANGUE == "FR")
                    txtOut.Text = txtOut.Text + "Sauvegarde de l'image " + nom_entree + "\r\n";
                else
                    txtOut.Text = txtOut.Text + "Save image " + nom_entree + "\r\n";

                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
            }

			// The resampled moving image is written under nom_out with its own header.
			if (!fileIO.writeFits32(nom_entree, imag2, header))
				return false;
            return true;
        }
		
        /// <summary>
        /// Méthode du GBH pour la soustraction du fond de ciel
        /// </summary>
        /// <param name="path">Répertoire de travail</param>
        /// <param name="image">Image à traiter</param>
        /// <param name="result">Nom de l'image résultat</param>
        /// <param name="ordre">Ordre (1 à 6) de l'ajustement</param>
        public bool subsky(string path, string image, string result, int ordre,
			               ref int nb_valid, ref FITS_2D header)
		{
            // Two small grids of random boxes are drawn. The first sets a noise scale as the
            // median spread of 300 boxes. The second keeps up to 5000 box means whose spread stays
            // below four times that scale. A surface of the chosen order is fitted to those
            // points, saved as @synthe, and combined with the input by AddDif.
            try	{
                // Only orders 1 to 6 pass. Any other value returns false before the file is read.
                if (ordre < 1 || ordre > 6)	{
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("L'ordre de l'ajustement est incorrect (choisir entre 1 et 6).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Unvalid fitting order (choose value between 1 and 6).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                FileIO fileIO = new FileIO();

                // The input is read from path plus the given name plus Global.FITS.
                string nom_entree = path + image + Global.FITS;
                IMAGE level;
                level.pic = null;
                level.date = null;
                level.imax = 0;
                level.jmax = 0;
                level.jd = 0;
                level.exposure = 0;
                level.sh = 4095;
                level.sb = 0;

                if (!fileIO.LoadImage(nom_entree, ref level, ref header))
					return false;

                // A eviter de modifier, sous peine de ne pas pouvoir avoir une bonne calibration des résidus
                int dimx = 6;
                int dimy = 6;

                // comprised between 3000 and 10000
                int nmaxpoints = 5000;

                // Threshold wrt noise
                double seuil = 4F;

                // One slot per draw is enough, because each of the nmaxpoints draws adds at most
                // one point.
                int[] x = new int[nmaxpoints];
                int[] y = new int[nmaxpoints];
                int[] v = new int[nmaxpoints];
                int largeur = level.imax;
                int hauteur = level.jmax;

                // Box centers are drawn from [dimx + 1, width - dimx - 2), since Random.Next
                // excludes its upper bound. With width 100 the center x runs from 7 to 91, so the
                // 13-pixel box spans 1 to 97.
                int larg = dimx + 1;
                int haut = dimy + 1;
                int xsup = largeur - dimx - 2;
                int ysup = hauteur - dimy - 2;

                // The first pass fills the first 300 slots of this array.
                double[] noise = new double[301];

                // An unseeded Random draws different boxes on each run, so the fit and nb_valid
                // can vary slightly. The same box can be drawn twice.
                Random rand = new Random();
                int size = largeur * hauteur;
                double somme_pix = 0;
                // The mean of all pixels, truncated to an integer, is the reference level for the
                // acceptance tests below.
                for (int i = 0; i < size; i++)
                    somme_pix = somme_pix + level.pic[i];
                // size is width times height, so an image with no pixels divides by zero here.
                int moy_pix = (int)(somme_pix / size);

                // detect points where noise and small and values far from mean
                for (int i = 0; i < 300; i++)
                {
                    // The first pass only measures spread. No box is rejected at this stage.
                    int x1 = rand.Next(larg, xsup);
                    int y1 = rand.Next(haut, ysup);

                    int x2 = x1 - dimx;
                    int x3 = x1 + dimx;
                    int y2 = y1 - dimy;
                    int y3 = y1 + dimy;

                    // computation of std in a square field of 2*(dimx+1)*(dimy+1) pixels
                    double sigm = 0, mean = 0;
                    // calc_sig_moy fills sigm and mean for the box from (x2, y2) to (x3, y3), and
                    // sigm is recorded for the median.
                    calc_sig_moy(level, x2, y2, x3, y3, ref sigm, ref mean);
                    noise[i] = sigm;
                }


                // The median of the recorded spreads is the noise scale. A few boxes sitting on
                // stars barely move it.
                double seuil2 = hmedian(ref noise);

                // electronic noise: 1 electron, shot noise=sqrt(nb electrons/pixel)
                int nb_val = 0;
                double mean_val = 0;

                // The second pass keeps box means as fit points. Their count depends on how many
                // boxes pass the tests.
                for (int i = 0; i < nmaxpoints; i++)
                {
                    int x1 = rand.Next(larg, xsup);
                    int y1 = rand.Next(haut, ysup);

                    int x2 = x1 - dimx;
                    int x3 = x1 + dimx;
                    int y2 = y1 - dimy;
                    int y3 = y1 + dimy;

                    double sigm = 0, mean = 0;

                    calc_sig_moy(level, x2, y2, x3, y3, ref sigm, ref mean);

                    // A box is kept when its spread is under four times the median, its mean is
                    // under 65535 plus the image mean, and its mean is within 5000 of the image
                    // mean. With median 12 the spread limit is 48, so a box with sigm 30 and mean
                    // 1300 in an image of mean 1200 is kept.
                    if ((sigm < (seuil * seuil2)) && (mean < 65535 + moy_pix) && (Math.Abs(mean - moy_pix) < 5000))
                    {
                        int z = nb_val;
                        // Coordinates are stored one lower than the drawn center, and the mean is
                        // rounded to the nearest integer.
                        x[z] = x1 - 1;
                        y[z] = y1 - 1;
                        v[z] = (int)(mean + 0.5);
                        nb_val++;
                        mean_val += mean;
                    }
                }

                int npar;
                // The number of model terms grows by two per order from 3 at order 1. Orders 5 and
                // 6 both give 11 terms through the default branch.
                switch (ordre)
                {
                    case 1: npar = 3; break;
                    case 2: npar = 5; break;
                    case 3: npar = 7; break;
                    case 4: npar = 9; break;
                    case 5: npar = 11; break;
                    default: npar = 11;
                        break;
                }

                // fitting parameters corrected
                double[] xx = new double[nb_val];
                double[] yy = new double[nb_val];
                double[] vv = new double[nb_val];
                // Only the nb_val accepted points are copied into arrays of that exact length for
                // the fit.
                for (int i = 0; i < nb_val; i++)
                {
                    xx[i] = x[i];
                    yy[i] = y[i];
                    vv[i] = v[i];
                }

                // status and delt are filled by fmodele. delt has one row per point and one column
                // per model term.
                double[] status = new double[nb_val];

                double[,] delt = new double[nb_val, npar];
                double[] a = new double[nb_val];
                double[] wght = new double[npar];

                // Each point gets 1 in a, so all points enter the fit on equal terms.
                for (int i = 0; i < nb_val; i++)
                    a[i] = 1;

                MathLib mathLib = new MathLib();
                // fmodele prepares the design data, GeneralLeastSquare puts the term coefficients
                // in wght, and SyntheImage builds the model from them. level is a struct passed by
                // value, so SyntheImage can change only the content of its pixel array.
                mathLib.fmodele(npar, xx, yy, vv, delt, status);
                mathLib.GeneralLeastSquare(status, a, delt, nb_val, npar, wght);
                mathLib.SyntheImage(npar, level, wght);

                // The model is written under the fixed name @synthe in the working directory,
                // replacing any earlier model file.
                string nom_sortie = path + "@synthe" + Global.FITS;
                if (!fileIO.writeFits32(nom_sortie, level, header))
					return false;

				// AddDif combines the input image with @synthe using factor 1 and writes the named
				// result.
				AddDif(path, image, "@synthe", 1, result, ref header);

                // The caller gets the number of accepted points, which is the number of samples
                // the fit was based on.
                nb_valid = nb_val;
                return true;
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e); return false; }
		}

        /// <summary>
        /// Méthode du GBH avec masque donné pour la soustraction du fond de ciel
        /// </summary>
        /// <param name="path">Répertoire de travail</param>
        /// <param name="image">Image à traiter</param>
        /// <param name="masque">Masque de l'image à traiter</param>
        /// <param name="result">Nom de l'image résultat</param>
        /// <param name="ordre">Ordre (1 à 6) de l'ajustement</param>
        public bool subsky(string path, string image, string masque, string result, int ordre,
			               ref int nb_valid, ref FITS_2D header)
		{
            // This is the same background fit as above, but every box center must fall on a mask
            // pixel equal to 255. The median noise comes only from such boxes. The mean-distance
            // test of 5000 is not applied when points are kept.
            try	{
                if (ordre < 1 || ordre > 6)	{
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("L'ordre de l'ajustement est incorrect (choisir entre 1 et 6).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Unvalid fitting order (choose value between 1 and 6).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                FileIO fileIO = new FileIO();

                string nom_entree = path + image + Global.FITS;
                IMAGE level;
                level.pic = null;
                level.date = null;
                level.imax = 0;
                level.jmax = 0;
                level.jd = 0;
                level.exposure = 0;
                level.sh = 4095;
                level.sb = 0;


				// The image header is loaded first. The mask's load then replaces header, and that
				// header is the one written with @synthe.
				if (!fileIO.LoadImage(nom_entree, ref level, ref header))
					return false;

                // Chargement du masque
                nom_entree = path + masque + Global.FITS;
                // The mask is a separate image read from the same directory.
                IMAGE mask;
                mask.pic = null;
                mask.date = null;
                mask.imax = 0;
                mask.jmax = 0;
                mask.jd = 0;
                mask.exposure = 0;
                mask.sh = 4095;
                mask.sb = 0;


				// The mask is indexed with the image width below, so it must have the same
				// dimensions as the image.
				if (!fileIO.LoadImage(nom_entree, ref mask, ref header))
					return false;

                // A eviter de modifier, sous peine de ne pas pouvoir avoir une bonne calibration des résidus
                int dimx = 6;
                int dimy = 6;

                // comprised between 3000 and 10000
                int nmaxpoints = 5000;

                // Threshold wrt noise
                double seuil = 4F;

                int[] x = new int[nmaxpoints];
                int[] y = new int[nmaxpoints];
                int[] v = new int[nmaxpoints];
                int largeur = level.imax;
                int hauteur = level.jmax;

                int larg = dimx + 1;
                int haut = dimy + 1;
                int xsup = largeur - dimx - 2;
                int ysup = hauteur - dimy - 2;

                double[] noise = new double[301];

                Random rand = new Random();
                int size = largeur * hauteur;
                double somme_pix = 0l;
                for (int i = 0; i < size; i++)
                    somme_pix = somme_pix + level.pic[i];
                int moy_pix = (int)(somme_pix / size);

                // Calcul le seuil avec le masque donnée
                int count = 0;
                // Only draws whose center hits an allowed mask pixel are measured. count tells how
                // many of the 300 slots were filled.
                for (int i = 0; i < 300; i++)
                {
                    int x1 = rand.Next(larg, xsup);
                    int y1 = rand.Next(haut, ysup);
                    // Row-major index of the drawn center, using the image width.
                    int position = y1 * largeur + x1;
                    if (mask.pic[position] == 255)
                    {

                        int x2 = x1 - dimx;
                        int x3 = x1 + dimx;
                        int y2 = y1 - dimy;
                        int y3 = y1 + dimy;

                        double sigm = 0, mean = 0;
                        calc_sig_moy(level, x2, y2, x3, y3, ref sigm, ref mean);
                        noise[count] = sigm;
                        count++;
                    }
                }

                // With fewer than 10 usable boxes the median is judged too weak, and the method
                // stops with an error message.
                if (count < 10)
                {
                    if (Global.LANGUE == "FR")
                        MessageBox.Show("Trop de points masqués (voir le fichier image @mask).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show("Too many points masked (see the image file @mask).", Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Copying the first count entries keeps unfilled zero slots out of the median.
                double[] tmp = new double[count];
                for (int i = 0; i < count; i++)
                    tmp[i] = noise[i];

                // The median over masked boxes only becomes the noise scale for the second pass.
                double seuil2 = hmedian(ref tmp);

                // electronic noise: 1 electron, shot noise=sqrt(nb electrons/pixel)
                int nb_val = 0;
                double mean_val = 0;

                // Draws landing on excluded mask pixels are skipped without being replaced, so
                // nb_val can be well below nmaxpoints.
                for (int i = 0; i < nmaxpoints; i++)
                {
                    int x1 = rand.Next(larg, xsup);
                    int y1 = rand.Next(haut, ysup);

                    int x2 = x1 - dimx;
                    int x3 = x1 + dimx;
                    int y2 = y1 - dimy;
                    int y3 = y1 + dimy;
                    double sigm = 0, mean = 0;
                    // Only the center pixel is checked, so a box can still overlap excluded pixels
                    // near its center.
                    int position = y1 * largeur + x1;
                    if (mask.pic[position] == 255)
                    {
                        calc_sig_moy(level, x2, y2, x3, y3, ref sigm, ref mean);

                        // Here a box needs only a spread under four times the median and a mean
                        // under 65535 plus the image mean.
                        if ((sigm < (seuil * seuil2)) && (mean < 65535 + moy_pix))
                        {
                            int z = nb_val;
                            x[z] = x1 - 1;
                            y[z] = y1 - 1;
                            v[z] = (int)(mean + 0.5);
                            nb_val++;
                            mean_val += mean;
                        }
                    }
                }

                // The order maps to the same term counts as in the unmasked version, with orders 5
                // and 6 giving 11.
                int npar;
                switch (ordre)
                {
                    case 1: npar = 3; break;
                    case 2: npar = 5; break;
                    case 3: npar = 7; break;
                    case 4: npar = 9; break;
                    case 5: npar = 11; break;
                    default: npar = 11;
                        break;
                }

                // fitting parameters corrected
                double[] xx = new double[nb_val];
                double[] yy = new double[nb_val];
                double[] vv = new double[nb_val];
                for (int i = 0; i < nb_val; i++)
                {
                    xx[i] = x[i];
                    yy[i] = y[i];
                    vv[i] = v[i];
                }

                double[] status = new double[nb_val];

                double[,] delt = new double[nb_val, npar];
                double[] a = new double[nb_val];
                double[] wght = new double[npar];

                for (int i = 0; i < nb_val; i++)
                    a[i] = 1;

                MathLib mathLib = new MathLib();
                // The fitting calls are the same sequence as in the unmasked version, run on the
                // masked sample.
                mathLib.fmodele(npar, xx, yy, vv, delt, status);
                mathLib.GeneralLeastSquare(status, a, delt, nb_val, npar, wght);
                mathLib.SyntheImage(npar, level, wght);

                string nom_sortie = path + "@synthe" + Global.FITS;
                // The model overwrites @synthe in the working directory.
                if (!fileIO.writeFits32(nom_sortie, level, header))
					return false;

				// The result is built from the input and @synthe with factor 1, as in the other
				// overload.
				AddDif(path, image, "@synthe", 1, result, ref header);

                // nb_valid returns the number of masked points that passed the tests.
                nb_valid = nb_val;
                return true;
            }
            catch (Exception e) { MessageBox.Show("Erreur : " + e); return false; }

        }


    }   // class Processing

}   // namespace dalsavan
