/*
 * Simulates a deformable grid, such as a waving flag, directly inside a Direct3D vertex buffer,
 * where constrained point i is vertex i of that buffer. Each Update call locks the buffer and
 * moves every unpinned vertex with a damped Verlet step from its current and previous position
 * plus a constant force. It then does one relaxation pass that nudges each linked pair toward its
 * rest length, and unlocks the buffer. _old_pos carries the previous positions from one call to
 * the next. Points marked _linked stay fixed, and points marked _moved have their Z driven by a
 * cosine wave.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
namespace Scene
{
	/// <summary>
	/// One link from a point to another vertex index, with the rest length that Update pulls the
	/// pair toward.
	/// </summary>
	public class Constraint
	{
		public int _vertex_index = 0;
		public float _size_constraint = 0.0f;

		public Constraint(){}

		public Constraint(  int vertex_index, float size_constraint)
		{
			_vertex_index = vertex_index;
			_size_constraint = size_constraint;
		}
	}

	/// <summary>
	/// One simulated vertex with a fixed number of link slots; _linked pins it in place and _moved
	/// makes Update drive its Z from the wave.
	/// </summary>
	public class ConstrainedPoint
	{
		public int _vertex_index = 0;
		public int _num_constraint = 0;
		public float _gravity_factor = 0.0f;

		public bool	_linked = false;
		public bool _moved = false;

		//the constraints' valu
		public Constraint[] _constraint = null;


		/// <summary>
		/// Every slot starts as a default Constraint, so SetConstraint only overwrites fields. A
		/// slot never set still counts in Update as a link to vertex 0 with rest length 0.
		/// </summary>
		public ConstrainedPoint( int vertex_index, int num_constraint)
		{
			_vertex_index = vertex_index;
			_num_constraint = num_constraint;
			_constraint = new Constraint[ num_constraint];
			for( int i = 0; i < _num_constraint; i ++)
				_constraint[ i] = new Constraint();
		}

		/// <summary>
		/// index must be below the num_constraint given to the constructor, or the array access
		/// throws.
		/// </summary>
		public void SetConstraint( int index, int vertex_index, float size_constraint)
		{
			_constraint[index]._size_constraint = size_constraint;
			_constraint[index]._vertex_index = vertex_index;
		}

	};

	//------class formalize a constraint
	public class ConstraintSystem
	{
		public ConstrainedPoint[] 			_constrained_point;
		public int				 			_num_constrained_point;
		public CustomVertex.PositionNormalTextured[] 	_old_pos;

		public Vector3						_force;
		public float						_angle_floating = 0.0f;
		public Vector3						_normal;

		/// <summary>
		/// Point i is vertex i, with room for num_constraint links.
		/// </summary>
		public ConstraintSystem( int num_constrained_point, int num_constraint)
		{
			_num_constrained_point = num_constrained_point;
			_constrained_point = new ConstrainedPoint[ num_constrained_point];
			for( int i = 0; i < num_constrained_point; i ++)
				_constrained_point[ i] = new ConstrainedPoint( i, num_constraint);
			_old_pos = new CustomVertex.PositionNormalTextured[ num_constrained_point];
		}

		/// <summary>
		/// The buffer must hold at least _num_constrained_point vertices, because both loops index
		/// it by point and by link target.
		/// </summary>
		public void Update( VertexBuffer vb)
		{
			
			// The phase grows by 0.1 per call, so moved points swing in Z between 30 and 70.
			float wave = (float)Math.Cos( _angle_floating);
			_angle_floating += 0.1f;
			
			CustomVertex.PositionNormalTextured[] mesh = (CustomVertex.PositionNormalTextured[]) vb.Lock( 0, LockFlags.None);
			
			//**** algo Physics
			for( int	p = 0; p < _num_constrained_point; p ++)
			{
				if( _constrained_point[ p]._linked == true)
					continue;
				// Damped Verlet step: new = cur + 0.99 * (cur - old) + force * 0.0009. For example
				// cur 10, old 9, no force gives 19.9 - 8.91 = 10.99.
				float x = 1.99f * mesh[ p].X - 0.99f * _old_pos[ p].X + _force.X * 0.0009f;
				float y = 1.99f * mesh[ p].Y - 0.99f * _old_pos[ p].Y + _force.Y * 0.0009f;
				float z = 1.99f * mesh[ p].Z - 0.99f * _old_pos[ p].Z + _force.Z * 0.0009f;
				// The current position is saved before it is overwritten, so the next call sees
				// this frame's position as the previous one.
				_old_pos[ p] = mesh[ p];
				mesh[ p].X = x;
				mesh[ p].Y = y;
				mesh[ p].Z = z;
				
				// The wave replaces the integrated Z, so moved points ignore force and velocity
				// along Z.
				if( _constrained_point[ p]._moved == true)
					mesh[ p].Z = 50+wave*20;
			}
			
			//***** Algo Contrainte
			for( int p = 0; p < _num_constrained_point; p ++)
			{
				CustomVertex.PositionNormalTextured act = mesh[ _constrained_point[ p]._vertex_index];
				Vector3 position_p = new Vector3( act.X, act.Y, act.Z);
				
				for( int c = 0; c < _constrained_point[ p]._num_constraint; c ++)
				{
					int index_c = _constrained_point[ p]._constraint[ c]._vertex_index;
					CustomVertex.PositionNormalTextured other = mesh[ index_c];
					Vector3 position_c = new Vector3( other.X, other.Y, other.Z);
					Vector3 vec	= position_c - position_p;
					float	dist	= vec.Length();
					float	goal	= _constrained_point[ p]._constraint[ c]._size_constraint;
					
					// Dividing by dist + 1 keeps coincident points from dividing by zero. For dist
					// 3 and goal 1 the gradient is 2/4 = 0.5, and after halving each end moves
					// 0.75 toward the other, so the gap drops to 1.5.
					float	gradient = ( dist - goal) / (dist + 1.0f);
					vec = vec * gradient;
					vec = vec * 0.5f;
					// A pinned end keeps its position, while the other end still gets only its
					// half of the correction.
					if( _constrained_point[ p]._linked == false)
						position_p += vec;
					
					if( _constrained_point[ index_c]._linked == false)
						position_c -= vec;
					// The neighbour is written back at once, so later links in this pass see its
					// corrected position; point p is written after all of its links.
					mesh[ index_c].X = position_c.X;
					mesh[ index_c].Y = position_c.Y;
					mesh[ index_c].Z = position_c.Z;
				}
				
				mesh[ _constrained_point[ p]._vertex_index].X = position_p.X;
				mesh[ _constrained_point[ p]._vertex_index].Y = position_p.Y;
				mesh[ _constrained_point[ p]._vertex_index].Z = position_p.Z;
				
			}
			
			// Unlock commits the edited positions, which are then drawn from the same buffer.
			vb.Unlock();
		}
	};
}
