/*
 * Moves the right paddle, fixed at X = 290, toward the ball's Y. Normalising the direction gives a
 * fixed push of 0.8 per frame, and friction of 0.9 caps its speed at 0.72 / 0.1 = 7.2. The paddle
 * is held between Y = -200 and 200 and bounces off those limits.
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

public class Computer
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
		_mesh.CreateD3DBuffer( device, 0x330000);
		
		//Load the Textures
		_texture = TextureLoader.FromFile( device, "data/pong.bmp");
		
		}


		public void Update( Point screen, Game game)
		{
			Vector3 direction = new Vector3( 0, game._ball._pos.Y - _pos.Y, 0);
			direction.Normalize();
			_velocity += new Vector3( 0, direction.Y * 0.8f, 0);

			// friction
			_velocity *= 0.90f;

			// integration in the time
			_pos += _velocity;
			// X is reset every frame, so only Y changes.
			_pos.X = 290;

			//Compute the collision with the board
			if( _pos.Y < -200 || _pos.Y > 200)
			{
				// Hitting a limit reverses the speed and keeps 99% of it.
				_velocity.Y = -_velocity.Y * 0.99f;
				_pos.Y = _pos.Y<-200?-200:200;
			}
			
			// The mesh is turned a quarter turn about Z to stand upright before it is placed.
			_mesh._matrix  = Matrix.RotationZ( (float)(-Math.PI/2));
			_mesh._matrix *= Matrix.Translation( _pos);
		}

	public void Render( Device device, Game game)
	{
		device.SetTexture( 0, null);
		_mesh.DisplayEdge( device);
	}
}
