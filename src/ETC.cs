/*
 * Estimates, for each wavelength band, how many photo-electrons a star gives on a camera behind a
 * telescope and spectrograph, and the resulting signal-to-noise ratio. Each stage's table and the
 * final rows are written into a WinForms TextBox. Compute_ETC_UVEX works on seven bands whose
 * tables are all written inline. Compute_ETC_Alpy works on five bands and fills its tables through
 * the private helpers, choosing the telescope and spectrograph tables by integer codes. Both
 * follow a similar chain: source flux, conversion to photons, atmosphere, collecting area and
 * telescope throughput, slit loss from slit_efficiency (built on errf), spectrograph and detector
 * efficiency, then noise and SNR. The helpers fill caller-allocated arrays by index, so those
 * arrays need at least five elements.
 */
using System;
using System.Windows.Forms;

namespace dalsavan
{
    /// <summary>
    /// Has no fields. Each public method first clears txtOut and then rebuilds the report. It
    /// returns true on success, or false after showing any caught exception's message in a
    /// MessageBox.
    /// </summary>
    class ETC
    {

        /// <summary>
        /// Takes no physical inputs: integration time, optics, magnitudes and all seven-band tables
        /// are local constants. Every array is indexed 0..6 in the order of lambda, from 7500 Å
        /// down to 3500 Å, and every loop assumes exactly seven entries.
        /// </summary>
        public bool Compute_ETC_UVEX(TextBox txtOut)
        {
            try
            {
                double integration_time = 12000; // s
                double diametre_pupille = 14; // cm
                double magnitude;
                // The reference flux is rescaled from magnitude to magnitude_cible only at the ADU
                // and electron steps. With 6.99 and 16.59 the factor is 10^(0.4·(6.99−16.59)) =
                // 10^−3.84 ≈ 1.45e−4.
                double magnitude_cible = 16.59d;
                double A = 20d; // cm, diamètre du télescope
                // Passed to slit_efficiency in its focal-ratio position, together with
                // largeur_dispo as the width and seeing in arcsec.
                double ouvert_fente = 5;
                double epsilon = 0.34;

                // factor
                double vignetage = 0.78;

                // alpy factor
                double largeur_dispo = 35; // mm
                double seeing = 3; // Arcsec
                double ron_ccd = 2;
                double nb_pix_extraction = 12; // approximativement
                double taille_pixel = 4.6;

                // Clearing first means each run's report replaces the previous one instead of
                // being appended to it.
                txtOut.Text = "";

                //Wavelengths
                double[] lambda = new double[7];
                double[] flux = new double[7];
                lambda[0] = 7500.0d;
                lambda[1] = 6500.0d;
                lambda[2] = 5500.0d;
                lambda[3] = 4500.0d;
                lambda[4] = 4000.0d;
                lambda[5] = 3800.0d;  // bande U
                lambda[6] = 3500.0d;  // bande UV


                magnitude = 6.99d;

                // SED avec CorA

                flux[0] = 1.85e-12;
                flux[1] = 3.16e-12;
                flux[2] = 5.71e-12;
                flux[3] = 1.19e-11;
                flux[4] = 1.80e-11;
                flux[5] = 2.05e-11;
                flux[6] = 2.47e-11;

                // Throughput instrument et dispo
                double[] QE = new double[7];
                QE[0] = 0.172800e0;
                QE[1] = 0.320760e0;
                QE[2] = 0.472800e0;
                QE[3] = 0.584100e0;
                QE[4] = 0.451200e0;
                QE[5] = 0.327560e0;
                QE[6] = 0.130340e0;


                //throughput atmosphere
                double[] transmission_atmosphere = new double[7];
                transmission_atmosphere[0] = 0.912e0;
                transmission_atmosphere[1] = 0.884e0;
                transmission_atmosphere[2] = 0.826e0;
                transmission_atmosphere[3] = 0.717e0;
                transmission_atmosphere[4] = 0.612e0;
                transmission_atmosphere[5] = 0.557e0;
                transmission_atmosphere[6] = 0.455e0;

                //ThorCam Sensitivity
                double[] thorcam =  new double[7];
                thorcam[0] = 2.42e0;
                thorcam[1] = 2.42e0;
                thorcam[2] = 2.42e0;
                thorcam[3] = 2.42e0;
                thorcam[4] = 2.42e0;
                thorcam[5] = 2.42e0;
                thorcam[6] = 2.42e0;


                for (int ll = 0; ll < 7; ll++)
                {
                    txtOut.Text = txtOut.Text + "Flux = " + flux[ll].ToString("0.00E00") + "\r\n";
                }
                // Moving the caret to the end and scrolling keeps the newest lines visible.
                // DoEvents lets the form repaint between stages of this synchronous calculation.
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                //No of Photons
                for (int ll = 0; ll < 7; ll++)
                {
                    // Divides the energy flux by the photon energy hc/λ, turning it into a photon
                    // rate. The result overwrites flux in place, so every later step works on
                    // photon rates.
                    flux[ll] = flux[ll] * lambda[ll] / 1.986e-8d; // h.c en cgs, lambda en Angstrom
                }
                txtOut.Text = txtOut.Text + "Test - hors atmo (5500 A) : " + flux[2].ToString() + "\r\n";

                for (int ll = 0; ll < 7; ll++)
                {
                    // Applies the per-band atmospheric transmission in place; at 5500 Å the photon
                    // rate is multiplied by 0.826.
                    flux[ll] = flux[ll] * transmission_atmosphere[ll];
                }

               

                //Telescope Througput
                double[] throughput_tel = new double[7];
                // Each band's factor is squared, so for example 0.92² ≈ 0.846 at 5500 Å.
                throughput_tel[0] = Math.Pow(0.86d, 2.0d);
                throughput_tel[1] = Math.Pow(0.91d, 2.0d);
                throughput_tel[2] = Math.Pow(0.92d, 2.0d);
                throughput_tel[3] = Math.Pow(0.89d, 2.0d);
                throughput_tel[4] = Math.Pow(0.85d, 2.0d);
                throughput_tel[5] = Math.Pow(0.86d, 2.0d);
                throughput_tel[6] = Math.Pow(0.89d, 2.0d);


                txtOut.Text = txtOut.Text + "Transmission télescope" + "\r\n";
                for (int ll = 0; ll < 7; ll++)
                {
                    txtOut.Text = txtOut.Text + throughput_tel[ll].ToString("0.00") + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Flux vs surface
               
                double surface = Math.PI * A * A / 4.0d * (1.0d - epsilon *epsilon); // cm2
                // surface is the clear area for A = 20 cm and epsilon = 0.34: π·400/4·(1−0.1156) ≈
                // 277.8 cm². Each band is multiplied by that area, its squared telescope factor
                // and the fixed vignetage of 0.78.
                for (int ll = 0; ll < 7; ll++)
                {
                    flux[ll] = flux[ll] * surface * throughput_tel[ll] * vignetage;
                }
                txtOut.Text = txtOut.Text + "Test - flux sur fente (5500 A) : " + flux[2].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "Test - surface : " + surface.ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "Test - transmission télescope : " + throughput_tel[2].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "Test - transmission atmo (5500 A) : " + transmission_atmosphere[2].ToString() + "\r\n";

                // With width 35, diameter 20, focal value 5 and seeing 3, plate_scale is 1e6 and
                // the slit spans about 7.22 arcsec. errf(0.8326·7.22/3) ≈ errf(2.00) ≈ 0.995, so
                // almost no light is lost at the slit.
                double geom_fente = slit_efficiency(largeur_dispo, A, ouvert_fente, seeing);
                txtOut.Text = txtOut.Text + "Tranmission fente géo : " + geom_fente.ToString("0.000") + "\r\n";

                // Alpy Throughput
                double[] throughput_alpy = new double[7] {   Math.Pow(0.955,1)  *  Math.Pow(0.86,2)  *  Math.Pow(0.982,2) *  0.35      ,
                                                             Math.Pow(0.960,1)  *  Math.Pow(0.91,2)  *  Math.Pow(0.985,2) *  0.49      ,
                                                             Math.Pow(0.947,1)  *  Math.Pow(0.92,2)  *  Math.Pow(0.987,2) *  0.65      ,
                                                             Math.Pow(0.887,1)  *  Math.Pow(0.89,2)  *  Math.Pow(0.983,2) *  0.71      ,
                                                             Math.Pow(0.912,1)  *  Math.Pow(0.85,2)  *  Math.Pow(0.976,2) *  0.65      ,
                                                             Math.Pow(0.851,1)  *  Math.Pow(0.86,2)  *  Math.Pow(0.973,2) *  0.57      ,
                                                             Math.Pow(0.59,1)   *  Math.Pow(0.88,2)  *  Math.Pow(0.96,2)  *  0.51    };

                // Each throughput_alpy entry multiplies one plain factor, two squared factors and
                // a final per-band factor. At 5500 Å this gives 0.947·0.92²·0.987²·0.65 ≈ 0.508.
                txtOut.Text = txtOut.Text + "Transmission spectrographe " + "\r\n";
                for (int ll = 0; ll < 7; ll++)
                {
                    txtOut.Text = txtOut.Text + throughput_alpy[ll].ToString("0.000") + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                // Photon* Camera
                for (int ll = 0; ll < 7; ll++)
                {
                    // Multiplies in the constant thorcam factor (2.42 in every band), the
                    // spectrograph throughput and the slit fraction. Quantum efficiency is not
                    // applied here; it only enters at the photo-electron step below.
                    flux[ll] = flux[ll] * thorcam[ll] * throughput_alpy[ll] * geom_fente;
                }
                txtOut.Text = txtOut.Text + "Rendement quantique " + "\r\n";
                for (int ll = 0; ll < 7; ll++)
                {
                    txtOut.Text = txtOut.Text + QE[ll].ToString("0.000") + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                txtOut.Text = txtOut.Text + "Thoughput " + "\r\n";
                double[] flux2 = new double[7];
                for (int ll = 0; ll < 7; ll++)
                {
                    // flux2 combines only the dimensionless efficiencies (telescope, spectrograph,
                    // QE, slit and vignetage) and is only written to the report. Neither the
                    // atmosphere nor the thorcam factor is part of it.
                    flux2[ll] = throughput_tel[ll] * throughput_alpy[ll] * QE[ll] * geom_fente * vignetage;
                    txtOut.Text = txtOut.Text + flux2[ll].ToString("0.000") + "\r\n";
                }
                txtOut.Text = txtOut.Text + "Décomposition " + "\r\n";
                txtOut.Text = txtOut.Text + "Télescope = " + throughput_tel[2].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "spectro = " + throughput_alpy[2].ToString() + "\r\n";
                txtOut.Text = txtOut.Text + "Vignetage = " + vignetage.ToString() + "\r\n";


                // Nombre de photo-electrons total
                double[] nb_phe_tot = new double[7];

                double gain_camera = 0.475d;
                // ron_cam = 1.3·√2 ≈ 1.84 e− and dark = 0.0056·2 = 0.0112 per second, both derived
                // from ron_ccd. seeing_square multiplies the noise below.
                double ron_cam = 1.3d * Math.Sqrt(ron_ccd);
                double dark = 0.0056d * ron_ccd;
                double seeing_square = 0.64d;

                for (int ll = 0; ll < 7; ll++)
                {
                    // Photo-electrons over 12000 s, still at the reference magnitude and not yet
                    // at the target one.
                    nb_phe_tot[ll] = flux[ll] * QE[ll] * integration_time;
                }

                txtOut.Text = txtOut.Text + "Photoélectrons  " + "\r\n";
                for (int ll = 0; ll < 7; ll++)
                {
                    txtOut.Text = txtOut.Text + nb_phe_tot[ll].ToString("0") + "\r\n";
                }

                // Nombre d'ADU détectés
                double[] nombre_adu = new double[7];

                for (int ll = 0; ll < 7; ll++)
                {
                    // Uses the still-unscaled nb_phe_tot, applies the magnitude factor itself and
                    // divides by the 0.475 gain. This loop must run before the in-place rescale in
                    // the N_Objet loop, or the factor would be applied twice.
                    nombre_adu[ll] = nb_phe_tot[ll] * Math.Pow(10.0d, 0.4d * (magnitude - magnitude_cible)) / gain_camera;
                }



                // Nombre de e- de Background
                double back_pixel = dark * integration_time;
                // At 0.0112 per second over 12000 s, back_pixel is 134.4 e− per pixel.
                txtOut.Text = txtOut.Text + "N_Dark (par pixel) = "+ back_pixel.ToString("0.000E00") + "  e-" + "\r\n";
                txtOut.Text = txtOut.Text + "RON (par pixel)= " + ron_cam.ToString("0.000E00") + "  e-" + "\r\n";

                // Nombre de e- de l'objet
                for (int ll = 0; ll < 7; ll++)
                {
                    // Rescales nb_phe_tot in place to the target magnitude. From here on it holds
                    // the object's electrons used for noise and SNR.
                    nb_phe_tot[ll] = nb_phe_tot[ll] * Math.Pow(10.0d, 0.4d * (magnitude - magnitude_cible));
                    txtOut.Text = txtOut.Text + "N_Objet (e-) = " + nb_phe_tot[ll].ToString("0.00") + "  e-" + "\r\n";
                }

              


                // Nombre de et- total dans les pixels
                double[] noise = new double[7] { 0.0d, 0.0d, 0.0d, 0.0d, 0, 0, 0 };

                for (int ll = 0; ll < 7; ll++)
                {
                    // noise starts at zero, so its own term adds nothing. The variance sums object
                    // electrons, dark current over nb_pix_extraction pixels, and read noise
                    // squared times nb_pix_extraction and diametre_pupille. The square root is
                    // then scaled by seeing_square; for example, the dark term is 0.0112·12000·12
                    // = 1612.8 e−.
                    noise[ll] = seeing_square * Math.Sqrt(nb_phe_tot[ll] + noise[ll] + dark * integration_time*nb_pix_extraction + ron_cam * ron_cam * nb_pix_extraction * diametre_pupille );
                    // Only the label depends on Global.LANGUE; any value other than "FR" gets the
                    // English text.
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + "Bruit (e-) = " + noise[ll].ToString("0.0") + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + "Noise (e-) = " + noise[ll].ToString("0.0") + "\r\n";
                    }

                }

                double[] snr = new double[7];
                for (int ll = 0; ll < 7; ll++)
                {
                    // The dark and read-noise terms are positive, so noise is never zero here and
                    // the division always gives a finite ratio.
                    snr[ll] = nb_phe_tot[ll] / noise[ll];
                }

                double[] snr2 = new double[7];
                for (int ll = 0; ll < 7; ll++)
                {
                    // SNR2 is SNR1 scaled by √taille_pixel = √4.6 ≈ 2.14.
                    snr2[ll] = Math.Sqrt(taille_pixel) * snr[ll];
                }

                for (int ll = 0; ll < 7; ll++)
                {
                    // Both branches build the same row: wavelength, ADU count, SNR1 and SNR2.
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + lambda[ll].ToString("0.0") + "   " + nombre_adu[ll].ToString("0.0") + "    SNR1 = " + snr[ll].ToString("0.00") + "    SNR2 = " + snr2[ll].ToString("0.00") + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + lambda[ll].ToString("0.0") + "   " + nombre_adu[ll].ToString("0.0") + "    SNR1 = " + snr[ll].ToString("0.00") + "    SNR2 = " + snr2[ll].ToString("0.00") + "\r\n";
                    }
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();


                return true;
            }
            catch (Exception E)
            {
                // Any exception from the steps above ends up here. Whatever part of the report was
                // already written stays in the box, and the caller receives false.
                MessageBox.Show("Erreur : " + E.Message);
                return false;
            }
        }

        /// <summary>
        /// magnitude scales the reference flux table, D is the aperture in cm (the area comes out
        /// in cm²), and epsilon enters as the area factor 1 − epsilon². type_telescope 0, 1 or 2
        /// selects the Newton, SCT or Cassegrain table. type_spectrographe 0 or 1 selects the Alpy
        /// or LISA table.
        /// </summary>
        public bool Compute_ETC_Alpy(double magnitude,
                                      double D,
                                      double F_Number,
                                      double epsilon,
                                      int type_telescope,
                                      int type_spectrographe,
                                       TextBox txtOut)
        {
            try
            {

                // At elevation 90° the airmass is exactly 1, so Transmission_Atmosphere returns
                // its base values unchanged.
                double elevation = 90.0d; // degree.
                double integration_time = 3600.0d; // 1 hour
                // mounting_difference and mascaret are plain multipliers: the first scales the
                // read-noise variance, the second scales SNR2.
                double mounting_difference = 6.0d;

                // alpy factor
                double largeur_dispo = 30d; // mm
                double seeing = 3; // Arcsec
                double ron_ccd = 4.0d;
                double taille_pixel = 12.0d;
                double mascaret = 2.1d;
            

                txtOut.Text = "";
                //Wavelengths
                double[] wavelength_ref = new double[5];
                double[] flux_from_source = new double[5];

                // Fills both arrays in place with five reference wavelengths and their fluxes,
                // already scaled to magnitude.
                Flux_Vega(flux_from_source, wavelength_ref, magnitude);

                for (int ll = 0; ll < 5; ll++)
                {
                    txtOut.Text = txtOut.Text + "Flux = " + flux_from_source[ll].ToString("0.00E00") + "\r\n";
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();

                for (int ll = 0; ll < 5; ll++)
                {
                    // Same photon conversion as in Compute_ETC_UVEX, done in place.
                    flux_from_source[ll] = flux_from_source[ll] * wavelength_ref[ll] / 1.986e-8d; // h.c en cgs, lambda en Angstrom
                }

                // Throughput atmosphere
                double[] transmission_atmosphere = new double[5];
                Transmission_Atmosphere(transmission_atmosphere, elevation);

                for (int ll = 0; ll < 5; ll++)
                {
                    flux_from_source[ll] = flux_from_source[ll] * transmission_atmosphere[ll];
                }
                //Throughput du télescope

                double[] throughput_tel = new double[5];
                // Potential Area
                double surface = Math.PI * D * D / 4.0d * (1.0d - epsilon * epsilon); // cm2
                //Obstruction
                if (type_telescope == 0)
                {
                    // If type_telescope is not 0, 1 or 2, throughput_tel keeps its zero initial
                    // values. Source and sky flux then become zero, so every SNR printed is zero.
                    Transmission_Newton(throughput_tel);
                }
                else
                    if (type_telescope == 1)
                    {
                        Transmission_SCT(throughput_tel);
                    }
                    else
                        if (type_telescope == 2)
                        {
                            Transmission_Cassegrain(throughput_tel);
                        }

                for (int ll = 0; ll < 5; ll++)
                {
                    // Unlike Compute_ETC_UVEX, no vignetting factor is applied here.
                    flux_from_source[ll] = flux_from_source[ll] * surface * throughput_tel[ll];
                }

                //Alpy Throughput
                double spec_efficiency = slit_efficiency(largeur_dispo, D, F_Number, seeing);
                // spec_efficiency comes from slit_efficiency with the 30 mm width, D, F_Number and
                // 3 arcsec seeing. dispersion and grandissement are then set by the chosen
                // spectrograph helper.
                double[] transmission_spec = new double[5];
                double[] dispersion = new double[5];
                double grandissement = 0d;
                // Alpy is called with vignetage 1.0, so its table is not reduced further. If
                // type_spectrographe is neither 0 nor 1, the transmission, dispersion and
                // grandissement all stay zero. The source flux then drops to zero, and the later
                // division by grandissement makes delta_aperture infinite, which leads to NaN in
                // the sky, noise and SNR.
                if (type_spectrographe == 0)
                {
                    Transmission_Alpy(transmission_spec, 1.0d, dispersion, ref grandissement);
                }
                else
                    if (type_spectrographe == 1)
                    {
                        Transmission_LISA(transmission_spec, dispersion, ref grandissement);
                    }
                for (int ll = 0; ll < 5; ll++)
                {
                    // Each band is multiplied by ron_ccd (4.0), the helper's dispersion value, the
                    // spectrograph transmission and the slit fraction. The same ron_ccd and
                    // dispersion product is applied to the sky background below.
                    flux_from_source[ll] = flux_from_source[ll] * ron_ccd * dispersion[ll] * transmission_spec[ll] * spec_efficiency;
                }

                //Atik460EX Sensitivity
                double[] flux_recu = new double[5];
                double[] quantum_eff = new double[5];
                double gain = 0d;
                double ron = 0d;
                double dark = 0d;
                double pixel = 0d;
                // The camera helper returns quantum_eff, gain, ron, dark and pixel. Its pixel
                // value of 4.54 also feeds delta_aperture.
                Camera_Atik460EX(quantum_eff, ref gain, ref ron, ref dark, ref pixel);
                for (int ll = 0; ll < 5; ll++)
                {
                    // Electrons over 3600 s. nombre_adu then divides by the 0.26 gain, so 1000 e−
                    // give about 3846 ADU.
                    flux_recu[ll] = flux_from_source[ll] * quantum_eff[ll] * integration_time;
                }

                double[] nombre_adu = new double[5];

                for (int ll = 0; ll < 5; ll++)
                {
                    nombre_adu[ll] = flux_recu[ll] / gain;
                }

                // Pavage du ciel en pixel

                double plate_scale = 10000.0 * F_Number * D;
                // Converts the slit width to arcsec with plate_scale = 10000·F_Number·D, the same
                // way slit_efficiency does.
                double delta_slit = 180.0d / Math.PI * largeur_dispo / plate_scale * 3600.0d; //arcsec
                // Angular length covered by taille_pixel pixels of size pixel, scaled by ron_ccd
                // and divided by grandissement. grandissement must be nonzero, which only the two
                // spectrograph helpers ensure.
                double delta_aperture = 180.0d / Math.PI * taille_pixel * pixel * ron_ccd / grandissement / plate_scale * 3600.0d; //arcsec
                // The product is the sky area in arcsec² whose background is counted in the
                // extraction.
                double surface_on_sky = delta_slit * delta_aperture; // arcsec^2

                //Fond de ciel
                double[] background_sky = new double[5];
                // Flag 0 selects the dark-sky table. Its values are per arcsec², so they are
                // multiplied by surface_on_sky next.
                Brillance_Ciel(background_sky, 0);
                for (int ll = 0; ll < 5; ll++)
                {
                    background_sky[ll] = background_sky[ll] * surface_on_sky;
                }

              

                // Transmission télescope
                for (int ll = 0; ll < 5; ll++)
                {
                    // The sky passes the same area, telescope, ron_ccd, dispersion and
                    // spectrograph factors as the source, but not the atmosphere or
                    // spec_efficiency.
                    background_sky[ll] = background_sky[ll] * surface * throughput_tel[ll];
                }

                // Transmission spectro
                for (int ll = 0; ll < 5; ll++)
                {
                    background_sky[ll] = background_sky[ll] * ron_ccd * dispersion[ll] * transmission_spec[ll];
                }

                 // Efficacité de détection
                double[] sky_bkg_pixel = new double[5];
                for (int ll = 0; ll < 5; ll++)
                {
                    sky_bkg_pixel[ll] = background_sky[ll] * quantum_eff[ll] * integration_time;
                }

                // Noise
                double[] noise = new double[5];
                for (int ll = 0; ll < 5; ll++)
            {
                    // The variance adds object electrons, sky electrons, dark current over
                    // taille_pixel pixels for the full exposure, and read noise squared times
                    // taille_pixel and mounting_difference. With the Atik values the dark term is
                    // 0.0013·3600·12 ≈ 56.2 and the read term is 5.1²·12·6 ≈ 1872.7.
                    noise[ll] = Math.Sqrt(flux_recu[ll] + sky_bkg_pixel[ll] + dark * integration_time * taille_pixel + ron * ron * taille_pixel * mounting_difference);
                }

                // Signal to Noise
                double[] snr = new double[5];
                for (int ll = 0; ll < 5; ll++)
                {
                    snr[ll] = flux_recu[ll] / noise[ll];
                }

                double[] snr2 = new double[5];
                for (int ll = 0; ll < 5; ll++)
                {
                    // SNR2 is SNR1 times √2.1 ≈ 1.449.
                    snr2[ll] = Math.Sqrt(mascaret) * snr[ll];
                }


                for (int ll = 0; ll < 5; ll++)
                {
                    // Both branches build the same row: wavelength, ADU, SNR1 and SNR2.
                    if (Global.LANGUE == "FR")
                    {
                        txtOut.Text = txtOut.Text + wavelength_ref[ll].ToString("0.0") 
                                                  + "   " + nombre_adu[ll].ToString("0.0") 
                                                  + "    SNR1 = " + snr[ll].ToString("0.00") 
                                                  + "    SNR2 = " + snr2[ll].ToString("0.00") 
                                                  + "\r\n";
                    }
                    else
                    {
                        txtOut.Text = txtOut.Text + wavelength_ref[ll].ToString("0.0") 
                                                  + "   " + nombre_adu[ll].ToString("0.0") 
                                                  + "    SNR1 = " + snr[ll].ToString("0.00") 
                                                  + "    SNR2 = " + snr2[ll].ToString("0.00") 
                                                  + "\r\n";
                    }
                }
                txtOut.SelectionStart = txtOut.TextLength;
                txtOut.ScrollToCaret();
                Application.DoEvents();
                return true;
            }
            catch (Exception E)
            {
                MessageBox.Show("Erreur : " + E.Message);
                return false;
            }
        }

        
        /// <summary>
        /// Writes five reference fluxes and wavelengths into the caller's arrays, then scales every
        /// flux by 10^(−0.4·magnitude). Magnitude 0 leaves the table unchanged; magnitude 5 divides
        /// it by 100.
        /// </summary>
        private void Flux_Vega(double[] flux, double[] lambda, double magnitude)
        {
            // Vega
            flux[0] = 1.39e-9;
            flux[1] = 2.13e-9;
            flux[2] = 3.57e-9;
            flux[3] = 6.43e-9;
            flux[4] = 8.00e-9;
            lambda[0] = 7500.0d;
            lambda[1] = 6500.0d;
            lambda[2] = 5500.0d;
            lambda[3] = 4500.0d;
            lambda[4] = 3850.0d;

            for (int ll = 0; ll < 5; ll++)
            {
                flux[ll] = flux[ll] * Math.Pow(10.0d , -0.4d * magnitude);
            }
        }

        /// <summary>
        /// Converts elevation to a zenith angle and takes the airmass as its secant. A cubic
        /// correction in (airmass − 1) is applied, and each band's base value is raised to the
        /// result. At 90° the correction vanishes and the values stay 0.87…0.58. At 30°, airmass 2
        /// becomes 2 − 0.0018 − 0.0029 − 0.0008 ≈ 1.9945. Near 0° the cosine tends to zero and the
        /// airmass grows without bound.
        /// </summary>
        private void Transmission_Atmosphere(double[] transmission, double elevation)
        {
            double theta = (90.0d - elevation) * Math.PI / 180.0d;

            double airmass = 1.0d / Math.Cos(theta);

            double corrected_airmass = airmass - 0.0018167d * (airmass-1.0d) - 0.002875d * Math.Pow(airmass - 1.0d,2.0d) - 0.0008082d * Math.Pow(airmass - 1.0d,3.0d);

            transmission[0] = Math.Pow(0.87d, corrected_airmass);
            transmission[1] = Math.Pow(0.85d, corrected_airmass);
            transmission[2] = Math.Pow(0.80d, corrected_airmass);
            transmission[3] = Math.Pow(0.71d, corrected_airmass);
            transmission[4] = Math.Pow(0.58d, corrected_airmass);
        }
        
        
        /// <summary>
        /// Each band's factor is squared; index 2 gets 0.85² = 0.7225.
        /// </summary>
        private void Transmission_Newton(double[] transmission)
        {
            transmission[0] = Math.Pow(0.80d, 2.0d);
            transmission[1] = Math.Pow(0.83d, 2.0d);
            transmission[2] = Math.Pow(0.85d, 2.0d);
            transmission[3] = Math.Pow(0.84d, 2.0d);
            transmission[4] = Math.Pow(0.74d, 2.0d);
        }

        /// <summary>
        /// Newton's squared factors times a second squared factor per band; index 2 gives
        /// 0.7225·0.986² ≈ 0.702.
        /// </summary>
        private void Transmission_Cassegrain(double[] transmission)
        {
            transmission[0] = Math.Pow(0.80d, 2.0d) * Math.Pow(0.982d, 2.0d);
            transmission[1] = Math.Pow(0.83d, 2.0d) * Math.Pow(0.985d, 2.0d);
            transmission[2] = Math.Pow(0.85d, 2.0d) * Math.Pow(0.986d, 2.0d);
            transmission[3] = Math.Pow(0.84d, 2.0d) * Math.Pow(0.983d, 2.0d);
            transmission[4] = Math.Pow(0.74d, 2.0d) * Math.Pow(0.972d, 2.0d);
        }

        /// <summary>
        /// Product of three squared per-band factors; index 2 gives 0.987²·0.95²·0.986² ≈ 0.855.
        /// </summary>
        private void Transmission_SCT(double[] transmission)
        {
            transmission[0] = Math.Pow(0.875d, 2.0d) * Math.Pow(0.89d, 2.0d) *  Math.Pow(0.982, 2.0d);
            transmission[1] = Math.Pow(0.985d, 2.0d) * Math.Pow(0.93d, 2.0d) *  Math.Pow(0.985, 2.0d);
            transmission[2] = Math.Pow(0.987d, 2.0d) * Math.Pow(0.95d, 2.0d) *  Math.Pow(0.986, 2.0d);
            transmission[3] = Math.Pow(0.980d, 2.0d) * Math.Pow(0.94d, 2.0d) *  Math.Pow(0.983, 2.0d);
            transmission[4] = Math.Pow(0.88d, 2.0d) * Math.Pow(0.86d, 2.0d) *   Math.Pow(0.972, 2.0d);
        }

        /// <summary>
        /// Fills transmission, dispersion and grandissement for the caller. The two powers of the
        /// same factor amount to its sixth power. Index 2 is 0.9·0.986⁶·0.225·vignetage ≈
        /// 0.186·vignetage, and grandissement is set to 1.
        /// </summary>
        private void Transmission_Alpy(double[] transmission, double vignetage, double[] dispersion, ref double grandissement)
        {
            double Tmir = 0.9d;

            // Spectrographe H13 avec Fibre
            transmission[0] = Tmir * Math.Pow(0.982, 4.0d) * Math.Pow(0.982d, 2.0d) * 0.121d * vignetage;
            transmission[1] = Tmir * Math.Pow(0.985, 4.0d) * Math.Pow(0.985d, 2.0d) * 0.175d * vignetage;
            transmission[2] = Tmir * Math.Pow(0.986, 4.0d) * Math.Pow(0.986d, 2.0d) * 0.225d * vignetage;
            transmission[3] = Tmir * Math.Pow(0.983, 4.0d) * Math.Pow(0.983d, 2.0d) * 0.368d * vignetage;
            transmission[4] = Tmir * Math.Pow(0.972, 4.0d) * Math.Pow(0.972d, 2.0d) * 0.164d * vignetage;

            //  Dispersion

            dispersion[0] = 2.26d;
            dispersion[1] = 2.39d;
            dispersion[2] = 2.48d;
            dispersion[3] = 2.51d;
            dispersion[4] = 2.49d;

            grandissement = 1.0d;


        }

        /// <summary>
        /// Same layout as Transmission_Alpy without a vignetage argument. Here the powers add up to
        /// an eighth power, and an extra per-band factor near 0.9 is included. Index 2 gives
        /// 0.9·0.91·0.986⁸·0.369 ≈ 0.270. grandissement 0.603 enlarges delta_aperture in the caller
        /// by 1/0.603 ≈ 1.66.
        /// </summary>
        private void Transmission_LISA(double[] transmission, double[] dispersion, ref double grandissement)
        {
            // Spectrographe avec Fibre
            double Tmir = 0.9d;
            transmission[0] = Tmir * 0.88d * Math.Pow(0.982d, 6.0d) * Math.Pow(0.982, 2.0d) * 0.173d;
            transmission[1] = Tmir * 0.90d * Math.Pow(0.985d, 6.0d) * Math.Pow(0.985, 2.0d) * 0.253d;
            transmission[2] = Tmir * 0.91d * Math.Pow(0.986d, 6.0d) * Math.Pow(0.986, 2.0d) * 0.369d;
            transmission[3] = Tmir * 0.90d * Math.Pow(0.983d, 6.0d) * Math.Pow(0.983, 2.0d) * 0.419d;
            transmission[4] = Tmir * 0.90d * Math.Pow(0.972d, 6.0d) * Math.Pow(0.972, 2.0d) * 0.140d;

            //  Dispersion
            dispersion[0] = 1.865d;
            dispersion[1] = 1.822d;
            dispersion[2] = 1.812d;
            dispersion[3] = 1.805d;
            dispersion[4] = 1.787d;


            grandissement = 0.603d;
        }
        /// <summary>
        /// Sets QE per band and the camera scalars through ref parameters; the caller's starting
        /// values are ignored.
        /// </summary>
        private void Camera_Atik460EX(double[] QE, ref double gain, ref double RON, ref double thermique, ref double pixel)
        {
            QE[0] = 0.42d;
            QE[1] = 0.65d;
            QE[2] = 0.76d;
            QE[3] = 0.72d;
            QE[4] = 0.60d;

            pixel = 4.54d;
            gain = 0.26d;
            RON = 5.1d;
            thermique = 0.0013d;


        }

        // photons /s /arcsec²
        private void Brillance_Ciel(double[] sky_background, int flag_moon)
        {
            // Dark
            if (flag_moon == 0)
            {
                // Every entry is multiplied by 10^(−0.4·os), and with os = 21.3 the factor is
                // about 3.0e−9. A flag other than 0, 1 or 2 leaves the array untouched, which for
                // a newly allocated array means all zeros.
                sky_background[0] = 830.0d;
                sky_background[1] = 440.0d;
                sky_background[2] = 1000.0d;
                sky_background[3] = 2400.0d;
                sky_background[4] = 5500.0d;

                double os = 21.3d;
                for (int ll = 0; ll < 5; ll++)
                {
                    sky_background[ll] = sky_background[ll] * Math.Pow(10.0d, -0.4d * os);
                }
            }
            else
                if (flag_moon == 1)
                {
                    // Flag 1 uses os = 20.7, a factor of about 5.2e−9.
                    sky_background[0] = 4000.0d;
                    sky_background[1] = 830.0d;
                    sky_background[2] = 1000.0d;
                    sky_background[3] = 2200.0d;
                    sky_background[4] = 4500.0d;

                    double os = 20.7d;
                    for (int ll = 0; ll < 5; ll++)
                    {
                        sky_background[ll] = sky_background[ll] * Math.Pow(10.0d, -0.4d * os);
                    }
                }
                else
                    // Pleine lune
                    if (flag_moon == 2)
                    {
                        // Flag 2 uses os = 18.0, giving 10^−7.2 ≈ 6.3e−8.
                        sky_background[0] = 7900.0d;
                        sky_background[1] = 1600.0d;
                        sky_background[2] = 1000.0d;
                        sky_background[3] = 1200.0d;
                        sky_background[4] = 2000.0d;

                        double os = 18.0d;
                        for (int ll = 0; ll < 5; ll++)
                        {
                            sky_background[ll] = sky_background[ll] * Math.Pow(10.0d, -0.4d * os);
                        }
                    }
        }

        /// <summary>
        /// Converts the slit width to arcsec via plate_scale = 10000·fratio·diametre and 180/π·3600
        /// arcsec per radian. It then returns errf(0.8326·width/seeing), which lies in [0, 1) for a
        /// non-negative width. A width equal to seeing gives errf(0.8326) ≈ 0.76.
        /// </summary>
        private double slit_efficiency(double largeur, double diametre, double fratio, double seeing)
        {
            double plate_scale = 10000.0d * fratio * diametre;
            double delta_slit = 180.0d / Math.PI * largeur / plate_scale * 3600.0d; //arcsec
            return errf(0.8326d * delta_slit / seeing);
        }

        /// <summary>
        /// Uses the same angular width as slit_efficiency but returns 1 −
        /// exp(−0.6931·(width/seeing)²); a width equal to seeing gives 0.5.
        /// </summary>
        private double hole_efficiency(double largeur, double diametre, double fratio, double seeing)
        {
            double plate_scale = 10000.0d * fratio * diametre;
            double delta_slit = 180.0d / Math.PI * largeur / plate_scale * 3600.0d; //arcsec
            return 1.0d - Math.Exp(-0.6931 * Math.Pow(delta_slit / seeing, 2.0d));
        }

        /// <summary>
        /// Approximates the error function. e is a polynomial-in-t expression for the complementary
        /// value at |x|, and the sign of x picks 1 − e or e − 1, so the result is odd in x. At x =
        /// 0, t = 1 and the exponent sums to nearly zero, so e ≈ 1 and the result is about 0.
        /// </summary>
        private double errf(double x)
        {
            double z = Math.Abs(x);
            double t = 1.0d / (1.0d + z / 2.0d);
            double e;
            e = t * Math.Exp(-z * z - 1.26551223d
                   + t * (1.00002368d + t * (.37409196d + t * (.09678418d + t * (-.18628806d + t * (.27886807d + t * (-1.13520398d + t * (1.48851587d + t * (-.82215223d + t * (0.17087277))))))))));
            if (x >= 0d) return 1.0d - e; else return e - 1.0d;
        }


    }
}
