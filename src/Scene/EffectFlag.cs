/*
 * Builds and draws a textured grid whose points are tied together by a constraint system. The
 * constructor loads the texture, then CreateFlagBuffer sizes the grid and fills, in that order,
 * the constraint links between neighbouring points, the index buffer and the vertex buffer. Each
 * Display call hands the vertex buffer to the constraint system's Update and then draws the grid
 * as an indexed triangle list. UpdateNormal rebuilds lighting normals by reading triangle corners
 * from the CPU copy _ib, so that copy must stay in step with the index buffer.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;

namespace Scene
{
	public class EffectFlag 
	{
		protected Microsoft.DirectX.Direct3D.Texture _texture_flag=null;
		protected bool _render_ok=false;
		protected VertexBuffer _vb_flag=null;
		protected IndexBuffer _ib_flag=null;
		protected const float _scale = 15.0f;
		/// <summary>
		/// The grid spans width by height units and is centred on the origin in x and y: x runs
		/// from -160 to 160 and y from -120 to 120.
		/// </summary>
		protected const float width = 320.0f;
		protected const float height = 240.0f;
        protected int _num_indices;
        protected int _num_primitive;               // number of primitives
        protected int _num_vertices;                // number of vertices

		// Note, these are public to provide 
		//	easy access during Lock/Unlock to _vb_flag
		public CustomVertex.PositionNormalTextured[] _vb;
		/// <summary>
		/// CPU copy of the index list. It is filled alongside the write-only index buffer so that
		/// UpdateFaceNormal can read triangle corners.
		/// </summary>
		public Int16[] _ib;
        protected ConstraintSystem _constraint_system=null;

		/// <summary>
		/// On an exception the message is shown and _render_ok stays false, so Display draws
		/// nothing. A false return from CreateFlagBuffer also leaves _render_ok false.
		/// </summary>
		public EffectFlag( Device device , string file_name , int size_x , int size_y )
		{
			try
			{
                Destroy();
				_texture_flag = TextureLoader.FromFile( device  , file_name );
                if( !CreateFlagBuffer( device , size_x , size_y ) )
                    return;
				_render_ok = true;
			}
			catch( Exception e )
			{
				MessageBox.Show( e.Message , "Error in EffectFlag::EffectFlag" );
				Destroy();
				return;
			}
		}

        /// <summary>
        /// Disposes the texture and both buffers and clears _render_ok. Calling it again does
        /// nothing more, since each reference is nulled.
        /// </summary>
        public void Destroy()
        {
			if( _texture_flag != null )
				_texture_flag.Dispose();
			if( _vb_flag != null )
				_vb_flag.Dispose();
			if( _ib_flag != null )
				_ib_flag.Dispose();
			_texture_flag = null;
			_vb_flag = null;
			_ib_flag = null;
			_render_ok = false;
        }

		/// <summary>
		/// i is the offset of a triangle's first index in _ib. Corners are read through _vb, which
		/// holds vertex data only while UpdateNormal has the buffer locked. For a grid triangle
		/// with corners (x,y), (x+dx,y) and (x,y+dy), Cross(k20,k10) gives (0,0,-dx*dy), which
		/// points along -Z like the starting normals.
		/// </summary>
		public void UpdateFaceNormal( int i ) 
		{
            int k = _ib[i];
			Vector3 k0 = new Vector3(_vb[k].X,_vb[k].Y,_vb[k].Z);
            k = _ib[i+1];
			Vector3 k1 = new Vector3(_vb[k].X,_vb[k].Y,_vb[k].Z);
            k = _ib[i+2];
			Vector3 k2 = new Vector3(_vb[k].X,_vb[k].Y,_vb[k].Z);
			Vector3 k10 = k1-k0;
			Vector3 k20 = k2-k0;
			Vector3 normal_face = Vector3.Cross( k20 , k10 );
			Vector3 new_normal;
			new_normal = new Vector3(_vb[k].Nx,_vb[k].Ny,_vb[k].Nz);
			// The face normal is added without being normalized, so larger triangles pull harder.
			// Each corner is renormalized right after its own addition.
			new_normal += normal_face;
            new_normal.Normalize();
            _vb[k].SetNormal( new_normal );

			k = _ib[i+1];
			new_normal = new Vector3(_vb[k].Nx,_vb[k].Ny,_vb[k].Nz);
			new_normal += normal_face;
            new_normal.Normalize();
            _vb[k].SetNormal( new_normal );

			k = _ib[i];
			new_normal = new Vector3(_vb[k].Nx,_vb[k].Ny,_vb[k].Nz);
			new_normal += normal_face;
            new_normal.Normalize();
            _vb[k].SetNormal( new_normal );
        }

		/// <summary>
		/// Each point k gets at most two links: one to the point a row up and one to its right
		/// neighbour, matching the two slots the ConstraintSystem was built with. The top row has
		/// no upward link, the last column no rightward one, and the last point none.
		/// </summary>
		public void CreateFlagConstraintSystem( int size_x , int size_y )
		{
			int i;
			float l_constant,b_constant;
			int row_width = size_x+1;
			int col_width = 1;
			// The values passed with the links are the grid spacing plus 10; for example, size_x
			// 16 gives 320/16+10 = 30.
			l_constant = width/size_x + 10.0f;
			b_constant = height/size_y + 10.0f;
			for( i=0 ; i<=size_y ; i++ ) 
			{
				for(int j=0 ; j<=size_x ; j++ ) 
				{
					int k = i*(size_x+1) + j;
					int num = 0;
					// Every point on the outer border of the grid is marked linked.
					_constraint_system._constrained_point[k]._linked = ( 
						( j==(size_x) ) || ( j==(0) ) || ( i==(0) ) || ( i==(size_y) ) 
						);
					// Only the middle column is marked moved, where j equals size_x/2 in integer
					// division; for size_x 15 that is column 7.
					_constraint_system._constrained_point[k]._moved = ( j == (size_x)/2 );
					// i is cast before dividing, so the factor rises in float steps from 0 on row
					// 0 to 1 on the last row.
					_constraint_system._constrained_point[k]._gravity_factor = 
						(float)i/size_y;
					if( i<size_y ) 
						_constraint_system._constrained_point[k].SetConstraint( num++ , k+row_width , b_constant );
					if( j<size_x ) 
						_constraint_system._constrained_point[k].SetConstraint( num++ , k+col_width , l_constant );
					_constraint_system._constrained_point[k]._num_constraint = num;
				}
			}
		}

		/// <summary>
		/// Lays vertices out row by row in the same k = i*(size_x+1)+j order used for the
		/// constraints, and copies each vertex into _old_pos, so the constraint system must already
		/// exist.
		/// </summary>
		public void CreateFlagVertexBuffer( Device device , int size_x , int size_y )
		{
			float x, y, z, dx, dy, du, dv, tu, tv;
            CustomVertex.PositionNormalTextured[] ptd_array = 
				(CustomVertex.PositionNormalTextured[])_vb_flag.Lock(0, 0);
			dx = width / size_x;
			dy = height / size_y;
			// Texture coordinates cover only 0.15 to 0.85 of the image on each axis. v falls as y
			// rises, so row 0 samples v 0.85 and the last row v 0.15.
			du = 0.7f/size_x;
			dv = 0.7f/size_y;
			y = -(120);
			z = 80.0f;
			tv = 0.85f;
			int cur = 0;
			for( int i=0 ; i<=size_y ; i++ ) 
			{
				x = -(160);
				tu = 0.15f;
				for( int j=0 ; j<=size_x ; j++ ) 
				{
					ptd_array[cur].SetPosition( new Vector3( x , y , z ) );
					// All normals start along -Z, the same direction the face normals of the flat
					// grid take in UpdateFaceNormal.
					ptd_array[cur].SetNormal( new Vector3( 0.0f , 0.0f , -1.0f ) );
					ptd_array[cur].Tu = tu;
					ptd_array[cur].Tv = tv;
					_constraint_system._old_pos[cur] = ptd_array[cur];
					tu += du;
					x += dx;
					cur ++;
				}
				tv -= dv;
				y += dy;
			}
			_vb_flag.Unlock();
		}

		/// <summary>
		/// Each cell gives two triangles, (a, a+1, a+row) and (a+row, a+1, a+row+1), where row is
		/// size_x+1. Indices are 16-bit, so the grid must stay below 32768 vertices.
		/// </summary>
		public void CreateFlagIndexBuffer( Device device , int size_x , int size_y ) 
		{
			// Fill the index buffer
			Int16[] ind = (Int16[]) _ib_flag.Lock(0, 0);
            int num_inds = 0;
            for(int y = 0; y < size_y; y++)
            {
				int z = y*(size_x+1);
                for(int x = 0; x < size_x; x++)
                {
					// C# evaluates the left-hand index before the right-hand increment, so _ib and
					// ind get the same slot and num_inds advances once per line.
					_ib[num_inds] = ind[num_inds++] = (Int16)(z + x + 0);
					_ib[num_inds] = ind[num_inds++] = (Int16)(z + x + 1);
					_ib[num_inds] = ind[num_inds++] = (Int16)(z + x + (size_x+1));
					_ib[num_inds] = ind[num_inds++] = (Int16)(z + x + (size_x+1));
					_ib[num_inds] = ind[num_inds++] = (Int16)(z + x + 1);
					_ib[num_inds] = ind[num_inds++] = (Int16)(z + x + (size_x+1) + 1);
                }
            }
			_ib_flag.Unlock();
		}

        /// <summary>
        /// Example: a 16 by 12 grid gives 384 triangles, 1152 indices and 221 vertices. Returns
        /// false if any Direct3D creation or buffer fill throws.
        /// </summary>
        public bool CreateFlagBuffer( Device device , int size_x , int size_y ) 
        {
            _num_primitive = size_x * size_y * 2;
            _num_indices = _num_primitive * 3;		// for indicial list only!
            _num_vertices = ((size_x+1) * (size_y+1));      // number of vertices
			_constraint_system = new ConstraintSystem( _num_vertices , 2 );
        
			try
			{
				// Usage.None keeps the vertex buffer lockable for reading, which UpdateNormal
				// needs. The index buffer is write-only, hence the _ib copy.
				_vb_flag = new VertexBuffer( typeof(CustomVertex.PositionNormalTextured) , 
					_num_vertices , device ,
                  Usage.None, CustomVertex.PositionNormalTextured.Format, 
                  Pool.Default);
                _ib_flag = new IndexBuffer( typeof(Int16), _num_indices, device,
                  Usage.WriteOnly, Pool.Default);
				_ib = new Int16[_num_indices];
				// _ib is allocated before the index fill writes into it, and the constraint system
				// is created before the vertex fill stores _old_pos.
				CreateFlagConstraintSystem( size_x , size_y );
				CreateFlagIndexBuffer( device , size_x , size_y );
				CreateFlagVertexBuffer( device , size_x , size_y );
            } 
			catch( Exception e ) 
			{
				MessageBox.Show( e.Message , "Error in EffectFlag::CreateFlagBuffer" );
                return false;
			}
            return true;
		}

		/// <summary>
		/// Locks the whole vertex buffer into _vb and adds every triangle's face normal onto its
		/// three corners. Existing normals are not reset first.
		/// </summary>
		public void UpdateNormal()
		{
            _vb = (CustomVertex.PositionNormalTextured[])_vb_flag.Lock(0, 0);
            for( int i=0 ; i<_num_primitive ; i++ ) 
            {
				UpdateFaceNormal( i*3 );
            }
			_vb_flag.Unlock();
        }

		public Microsoft.DirectX.Direct3D.Texture _current_texture;
		public void SetCurrentTexture( Microsoft.DirectX.Direct3D.Texture texture )
		{
			_current_texture = texture;
		}

		/// <summary>
		/// Skips drawing when construction failed. The constraint Update receives the vertex buffer
		/// before the draw call reads it.
		/// </summary>
		public void Display( Device device )
		{
			if( !_render_ok ) return;
            _constraint_system.Update( _vb_flag );

			device.Transform.World = Matrix.Identity;
			
			device.RenderState.CullMode = Cull.Clockwise;
			device.SetTexture(0, _texture_flag);
			device.TextureState[0].ColorOperation = TextureOperation.Modulate;
			device.TextureState[0].ColorArgument1 = TextureArgument.TextureColor;
			device.VertexFormat = CustomVertex.PositionNormalTextured.Format;

			device.SetStreamSource( 0 , _vb_flag , 0 , DXHelp.GetTypeSize( typeof( CustomVertex.PositionNormalTextured ) ) );
			device.Indices = _ib_flag;
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, _num_vertices, 0, _num_primitive);
			// Unbinds the flag texture so later draws on the device do not sample it.
			device.SetTexture( 0 , null );
		}
	}
}
