/*
 * Loads a triangle mesh from a binary file through Importer. The mesh holds positions, optional
 * texture coordinates, three vertex indices per face and a packed bit set of which face edges to
 * draw, and it derives smoothed vertex normals. CreateD3DBuffer then builds two Direct3D buffers:
 * a non-indexed triangle list with one flat normal per face, and a line list of the flagged edges
 * in one colour. The display methods draw from these buffers. Calls must run in order: LoadMesh,
 * then CreateD3DBuffer, then any display method.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;


namespace Scene
{
	public class D3DVertex3
	{
		public float x, y, z;
		public float nx, ny, nz;
		public float u, v;

		public D3DVertex3(){}
	}

	public partial class D3DMesh
	{
		protected Vector2[]		_mapping;
		protected Vector3[]		_vertices;
		protected Vector3[]		_normals;
		protected int[]			_faces;
		protected int[]			_edges;

		protected Microsoft.DirectX.Direct3D.VertexBuffer _vb = null;
		protected Microsoft.DirectX.Direct3D.VertexBuffer _lb = null;
		protected int				_edge_count = 0;



		public string 			_name;
		protected Device		_device;

		public Matrix			_matrix;

		public bool				_have_mapping;
		public int				_material;

		public D3DMesh()
		{}

		/// <summary>
		/// Each int in _edges packs flags for 10 faces at 3 bits each. Face 23, edge 2 uses word 2
		/// and bit (3 * 3) + 2 = 11, which is mask 2048.
		/// </summary>
		public int bit_shift( int face, int number)
		{
			return (1<<((face%10)*3+number));
		}
		/// <summary>
		/// f is a face number, not an index into _faces, and p is edge 0, 1 or 2 of that face.
		/// </summary>
		public bool Edge( int f, int p)
		{
			if( (_edges[ f / 10] & bit_shift( f, p)) == 0)
				return false;
			return true;
		}

		/// <summary>
		/// i is the position in _faces of the face's first corner, so it is a multiple of 3. The
		/// cross product's direction follows the winding, and its unnormalised length is twice the
		/// triangle's area.
		/// </summary>
		public Vector3 Normal( int i, bool normalized)
		{
			Vector3 a = _vertices[ _faces[ i]];
			Vector3 b = _vertices[ _faces[ i+1]];
			Vector3 c = _vertices[ _faces[ i+2]];
			Vector3 vec1 = b - a;
			Vector3 vec2 = c - a;

			Vector3 normal = Vector3.Cross( vec1, vec2);
			if( normalized == true)
				normal = Vector3.Normalize( normal);
			return normal;
		}

		/// <summary>
		/// File layout: header string, point count, face count, mapping flag, then per point three
		/// floats plus two more when mapped, then three indices per face, then the edge word count
		/// and the words. Returns false for a missing file or a wrong header.
		/// </summary>
		public bool LoadMesh( string file_name)
		{
			try
			{
				Importer importer = new Importer();
				
				if(importer.Open( file_name) == false)
					return false;
				
				if( importer.read_string() != "SFmesh100>")
					return false;

				int num_point = importer.read_int();
				int num_face = importer.read_int();
				// Any nonzero flag turns on mapping.
				_have_mapping = importer.read_int() == 0 ? false : true;

				_vertices = new Vector3[ num_point];
				// The mapping array is allocated even without mapping, so its entries stay at
				// zero.
				_mapping = new Vector2[ num_point];

				for( int p = 0; p < num_point; p ++)
				{
					_vertices[ p] = importer.read_vector();
					if( _have_mapping == true)
						_mapping[p] = importer.read_point();
				}
					
				_faces = new int[ num_face*3];
				for( int f = 0; f < num_face*3; f ++)
					_faces[ f] = (int)importer.read_uint();
				
				int num_edges = importer.read_int();
				
				_edges = new int[ num_edges];
				for( int e = 0; e < num_edges; e ++)
					_edges[e] = (int)importer.read_uint();

				// Needs _vertices and _faces filled first, because it indexes both.
				ComputeNormals();
				
			}
			catch( Exception exception)
			{
				// A read error is shown in a message box, and the method returns false.
				MessageBox.Show( exception.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each vertex normal is the normalised sum of the unnormalised normals of the faces that
		/// use the vertex.
		/// </summary>
		protected void ComputeNormals()
		{
			// The unnormalised face normals are summed, so a vertex normal leans toward its larger
			// faces.
			_normals = new Vector3[ _vertices.Length];
			for( int i = 0; i < _faces.Length; i += 3)
			{
				Vector3 normal = Normal( i, false);
				for( int j = 0; j < 3; j ++)
					_normals[ _faces[ i + j]] += normal;
			}
			for( int p = 0; p < _normals.Length; p ++)
				_normals[ p] = Vector3.Normalize( _normals[ p]);
		}

        // Display the mesh.
        // World Transformation must be updated.
	public void DisplayStencil( Device device)
	{
		// The world transform is not set here, so the caller's transform applies rather than
		// _matrix.
		device.SetStreamSource( 0, _vb, 0, DXHelp.GetTypeSize(typeof(CustomVertex.PositionNormalTextured)));
		device.VertexFormat = CustomVertex.PositionNormalTextured.Format;
		device.DrawPrimitives( PrimitiveType.TriangleList, 0, _faces.Length/3);
	}

        // Display the mesh.
        // World Transformation must be updated.
	public void DisplayEdge( Device device)
	{
		// Sets the world transform to _matrix, so Display, which calls this first, also draws its
		// triangles with _matrix.
		device.Transform.World = _matrix;
		device.SetStreamSource( 0, _lb, 0, DXHelp.GetTypeSize(typeof(CustomVertex.PositionColored)));
		device.VertexFormat = CustomVertex.PositionColored.Format;
		device.DrawPrimitives( PrimitiveType.LineList, 0, _edge_count);
	}
	public void Display(Microsoft.DirectX.Direct3D.Device device)
	{
		DisplayEdge( device);
		device.SetStreamSource( 0, _vb, 0, DXHelp.GetTypeSize(typeof(CustomVertex.PositionNormalTextured)));
		device.VertexFormat = CustomVertex.PositionNormalTextured.Format;
		device.DrawPrimitives( PrimitiveType.TriangleList, 0, _faces.Length/3);
	}

	public void CreateD3DBuffer( Microsoft.DirectX.Direct3D.Device device, int color)
	{
		CustomVertex.PositionNormalTextured[] mesh;

		// Vertices are not shared: buffer slot i + j takes the corner at _faces[i + j], so slot k
		// always matches _faces[k].
		_vb = new VertexBuffer( typeof(CustomVertex.PositionNormalTextured), _faces.Length * 3, device, Usage.None, CustomVertex.PositionNormalTextured.Format, Pool.Default);
		mesh = (CustomVertex.PositionNormalTextured[])_vb.Lock( 0, LockFlags.None);

		for(int i = 0; i < _faces.Length; i += 3)
		{
			// Each corner gets the face normal rather than _normals, so shading is flat per face.
			Vector3 normal = Normal( i, true);
			for( int j = 0; j < 3; j ++)
			{
				int index = _faces[ i + j];
				Vector3 point = _vertices[ index];
				mesh[ i + j].X = point.X;
				mesh[ i + j].Y = point.Y;
				mesh[ i + j].Z = point.Z;
				mesh[ i + j].Nx = normal.X;
				mesh[ i + j].Ny = normal.Y;
				mesh[ i + j].Nz = normal.Z;
				Vector2 mapping;
				if(_have_mapping)
					mapping = _mapping[index];
				else
					mapping = new Vector2(0, 0);
				mesh[ i + j].Tu = mapping.X;
				mesh[ i + j].Tv = mapping.Y;
			}
		}
		_vb.Unlock();

		// The first pass counts flagged edges to size the line buffer. The second pass must test
		// the same bits in the same order to fill it exactly.
		int num_edges_draw = 0;
		for( int n = 0; n < _faces.Length/3; n ++)
		{
			if( Edge( n, 0) == true)
				num_edges_draw ++;
			if( Edge( n, 1) == true)
				num_edges_draw ++;
			if( Edge( n, 2) == true)
				num_edges_draw ++;
		}

		// Each edge needs two vertices, one for each end.
		_lb = new VertexBuffer( typeof(CustomVertex.PositionColored), num_edges_draw * 2, device, Usage.None, CustomVertex.PositionColored.Format, Pool.Default);
		CustomVertex.PositionColored[] lb = (CustomVertex.PositionColored[])_lb.Lock( 0, LockFlags.None);
		_edge_count = num_edges_draw;

		num_edges_draw = 0;
		for( int f = 0; f < _faces.Length / 3; f ++)
		{
			int index = f*3;
			// Scaling by 0.9999 pulls each line end slightly toward the mesh origin.
			float size = 0.9999f;
			// Edge 0 joins corners 0 and 1, edge 1 joins corners 1 and 2, and edge 2 joins corners
			// 2 and 0.
			if( Edge( f, 0) == true)
			{
				lb[num_edges_draw].X = _vertices[_faces[index]].X*size;
				lb[num_edges_draw].Y = _vertices[_faces[index]].Y*size;
				lb[num_edges_draw].Z = _vertices[_faces[index]].Z*size;
				lb[num_edges_draw].Color = color;
				num_edges_draw ++;
				lb[num_edges_draw].X = _vertices[_faces[index+1]].X*size;
				lb[num_edges_draw].Y = _vertices[_faces[index+1]].Y*size;
				lb[num_edges_draw].Z = _vertices[_faces[index+1]].Z*size;
				lb[num_edges_draw].Color = color;
				num_edges_draw ++;
			}
			if( Edge( f, 1) == true)
			{
				lb[num_edges_draw].X = _vertices[_faces[index+1]].X*size;
				lb[num_edges_draw].Y = _vertices[_faces[index+1]].Y*size;
				lb[num_edges_draw].Z = _vertices[_faces[index+1]].Z*size;
				lb[num_edges_draw].Color = color;
				num_edges_draw ++;
				lb[num_edges_draw].X = _vertices[_faces[index+2]].X*size;
				lb[num_edges_draw].Y = _vertices[_faces[index+2]].Y*size;
				lb[num_edges_draw].Z = _vertices[_faces[index+2]].Z*size;
				lb[num_edges_draw].Color = color;
				num_edges_draw ++;
			}
			if( Edge( f, 2) == true)
			{
				lb[num_edges_draw].X = _vertices[_faces[index+2]].X*size;
				lb[num_edges_draw].Y = _vertices[_faces[index+2]].Y*size;
				lb[num_edges_draw].Z = _vertices[_faces[index+2]].Z*size;
				lb[num_edges_draw].Color = color;
				num_edges_draw ++;
				lb[num_edges_draw].X = _vertices[_faces[index+0]].X*size;
				lb[num_edges_draw].Y = _vertices[_faces[index+0]].Y*size;
				lb[num_edges_draw].Z = _vertices[_faces[index+0]].Z*size;
				lb[num_edges_draw].Color = color;
				num_edges_draw ++;
			}
		}
		_lb.Unlock();
	}


	}
}
