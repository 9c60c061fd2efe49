using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Scene;
using Xunit;

// Windows Forms windows are made one test at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true)]

public class GameTests
{
	/// <summary>The game's window, with a frame and its game in reach.</summary>
	class Window : GraphicsClass
	{
		public Game Game
		{
			// GetField is asked on GraphicsClass, not on Window, because a private field lives on
			// the type that declares it. If the field is renamed, GetField gives null and the call
			// to GetValue throws.
			get { return (Game)typeof( GraphicsClass).GetField( "_game", BindingFlags.NonPublic | BindingFlags.Instance).GetValue( this); }
		}

		/// <summary>
		/// Frame calls Render but not Present, so a test runs many frames without the stub device
		/// sleeping toward the next 1/60 s.
		/// </summary>
		public void Frame() { Render(); }
	}

	public static Device NewDevice()
	{
		// The Form is never shown: the stub device only reads its client size and hooks its Resize
		// event.
		return new Device( 0, DeviceType.Hardware, new Form(), CreateFlags.SoftwareVertexProcessing, new PresentParameters());
	}

	public static Game NewGame( Device device)
	{
		Game game = new Game();
		game.Init( device);
		return game;
	}

	[Fact]
	public void TheStartOpensTheWindowAndServesTheBallAfterThePause()
	{
		using( Window window = new Window())
		{
			window.CreateGraphicsSample();
			Assert.True( window.Visible);
			Assert.Equal( new Size( 640, 480), window.ClientSize);
			Assert.True( window._glow._render_ok);
			Assert.NotNull( window._effect_flag);

			Ball ball = window.Game._ball;
			// The ball is expected to stay at the origin for exactly wait_after_point frames. The
			// frame after that moves it one step, so its position then equals its direction.
			for( int i = 0; i < Game.wait_after_point; i ++)
				window.Frame();
			Assert.Equal( new Vector3( 0, 0, 0), ball._pos);
			window.Frame();
			Assert.Equal( ball._dir, ball._pos);
			Assert.NotEqual( 0, ball._dir.X);
			Assert.NotEqual( 0, ball._dir.Y);
		}
	}

	[Fact]
	public void TheMouseMovingSidewaysPushesThePlayerAndAStillMouseLetsItSlow()
	{
		using( Window window = new Window())
		{
			window.CreateGraphicsSample();
			// Point (320, 240) is the centre of the 640x480 client area that CreateGraphicsSample
			// sets. Three frames past the serve pause let the player settle before the cursor
			// moves 40 pixels to the right.
			Point centre = window.PointToScreen( new Point( 320, 240));
			Cursor.Position = centre;
			for( int i = 0; i < Game.wait_after_point + 3; i ++)
				window.Frame();
			Player player = window.Game._player;
			float still = player._velocity.Y;

			Cursor.Position = new Point( centre.X + 40, centre.Y);
			window.Frame();
			float pushed = player._velocity.Y;
			Assert.True( pushed > still);
			window.Frame();
			Assert.True( player._velocity.Y < pushed);
			// Moving the mouse sideways changes only the Y velocity: the player's X stays on its
			// line at -290.
			Assert.Equal( -290, player._pos.X);
		}
	}

	[Fact]
	public void AResizedWindowRebuildsTheGameAndItsEffects()
	{
		using( Window window = new Window())
		{
			window.CreateGraphicsSample();
			EffectGlow glow = window._glow;
			EffectFlag flag = window._effect_flag;
			window.Game._score._player1 = 3;

			// The new size fires Resize, and the stub's OnResize then raises DeviceReset, which
			// CreateGraphicsSample hooked to RestoreDeviceObjects. The glow and flag must come
			// back as new objects, while the score of 3 must survive the reset.
			window.ClientSize = new Size( 800, 600);
			Assert.NotSame( glow, window._glow);
			Assert.True( window._glow._render_ok);
			Assert.NotSame( flag, window._effect_flag);
			Assert.Equal( 3, window.Game._score._player1);
			window.Frame();
		}
	}

	[Fact]
	public void TheComputerFollowsTheBallAndStaysOnTheBoard()
	{
		Game game = NewGame( NewDevice());
		// Ball and paddle both at 0: nothing to follow, and no NaN.
		game._computer.Update( Point.Empty, game);
		Assert.Equal( 0, game._computer._pos.Y);

		// With the ball at Y 300, the computer should move toward it but settle between 150 and
		// 200, and its X should not leave 290.
		game._ball._pos.Y = 300;
		game._computer.Update( Point.Empty, game);
		Assert.True( game._computer._pos.Y > 0);
		for( int i = 0; i < 100; i ++)
			game._computer.Update( Point.Empty, game);
		Assert.InRange( game._computer._pos.Y, 150, 200);
		Assert.Equal( 290, game._computer._pos.X);
	}

	[Fact]
	public void TheBallBouncesOffTheWallsAndOffThePaddlesByWhereTheyHitIt()
	{
		Game game = NewGame( NewDevice());
		Ball ball = game._ball;
		// The ball at Y 223 moving +3 is expected back at the 220 wall, with Y direction flipped:
		// (4, 3) becomes (4, -3).
		ball._pos = new Vector3( 0, 223, 0);
		ball._dir = new Vector3( 4, 3, 0);
		ball.Collide( game);
		Assert.Equal( new Vector3( 0, 220, 0), ball._pos);
		Assert.Equal( new Vector3( 4, -3, 0), ball._dir);

		// 20 above the player's paddle's centre adds 0.5 to the Y speed.
		game._player._pos = new Vector3( -290, 0, 0);
		// At X -272 moving -4, the ball reaches the paddle and is set to -270 with X reversed to
		// 4. Y goes from 1 to 1.5.
		ball._pos = new Vector3( -272, 20, 0);
		ball._dir = new Vector3( -4, 1, 0);
		ball.Collide( game);
		Assert.Equal( new Vector3( -270, 20, 0), ball._pos);
		Assert.Equal( new Vector3( 4, 1.5f, 0), ball._dir);

		// The ball is 20 below the computer's centre at Y 100, so Y speed goes from 0 to -0.5 and
		// X is set back to 270.
		game._computer._pos = new Vector3( 290, 100, 0);
		ball._pos = new Vector3( 272, 80, 0);
		ball._dir = new Vector3( 4, 0, 0);
		ball.Collide( game);
		Assert.Equal( new Vector3( 270, 80, 0), ball._pos);
		Assert.Equal( new Vector3( -4, -0.5f, 0), ball._dir);
		Assert.Equal( 0, game._score._player1 + game._score._player2);
	}

	[Fact]
	public void AMissScoresForTheOtherSideAndFiveEndsTheMatch()
	{
		Game game = NewGame( NewDevice());
		Ball ball = game._ball;
		game._point = 0;
		// The player's paddle at Y 200 is far from the ball at Y 0, so the ball misses. Player 2
		// scores, the ball returns to the origin with X direction reversed (-4 to 4) and Y kept at
		// 2, and the pause counter restarts.
		game._player._pos = new Vector3( -290, 200, 0);
		ball._pos = new Vector3( -282, 0, 0);
		ball._dir = new Vector3( -4, 2, 0);
		ball.Collide( game);
		Assert.Equal( 1, game._score._player2);
		Assert.Equal( 0, game._score._player1);
		Assert.Equal( new Vector3( 0, 0, 0), ball._pos);
		Assert.Equal( new Vector3( 4, 2, 0), ball._dir);
		Assert.Equal( Game.wait_after_point, game._point);
		Assert.False( game._end);

		// A miss on the computer's side with player 1 at 4 should bring the score to 5 and set
		// _end, the match limit.
		game._computer._pos = new Vector3( 290, -200, 0);
		game._score._player1 = 4;
		ball._pos = new Vector3( 281, 0, 0);
		ball.Collide( game);
		Assert.Equal( 5, game._score._player1);
		Assert.Equal( -4, ball._dir.X);
		Assert.True( game._end);
	}

	class ScoreProbe : Score
	{
		/// <summary>
		/// Exposes the protected digit meshes, indexed by the digit they show.
		/// </summary>
		public D3DMesh Digit( int i) { return _number[i]; }
	}

	[Fact]
	public void EachPlayersDigitStandsOnItsSideAndWobbles()
	{
		Device device = NewDevice();
		ScoreProbe score = new ScoreProbe();
		score.Init( device);
		score._player1 = 2;
		score._player2 = 5;
		score.Render( device);
		// Player 1's digit is expected at X -50 and player 2's at +50. RenderEdge must then change
		// digit 2's matrix, which is the wobble.
		Matrix first = score.Digit( 2)._matrix;
		Assert.Equal( -50, first.M41);
		Assert.Equal( 50, score.Digit( 5)._matrix.M41);
		score.RenderEdge( device);
		Assert.NotEqual( first, score.Digit( 2)._matrix);
	}
}
