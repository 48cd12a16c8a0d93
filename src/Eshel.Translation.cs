using System;
using System.Windows.Forms;

namespace dalsavan
{
    partial class Eshel
    {
        // *************************
        // *** Fonctions privées *** 
        // *************************

        /// <summary>
        /// Effectue une translation d'une colonne du spectre suivant l'axe y
        /// l'opération est réalisée sur la portion valide du spectre suivant l'axe y
        /// </summary>
        /// <param name="buf_entree">Spectrum Data</param>
        /// <param name="imax">Taille X du spectre</param>
        /// <param name="jmax">Taille Y du spectre</param>
        /// <param name="colonne">Colonne à translater du spectrum Data</param>
        /// <param name="delta_y">Valeur du Decalage</param>
        /// <param name="ordre">sous structures des ordres notament pour récupérer la plage valide du spectre suivant l'axe Y</param>
        /// <param name="n">Indice dans la sous structure ordre (0 à (jp->pNbreOrdi-1))</param>
        /// <param name="buf_result">Données transtaltées</param>
        /// <param name="imax_result">Taille X du résultat</param>
        /// <param name="jmax_result">Taille Y du résultat</param>
        /// <param name="mode">  
        ///     0: "Lineaire", 
        ///     1: "Cubic splines",
        ///     2: "Lagrange d'ordre 3",
        ///     3 :"Voxel"
        /// </param>
        void translate_col_eshel(int[] buf_entree, int imax, int jmax,
            int colonne, double delta_y,
            ORDRE[] ordre, int n,
            int[] buf_result, int imax_result, int jmax_result, int mode)
        {
            int i, j, k;
            int res_max;
            int j_start, j_end, size;
            double val = 0, point;
            int[] colres;

            // ... partie conservee du spectre ...
            res_max = jmax_result;
            // The window of jmax_result rows is centred on the order's pos_y. Example: pos_y 100
            // and jmax_result 21 give rows 90 to 110, size 21. colonne must also be below
            // imax_result.
            j_start = ordre[n].pos_y - res_max / 2;
            j_end = j_start + res_max;
            size = j_end - j_start;
            colres = new int[size];

            if (mode == 0)     // *********** loc ***********
            {
                val = 0.0;
                j = 0;
                for (k = j_start; k < j_end; k++)
                {
                    // si l'ordonnee originelle est dans la plage originelle alors
                    // on effectue le calcul d'approximation  : on utilise la ligne juste avant
                    // et la ligne juste apres (DT pondere)
                    // sinon on met a zero ce qui reviendrait a un decalage dans l'espace.
                    point = k - delta_y;
                    j = (int)point;
                    // Only j from 0 to jmax-3 is used, and rows j and j+1 are read. Anything
                    // outside becomes 0, not an edge copy.
                    if (j >= 0 && j + 1 < jmax - 1)
                    {
                        i = j * imax + colonne;
                        double delta_point = point - j;
                        double v1 = buf_entree[i];
                        double v2 = buf_entree[i + imax];
                        val = v1 + (delta_point) * (v2 - v1);
                    }
                    else
                        val = 0.0;
                    // Adding 0.5 before truncation rounds half up only for non-negative values.
                    // For example -1.7 becomes -1.
                    colres[k - j_start] = (int)(val + 0.5);
                }
                // Only column colonne of buf_result is written. Other columns keep their previous
                // values.
                for (j = 0; j < size; j++)
                    buf_result[j * imax_result + colonne] = colres[j];
            }
            else if (mode == 1)    // *********** svc ***********
            {
                val = 0.0;
                j = 0;
                for (k = j_start; k < j_end; k++)
                {
                    point = k - delta_y;
                    j = (int)point;
                    // The four samples j-1 to j+2 must exist, so j runs from 1 to jmax-4.
                    if (j >= 1 && j + 2 < jmax - 1)
                    {
                        // a = -0.5, b = 0, et c = 1/2
                        double a = -0.5;
                        double b = 0.0;
                        double c = 0.5;
                        double t = point - j;
                        double t2 = t * t;
                        double t3 = t2 * t;
                        i = j * imax + colonne;
                        double y0 = buf_entree[i - imax];
                        double y1 = buf_entree[i];
                        double y2 = buf_entree[i + imax];
                        double y3 = buf_entree[i + imax + imax];

                        double s1 = (y1 - y0) * (1 + b) * (1 - a) * (1 - c) / 2;
                        s1 += (y2 - y1) * (1 - b) * (1 - a) * (1 + c) / 2;

                        double s2 = (y2 - y1) * (1 + b) * (1 - a) * (1 + c) / 2;
                        s2 += (y3 - y2) * (1 - b) * (1 - a) * (1 - c) / 2;

                        // Hermite basis. At t=0 val is y1 and at t=1 val is y2, so sample points
                        // are kept.
                        double v1 = 2 * t3 - 3 * t2 + 1;
                        double v2 = t3 - 2 * t2 + t;
                        double v3 = t3 - t2;
                        double v4 = -2 * t3 + 3 * t2;

                        val = v1 * y1 + v2 * s1 + v3 * s2 + v4 * y2;
                    }
                    else
                        val = 0.0;
                    colres[k - j_start] = (int)(val + 0.5);
                }
                for (j = 0; j < size; j++)
                    buf_result[j * imax_result + colonne] = colres[j];
            }
            else if (mode == 2)     // ********* lagran *********
            {
                        double u, u2, y0, y1, y2, y3, z01, z02, z03;

				val = 0.0;  j = 0;
				for (k = j_start; k < j_end; k++) {
					point = k - delta_y;
					j = (int)point;

					if ( (j >= 1) && (j + 2 < jmax - 1) ) {

						u = point - j;
						u2 = u * u;
                        i = j * imax + colonne;

						y0 = buf_entree[i - imax];
						y1 = buf_entree[i];
						y2 = buf_entree[i+imax];
						y3 = buf_entree[i+imax+imax];

						// The curve passes through y1 at u=0 and y2 at u=1. With samples
						// 0,10,20,30 and u=0.5: z03=20, z02=-30, z01=20, val=15, so straight data
						// stays straight.
						z03 = y3 - y2 - y0 + y1;  z02 = y0 - y1 - z03;  z01 = y2 - y0;

						val = (z03 * u * u2) + (z02 * u2) +(z01 * u) + y1;
					}
					else
						val = 0.0;
					colres[k - j_start] = (int)(val + 0.5);
				}

				for (j = 0; j < size; j++)
					buf_result[j * imax_result + colonne] = colres[j];
            }
            else if (mode == 3)
            {
                // *********** voxl ***********
                val = 0.0; j = 0;

                double  u, u2;
                for (k=j_start; k<j_end; k++)
                {
                    point = k - delta_y;
                    j = (int)point;

                    if ( (j >= 1) && (j + 2 < jmax - 1) )
                    {
                        u = point - j;
                        u2 = u * u;
                        i = j * imax + colonne;
                        double y0 = buf_entree[i - imax];
                        // Catmull-Rom coefficients are accumulated in Horner form. With samples
                        // 0,10,20,30 and u=0.5 the cubic and square terms cancel, giving 5+10=15.
                        val =  -0.5 * y0;
                        
                        double y1 = buf_entree[i];
                        val += 1.5 * y1;
                        
                        double y2 = buf_entree[i + imax];
                        val -= 1.5 * y2;

                        double y3 = buf_entree[i + imax + imax];
                        val += 0.5 * y3;
                        
                        val = val * u * u2;
                        val += (y0 - 2.5 * y1 + 2 * y2 - 0.5 * y3) * u2;
                        
                        val += (-0.5 * y0 + 0.5 * y2) * u;
                        
                        val += y1;
                    }
                    else
                        val = 0.0;
                    colres[k - j_start] = (int)(val + 0.5);
                }
                
                for (j = 0; j < size; j++)
                    buf_result[j * imax_result + colonne] = colres[j];
            }
        }

        /// <summary>
        /// Effectue une translation d'une ligne du spectre suivant l'axe x
        /// les données sont directement modifiées à leur emplacement d'origine
        /// </summary>
        /// <param name="p">Spectrum Data</param>
        /// <param name="imax">Taille X du spectre</param>
        /// <param name="jmax">Taille Y du spectre</param>
        /// <param name="line"> Ligne x à translater du spectrum Data</param>
        /// <param name="delta_x">Valeur du Decalage</param>
        /// <param name="mode">  
        ///     0: "Lineaire", 
        ///     1: "Cubic splines",
        ///     2: "Lagrange d'ordre 3",
        ///     3 :"Voxel"
        /// </param>
        void translate_line_eshel(int[] p, int imax, int jmax, int line, double delta_x, int mode)
        {
            int i, j, k;
            // Results go to this buffer and are copied back only after the whole line is done.
            // Writing into p directly would make later points read already shifted samples.
            int[] lineres = new int[imax];
            double val = 0;     // double evite d'avoir les problemes de calculs avec des int
            double point;
         
         
            if (mode == 0)     // *********** linear ***********
            {
                val = 0.0; j = 0;
                
                for (k = 0; k < imax; k++)
                {
                    // si l'abscisse originelle est dans la plage originelle alors
                    // on effectue le calcul d'approximation  : on utilise la colonne juste avant
                    // et la colonne juste apres (DT pondere)
                    // sinon on met a zero ce qui reviendrait a un decalage dans l'espace.
                    point = k - delta_x;
                    j = (int)point;

                    // Columns j and j+1 are read, so only j from 0 to imax-3 contributes. Other
                    // output columns are set to 0.
                    if (j >= 0 && j + 1 < imax - 1)
                    {
                        i = line * imax + j;
                        double delta_point = point - j;
                        double v1 = p[i];
                        double v2 = p[i + 1];
                        val = v1 + (delta_point) * (v2 - v1);
                    }
                    else                    
                        val = 0.0;
                    lineres[k] = (int)(val + 0.5);
                }
                for (i = 0; i < imax; i++)
                    p[line * imax + i] = lineres[i];
            }
            else if (mode == 1)     // ******** Cubic Splines ********
            {
                val = 0.0; j = 0;
                for (k = 0; k < imax; k++)
                {
                    point = k - delta_x;
                    j = (int)point;

                    // Needs columns j-1 to j+2 on the same line, so j runs from 1 to imax-4. Reads
                    // never cross into a neighbouring line.
                    if (j >= 1 && j + 2 < imax - 1)
                    {
                        // The line version uses different weights from the column version. a=0.35
                        // with b=c=0 gives s1 = 0.325(y2-y0) and s2 = 0.325(y3-y1).
                        double a = 0.35;
                        double b = 0.0;
                        double c = 0.0;
                        double t = point - j;
                        double t2 = t * t;
                        double t3 = t2 * t;
                        double y0 = p[line * imax + j - 1];
                        double y1 = p[line * imax + j];
                        double y2 = p[line * imax + j + 1];
                        double y3 = p[line * imax + j + 2];

                        double s1 = (y1 - y0) * (1 + b) * (1 - a) * (1 - c) / 2;
                        s1 += (y2 - y1) * (1 - b) * (1 - a) * (1 + c) / 2;

                        double s2 = (y2 - y1) * (1 + b) * (1 - a) * (1 + c) / 2;
                        s2 += (y3 - y2) * (1 - b) * (1 - a) * (1 - c) / 2;

                        double v1 = 2 * t3 - 3 * t2 + 1;
                        double v2 = t3 - 2 * t2 + t;
                        double v3 = t3 - t2;
                        double v4 = -2 * t3 + 3 * t2;

                        val = v1 * y1 + v2 * s1 + v3 * s2 + v4 * y2;
                    }
                    else
                        val = 0.0;
                    lineres[k] = (int)(val + 0.5);
                }
                for (i = 0; i < imax; i++)
                    p[line * imax + i] = lineres[i];

            }
            else if (mode == 2)     // ******* Lagrange d'ordre 3 ********
            {
                        double u, u2, y0, y1, y2, y3, z01, z02, z03;
				val = 0.0;  j = 0;

				for (k = 0; k < imax; k++) 
				{
					point = k - delta_x;
					j = (int)point;

					if ( (j >= 1)&&(j+2 < imax - 1) ) 
					{
						u = point -j;
						u2 = (u * u);
                        i = line * imax + j;
						y0 = p[i-1];
						y1 = p[i];
						y2 = p[i+1];
						y3 = p[i+2];

						z03 = y3 - y2 - y0 + y1;  
						z02 = y0 - y1 - z03;  
						z01 = y2 - y0;
                        
						val = z03 * u * u2 + z02 * u2 + z01 * u + y1;
					}
					else
						val = 0.0;
					lineres[k] = (int)(val + 0.5);
				}

				for (i = 0; i < imax; i++)
					p[line * imax + i] = lineres[i];
            }
            else if (mode == 3)     // voxl
            {
                val = 0.0;
                j = 0;
                double u, u2;
                for (k=0; k<imax; k++)
                {
                    point = k - delta_x;
                    j = (int)point;
                    if ( (j >= 1)&&(j+2 < imax - 1) )
                    {
                        u = point - j;
                        u2 = (u * u);
                        i = line * imax + j;
                        double y0 = p[i-1];
                        val =  -0.5 * y0;
                        
                        double y1 = p[i];
                        val += 1.5 * y1;
                        
                        double y2 = p[i+1];
                        val -= 1.5 * y2;
                        
                        double y3 = p[i+2];
                        val += 0.5 * y3;
                        
                        val = val * u * u2;
                        val += (y0 - 2.5 * y1 + 2 * y2 - 0.5 * y3) * u2;
                        
                        val += (-0.5 * y0 + 0.5 * y2) * u;
                        
                        val += y1;
                    }
                    else
                        val = 0.0;

                    lineres[k] = (int)(val + 0.5);
                }
                for (i = 0; i < imax; i++)
                    p[line * imax + i] = lineres[i];
            }
        }

        /// <summary>
        /// Sorts the caller's array in place, so its order is lost after the call. For an even
        /// length the upper of the two middle values is returned: length 4 gives index 2. An empty
        /// array throws.
        /// </summary>
        int hmedian(ref int[] data)
        {
            Array.Sort(data);
            return (data[data.Length / 2]);
        }
        public double hsigma(ref int[] data)
        {
            double s0 = 0.0, s1 = 0.0, me;

            for (int i = 0; i < data.Length; i++)
            {
                double b = data[i];
                s0 += b;
                s1 += b * b;
            }

            me = (double)(s0 / data.Length);

            // Population deviation computed as mean of squares minus squared mean. Abs keeps a
            // tiny negative from rounding out of Sqrt. Example {1,3}: 10/2 - 2*2 = 1, giving 1. An
            // empty array gives 0/0, so NaN.
            return Math.Sqrt(Math.Abs(s1 / data.Length - me * me));
        }
    }
}
