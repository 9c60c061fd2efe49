/*
 * Moves the ball by _dir each frame and resolves the rally. Collide bounces the ball off the top
 * and bottom walls at Y = ±220, and off a paddle at X = ±270 when the ball is within 40 of the
 * paddle's centre, bending the Y speed by the hit offset. Past X = ±280 it scores the point,
 * recentres the ball and starts Game's pause. A count reaching 5 ends the game.
 */
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.AudioVideoPlayback;
using Scene;

public class Ball
    {
    	public Texture _texture;
		public D3DMesh _mesh;
		public Matrix _matrix;
		private float _angle;

		public Vector3 _pos;
		public Vector3 _dir;

	public void Init( Device device)
	{
		_mesh = new D3DMesh();
		_mesh.LoadMesh("data/ball.mesh");
		_mesh.CreateD3DBuffer( device, 0x333333);
		_pos = new Vector3( 0, 0, 0);
		// The serve is slanted: with no Y speed a paddle that stays still returns every ball. It
		// is slower than the paddles' top speed of 7.2 a frame.
		_dir = new Vector3( 4, 2, 0);
	}

	/// <summary>
	/// The ball moves, then collides, then builds its matrix, so the drawn position is always the
	/// corrected one.
	/// </summary>
	public void Update( Point screen, Game game)
	{
		_pos += _dir;
		Collide(game);
		_mesh._matrix  = Matrix.Scaling( 1.5f, 1.5f, 1.5f);
		_mesh._matrix *= Matrix.RotationX( _angle);
		_mesh._matrix *= Matrix.RotationY( 1- _angle);
		_mesh._matrix *= Matrix.Translation( _pos);
		_angle += 0.1f;
	}

	public void Render( Device device, Game game)
	{
		device.SetTexture( 0, null);
		_mesh.DisplayEdge( device);
	}

	public void Collide(Game game)
	{
		if(_pos.Y < -220 || _pos.Y > 220)
		{
			_dir.Y = -_dir.Y;
			// The ball is clamped back to the wall so it cannot stay outside and flip its
			// direction again next frame.
			_pos.Y = _pos.Y>220?220:-220;
		}

		// The hit offset divided by 40 runs from -1 to 1 and is added to the Y speed. A ball 20
		// above the paddle centre with Y speed 2 leaves with 2.5.
		if(_pos.X <= -270 && _pos.Y > game._player._pos.Y - 40 && _pos.Y < game._player._pos.Y + 40)
		{
			_pos.X = -270;
			_dir.X = -_dir.X;
			float diff = (_pos.Y - game._player._pos.Y ) / 40 ;
			_dir.Y = _dir.Y + diff;
		}
		
		if(_pos.X >= 270 && _pos.Y > game._computer._pos.Y - 40 && _pos.Y < game._computer._pos.Y + 40)
		{
			_pos.X = 270;
			_dir.X = -_dir.X;
			float diff = (_pos.Y - game._computer._pos.Y ) / 40 ;
			_dir.Y =  _dir.Y + diff;
		}

		// Reached only on a miss, because a paddle hit already clamps X to 270. After the reset
		// the ball heads back toward the side whose count just rose, keeping its Y speed.
		if(_pos.X >= 280)
		{
			game._score._player1++;
			game._ball._pos.X= 0;
			game._ball._pos.Y = 0;
			game._ball._dir.X = -game._ball._dir.X;
			game._point = Game.wait_after_point;
		}

		if(_pos.X <= -280)
		{
			game._score._player2++;
			game._ball._pos.X= 0;
			game._ball._pos.Y = 0;
			game._ball._dir.X = -game._ball._dir.X;
			game._point = Game.wait_after_point;
		}	

		// 5 is the highest digit the Score meshes can show.
		if( game._score._player2 == 5 || game._score._player1 == 5)
			game._end = true;
	}
}
