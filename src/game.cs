/*
 * Game holds the ball, both paddles, the score, the end flag and a pause counter. GraphicsClass
 * runs each frame. It reads the mouse and sets an orthographic view. If the game has ended it
 * shows the score and asks whether to replay. While the pause counter is above zero it counts down
 * and only draws. Otherwise it updates the player, ball and computer in that order and then draws
 * them with the flag, score and glow effects. Device objects are built in InitializeDeviceObjects
 * and rebuilt in RestoreDeviceObjects.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

using Microsoft.DirectX.AudioVideoPlayback;
using Scene;

public class Game
{
	/// <summary>
	/// The number of frames the scene stays frozen after each point.
	/// </summary>
	public const int wait_after_point = 10;

	public Ball _ball;
	public Player _player;
	public Computer _computer;
	public Score _score = new Score();

	public bool _end = false;
	/// <summary>
	/// Starting at the wait value also freezes the first frames of a game.
	/// </summary>
	public int _point = wait_after_point;

	/// <summary>
	/// Every call replaces the ball and paddles with new objects at their starting state.
	/// </summary>
	public void Init( Device device)
	{
		_score.Init( device);
		_player = new Player();
		_player.Init( device);
		_ball = new Ball();
		_ball.Init( device);
		_computer = new Computer();
		_computer.Init( device);
	}
}

public class GraphicsClass : GraphicsSample
{

	private D3DXFont drawingFont;

	// to see the current mouse coordinate into client area.
	private Point  destination = new Point();
	
	//Controler
	AudioClass audio;
	InputClass input;


	//Parameters to release
	Game _game;
	public Scene.EffectFlag _effect_flag;
	public Scene.EffectGlow _glow;

	/// <summary>
	/// Only objects that need no device are made here; device resources wait for
	/// InitializeDeviceObjects.
	/// </summary>
	public GraphicsClass()
	{
		drawingFont = new D3DXFont( "Arial", FontStyle.Bold);
		input = new InputClass( this);
	}

	[STAThread]
	public static void Main()
	{
		using( GraphicsClass d3dApp = new GraphicsClass())
		{
			d3dApp.CreateGraphicsSample();
			d3dApp.Run();
		}
	}


	/// <summary>
	/// Render the MyScene.
	/// </summary>
	protected override void Render()
	{
		// Update Stats
		destination = input.GetInputState();

		//Clear
		device.Transform.Projection = Matrix.OrthoLH( 640,480, 1, 1000);
		device.Transform.View = Matrix.Identity;
		device.Transform.World = Matrix.Identity;
		device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.Black, 1.0f, 0);
		//Game end
		if( _game._end)
		{
			device.BeginScene();
			_game._score.Render( device);
			device.EndScene();
			// OK clears both counts and play resumes next frame; Cancel disposes the device and
			// exits.
			if( MessageBox.Show( "Fin de partie, clickez sur ok pour rejouer, cancel pour quitter", "Poin Ta mere", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
			{
				device.Dispose() ;
				Close();
				Application.Exit();
			}
			else
			{
				_game._end = false;
				_game._score._player1 = _game._score._player2 = 0;
			}			
			// Returning here skips all updates for this frame.
			return;
		}
		device.BeginScene();
		// During the pause objects are drawn without Update, so everything holds its place.
		if( _game._point > 0) //in case of a point: Wait
		{
			_game._point--;
			_game._player.Render( device, _game);
			_game._ball.Render( device, _game);
			_game._computer.Render( device, _game);
			_effect_flag.Display( device);
			_game._score.Render( device);
			//----------------------------------
			_glow.RenderGlow( device, _game._player._mesh, _game._ball._mesh, _game._computer._mesh, _game._score);
		}
		else
		{
			// Order matters: the ball collides against the player's new position, and the computer
			// chases the ball's new position.
			_game._player.Update( destination, _game);
			_game._ball.Update( destination, _game);
			_game._computer.Update( destination, _game);

			_game._player.Render( device, _game);
			_game._ball.Render( device, _game);
			_game._computer.Render( device, _game);
			_effect_flag.Display( device);
			_game._score.Render( device);

			//--------------------------------
			_glow.RenderGlow( device, _game._player._mesh, _game._ball._mesh, _game._computer._mesh, _game._score);
		}
		device.EndScene();
	}




	protected override void InitializeDeviceObjects()
	{
		//Drawing font are just for DirectX 9.0a
		drawingFont.InitializeDeviceObjects( device);

		//Lighting engine
		device.RenderState.Ambient = Color.Black;
		// Lighting is switched off again at the end of this method, so drawing runs unlit.
		device.RenderState.Lighting = true;
		device.RenderState.SpecularEnable = true;

	//Game
		_game = new Game();
		// RestoreDeviceObjects calls Game.Init again: the ball and paddles are made anew, and the
		// Score rebuilds its digits but keeps both counts.
		_game.Init( device);

		// Init the glow object
		_glow = new Scene.EffectGlow( device, 1);
		_effect_flag = new Scene.EffectFlag( device, "data/flag.bmp", 5, 5);

	//the color
		Material material = new Material();

		material.Emissive = Color.Black;
		material.Ambient = Color.Black;
		material.Diffuse = Color.FromArgb( 235, 247, 255);
		material.Specular = Color.White;
		material.SpecularSharpness = 2.0f;
		
		device.Material = material;
		device.RenderState.Lighting = false;
		device.RenderState.AlphaBlendEnable = false;
	}


	/// <summary>
	/// RestoreDeviceObjects is used to initialize
	/// data.
	/// </summary>
	protected override void RestoreDeviceObjects(object sender, EventArgs e)
	{
		//Game
		_game.Init( device);

		// Init the glow object
		_glow.Destroy();
		_effect_flag.Destroy();
		_glow = new Scene.EffectGlow( device, 1);
		_effect_flag = new Scene.EffectFlag( device, "data/flag.bmp", 10, 10);
	}

}
