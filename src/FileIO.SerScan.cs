/*
 * Reads SER video files: a fixed 178-byte header, then frames stored one after another, each of
 * width*height samples of one byte, or two bytes when bitdepth is above 8. readSERFrame writes a
 * single chosen frame as a 2-D FITS file. quickSERscan with mode false, and quickSERscan_tableX,
 * scan one frame for the darkest column of each row and store those columns in tableX.
 * quickSERscan with mode true then takes that column from every frame and builds one image with a
 * column per frame. Every method parses the header the same way and passes it to checkSERHeader,
 * which must run while the stream still sits at the first frame. Frames are read in order without
 * seeking, so reaching frame n reads all the frames before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace dalsavan
{
	partial class FileIO
	{
		/* Contrôle des dimensions de l'en-tête SER ; renvoie le nombre de trames présentes dans le fichier */
		private static int checkSERHeader(BinaryReader reader,int width,int height,int bitdepth,int anzImg)
		{
			// Bytes per frame: one per pixel up to 8 bits and two above. For example, 640x480 at
			// 12 bits gives 614400 bytes. The product is taken in long so that it cannot overflow
			// before the test below.
			long frameSize=(long)width*height*(bitdepth>8?2:1);
			// Frames larger than int.MaxValue bytes are rejected because the callers size their
			// byte buffers and pixel arrays with int lengths. An IOException thrown here reaches
			// the caller's catch block.
			if(width<=0||height<=0||anzImg<0||frameSize>int.MaxValue)
				throw new IOException("SER header: "+width.ToString()+" X "+height.ToString()+", "+anzImg.ToString()+" frames");
			// Counts the whole frames left after the current stream position, so it only works
			// straight after the header has been read. For example, 6,200,000 bytes / 614400 gives
			// 10, and the partial frame is dropped.
			long frames=(reader.BaseStream.Length-reader.BaseStream.Position)/frameSize;
			// Returns the smaller of the header count and the frames actually present. A header
			// claiming 12 frames with data for 10 yields 10, so the frame loops never run past the
			// data.
			return (int)Math.Min((long)anzImg,frames);
		}

		/* Lecture d'un fichier SER et création d'une image FITS 2-D */

		public bool readSERFrame(string path,string nom_in,string nom_out,int n,bool flag_display,bool flag_flip,ref FITS_2D header,TextBox txtOut)
		{
			// IMAGE is filled field by field below; pic stays null until the size is known.
			IMAGE image;
			// scale and bzero[0] (0) are applied to every sample. With these values each stored
			// int equals the raw sample.
			double scale=1.0;
			double[] bzero=new double[1];
			// Only the catch block sets this to false. A write failure returns false directly
			// instead.
			bool m_return=true;
			BinaryReader reader=null;

			image.pic=null;
			Processing proc=new Processing();
			
			string nom=path+nom_in+".ser";
			
			try
			{
				// Opened read-only. The finally block closes the reader on every exit, including
				// the early return after a failed write.
				reader=new BinaryReader(File.Open(nom,FileMode.Open,FileAccess.Read));
				reader.BaseStream.Seek(0,SeekOrigin.Begin);
				string[] data=new string[1];
				// Header fields are read in a fixed order, and each ReadBytes moves the stream
				// forward. The total is 178 bytes, leaving the position at the first frame.
				data=ByteArrayToStrings(reader.ReadBytes(14),14);
				string nom_SERin=data[0];
				byte[] LUID = reader.ReadBytes(4);
				// Integers are decoded by BitConverter in the machine's byte order.
				int colorID=BitConverter.ToInt32(reader.ReadBytes(4),0);
				int LittleEndian=BitConverter.ToInt32(reader.ReadBytes(4),0);
				int width=BitConverter.ToInt32(reader.ReadBytes(4),0);
				// The chained assignment keeps the FITS header size and the image size equal.
				header.naxis1=image.imax=width;
				int height=BitConverter.ToInt32(reader.ReadBytes(4),0);
				header.naxis2=image.jmax=height;
				int bitdepth=BitConverter.ToInt32(reader.ReadBytes(4),0);
				int anzImg=BitConverter.ToInt32(reader.ReadBytes(4),0);
				data=ByteArrayToStrings(reader.ReadBytes(40),40);
				string name=data[0];
				data=ByteArrayToStrings(reader.ReadBytes(40),40);
				string observer=data[0];
				data=ByteArrayToStrings(reader.ReadBytes(40),40);
				string instrum=data[0];
				// Both 8-byte time stamps are read so that the stream lands at the end of the
				// header.
				long DateTime = BitConverter.ToInt64(reader.ReadBytes(8),0);
				long DateTimeUTC = BitConverter.ToInt64(reader.ReadBytes(8),0);
				// anzImg now holds the number of frames really present. A bad header throws here
				// and is reported by the catch below.
				anzImg=checkSERHeader(reader,width,height,bitdepth,anzImg);
				if(flag_display==true)
				{
					txtOut.Text=txtOut.Text+nom+"\r\n";
					if(Global.LANGUE=="FR")
						txtOut.Text=txtOut.Text+"Taille : "+image.imax.ToString()+" X "+image.jmax.ToString()+"\r\n";
					else
						txtOut.Text=txtOut.Text+"Size: "+image.imax.ToString()+" X "+image.jmax.ToString()+"\r\n";
					if(Global.LANGUE=="FR")
						txtOut.Text=txtOut.Text+"Nombre de trames : "+anzImg.ToString()+"\r\n";
					else
						txtOut.Text=txtOut.Text+"Number of frames: "+anzImg.ToString()+"\r\n";
					// Moving the caret to the end and scrolling keeps the newest line visible.
					// DoEvents lets the form repaint during the long read.
					txtOut.SelectionStart=txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
				}
				image.jd=0.0;
				image.exposure=0;
				image.sh=4096;
				image.sb=0;
				image.date=null;

				header.bin1=1;
				header.bin2=1;
				// Output header: two axes, 16 bits per pixel, scale 1, offset 0, no binning, and
				// zero exposure.
				header.bitpix=16;
				header.bscale=1.0;
				header.bzero=0;
				header.exptime=0.0;
				header.naxis=2;
				
				
				// One int per pixel in row-major order, so pixel (i,j) sits at j*imax+i.
				image.pic=new int[image.imax*image.jmax];
				int n_data;
				int n_frames;
				if(bitdepth>8)
				{
					ushort ush_data;
					n_data=image.imax*image.jmax;
					byte[] readout = new byte[2 * n_data];
					byte[] d = new byte[2];
					// n is 1-based. Every earlier frame is read into the buffer and discarded. If
					// n is outside 1..anzImg, no frame matches, nothing is written and the method
					// still returns true.
					for(n_frames=1;n_frames<=anzImg;n_frames++)
					{
						reader.Read(readout,0,2 * n_data);
						if(n_frames==n)
						{
							for(int k=0;k<n_data;k++) // ce "k" => "image.pic[]"->"int []".
							{
								// k2 is the byte offset of sample k; sample 3 is at bytes 6 and 7.
								int k2 = k + k;
								d[1] = readout[k2 + 1];
								d[0] = readout[k2];
								// d[0] holds the first byte in the file. On a little-endian
								// machine the bytes 0x34, 0x12 give 0x1234 = 4660.
								ush_data = BitConverter.ToUInt16(d,0); // [2 bytes]->"16 bits unsigned".
								image.pic[k]=(int)((double)ush_data*scale+bzero[0]);
							}
							// Output path is path + nom_out + Global.FITS.
							string nom_FITSout=path+nom_out+Global.FITS;
							if(flag_display==true)
							{
								txtOut.Text=txtOut.Text+"---> "+nom_FITSout+"\r\n";
								txtOut.SelectionStart=txtOut.TextLength;
								txtOut.ScrollToCaret();
								Application.DoEvents();
							}
							// After Mirrorxy the header size is re-read from image, so it follows
							// whatever imax and jmax the mirror leaves.
							if(flag_flip==true)
							{
								proc.Mirrorxy(ref image);
								header.naxis1=image.imax;
								header.naxis2=image.jmax;
							}
							// Mirrorx runs on every frame written, after the optional flip.
							proc.Mirrorx(image);
							if(writeFits32(nom_FITSout,image,header)==false)
								return false;
							// Stops reading once the requested frame is saved, so later frames are
							// never touched.
							break;
						}
					}
				}
				else
				{
					n_data = image.imax*image.jmax;
					byte[] readout=new byte[n_data];
					byte[] d=new byte[2];
					for(n_frames=1;n_frames<=anzImg;n_frames++)
					{
						reader.Read(readout,0,n_data);
						if(n_frames==n)
						{
							for(int k=0;k<n_data;k++) // ce "k" => "image.pic[]"->"int []". 
							{
								// For 8-bit data the high byte is 0, giving values from 0 to 255.
								d[1]=0;
								d[0] = readout[k];
								ushort ush_data = BitConverter.ToUInt16(d, 0);
								image.pic[k]=(int)((double)ush_data*scale+bzero[0]);
							}
							string nom_FITSout = path+nom_out+Global.FITS;
							if(flag_display==true)
							{
								txtOut.Text=txtOut.Text+"---> "+nom_FITSout+"\r\n";
								txtOut.SelectionStart=txtOut.TextLength;
								txtOut.ScrollToCaret();
								Application.DoEvents();
							}
							if(flag_flip==true)
							{
								proc.Mirrorxy(ref image);
								header.naxis1=image.imax;
								header.naxis2=image.jmax;
							}
							proc.Mirrorx(image);
							if(writeFits32(nom_FITSout,image,header)==false)
								return false;
							break;
						}
						
					}
				}
				// "OK." is only appended when the loop ends without an exception.
				if(flag_display==true)
				{
					txtOut.Text=txtOut.Text+"OK.\r\n";
					txtOut.SelectionStart=txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
				}
			}

			catch (IOException e)
			{
				// The message is in French when Global.LANGUE is "FR", otherwise in English.
				// Exceptions other than IOException are not caught here and propagate after
				// finally closes the reader.
				if(Global.LANGUE=="FR")
					MessageBox.Show("L'erreur suivante s'est produite : "+e.Message, Global.APPLICATION,MessageBoxButtons.OK,MessageBoxIcon.Error);
				else
					MessageBox.Show("Error: "+e.Message, Global.APPLICATION,MessageBoxButtons.OK,MessageBoxIcon.Error);
				m_return=false;
			}
			finally
			{
				if(reader!=null)
					reader.Close();
			}
			return m_return;
		}
		/* Lecture d'un fichier SER et création d'une image FITS 2-D */
		public bool quickSERscan(string path,string nom_in,string nom_out,ref int[] tableX,int dx,bool mode,bool flag_flip,ref FITS_2D header,TextBox txtOut)
		{
			IMAGE image;
			double scale=1.0;
			double[] bzero=new double[1];
			bool m_return=true;
			BinaryReader reader=null;

			image.pic=null;
			Processing proc=new Processing();
			
			string nom=path+nom_in+".ser";
			
			try
			{
				// mode true builds the slice image from every frame, using the columns in tableX.
				// mode false finds those columns from the middle frame.
				if(mode==true)
				{
					reader=new BinaryReader(File.Open(nom,FileMode.Open,FileAccess.Read));
					reader.BaseStream.Seek(0,SeekOrigin.Begin);
					string[] data=new string[1];
					data=ByteArrayToStrings(reader.ReadBytes(14),14);
					string nom_SERin=data[0];
					byte[] LUID = reader.ReadBytes(4);
					int colorID=BitConverter.ToInt32(reader.ReadBytes(4),0);
					int LittleEndian=BitConverter.ToInt32(reader.ReadBytes(4),0);
					int width=BitConverter.ToInt32(reader.ReadBytes(4),0);
					header.naxis1=image.imax=width;
					int height=BitConverter.ToInt32(reader.ReadBytes(4),0);
					header.naxis2=image.jmax=height;
					int bitdepth=BitConverter.ToInt32(reader.ReadBytes(4),0);
					int anzImg=BitConverter.ToInt32(reader.ReadBytes(4),0);
					data=ByteArrayToStrings(reader.ReadBytes(40),40);
					string name=data[0];
					data=ByteArrayToStrings(reader.ReadBytes(40),40);
					string observer=data[0];
					data=ByteArrayToStrings(reader.ReadBytes(40),40);
					string instrum=data[0];
					long DateTime = BitConverter.ToInt64(reader.ReadBytes(8),0);
					long DateTimeUTC = BitConverter.ToInt64(reader.ReadBytes(8),0);
					anzImg=checkSERHeader(reader,width,height,bitdepth,anzImg);
					// The output image holds anzImg times height entries, or times width when
					// flipped. For example, 10000 frames with a 300000-pixel side would exceed
					// int.MaxValue, so the header is rejected.
					if((long)anzImg*Math.Max(width,height)>int.MaxValue)
						throw new IOException("SER header: "+width.ToString()+" X "+height.ToString()+", "+anzImg.ToString()+" frames");
					txtOut.Text=txtOut.Text+nom+"\r\n";
					if(Global.LANGUE=="FR")
						txtOut.Text=txtOut.Text+"Taille : "+image.imax.ToString()+" X "+image.jmax.ToString()+"\r\n";
					else
						txtOut.Text=txtOut.Text+"Size: "+image.imax.ToString()+" X "+image.jmax.ToString()+"\r\n";
					if(Global.LANGUE=="FR")
						txtOut.Text=txtOut.Text+"Nombre de trames : "+anzImg.ToString()+"\r\n";
					else
						txtOut.Text=txtOut.Text+"Number of frames: "+anzImg.ToString()+"\r\n";
					txtOut.SelectionStart=txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();

					image.jd=0.0;
					image.exposure=0;
					image.sh=4096;
					image.sb=0;
					image.date=null;

					header.bin1=1;
					header.bin2=1;
					header.bitpix=16;
					header.bscale=1.0;
					header.bzero=0;
					header.exptime=0.0;
					header.naxis=2;
				
					int n_data;
					int n_frames;
					// Working frame size. It is reset for each frame because the flip below swaps
					// it.
					int dim1 = width;
					int dim2 = height;

					if(!flag_flip)
					{

						// One output column per frame and one row per source row. imax is
						// therefore the frame count.
						image.pic=new int[anzImg*dim2]; // "dim1=width=image.imax"
						image.imax=anzImg;
						image.jmax=height; // "height=dim2"
					}
					else
					{
						// When flipped, the rows come from the width, because each frame is
						// treated as width rows after Mirrorxy.
						image.pic=new int[anzImg*dim1]; // "new int [anzImg*width]"
						image.imax=anzImg;
						image.jmax=width;
					}

					
					// mm gathers the slice while frames stream in. It is copied into image.pic
					// once every frame is done.
					int[] mm;
					if(!flag_flip)
						mm=new int[anzImg*dim2]; // "dim1=width=image.imax"
					else
						mm=new int[anzImg*dim1];
					// nn holds one decoded frame and is reused for each frame.
					int[] nn=new int[dim1*dim2];

					if(bitdepth>8)
					{
						ushort ush_data;
						n_data=dim1*dim2;
						byte[] readout = new byte[2 * n_data];
						byte[] d = new byte[2];
						for(n_frames=1;n_frames<=anzImg;n_frames++)
						{
							dim1 = width;
							dim2 = height;

							reader.Read(readout,0,2 * n_data);
							for(int k=0;k<n_data;k++)
							{
								int k2 = k + k;
								d[1] = readout[k2 + 1];
								d[0] = readout[k2];
								ush_data = BitConverter.ToUInt16(d,0); // [2 bytes]->"16 bits unsigned"
								nn[k] = (int)((double)ush_data*scale+bzero[0]);
							}
							if(flag_flip==true)
							{
								// After Mirrorxy the frame is indexed as dim2 rows of dim1, so the
								// two sizes are swapped.
								proc.Mirrorxy(ref nn, dim1, dim2);
								int inv = dim2;
								dim2 = dim1;
								dim1 = inv;
							}
							// Each row j takes the pixel at column tableX[j]+dx, or 0 when that
							// falls outside the row; tableX must have at least dim2 entries. For
							// example, tableX[5]=120 and dx=-2 reads nn[5*dim1+118]. For frame 3
							// with anzImg=100, it is stored at mm[2+5*100]=mm[502].
							for(int j=0;j<dim2;j++)
								if(tableX[j] + dx < 0 || tableX[j] + dx > dim1-1)
									mm[(n_frames-1) + j*anzImg] = 0;
								else
									mm[(n_frames-1) + j*anzImg] = nn[j*dim1+tableX[j] + dx];
						}
					}
					else
					{
						n_data=dim1*dim2;
						byte[] readout=new byte[n_data];
						byte[] d=new byte[2];
						for(n_frames=1;n_frames<=anzImg;n_frames++)
						{
							dim1 = width;
							dim2 = height;

							reader.Read(readout,0,n_data);
							for(int k=0;k<n_data;k++)
							{
								d[1]=0;
								d[0] = readout[k];
								ushort ush_data = BitConverter.ToUInt16(d, 0);
								nn[k] = (int)((double)ush_data*scale+bzero[0]);
							}
							if(flag_flip==true)
							{
								proc.Mirrorxy(ref nn, dim1, dim2);
								int inv = dim2;
								dim2 = dim1;
								dim1 = inv;
							}
							for(int j = 0; j < dim2; j++)
								if(tableX[j] + dx < 0 || tableX[j] + dx > dim1-1)
									mm[(n_frames-1) + j*anzImg] = 0;
								else
									mm[(n_frames-1) + j*anzImg] = nn[j*dim1 + tableX[j] + dx];
						}
					}
					// The whole slice replaces pic before Mirrorx and the write.
					mm.CopyTo(image.pic,0);
					proc.Mirrorx(image); // Miroir horizontal. 
					
					string nom_FITSout=path+nom_out+Global.FITS;
					txtOut.Text=txtOut.Text+"---> "+nom_FITSout+"\r\n";
					txtOut.SelectionStart=txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
					// The header takes the slice size from image only when flipped.
					if(flag_flip==true)
					{
						header.naxis1=image.imax;
						header.naxis2=image.jmax;
					}
					
					if(writeFits32(nom_FITSout,image,header)==false)
						return false;
				}
				else
				{
					reader=new BinaryReader(File.Open(nom,FileMode.Open,FileAccess.Read));
					reader.BaseStream.Seek(0,SeekOrigin.Begin);
					string[] data=new string[1];
					data=ByteArrayToStrings(reader.ReadBytes(14),14);
					string nom_SERin=data[0];
					byte[] LUID = reader.ReadBytes(4);
					int colorID=BitConverter.ToInt32(reader.ReadBytes(4),0);
					int LittleEndian=BitConverter.ToInt32(reader.ReadBytes(4),0);
					int width=BitConverter.ToInt32(reader.ReadBytes(4),0);
					header.naxis1=image.imax=width;
					int height=BitConverter.ToInt32(reader.ReadBytes(4),0);
					header.naxis2=image.jmax=height;
					int bitdepth=BitConverter.ToInt32(reader.ReadBytes(4),0);
					int anzImg=BitConverter.ToInt32(reader.ReadBytes(4),0);
					data=ByteArrayToStrings(reader.ReadBytes(40),40);
					string name=data[0];
					data=ByteArrayToStrings(reader.ReadBytes(40),40);
					string observer=data[0];
					data=ByteArrayToStrings(reader.ReadBytes(40),40);
					string instrum=data[0];
					long DateTime = BitConverter.ToInt64(reader.ReadBytes(8),0);
					long DateTimeUTC = BitConverter.ToInt64(reader.ReadBytes(8),0);
					anzImg=checkSERHeader(reader,width,height,bitdepth,anzImg);
					// Middle frame, 1-based, by integer division: 101 frames gives 50 and 100
					// frames gives 50. A single frame gives 0, which matches no frame, so nothing
					// is written.
					int n_frame=anzImg/2;
				
					image.jd=0.0;
					image.exposure=0;
					image.sh=4096;
					image.sb=0;
					image.date=null;

					header.bin1=1;
					header.bin2=1;
					header.bitpix=16;
					header.bscale=1.0;
					header.bzero=0;
					header.exptime=0.0;
					header.naxis=2;
				
					image.pic=new int[image.imax*image.jmax];
					// sm starts all zero and becomes a marker image of the detected positions.
					int [] sm=new int[image.imax*image.jmax];
					// tableX is replaced by a new array with one entry per row, and the caller
					// receives it through ref.
					tableX=new int[image.jmax];
				
					int n_data;
					int n_frames;
					if(bitdepth>8)
					{
						ushort ush_data;
						n_data=image.imax*image.jmax;
						byte[] readout = new byte[2 * n_data];
						byte[] d = new byte[2];
						for(n_frames=1;n_frames<=anzImg;n_frames++)
						{
							reader.Read(readout,0,2 * n_data);
							if(n_frames==n_frame)
							{
								for(int k = 0; k < n_data; k++)
								{
									int k2 = k + k;
									d[1] = readout[k2 + 1];
									d[0] = readout[k2];
									ush_data = BitConverter.ToUInt16(d,0); // 16 bits
									image.pic[k]=(int)((double)ush_data*scale+bzero[0]);
								}
								int x;
								for(int j=0;j<image.jmax;j++)
								{
									// The start value 100000 is above any 16-bit sample (at most
									// 65535), so the first pixel always sets x. Strict < keeps the
									// leftmost column when values tie.
									int min=100000;
									x=0;
									for(int i=0;i<image.imax;i++)
									{
										int p=j*image.imax+i;
										if(image.pic[p]<min)
										{
											min=image.pic[p];
											x=i;
										}
									}
									tableX[j]=x;
									int pm=j*image.imax+x;
									// Marks each row's minimum with 262140 in sm. The written file
									// therefore shows only the detected line, not the frame.
									sm[pm]=262140;
								}
								sm.CopyTo(image.pic,0);
								proc.Mirrorx(image);
								string nom_FITSout=path+nom_out+Global.FITS;
								if(writeFits32(nom_FITSout,image,header)==false)
									return false;
								break;
							}
						}
					}
					else
					{
						n_data=image.imax*image.jmax;
						byte[] readout=new byte[n_data];
						byte[] d=new byte[2];
						for(n_frames=1;n_frames<=anzImg;n_frames++)
						{
							reader.Read(readout,0,n_data);
							if(n_frames==n_frame)
							{
								for(int k = 0; k < n_data; k++)
								{
									d[1]=0;
									d[0] = readout[k];
									ushort ush_data = BitConverter.ToUInt16(d, 0);
									image.pic[k]=(int)((double)ush_data*scale+bzero[0]);
								}
								int x;
								for(int j=0;j<image.jmax;j++)
								{
									int min=100000;
									x=0;
									for(int i=0;i<image.imax;i++)
									{
										int p=j*image.imax+i;
										if(image.pic[p]<min)
										{
											min=image.pic[p];
											x=i;
										}
									}
									tableX[j]=x;
									int pm=j*image.imax+x;
									sm[pm]=262140;
								}
								sm.CopyTo(image.pic,0);
								proc.Mirrorx(image);
								string nom_FITSout=path+nom_out+Global.FITS;
								if(writeFits32(nom_FITSout,image,header)==false)
									return false;
								break;
							}
						}
					}
				}
				// "OK." is shown only in mode true; mode false writes no progress text.
				if(mode==true)
				{
					txtOut.Text=txtOut.Text+"OK.\r\n";
					txtOut.SelectionStart=txtOut.TextLength;
					txtOut.ScrollToCaret();
					Application.DoEvents();
				}
			}
			catch (IOException e)
			{
				if(Global.LANGUE=="FR")
					MessageBox.Show("L'erreur suivante s'est produite : "+e.Message, Global.APPLICATION,MessageBoxButtons.OK,MessageBoxIcon.Error);
				else
					MessageBox.Show("Error: "+e.Message, Global.APPLICATION,MessageBoxButtons.OK,MessageBoxIcon.Error);
				m_return=false;
			}
			finally
			{
				if(reader!=null)
					reader.Close();
			}
			return m_return;
		}
		
		/// <summary>
		/// Fills tableX with the darkest column of each row of one frame, chosen around the middle
		/// of the file, and writes no file. It uses the same header parsing, decoding and minimum
		/// search as quickSERscan with mode false.
		/// </summary>
		public bool quickSERscan_tableX(string path,string nom_in,ref int[] tableX,int dx,bool flag_flip,ref FITS_2D header)
		{
			double scale=1.0;
			double[] bzero=new double[1];
			bool m_return=true;
			BinaryReader reader=null;
			IMAGE image;
			image.pic=null;
			Processing proc=new Processing();
			
			string nom=path+nom_in+".ser";
			
			try
			{
				reader=new BinaryReader(File.Open(nom,FileMode.Open,FileAccess.Read));
				reader.BaseStream.Seek(0,SeekOrigin.Begin);
				string[] data=new string[1];
				data=ByteArrayToStrings(reader.ReadBytes(14),14);
				string nom_SERin=data[0];
				byte[] LUID = reader.ReadBytes(4);
				int colorID=BitConverter.ToInt32(reader.ReadBytes(4),0);
				int LittleEndian=BitConverter.ToInt32(reader.ReadBytes(4),0);
				int width=BitConverter.ToInt32(reader.ReadBytes(4),0);
				header.naxis1=image.imax=width;
				int height=BitConverter.ToInt32(reader.ReadBytes(4),0);
				header.naxis2=image.jmax=height;
				int bitdepth=BitConverter.ToInt32(reader.ReadBytes(4),0);
				int anzImg=BitConverter.ToInt32(reader.ReadBytes(4),0);
				data=ByteArrayToStrings(reader.ReadBytes(40),40);
				string name=data[0];
				data=ByteArrayToStrings(reader.ReadBytes(40),40);
				string observer=data[0];
				data=ByteArrayToStrings(reader.ReadBytes(40),40);
				string instrum=data[0];
				long DateTime = BitConverter.ToInt64(reader.ReadBytes(8),0);
				long DateTimeUTC = BitConverter.ToInt64(reader.ReadBytes(8),0);
				anzImg=checkSERHeader(reader,width,height,bitdepth,anzImg);
				// dx moves the chosen frame away from the middle; it does not shift columns. With
				// 101 frames and dx=-10 the frame is 40. If the result falls outside 1..anzImg,
				// tableX stays all zeros.
				int n_frame=anzImg/2+dx;
				
				image.jd=0.0;
				image.exposure=0;
				image.sh=4096;
				image.sb=0;
				image.date=null;

				header.bin1=1;
				header.bin2=1;
				header.bitpix=16;
				header.bscale=1.0;
				header.bzero=0;
				header.exptime=0.0;
				header.naxis=2;
				
				image.pic=new int[image.imax*image.jmax];
				// Sized from the dimensions before the flip: height normally, width when flipped.
				// The loop below then runs over image.jmax as Mirrorxy leaves it.
				if(!flag_flip)
					tableX=new int[image.jmax];
				else
					tableX=new int[image.imax];
				
				int n_data;
				int n_frames;
				if(bitdepth>8)
				{
					ushort ush_data;
					n_data=image.imax*image.jmax;
					byte[] readout = new byte[2 * n_data];
					byte[] d = new byte[2];
					for(n_frames=1;n_frames<=anzImg;n_frames++)
					{
						reader.Read(readout,0,2 * n_data);
						if(n_frames==n_frame)
						{
							for(int k=0;k<n_data;k++)
							{
								int k2 = k + k;
								d[1] = readout[k2 + 1];
								d[0] = readout[k2];
								ush_data = BitConverter.ToUInt16(d,0); // 16 bits
								image.pic[k]=(int)((double)ush_data*scale+bzero[0]);
							}
							// Flipping before the search makes the columns refer to the same
							// orientation that quickSERscan mode true uses after its own Mirrorxy
							// on each frame.
							if(flag_flip==true)
							{
								proc.Mirrorxy(ref image);
							}
							int x;
							for(int j=0;j<image.jmax;j++)
							{
								// Same leftmost-minimum rule as quickSERscan, without a marker
								// image.
								int min=100000;
								x=0;
								for(int i=0;i<image.imax;i++)
								{
									int p=j*image.imax+i;
									if(image.pic[p]<min)
									{
										min=image.pic[p];
										x=i;
									}
								}
								tableX[j]=x;
							}
							// Stops after the chosen frame, so later frames are never read.
							break;
						}
					}
				}
				else
				{
					n_data=image.imax*image.jmax;
					byte[] readout=new byte[n_data];
					byte[] d=new byte[2];
					for(n_frames=1;n_frames<=anzImg;n_frames++)
					{
						reader.Read(readout,0,n_data);
						if(n_frames==n_frame)
						{
							for(int k = 0; k < n_data; k++)
							{
								d[1]=0;
								d[0] = readout[k];
								ushort ush_data = BitConverter.ToUInt16(d, 0);
								image.pic[k]=(int)((double)ush_data*scale+bzero[0]);
							}
							if(flag_flip==true)
							{
								proc.Mirrorxy(ref image);
							}
							int x;
							for(int j=0;j<image.jmax;j++)
							{
								int min=100000;
								x=0;
								for(int i=0;i<image.imax;i++)
								{
									int p=j*image.imax+i;
									if(image.pic[p]<min)
									{
										min=image.pic[p];
										x=i;
									}
								}
								tableX[j]=x;
							}
							break;
						}
					}
				}
			}
			catch (IOException e)
			{
				if(Global.LANGUE=="FR")
					MessageBox.Show("L'erreur suivante s'est produite : "+e.Message, Global.APPLICATION,MessageBoxButtons.OK,MessageBoxIcon.Error);
				else
					MessageBox.Show("Error: "+e.Message, Global.APPLICATION,MessageBoxButtons.OK,MessageBoxIcon.Error);
				m_return=false;
			}
			finally
			{
				if(reader!=null)
					reader.Close();
			}
			return m_return;
		}

		/// <summary>
		/// Averages nine tables taken from frames at offsets 0, ±5, ±10, ±15 and ±20 around the
		/// middle frame. Each call reopens and rereads the file.
		/// </summary>
		public bool appel_quickSERscan_tableX(string path,string nom_in,ref int[] mean_tableX,bool flag_flip,ref FITS_2D header)
		{
			bool m_return=true;
			try
			{
				int[] tabX1=new int[0];
				int dx=0;
				// Each call allocates its own array through ref, so the empty initial arrays are
				// simply replaced.
				quickSERscan_tableX(path,nom_in,ref tabX1,dx,flag_flip,ref header);
				int[] tabX2=new int[0];
				dx=-10;
				quickSERscan_tableX(path,nom_in,ref tabX2,dx,flag_flip,ref header);
				int[] tabX3=new int[0];
				dx=-20;
				quickSERscan_tableX(path,nom_in,ref tabX3,dx,flag_flip,ref header);
				int[] tabX4=new int[0];
				dx=10;
				quickSERscan_tableX(path,nom_in,ref tabX4,dx,flag_flip,ref header);
				int[] tabX5=new int[0];
				dx=20;
				quickSERscan_tableX(path,nom_in,ref tabX5,dx,flag_flip,ref header);
				int[] tabX6=new int[0];
				dx=-5;
				quickSERscan_tableX(path,nom_in,ref tabX6,dx,flag_flip,ref header);
				int[] tabX7=new int[0];
				dx=5;
				quickSERscan_tableX(path,nom_in,ref tabX7,dx,flag_flip,ref header);
				int[] tabX8=new int[0];
				dx=-15;
				quickSERscan_tableX(path,nom_in,ref tabX8,dx,flag_flip,ref header);
				int[] tabX9=new int[0];
				dx=15;
				quickSERscan_tableX(path,nom_in,ref tabX9,dx,flag_flip,ref header);
				// The length comes from the first table. All nine calls read the same header and
				// flag, so they produce the same length.
				int l_tableX=tabX1.Length;
				mean_tableX=new int[l_tableX];
				for(int i=0;i<l_tableX;i++)
				{
					int l=tabX1[i]+tabX2[i]+tabX3[i]+tabX4[i]+tabX5[i]+tabX6[i]+tabX7[i]+tabX8[i]+tabX9[i];
					// Rounds half up for non-negative sums. For example, 905/9 = 100.56, plus 0.5
					// gives 101.06, truncated to 101.
					mean_tableX[i]=(int)((double)l/9+0.5);
				}
			}
			catch (IOException e)
			{
				// Only IOException is reported here. The nine inner calls catch their own
				// IOException and show their own message.
				if(Global.LANGUE=="FR")
					MessageBox.Show("L'erreur suivante s'est produite : "+e.Message, Global.APPLICATION,MessageBoxButtons.OK,MessageBoxIcon.Error);
				else
					MessageBox.Show("Error: "+e.Message, Global.APPLICATION,MessageBoxButtons.OK,MessageBoxIcon.Error);
				m_return=false;
			}
			return m_return;
		}
	}
}
