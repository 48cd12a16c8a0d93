/*
 * Calibrates numbered FITS image sequences: it subtracts a reference image (as is or scaled by
 * exposure time), divides by a reference image scaled by its pixel total, hands cosmetic
 * correction to Cosmic_File, and builds a thresholded mask for a three-step subsky chain. Sequence
 * files are named path + prefix + index + Global.FITS for indices 1 to nombre, and every input is
 * checked for existence before any output is written. Progress is appended to the TextBox, and
 * failures show a MessageBox and return false. The rest are statistics and sort helpers (sigma
 * clipping, medians, sums, quicksort, paired sorts) over plain arrays.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace dalsavan
{
	/// <summary>
	/// Description of Processing.
	/// </summary>
	partial class Processing
	{
		public bool subsky_mask(string path, string image, string result, int ordre, int level, ref int nb_valid, ref FITS_2D header, TextBox txtOut)
		{
			if (!subsky(path, image, "@tmp", 2, ref nb_valid, ref header))
				return false;
			// make_mask reads path + "@tmp" + Global.FITS, so that file must exist after the first
			// call, and it writes "@mask", the name the third call receives.
			if (!make_mask(path, "@tmp", level,ref header, txtOut))
				return false;
			if (!subsky(path, image, "@mask", result, ordre, ref nb_valid, ref header))
				return false;
			return true;
		}
		
		public bool make_mask(string path, string entree, int level, ref FITS_2D header, TextBox txtOut)
		{
			try 
			{ 
				FileIO fileio = new FileIO();
				string filename = path+entree+Global.FITS;
				IMAGE buffer;
				// A struct local must be definitely assigned before it is passed by ref to
				// LoadImage, so these fields are set first.
				buffer.pic = null; buffer.date = null; buffer.imax = 0; buffer.jmax = 0;
				buffer.jd = 0; buffer.exposure = 0; buffer.sh = 4095; buffer.sb = 0;
				if (!fileio.LoadImage(filename, ref buffer, ref header))
					return false;
				int n = buffer.imax * buffer.jmax;
				for (int k = 0; k < n; k++)
				{
					// Bright pixels are masked out: with level 1000, a pixel of 1200 becomes 0,
					// while 800 or exactly 1000 becomes 255.
					if (buffer.pic[k] > level)
						buffer.pic[k] = 0;
					else
						buffer.pic[k] = 255;
				}
				filename = path+"@mask"+Global.FITS;
				if (!fileio.writeFits32(filename, buffer, header))
					return false;
				if (Global.LANGUE=="FR")
					txtOut.Text += "Ecriture de l'image masque : "+filename+"\r\n";
				else
					txtOut.Text += "Write image mask : "+filename+"\r\n";
				// Moving the caret to the end and calling DoEvents lets the log scroll and the
				// window repaint while the work runs on the UI thread.
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();		
				return true;
			}
			catch(Exception e)
			{
				MessageBox.Show("Erreur : "+e);
				return false;
			}
		}
		
		/// <summary>
		/// Subtracts one reference image, path_calib + entree2, pixel by pixel from each image path
		/// + entree1 + i and writes path + sortie + i for i from 1 to nombre.
		/// </summary>
		public bool Soust2D(string path, string path_calib, string entree1, string entree2, string sortie, int nombre, ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
		{
			try
			{
				IMAGE buffer1, buffer2;
				string file = path_calib+entree2+Global.FITS;
				// The reference and every sequence file are checked before any loading, so a
				// missing input stops the run before any output file is written.
				if (!File.Exists(file))
				{
					if (Global.LANGUE=="FR")
						MessageBox.Show("L'image "+file+" est introuvable."
					, Global.APPLICATION
					, MessageBoxButtons.OK, MessageBoxIcon.Error);
					else
						MessageBox.Show("Image "+file+" not found."
					, Global.APPLICATION
					, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
				for(int i=1;i<=nombre;i++)
				{
					file = path+entree1+i.ToString()+Global.FITS;
					if (!File.Exists(file))
					{
						if (Global.LANGUE=="FR")
							MessageBox.Show("L'image "+file+" est introuvable."
						, Global.APPLICATION
						, MessageBoxButtons.OK, MessageBoxIcon.Error);
						else
							MessageBox.Show("Image "+file+" not found."
						, Global.APPLICATION
						, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
				}
				if (Global.LANGUE=="FR")
					txtOut.Text += "Soustraction d'une image à une séquence...\r\n";
				else
					txtOut.Text += "Substract an image to a sequence...\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();					
				buffer1.pic = null; buffer1.date = null; buffer1.imax = 0; buffer1.jmax = 0;
				buffer1.jd = 0; buffer1.exposure = 0; buffer1.sh = 4095; buffer1.sb = 0;
				buffer2.pic = null; buffer2.date = null; buffer2.imax = 0; buffer2.jmax = 0;
				buffer2.jd = 0; buffer2.exposure = 0; buffer2.sh = 4095; buffer2.sb = 0;
				FileIO fileio= new FileIO();
				file = path_calib+entree2+Global.FITS;
				string name = file;
				if (Global.LANGUE=="FR")
					txtOut.Text += "Chargement de l'image "+file+"\r\n";
				else
					txtOut.Text += "Load image "+file+"\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();	
				// The reference is loaded once and reused for every image of the sequence, while
				// buffer1 is reloaded on each pass.
				if (!fileio.LoadImage(file, ref buffer2, ref header))
					return false;
				for (int i=1; i<=nombre; i++)
				{
					file = path+entree1+i.ToString()+Global.FITS;
					if (Global.LANGUE=="FR")
						txtOut.Text += "Calcul de :  "+file+"  -  "+name+"\r\n";
					else
						txtOut.Text += "Compute :  "+file+"  -  "+name+"\r\n";
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();	
					if (!fileio.LoadImage(file,ref buffer1, ref header))
						return false;
					// Pixels are paired by index, so the reference must hold at least as many
					// pixels as each image; each k touches only its own element, so the parallel
					// loop needs no locking.
					Parallel.For (0, buffer1.pic.Length, k =>
					{
						buffer1.pic[k] -= buffer2.pic[k];
					});
					file = path+sortie+i.ToString()+Global.FITS;
					if (Global.LANGUE=="FR")
						txtOut.Text += "Sauvegarde de :  "+file+"\r\n";
					else
						txtOut.Text += "Save :  "+file+"\r\n";
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
					if (!fileio.writeFits32(file, buffer1, header))
						return false;
				}
				txtOut.Text += "Ok. \r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
				return true;
			}
			catch(Exception e)
			{
				MessageBox.Show("Erreur : "+e);
				return false;
			}
		}
		
		/// <summary>
		/// Same flow as Soust2D, but the reference is scaled by the ratio of each image's exposure
		/// to the reference exposure before it is subtracted.
		/// </summary>
		public bool Soust2D_ajuste(string path, string path_calib, string entree1, string entree2, string sortie, int nombre, ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
		{
			try
			{
				IMAGE buffer1, buffer2;
				string file = path_calib+entree2+Global.FITS;
				if (!File.Exists(file))
				{
					if (Global.LANGUE=="FR")
						MessageBox.Show("L'image "+file+" est introuvable."
					, Global.APPLICATION
					, MessageBoxButtons.OK, MessageBoxIcon.Error);
					else
						MessageBox.Show("Image "+file+" not found."
					, Global.APPLICATION
					, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
				for(int i=1;i<=nombre;i++)
				{
					file = path+entree1+i.ToString()+Global.FITS;
					if (!File.Exists(file))
					{
						if (Global.LANGUE=="FR")
							MessageBox.Show("L'image "+file+" est introuvable."
						, Global.APPLICATION
						, MessageBoxButtons.OK, MessageBoxIcon.Error);
						else
							MessageBox.Show("Image "+file+" not found."
						, Global.APPLICATION
						, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
				}
				if (Global.LANGUE=="FR")
					txtOut.Text += "Soustraction d'une image à une séquence...\r\n";
				else
					txtOut.Text += "Substract an image to a sequence...\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();					
				buffer1.pic = null; buffer1.date = null; buffer1.imax = 0; buffer1.jmax = 0;
				buffer1.jd = 0; buffer1.exposure = 0; buffer1.sh = 4095; buffer1.sb = 0;
				buffer2.pic = null; buffer2.date = null; buffer2.imax = 0; buffer2.jmax = 0;
				buffer2.jd = 0; buffer2.exposure = 0; buffer2.sh = 4095; buffer2.sb = 0;
				FileIO fileio= new FileIO();
				file = path_calib+entree2+Global.FITS;
				string name = file;
				if (Global.LANGUE=="FR")
					txtOut.Text += "Chargement de l'image "+file+"\r\n";
				else
					txtOut.Text += "Load image "+file+"\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();	
				if (!fileio.LoadImage(file, ref buffer2, ref header))
					return false;
				// A zero exposure on either image stops the run, because the scale factor cannot
				// be formed from it.
				if (buffer2.exposure == 0)
				{
					if (Global.LANGUE=="FR")
						MessageBox.Show("Le temps de pose de l'image "+file+" est nul\rou entête FITS non conforme (mot clef EXPTIME absent)",
					                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					else
						MessageBox.Show("The exposure time of image "+file+" is null\ror FITS header not valid (EXPTIME key not found)",
					                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return false;
				}
				double ExpRef = buffer2.exposure;
				for (int i=1; i<=nombre; i++)
				{
					file = path+entree1+i.ToString()+Global.FITS;
					if (Global.LANGUE=="FR")
						txtOut.Text += "Calcul de :  "+file+"  -  "+name+"\r\n";
					else
						txtOut.Text += "Compute :  "+file+"  -  "+name+"\r\n";
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();	
					if (!fileio.LoadImage(file,ref buffer1, ref header))
						return false;
					if (buffer1.exposure == 0)
					{
						if (Global.LANGUE=="FR")
							MessageBox.Show("Le temps de pose de l'image "+file+" est nul\rou entête FITS non conforme (mot clef EXPTIME absent)",
				                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						else
							MessageBox.Show("The exposure time of image "+file+" is null\ror FITS header not valid (EXPTIME key not found)",
				                Global.APPLICATION, MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return false;
					}
					double ExpImg = buffer1.exposure;
					// Example: a 60 s image with a 30 s reference gives coef 2.0, so a pixel of
					// 1000 with a reference value of 50 becomes 1000 - 100 = 900.
					double coef = 1.0;
					if (ExpRef != 0)
						coef = ExpImg/ExpRef;
					if (Global.LANGUE=="FR")
						txtOut.Text += "Coefficient du dark = "+ coef.ToString("0.0000")+"\r\n";
					else
						txtOut.Text += "Dark coefficient = "+ coef.ToString("0.0000")+"\r\n";
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
					Parallel.For (0, buffer1.pic.Length, k =>
					{
						// The cast truncates the scaled reference toward zero: 50 * 1.5 = 75.0
						// gives 75, and 33 * 1.5 = 49.5 gives 49.
						buffer1.pic[k] -= (int)(buffer2.pic[k]*coef);
					});
					file = path+sortie+i.ToString()+Global.FITS;
					if (Global.LANGUE=="FR")
						txtOut.Text += "Sauvegarde de :  "+file+"\r\n";
					else
						txtOut.Text += "Save :  "+file+"\r\n";
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
					if (!fileio.writeFits32(file, buffer1, header))
						return false;
				}
				txtOut.Text += "Ok. \r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
				return true;
			}
			catch(Exception e)
			{
				MessageBox.Show("Erreur : "+e);
				return false;
			}
		}
		
		/// <summary>
		/// Divides each image path + entree1 + i by the reference path_calib + entree2 and
		/// multiplies by a constant taken from the reference, writing path + sortie + i.
		/// </summary>
		public bool Div2D(string path, string path_calib, string entree1, string entree2, string sortie, int nombre, ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
		{
			try
			{
				IMAGE buffer2, buffer1;
				string file;
				for(int i=1;i<=nombre;i++)
				{
					file = path+entree1+i.ToString()+Global.FITS;
					if (!File.Exists(file))
					{
						if (Global.LANGUE=="FR")
							MessageBox.Show("L'image "+file+" est introuvable."
							, Global.APPLICATION
							, MessageBoxButtons.OK, MessageBoxIcon.Error);
						else
							MessageBox.Show("Image "+file+" not found."
						, Global.APPLICATION
						, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
				}
				file = path_calib+entree2+Global.FITS;
				if (!File.Exists(file))
				{
					if (Global.LANGUE=="FR")
						MessageBox.Show("L'image "+file+" est introuvable."
					, Global.APPLICATION
					, MessageBoxButtons.OK, MessageBoxIcon.Error);
					else
						MessageBox.Show("Image "+file+" not found."
					, Global.APPLICATION
					, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
				if (Global.LANGUE=="FR")
					txtOut.Text += "Division d'une séquence par une image...\r\n";
				else
					txtOut.Text += "Divide a sequence by an image...\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();					
				buffer1.pic = null; buffer1.date = null; buffer1.imax = 0; buffer1.jmax = 0;
				buffer1.jd = 0; buffer1.exposure = 0; buffer1.sh = 4095; buffer1.sb = 0;
				buffer2.pic = null; buffer2.date = null; buffer2.imax = 0; buffer2.jmax = 0;
				buffer2.jd = 0; buffer2.exposure = 0; buffer2.sh = 4095; buffer2.sb = 0;
				FileIO fileio= new FileIO();
				file = path_calib+entree2+Global.FITS;
				string name = file;
				if (Global.LANGUE=="FR")
					txtOut.Text += "Chargement de l'image "+file+"\r\n";
				else
					txtOut.Text += "Load image "+file+"\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();	
				if (!fileio.LoadImage(file, ref buffer2, ref header))
					return false;
				// coef is the sum of all reference pixels divided by the pixel count minus one,
				// computed once before the sequence loop.
				double moyenne = 0;
				for(int i=0; i<buffer2.pic.Length; i++)
					moyenne += buffer2.pic[i];
				double coef = moyenne/(buffer2.pic.Length-1);
				for (int i=1; i<=nombre; i++)
				{
					file = path+entree1+i.ToString()+Global.FITS;
					if (Global.LANGUE=="FR")
						txtOut.Text += "Calcul de :  "+file+"  /  "+name+"\r\n";
					else
						txtOut.Text += "Compute :  "+file+"  /  "+name+"\r\n";
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();	
					if (!fileio.LoadImage(file,ref buffer1, ref header))
						return false;
						Parallel.For (0, buffer1.pic.Length, k =>
					         	{
					         		// Example: image pixel 2000, reference pixel 500 and coef 1000
					         		// give (int)(1000 * 2000 / 500) = 4000; where the reference
					         		// pixel is 0 the output is set to 0 instead of dividing.
					         		if (buffer2.pic[k] != 0)
										buffer1.pic[k] = (int)(coef*buffer1.pic[k]/buffer2.pic[k]);
									else
										buffer1.pic[k] = 0;		
					         	});
					file = path+sortie+i.ToString()+Global.FITS;
					if (Global.LANGUE=="FR")
						txtOut.Text += "Sauvegarde de :  "+file+"\r\n";
					else
						txtOut.Text += "Save :  "+file+"\r\n";
					txtOut.SelectionStart = txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
					if (!fileio.writeFits32(file, buffer1, header))
						return false;
				}
				txtOut.Text += "Ok. \r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
				return true;
			}
			catch(Exception e)
			{
				MessageBox.Show("Erreur : "+e);
				return false;
			}
		}
			
			
		/// <summary>
		/// Checks that every input image and the list file exist, then hands each image to
		/// Cosmic_File one by one, stopping at the first one that fails.
		/// </summary>
		public bool Cosme2D(string path, string path_calib, string entree
			, string cosmetique, string sortie
			, int nombre
			, ref FITS_2D header, System.Windows.Forms.TextBox txtOut)
		{
			try
			{
				for(int i=1;i<=nombre;i++)
				{
					string path_source = path+entree+i.ToString()+Global.FITS;
					if (!File.Exists(path_source))
					{
						if (Global.LANGUE=="FR")
							MessageBox.Show("L'image "+path_source+" est introuvable."
							, Global.APPLICATION
							, MessageBoxButtons.OK, MessageBoxIcon.Error);
						else
							MessageBox.Show("Image "+path_source+" not found."
						, Global.APPLICATION
						, MessageBoxButtons.OK, MessageBoxIcon.Error);
						return false;
					}
				}
				// The cosmetic list is the file path_calib + cosmetique + ".lst"; only its
				// existence is checked here.
				string file = path_calib+cosmetique+".lst";
				if (!File.Exists(file))
				{
					if (Global.LANGUE=="FR")
						MessageBox.Show("Le fichier "+file+" est introuvable."
							, Global.APPLICATION
							, MessageBoxButtons.OK, MessageBoxIcon.Error);
					else
						MessageBox.Show("File "+file+" not found."
						, Global.APPLICATION
						, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
				if (Global.LANGUE=="FR")
					txtOut.Text += "Correction cosmétique...\r\n";
				else
					txtOut.Text += "Cosmetic correction...\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();					
				FileIO fileio= new FileIO();
				for (int i=1; i<=nombre; i++)
				{
					// Cosmic_File receives base names without directory or extension, together
					// with the two directories separately.
					string fileIn = entree+i.ToString();
					string listIn = cosmetique;
					string fileOut = sortie+i.ToString();
					if (!Cosmic_File(path, path_calib, fileIn, fileOut, listIn, ref header, txtOut))
						return false;
				}
				txtOut.Text += "Ok. \r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
				return true;
			}
			catch(Exception e)
			{
				MessageBox.Show("Erreur : "+e);
				return false;
			}
		}
		
		/// <summary>					
		/// SigmaClipping
		/// </summary>
		public double SigmaClipping(double[] distrib, double coef, int nbiter, int mode, ref int nbreject)
		{
			// Mode 0 rejects values farther than coef * sigma from the mean and returns the mean;
			// mode 1 rejects around the median and returns the median; any other mode returns 0.0.
			// Example in mode 0 with {10,10,10,10,100} and coef 1.5: the mean is 28 and sigma is
			// 36, so 100 is rejected (72 > 54); on the next pass the mean is 10 and sigma 0,
			// nothing more is rejected, and 10 is returned.
			double avsig=0.0;
			int ntotal = distrib.Length;
			nbreject = 0;
			if (mode == 0)		// on traite par rapport a la moyenne
			{
				double av=0.0;
				double sig=0.0;
				int[] flag = new int[ntotal];
				for (int i=0;i<ntotal;i++)		// initialise le tableau de flag a zero (tous les pixels sont conserves)
					flag[i] = 0;
				for (int k=0;k<nbiter;k++)			// nbiter boucles de clipping
				{
					av=0.0; sig=0.0;		// initialise les compteur
					for(int i=0;i<ntotal;i++)
					{
						if (flag[i]==0)			// si le pixel n'a pas etait rejete,  cumul la moyenne et la moyenne quadratique
						{
							av += distrib[i];
							sig += distrib[i]*distrib[i];
						}
					}
					// Only values still flagged 0 were summed, so the divisor is the count of kept
					// values.
					av /= ntotal-nbreject;
					// The variance is mean of squares minus squared mean; Math.Abs keeps a tiny
					// negative rounding result from turning the square root into NaN.
					sig = Math.Sqrt(Math.Abs(sig/(ntotal-nbreject)-av*av));
					for (int i=0;i<ntotal;i++)
					{
						if (flag[i]==0 && Math.Abs(distrib[i]-av)>coef*sig)
						{
							flag[i] = 1;		// rejet
							nbreject = nbreject + 1;
						}
					}
				}
				// The returned value is the center computed at the start of the last iteration, so
				// the rejections made in that final pass do not change it; with nbiter 0 it stays
				// 0.0.
				avsig = av;
			}
			// Mode 1 centers the rejection test on the median but still uses the standard
			// deviation around the mean of the kept values.
			if (mode == 1)
			{
				double med=0.0;
				double av=0.0;
				double sig=0.0;
				int[] flag = new int[ntotal];
				for (int i=0;i<ntotal;i++)
					flag[i] = 0;
				for (int k=0;k<nbiter;k++)
				{
					av=0.0; sig=0.0;
					// hmedian sorts its array in place, so the kept values are copied first to
					// leave distrib and its index-aligned flags intact.
					double[] copytemp = new double[ntotal - nbreject];
					int count = 0;
					// traite par rapport a la mediane
					for(int i=0;i<ntotal;i++)
					{
						if (flag[i]==0)
						{
							copytemp[count]=distrib[i];
							count++;
						}
					}
					med = hmedian(ref copytemp);
					// traite par rapport a la moyenne
					for(int i=0;i<ntotal;i++)
					{
						if (flag[i]==0)
						{
							av += distrib[i];
							sig += distrib[i]*distrib[i];
						}
					}
					av /= ntotal-nbreject;
					sig = Math.Sqrt(Math.Abs(sig/(ntotal-nbreject)-av*av));
					for (int i=0;i<ntotal;i++)
					{
						if (flag[i]==0 && Math.Abs(distrib[i]-med)>coef*sig)
						{
							flag[i] = 1;
							nbreject = nbreject + 1;
						}
					}
				}
				avsig = med;
			}
			return avsig;
		}
		
		/// <summary>
		/// Exchange sort of a, ascending when sens is true and descending otherwise, applying every
		/// swap to b as well so pairs stay aligned; b must be at least as long as a, and equal keys
		/// may change order.
		/// </summary>
		public void trie_2entrees(double[] a, double[] b, bool sens)
		{
			double tmp;
			if (sens)
			{
				for(int i=0;i<a.Length-1;i++)
					for (int j=i+1;j<a.Length;j++)
						if(a[i]>a[j])
						{
							tmp = a[j];
							a[j] = a[i];
							a[i] = tmp;
							tmp = b[j];
							b[j] = b[i];
							b[i] = tmp;
						}
			}
			else
				for(int i=0;i<a.Length-1;i++)
					for (int j=i+1;j<a.Length;j++)
						if(a[i]<a[j])
						{
							tmp = a[j];
							a[j] = a[i];
							a[i] = tmp;
							tmp = b[j];
							b[j] = b[i];
							b[i] = tmp;
						}
		}
		
		/// <summary>
		/// Same paired exchange sort as the double overload, but carrying a string array such as
		/// names along with the keys.
		/// </summary>
		public void trie_2entrees(double[] a, string[] b, bool sens)
		{
			double tmp;
			string nom;
			if (sens)
			{
				for(int i=0;i<a.Length-1;i++)
					for (int j=i+1;j<a.Length;j++)
						if(a[i]>a[j])
						{
							tmp = a[j];
							a[j] = a[i];
							a[i] = tmp;
							nom = b[j];
							b[j] = b[i];
							b[i] = nom;
						}
			}
			else
				for(int i=0;i<a.Length-1;i++)
					for (int j=i+1;j<a.Length;j++)
						if(a[i]<a[j])
						{
							tmp = a[j];
							a[j] = a[i];
							a[i] = tmp;
							nom = b[j];
							b[j] = b[i];
							b[i] = nom;
						}
		}
		
		/// <summary>
		/// Sorts a in place over the inclusive range i to j and returns the same array; the
		/// recursion splits at the index returned by Partition, so both halves are non-empty.
		/// </summary>
		int[] QuickSort(int[] a, int i, int j)
		{
			if(i<j)
			{
				int q = Partition (a, i, j);
				a = QuickSort(a, i, q);
				a = QuickSort(a, q +1, j);
			}
			return a;
		}
		
		double[] QuickSort(double[] a, int i, int j)
		{
			if(i<j)
			{
				int q = Partition (a, i, j);
				a = QuickSort(a, i, q);
				a = QuickSort(a, q +1, j);
			}
			return a;
		}
		
		/// <summary>
		/// Partition with the first element as pivot: scans from both ends, swaps pairs that sit on
		/// the wrong side, and returns j once the scans cross, so every element in p to j is at
		/// most the pivot and every one after j is at least it.
		/// </summary>
		int Partition(int[] a, int p, int r)
		{
			int tmp = a[p];
			int i = p-1;
			int j = r+1;
			int v = 0;
			while(true)
			{
				do {j--;} while (a[j]>tmp);
				do {i++;} while(a[i]<tmp);
				if (i<j)
				{
					v = a[i];
					a[i] = a[j];
					a[j] = v;
				}
				else
					return j;
			}
		}
		
		int Partition(double[] a, int p, int r)
		{
			double tmp = a[p];
			int i = p-1;
			int j = r+1;
			double v = 0;
			while(true)
			{
				do {j--;} while (a[j]>tmp);
				do {i++;} while(a[i]<tmp);
				if (i<j)
				{
					v = a[i];
					a[i] = a[j];
					a[j] = v;
				}
				else
					return j;
			}
		}
		
		// make_constant_image
		public bool make_constant_image(string path, string nom, int constante, int imax, int jmax, FITS_2D header, TextBox txtOut)
		{
			// Writes an imax by jmax image whose every pixel equals constante to path + nom, with
			// saturation set to Global.PIXEL_SATURE; its log messages are French only.
			try
			{
				txtOut.Text += "Synthèse d'une image uniforme... \r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
				IMAGE buffer;
				buffer.pic = null; buffer.date = null; buffer.jd = 0; buffer.exposure = 0;
				buffer.imax = imax; buffer.jmax = jmax; buffer.sh = Global.PIXEL_SATURE; buffer.sb = 0;
				// The pixel array is flat and row-major, with one Int32 per pixel, imax * jmax
				// entries in all.
				buffer.pic = new Int32[buffer.imax*buffer.jmax];
				FileIO fileio= new FileIO();
				string file = path+nom+Global.FITS;
				int n = 0;
				for (int j=0; j<jmax; j++)
					for (int i=0; i<imax;i++)
						buffer.pic[n++] = constante;
				txtOut.Text += "Sauvegarde de l'image "+file+"\r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
				if (!fileio.writeFits32(file, buffer, header))
					return false;
				txtOut.Text += "Ok. \r\n";
				txtOut.SelectionStart = txtOut.TextLength;
				txtOut.ScrollToCaret();
				Application.DoEvents();
			}
			catch(Exception e)
			{
				MessageBox.Show("Erreur : "+e);
			}
			return true;
		}

		/// <summary>
		/// Description of ComputeCDG : calcul du point médian du PNS dans l'intervalle [y1:y2]
		/// </summary>
		public bool ComputeCDG(IMAGE buffer, int x1, int y1, int x2, int y2, ref double pos_x)
		{
			// Coordinates are 1-based: each profile entry is the sum over rows y1 to y2 - 1 of one
			// column, minus a background taken as the mean of rows y1 and y2; the darkest column
			// between x1 and x2 - 1 is found, and pos_x is a weighted centroid around it,
			// converted back to 1-based. If pic is null, pos_x is left unchanged.
			try
			{
				if (buffer.pic != null)
				{
					int width = buffer.imax;
					double[] rayonX_profile = new double[width];		// profil du PNS
					int p=0;
					for(int x=0;x<width;x++)
					{
						double linebkgd = (buffer.pic[width*(y1-1)+x]+buffer.pic[width*(y2-1)+x])/2.0;
						double maxline = 0;
						// Row y2 takes part only in the background, not in the sum, because the
						// loop stops before it.
						for (int y=y1;y<y2;y++)
						maxline += (buffer.pic[width*(y-1)+x] - linebkgd);
						rayonX_profile[p] = maxline;
						p++;
					}
					double minRayonX = 1e10;
					int minRayonX_i = 0;
					// The search runs over 0-based columns x1 - 1 to x2 - 2; 1e10 is the start
					// value, so any real sum below it replaces it.
					for (int i=x1-1; i < x2-1; i++)
						if (rayonX_profile[i]<minRayonX)
						{
							minRayonX = rayonX_profile[i];
							minRayonX_i = i;
						}
					double coeff = 0, sum_coeff = 0;
					// The window covers eight columns, from the minimum - 4 to the minimum + 3, so
					// the minimum must lie at least four columns from the left edge and three from
					// the right edge of the row.
					for (int i=minRayonX_i-4; i < minRayonX_i+4; i++)
					{
						// Weights are 1065536 minus the profile, so darker columns weigh more;
						// with a minimum at 0-based 100 and symmetric neighbours, the centroid is
						// close to 100 and pos_x close to 101.
						double val = 1065536.0-rayonX_profile[i];		// calcul de la luminosité inversée
						coeff += (double)i*val;									// centre de gravité pondéré par l'inverse de la luminosité = P.N.S.
						sum_coeff += val;
					}
					// A zero total weight gives 0 rather than a division by zero.
					if (sum_coeff == 0)
						pos_x = 0;
					else
						pos_x = coeff/sum_coeff+1;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("Erreur : "+ex);
			}
			return true;
		}


		// calcul de la mediane - version unsafe (rapide)
		public unsafe int hmedian2(int *p, int n)
		{
			// Copies n ints from the pointer into a new array, so the source memory is not
			// reordered, and returns the upper middle value for even n: {1,2,3,4} gives 3.
			int[] data = new int[n];
			for (int i=0; i<n; i++)
				data[i] = p[i];
			Array.Sort(data);
			return data[data.Length/2];
		}
		
		// calcul de la mediane d'un tableau d'int
		public int hmedian(ref int[] data)
		{
			// Sorts the caller's array in place, which the ref parameter makes visible to the
			// caller.
			Array.Sort(data);
			// For even lengths the two middle values are averaged with integer division: {1,2,3,4}
			// gives (3 + 2) / 2 = 2.
			if (data.Length%2 == 0)
				return (data[data.Length/2] + data[data.Length/2-1])/2;
			else
				return data[data.Length/2];
		}
		
		// calcul de la mediane d'un tableau de double
		public double hmedian(ref double[] data)
		{
			// Sorts the caller's array in place and returns the upper middle value for even
			// lengths, with no averaging, unlike the int overload.
			Array.Sort(data);
			return data[data.Length/2];
		}

		// calcul du maximum d'un tableau d'int
		public int hmax(ref int[] data)
		{
			// The maximum is read after a full sort, so the caller's array ends up sorted; an
			// empty array throws on the index.
			Array.Sort(data);
			return data[data.Length-1];
		}

		// calcul de la somme d'un tableau d'int
		public int hsomme(ref int[] data)
		{
			// Accumulates in an int, the same type as the elements.
			int somme = 0;
			for (int i=0; i<data.Length; i++)
				somme += data[i];
			return somme;
		}
		
		// calcul de la somme d'un tableau d'int
		public static unsafe int hsomme2(int *data, int n)
		{
			// Same sum as hsomme but read through a pointer over n ints, so the caller must
			// guarantee n valid elements.
			int somme = 0;
			for (int i=0; i<n; i++)
				somme += data[i];
			return somme;
		}
		
		// calcul de la somme d'un tableau de double
		public double hsomme(ref double[] data)
		{
			// Plain left-to-right sum in double; an empty array gives 0.
			double somme = 0;
			for (int i=0; i<data.Length; i++)
				somme += data[i];
			return somme;
		}

		// calcul de l'ecart-type d'un tableau d'int
		public double hsigma(ref int[] data)
		{
			// Population standard deviation from one pass of sums: {2,4,4,4,5,5,7,9} has mean 5
			// and mean square 29, so sqrt(29 - 25) = 2; an empty array gives NaN.
			double somme = 0, somme2 = 0;
			for (int i=0; i<data.Length; i++)
			{
				double pixel = data[i];
				somme += pixel;
				somme2 +=	pixel*pixel;
			}
			double moy = somme/((double)data.Length);
			return Math.Sqrt(Math.Abs(somme2/data.Length-moy*moy));
		}
	}
}
