/*
 * Draws both players' counts as 3D digit meshes loaded from data/0.mesh to data/5.mesh. Each count
 * indexes the mesh array directly, so it must stay between 0 and 5; Ball ends the game at 5. Init
 * must run before either render method. Both render methods advance the shared swing angle.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.DirectSound;
using Microsoft.DirectX.AudioVideoPlayback;
using Scene;

public class Score
    {
		protected D3DMesh[] _number = new D3DMesh[6];
		public int _player1 = 0;
		public int _player2 = 0;
		private float angle = 0;

		public void Init( Device device)
		{	
			for( int i = 0; i < 6; i ++)
			{
				_number[i] = new D3DMesh();
				_number[i].LoadMesh("data/"+i+".mesh");
				_number[i].CreateD3DBuffer( device, 0x001100);
			}
		}

	public void Render( Device device)
	{
		// The digit is turned half a turn about Y, plus a swing of up to 0.5 radian, then placed
		// at x = -50.
		_number[ _player1]._matrix = Matrix.RotationY( (float) Math.PI + (float)(Math.Cos( angle)/2));
		_number[ _player2]._matrix = _number[ _player1]._matrix * Matrix.RotationX( 0.1f + (float)(Math.Sin( angle)/2));
		_number[ _player1]._matrix *= Matrix.Translation( -50,200,20);
		_number[ _player1].Display( device);
		// The negated angle makes the second digit swing in mirror to the first, at x = 50.
		_number[ _player2]._matrix =Matrix.RotationY( (float) Math.PI + (float)(Math.Cos( -angle)/2));
		_number[ _player2]._matrix *=Matrix.RotationX( 0.1f + (float)(Math.Sin( -angle)/2));
		_number[ _player2]._matrix *= Matrix.Translation( 50,200,20);
		_number[ _player2].Display( device);
		// Every call advances the angle, so rendering both Render and RenderEdge in one frame
		// doubles the swing speed.
		angle += 0.01f;
	}

	public void RenderEdge( Device device)
	{
		_number[ _player1]._matrix = Matrix.RotationY( (float) Math.PI + (float)(Math.Cos( angle)/2));
		_number[ _player2]._matrix = _number[ _player1]._matrix * Matrix.RotationX( 0.1f + (float)(Math.Sin( angle)/2));
		_number[ _player1]._matrix *= Matrix.Translation( -50,200,20);
		_number[ _player1].DisplayEdge( device);
		_number[ _player2]._matrix =Matrix.RotationY( (float) Math.PI + (float)(Math.Cos( -angle)/2));
		_number[ _player2]._matrix *=Matrix.RotationX( 0.1f + (float)(Math.Sin( -angle)/2));
		_number[ _player2]._matrix *= Matrix.Translation( 50,200,20);
		_number[ _player2].DisplayEdge( device);
		angle += 0.01f;
	}
}
