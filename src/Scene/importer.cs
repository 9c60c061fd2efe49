/*
 * Reads a binary file through a FileStream and a BinaryReader, giving typed readers in the
 * reader's little-endian layout. Open must succeed before any read, and Close releases both
 * streams. Composite readers build on read_float: a point is two floats, a vector three, and a
 * matrix twelve. Strings are read as characters up to a zero character.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
namespace Scene
{
	//---------------------------
	public class Importer
	{
		protected BinaryReader br;
		protected FileStream fs;

		public Importer() {}

		//----------------------META--------------------
		public void Close()
		{
			if(br != null) br.Close();
			if( fs != null) fs.Close();
		}

		/// <summary>
		/// Returns false only when the file is missing; other open failures surface as exceptions
		/// from FileStream.
		/// </summary>
		public bool Open(string file_name)
		{	
			//Trying to open the file
			if(!File.Exists(file_name)) return false;
			
			//Trying to connect filestream
			fs = new FileStream(file_name,FileMode.Open,FileAccess.Read);
			if(fs == null) return false;
			
			//Trying to connect binaryReader
			br = new BinaryReader(fs);
			if(br == null) return false;
	
			return true;
		}
	
		public char		read_char	() {return br.ReadChar();}
		public byte 	read_uchar	() {return br.ReadByte();}
		public int 		read_int	() {return br.ReadInt32();}
		public uint 	read_uint	() {return br.ReadUInt32();}
		public ulong 	read_ulong	() {return br.ReadUInt64();}
		public float 	read_float	() {return br.ReadSingle();}
		public Vector2 	read_point	() {return new Vector2( read_float(), read_float());}
		public Vector3	read_vector	() {return new Vector3( read_float(), read_float(),read_float());}

		/// <summary>
		/// Reads twelve floats row by row into the first three columns; the last column is fixed to
		/// 0, 0, 0, 1, so the matrix is always affine.
		/// </summary>
		public Matrix	read_matrix	()
		{
			return new Matrix() { 
				M11 = read_float(),
				M12 = read_float(),
				M13 = read_float(),
				M14 = 0,
				M21 = read_float(),
				M22 = read_float(),
				M23 = read_float(),
				M24 = 0,
				M31 = read_float(),
				M32 = read_float(),
				M33 = read_float(),
				M34 = 0,
				M41 = read_float(),
				M42 = read_float(),
				M43 = read_float(),
				M44 = 1
			};
		}

		/// <summary>
		/// The terminating zero character is consumed but not added; a file with no terminator ends
		/// in an EndOfStreamException.
		/// </summary>
		public string	read_string ()
		{
			string str		= "";
			char c;
			while((c = read_char()) != 0) str += c;
			return str;
		}

		public  long 	size		() {return fs.Length;}
		public	long	pos			() {return (fs.Position);}
		/// <summary>
		/// True once the position has reached the stream length.
		/// </summary>
		public	bool	eof			() {return (fs.Length <= fs.Position);}
	};
}
