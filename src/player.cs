/*
 * Moves the left paddle, fixed at X = -290, from horizontal mouse motion. Only the direction of
 * the pointer's X change since the last frame counts: it adds 0.8 of speed per frame along Y.
 * Friction of 0.9 caps the speed at 7.2. The paddle is held between Y = -200 and 200 with a
 * bounce. _old stores the last pointer position for the next difference.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.AudioVideoPlayback;
using Scene;

public class Player
    {
    	public Texture _texture;
			public D3DMesh _mesh;
			public Matrix _matrix;

			public Point _old;
			public Vector3 _velocity;
			public Vector3 _pos;

		public void Init( Device device)
		{
		//Get the Meshs
		_mesh = new D3DMesh();
		_mesh.LoadMesh("data/pong.mesh");
		_mesh.CreateD3DBuffer( device, 0x33);
		
		//Load the Textures
		_texture = TextureLoader.FromFile( device, "data/pong.bmp");
		
		}


		public void Update( Point screen, Game game)
		{
			//Player velocity and physics
			Vector2 velocity = new Vector2( screen.X - _old.X, screen.Y - _old.Y);
			// Zeroing Y means moving the pointer right pushes the paddle toward +Y.
			velocity.Y = 0; // no vertical move
			// Normalising makes a slow and a fast pointer move push the paddle equally.
			velocity.Normalize();
			_velocity += new Vector3( 0, velocity.X * 0.8f, 0);

			// friction
			_velocity *= 0.90f;

			// integration in the time
			_pos += _velocity;
			// X is reset every frame, so only Y changes.
			_pos.X = -290;

			//Compute the collision with the board
			if( _pos.Y < -200 || _pos.Y > 200)
			{
				// Hitting a limit reverses the speed and keeps 99% of it.
				_velocity.Y = -_velocity.Y * 0.99f;
				_pos.Y = _pos.Y<-200?-200:200;
			}
			
			_mesh._matrix  = Matrix.RotationZ( (float)(Math.PI/2));
			_mesh._matrix *= Matrix.Translation( _pos);
			// Stored after use, so the next frame measures motion from here; the first frame
			// measures from (0, 0).
			_old = screen;
		}

	public void Render( Device device, Game game)
	{
		device.SetTexture( 0, null);
		_mesh.DisplayEdge( device);
	}
}
