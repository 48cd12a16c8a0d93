/*
 * Looks up a star's coordinates, spectral type and V magnitude from the configured Simbad URL, and
 * batch-processes a catalogue of stellar spectra kept under w:\miles2. GetRaDec and GetRaDec2
 * build a script query, download the VOTable reply to simbad.xml under the given path, then walk
 * it with an XmlTextReader, counting TD elements so that the first four cells fill the ref
 * outputs. The three MilesDataBase methods chain through file names. The first filters the index
 * and writes k_<id>.fit files. The second crops and normalises k_ files listed in miles.lst into
 * m_ files. The third runs interstellar extinction on every m_ file that exists. Errors are caught
 * and shown in a message box or reported as false, not rethrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;

using System.Windows.Forms;

namespace dalsavan
{
	/// <summary>
	/// Holds no fields; each method creates its own WebClient, FitsUtil or readers, so calls share
	/// only the files on disk.
	/// </summary>
	class Web
	{
		public Web ()
		{
		}

		/// <summary>
		/// Returns false only when an exception occurs, after showing a message box; ref outputs
		/// whose cell is missing keep the value the caller passed in.
		/// </summary>
		public bool GetRaDec(String path,String name_star,ref String heure,ref String minute,ref String seconde,ref String deg,ref String min,ref String sec,ref String type,ref String magnitude)
		{
		  XmlTextReader oReader = null;
		  bool ok=true;

		  try
		  {
				string _file = path + "simbad.xml";
				WebClient webclient = new System.Net.WebClient();
				// The script asks for RA, DEC, spectral type and V flux in that order, which is
				// why TD counts 1 to 4 map to those outputs; each %0D%0A is a CRLF ending one
				// script line, and the star name is fully percent-escaped.
				string url = dalsavan.Properties.Settings.Default.SimbadUrl + "?submit=submit+script&script=output+script%3Doff%0D%0Aoutput+console%3Doff%0D%0Avotable+vot1+{RA%20DEC%20SP%20FLUX(V)}%0D%0Avotable+open+vot1%0D%0A" + Uri.EscapeDataString(name_star) + "%0D%0Avotable+close%0D%0A%0D%0A";
				// Overwrites simbad.xml under path on every call; GetRaDec2 uses the same file
				// name.
				webclient.DownloadFile(url,_file); 

				oReader = new XmlTextReader(_file);
				// With no resolver, external DTDs and entities referenced by the reply are not
				// fetched.
				oReader.XmlResolver = null;
				String[] champs;
				char[] delim = {' '};
				// Counts every TD element seen so far and is never reset, so only text inside the
				// first four cells of the document is used.
				int num_td=0;

				while((oReader.Read())==true)
				{
				  switch(oReader.NodeType)
				  {
					  case XmlNodeType.Element:
					  if(oReader.Name=="TD"){num_td++;}
				    break;
				    case XmlNodeType.Text:
					  // RA text splits on spaces, e.g. "05 55 10.305" gives heure "05", minute
					  // "55", seconde "10.305"; fewer than three fields throws and the method
					  // returns false.
					  if(num_td==1){champs = oReader.Value.Split(delim,StringSplitOptions.RemoveEmptyEntries);heure=champs[0];minute=champs[1];seconde=champs[2];}
					  // DEC text splits the same way, e.g. "+07 24 25.43" gives deg "+07", min
					  // "24", sec "25.43".
					  if(num_td==2){champs = oReader.Value.Split(delim,StringSplitOptions.RemoveEmptyEntries);deg=champs[0];min=champs[1];sec=champs[2];}
					  if(num_td==3){type=oReader.Value;}
					  if(num_td==4){magnitude=oReader.Value;}
					break;						
				  }  
				  ok=true;				
				}
				}
		   catch(Exception) 
		   {
			   MessageBox.Show("Echec de requette sur Simbad.",Global.APPLICATION,MessageBoxButtons.OK,MessageBoxIcon.Error);
			   if(oReader!=null){oReader.Close();}
			   ok=false;			   
		   }
		   finally
		   {
			   if(oReader!=null){oReader.Close();}
		   }	
		   return ok;			  
		}
		/// <summary>
		/// Same query and parsing as GetRaDec, but the name is escaped by hand for only three
		/// characters, and failures return false without any message box.
		/// </summary>
		public bool GetRaDec2(String path,String name_star,ref String heure,ref String minute,ref String seconde,ref String deg,ref String min,ref String sec,ref String type,ref String magnitude)
		{
		  XmlTextReader oReader = null;
		  bool ok=true;

		  try
		  {
				// Only +, [ and ] are escaped, so "HD 1234+5" becomes "HD 1234%2B5" with its space
				// left as is in the URL.
				name_star=name_star.Replace("+","%2B");					
				name_star=name_star.Replace("[","%5B");					
				name_star=name_star.Replace("]","%5D");					
				string _file = path + "simbad.xml";
				WebClient webclient = new System.Net.WebClient();
				string url = dalsavan.Properties.Settings.Default.SimbadUrl + "?submit=submit+script&script=output+script%3Doff%0D%0Aoutput+console%3Doff%0D%0Avotable+vot1+{RA%20DEC%20SP%20FLUX(V)}%0D%0Avotable+open+vot1%0D%0A" + name_star + "%0D%0Avotable+close%0D%0A%0D%0A";
				webclient.DownloadFile(url,_file); 

				oReader = new XmlTextReader(_file);
				oReader.XmlResolver = null;
				String[] champs;
				char[] delim = {' '};
				int num_td=0;

				while((oReader.Read())==true)
				{
				  switch(oReader.NodeType)
				  {
					  case XmlNodeType.Element:
					  if(oReader.Name=="TD"){num_td++;}
				    break;
				    case XmlNodeType.Text:
					  if(num_td==1){champs = oReader.Value.Split(delim,StringSplitOptions.RemoveEmptyEntries);heure=champs[0];minute=champs[1];seconde=champs[2];}
					  if(num_td==2){champs = oReader.Value.Split(delim,StringSplitOptions.RemoveEmptyEntries);deg=champs[0];min=champs[1];sec=champs[2];}
					  if(num_td==3){type=oReader.Value;}
					  if(num_td==4){magnitude=oReader.Value;}
					break;						
				  }  
				  ok=true;									  
				}
				}
		   catch(Exception) 
		   {
			   if(oReader!=null){oReader.Close();}
			   ok=false;			   
		   }
		   finally
		   {
			   if(oReader!=null){oReader.Close();}
		   }	
		   return ok;			  
		}		
		/// <summary>
		/// Reads the index twice; the second pass splits each nonblank line on spaces or tabs, and
		/// lines with V below 20 and a spectral type starting with A or B are both listed and
		/// converted.
		/// </summary>
		public void MilesDataBase(ref FITS_2D header,TextBox txtOut)
		{
			try
			{ 
			  String path="w:\\miles2\\miles_index2.dat";
			  StreamReader sr = new StreamReader(path);
              String Str;
			  int num_line=0;
			  while((Str = sr.ReadLine())!=null)
			  {
				Str=Str.Trim(); 
				if(Str.Length!=0)
                {
				  num_line++;				  
				}
	          }
			  sr.Close();
			  sr.Dispose();
			
			  char[] delim = {' ','\t'};
			  sr = new StreamReader(path);
			
	          // Creates or overwrites miles2.lst, which collects one summary line per selected
	          // star.
	          StreamWriter writer2 = new StreamWriter("w:\\miles2\\miles2.lst");
			
			  num_line=0;
              while((Str = sr.ReadLine())!=null)
			  {
				Str=Str.Trim(); 
				if(Str.Length!=0)
                {
				  // Appending to the TextBox, scrolling to the end and pumping DoEvents shows
				  // progress and keeps the window responsive during the long loop; num_line is the
				  // zero-based index among nonblank lines.
				  txtOut.Text=txtOut.Text+num_line.ToString()+" -> "+Str+"\r\n";
		          txtOut.SelectionStart = txtOut.TextLength;
			          txtOut.ScrollToCaret();
			          System.Windows.Forms.Application.DoEvents();	  
			  
				  String[] champs = Str.Split(delim,StringSplitOptions.RemoveEmptyEntries);
				  String HD=champs[0];
				  String fil_name=champs[1];
				  String obs_teff=champs[2];
				  String log_g=champs[3];
				  String X=champs[4];          
				  String X_H=champs[5];          
				  String X_Z=champs[6];          
				  String alpha_Z=champs[7];          
				  // Column 8 is skipped here; at least eleven columns are required, or indexing
				  // throws and the whole batch stops in the catch.
				  String obs_sptype=champs[9];          
				  String Vmag=champs[10];          
				  if(System.Convert.ToDouble(Vmag)<20)
				  {
				    // Empty entries were removed by the split, so obs_sptype always has a first
				    // character.
				    if(obs_sptype[0]=='A' || obs_sptype[0]=='B')
				    {
					// The summary line keeps the id, the parameter columns, the spectral type and
					// V, but drops the file name.
					Str=HD+" "+obs_teff+" "+log_g+" "+X+" "+X_H+" "+X_Z+" "+alpha_Z+" "+obs_sptype+" "+Vmag;
					writer2.WriteLine(Str);
					FitsUtil fu=new FitsUtil();
					path="w:\\miles2\\"+fil_name+".fits";
	                int hd_end=0;
		              // FITS is a struct declared without new, so every field must be assigned
		              // before it can be passed by ref; a field added to FITS must also be set
		              // here.
		              FITS header2;
		              header2.bitpix=-32;
		              header2.naxis=1;
		              header2.naxis1=100;
		              header2.naxis2=0;
		              header2.crval1=0;
		              header2.cdelt1=0;
		              header2.objname="";
		              header2.date_obs="";
		              header2.exptime=0;
		              header2.bss_inst="";
		              header2.bss_resolution="";
		              header2.bss_wave_resolution="";
		              header2.bss_typical_resolution="";
		              header2.resolution=0;
		              header2.bss_site="";
		              header2.observer="";
		              header2.cunit1="Angstrom";
		              header2.ctype1="Wavelength";
		              header2.bunit="";
		              header2.btype="";
		              header2.o_cal="";
		              header2.s_cal="";
		              header2.q_cal=0;
		              header2.origin="";
		              header2.crpix1=1;
		              header2.bss_vhel=0;
		              header2.bss_cosm="";
		              header2.bss_tell="";
		              header2.bss_norm="";
		              header2.version="";
		              header2.bss_ord="";
		              header2.comment1="";
		              header2.comment2="";
		              header2.objra="";
		              header2.objdec="";
		              header2.objbmag=0;
		              header2.objvmag=0;
		              header2.sptype="";
		              header2.objrv=0;
		              header2.jd_mid=0;
		              header2.jd_obs=0;
		              header2.jd_hel=0;
		              header2.exptime2 = "";
		              header2.longitude=0;
		              header2.latitude=0;
		              header2.altitude=0;
		              // A read failure returns from the whole method, so later catalogue lines are
		              // not processed.
		              if(fu.readFits_Bess(path,ref hd_end,ref header2)==false){return;}						  
		              // The k_ prefix plus the catalogue id is the name MilesDataBase2 reads back.
		              path="w:\\miles2\\k_"+HD+".fit";
				          fu.writeFits_Bess(path,header2);					  
					}
				  }
				  num_line++;
				}
	          }
			  sr.Close();
			  sr.Dispose();
			  writer2.Flush();
		   	  writer2.Close();
		   	}
		   	catch (System.Exception excpt)
		   	{
		    	MessageBox.Show("Erreur : "+excpt.Message);
		   	}	      
		}	
		
		/// <summary>
		/// Takes the first column of each nonblank miles.lst line as an id, loads k_&lt;id&gt;.fit,
		/// keeps only samples strictly inside the 3543 to 7406 range, rebuilds the axis keywords
		/// and writes m_&lt;id&gt;.fit.
		/// </summary>
		public void MilesDataBase2(ref FITS_2D header,TextBox txtOut)
		{
			try
			{ 
			  String path="w:\\miles2\\miles.lst";
			  FitsUtil fu=new FitsUtil();
			  StreamReader sr = new StreamReader(path);
              String Str;
			  int num_line=0;
			  while((Str = sr.ReadLine())!=null)
			  {
				Str=Str.Trim(); 
				if(Str.Length!=0)
                {
				  num_line++;				  
				}
	          }
			  sr.Close();
			  sr.Dispose();
			
			  char[] delim = {' ','\t'};
			  sr = new StreamReader(path);
			
			  num_line=0;
              while((Str = sr.ReadLine())!=null)
			  {
				Str=Str.Trim(); 
				if(Str.Length!=0)
                {
                  txtOut.Text=txtOut.Text+num_line.ToString()+" -> "+Str+"\r\n";
		          txtOut.SelectionStart = txtOut.TextLength;
			          txtOut.ScrollToCaret();
			          System.Windows.Forms.Application.DoEvents();			  
				  
				  String[] champs = Str.Split(delim,StringSplitOptions.RemoveEmptyEntries);
				  String HD=champs[0];
				  path="w:\\miles2\\k_"+HD+".fit";
				  int hd_end=0;
		          FITS header2;
		              header2.bitpix=-32;
		              header2.naxis=1;
		              header2.naxis1=100;
		              header2.naxis2=0;
		              header2.crval1=0;
		              header2.cdelt1=0;
		              header2.objname="";
		              header2.date_obs="";
		              header2.exptime=0;
		              header2.bss_inst="";
		              header2.bss_resolution="";
		              header2.bss_wave_resolution="";
		              header2.bss_typical_resolution="";
		              header2.resolution=0;
		              header2.bss_site="";
		              header2.observer="";
		              header2.cunit1="Angstrom";
		              header2.ctype1="Wavelength";
		              header2.bunit="";
		              header2.btype="";
		              header2.o_cal="";
		              header2.s_cal="";
		              header2.q_cal=0;
		              header2.origin="";
		              header2.crpix1=1;
		              header2.bss_vhel=0;
		              header2.bss_cosm="";
		              header2.bss_tell="";
		              header2.bss_norm="";
		              header2.version="";
		              header2.bss_ord="";
		              header2.comment1="";
		              header2.comment2="";
		              header2.objra="";
		              header2.objdec="";
		              header2.objbmag=0;
		              header2.objvmag=0;
		              header2.sptype="";
		              header2.objrv=0;
		              header2.jd_obs=0;
		              header2.jd_mid=0;
		              header2.jd_hel=0;
		              header2.exptime2 = "";
		              header2.longitude=0;
		              header2.latitude=0;
		              header2.altitude=0;
		              if(fu.readFits_Bess(path,ref hd_end,ref header2)==false){return;}

					  double W_min=3543;
					  double W_max=7406;
					  int	  index_min=0;
					  int	  index_max=0;
					  // index_min is the first sample whose wavelength exceeds W_min; if none
					  // does, it stays 0.
					  for(int ii=0;ii<hd_end;ii++)
					  {
						if(fu.spectre[ii,0]>W_min){index_min=ii;break;}
					  }
					  for(int ii=0;ii<hd_end;ii++)
					  {
						// index_max is the last sample at or below W_max; if no sample exceeds
						// W_max it stays 0, num_data is then not positive, and a later step throws
						// into the outer catch.
						if(fu.spectre[ii,0]>W_max){index_max=ii-1;break;}
					  }
					  // For example, index_min 2 and index_max 775 give 774 samples, indices 2
					  // through 775 inclusive.
					  int num_data=index_max-index_min+1;
					  double[,] spectre2 = new double[num_data,2];
					  int jj=0;
					  for(int ii=index_min;ii<=index_max;ii++)
					  {
						spectre2[jj,0]=fu.spectre[ii,0];
						spectre2[jj,1]=fu.spectre[ii,1];
						jj++;
					  }
					  hd_end=num_data;
					  // fu.spectre is swapped for the cropped copy so that later uses of fu see
					  // only the kept range.
					  fu.spectre = new double[hd_end,2];
					  for(int ii=0;ii<hd_end;ii++)
					  {
						fu.spectre[ii,0]=spectre2[ii,0];
						fu.spectre[ii,1]=spectre2[ii,1];
					  }
                      header2.naxis=1;
					  header2.naxis1=hd_end;
		              header2.naxis2=0;
		              // crval1 and cdelt1 are taken from the first two samples, which describes
		              // the axis only if the wavelength step is uniform.
		              header2.crval1=fu.spectre[0,0];
		              header2.cdelt1=fu.spectre[1,0]-fu.spectre[0,0];					  
					  Processing pr = new Processing();
					  // The array passed is the same object fu.spectre refers to, so any in-place
					  // change made by Compute_Normalisation is seen through fu.
					  pr.Compute_Normalisation(fu.spectre,6600,6700);
					  path="w:\\miles2\\m_"+HD+".fit";
					  fu.writeFits_Bess(path,header2);
				  
				  num_line++;
				}
	          }
			  sr.Close();
			  sr.Dispose();
		   	}
		   	catch (System.Exception excpt)
		   	{
		    	MessageBox.Show("Erreur : "+excpt.Message);
		   	}	      
		}	
		/// <summary>
		/// Runs extinction on each m_ file produced for ids in miles_index2.dat, using the value in
		/// column 8 of that id's line.
		/// </summary>
		public void MilesDataBase3(ref FITS_2D header,TextBox txtOut)
		{
			try
			{ 
			  String path="w:\\miles2\\miles_index2.dat";
			  FitsUtil fu=new FitsUtil();
			  StreamReader sr = new StreamReader(path);
              String Str;
			  int num_line=0;
			  while((Str = sr.ReadLine())!=null)
			  {
				Str=Str.Trim(); 
				if(Str.Length!=0)
                {
				  num_line++;				  
				}
	          }
			  sr.Close();
			  sr.Dispose();
			  // The arrays are sized from the first pass; the second pass uses the same nonblank
			  // test, so it fills exactly that many slots.
			  String[] tab_start=new String[num_line];
			  double[] tab_logg=new double[num_line];		
			  int num_star=num_line;
			  char[] delim = {' ','\t'};
			  sr = new StreamReader(path);
			  num_line=0;
              while((Str = sr.ReadLine())!=null)
			  {
				Str=Str.Trim(); 
				if(Str.Length!=0)
                {
				  String[] champs = Str.Split(delim,StringSplitOptions.RemoveEmptyEntries);
				  tab_start[num_line]=champs[0];
				  // Double.Parse uses the current culture; a bad value aborts the whole batch
				  // through the catch.
				  tab_logg[num_line]=Double.Parse(champs[8]);
				  num_line++;
				}
	          }
			  sr.Close();
			  sr.Dispose();
			  FileIO io=new FileIO();
			  Spectro sp = new Spectro();
			  for(int ii=0;ii<num_star;ii++)
			  {
			    path="w:\\miles2\\m_"+tab_start[ii].Trim()+".fit";
			    String filedir="w:\\miles2\\";
			    String file_name="m_"+tab_start[ii].Trim();
			    String file_out="m_"+tab_start[ii].Trim();
			    // Ids with no m_ file are skipped rather than treated as errors.
			    if(System.IO.File.Exists(path)==false){continue;}
	            // The input and output base names are the same string, with the directory passed
	            // separately.
	            sp.ComputeInterstellarExtinction(filedir,file_name,file_out,tab_logg[ii],true,txtOut);

				}		   	 
		   	}
		   	catch (System.Exception excpt)
		   	{
		    	MessageBox.Show("Erreur : "+excpt.Message);
		   	}	      
		}						
		
	}
}
