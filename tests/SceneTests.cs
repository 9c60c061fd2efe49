using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Scene;
using Xunit;

public class SceneTests
{
	class MeshProbe : D3DMesh
	{
		public int EdgeCount { get { return _edge_count; } }
		public CustomVertex.PositionColored[] Lines() { return (CustomVertex.PositionColored[])_lb.Lock( 0, LockFlags.None); }
	}

	/// <summary>
	/// The file is laid out as: header chars ending in a NUL, three ints, three vertices of three
	/// floats, eleven faces of three uint indices, then the edge words. The 3 and 11 match the
	/// vertex and face counts written after them.
	/// </summary>
	static string WriteMesh( string header)
	{
		string file = Path.GetTempFileName();
		using( BinaryWriter w = new BinaryWriter( File.Create( file)))
		{
			w.Write( (header + "\0").ToCharArray());
			w.Write( 3); w.Write( 11); w.Write( 0);
			foreach( float f in new float[] { 0, 0, 0, 10, 0, 0, 0, 10, 0 })
				w.Write( f);
			for( int i = 0; i < 11; i ++)
			{
				w.Write( 0u); w.Write( 1u); w.Write( 2u);
			}
			// Two edge words: only face 10's edge 1 (corners 1 and 2) is flagged.
			w.Write( 2); w.Write( 0u); w.Write( 2u);
		}
		return file;
	}

	[Fact]
	public void AMeshDrawsItsFlaggedEdgesAsLinesAndRefusesAWrongHeader()
	{
		MeshProbe mesh = new MeshProbe();
		// A "SFmesh100>" header is accepted; the same layout under "SFmesh099>" is refused at the
		// end of the test.
		Assert.True( mesh.LoadMesh( WriteMesh( "SFmesh100>")));
		mesh.CreateD3DBuffer( GameTests.NewDevice(), 0x330000);
		Assert.Equal( 1, mesh.EdgeCount);
		CustomVertex.PositionColored[] lines = mesh.Lines();
		Assert.Equal( 2, lines.Length);
		// The flagged edge joins corner 1 (10, 0, 0) and corner 2 (0, 10, 0), each scaled by
		// 0.9999. The colour given to CreateD3DBuffer is stored in every line vertex.
		Assert.Equal( 10 * 0.9999f, lines[0].X);
		Assert.Equal( 10 * 0.9999f, lines[1].Y);
		Assert.Equal( 0x330000, lines[1].Color);

		Assert.False( new D3DMesh().LoadMesh( WriteMesh( "SFmesh099>")));
	}

	class FlagProbe : EffectFlag
	{
		/// <summary>
		/// A 5 by 5 grid gives 6 by 6 = 36 vertices, which is why the loop runs k to 36 with row
		/// k/6 and column k%6.
		/// </summary>
		public FlagProbe( Device device) : base( device, "data/flag.bmp", 5, 5) {}
		public CustomVertex.PositionNormalTextured[] Vertices() { return (CustomVertex.PositionNormalTextured[])_vb_flag.Lock( 0, LockFlags.None); }
	}

	[Fact]
	public void TheFlagWavesInsideItsPinnedBorder()
	{
		Device device = GameTests.NewDevice();
		FlagProbe flag = new FlagProbe( device);
		// Clone is needed because the stub's Lock returns the buffer's own array, so without a
		// copy start and now would be the same array.
		CustomVertex.PositionNormalTextured[] start = (CustomVertex.PositionNormalTextured[])flag.Vertices().Clone();
		for( int frame = 0; frame < 20; frame ++)
			flag.Display( device);
		CustomVertex.PositionNormalTextured[] now = flag.Vertices();
		for( int k = 0; k < 36; k ++)
		{
			int i = k / 6, j = k % 6;
			if( i == 0 || i == 5 || j == 0 || j == 5)
				Assert.Equal( start[k], now[k]);
			else
				Assert.NotEqual( start[k].Z, now[k].Z);
		}
	}

	[Fact]
	public void TheGlowBlursWithAPaddedKernelAndGivesTheTargetsBack()
	{
		GaussianBlur blur = new GaussianBlur();
		// A look of 1 should give a 20-entry kernel peaking at index 8. Entries 17 to 19 must be
		// zero padding.
		blur.SetFlareLook( 1);
		Assert.Equal( 20, blur._real_size);
		for( int i = 0; i < blur._real_size; i ++)
		{
			Assert.True( blur._elements[8].coeff >= blur._elements[i].coeff);
			if( i >= 17)
				Assert.Equal( 0, blur._elements[i].coeff);
		}

		Device device = GameTests.NewDevice();
		Game game = GameTests.NewGame( device);
		// The target and depth surface are taken before RenderGlow, which must hand back those
		// same objects, not equal copies.
		Surface target = device.GetRenderTarget( 0);
		Surface depth = device.DepthStencilSurface;
		EffectGlow glow = new EffectGlow( device, 1);
		Assert.True( glow._render_ok);
		glow.RenderGlow( device, game._player._mesh, game._ball._mesh, game._computer._mesh, game._score);
		Assert.Same( target, device.GetRenderTarget( 0));
		Assert.Same( depth, device.DepthStencilSurface);
	}
}
