// Stand-in for Managed DirectX's Microsoft.DirectX.Direct3D, which no registry serves and which
// needs Windows: only the members that the game calls. The device draws nothing; it keeps the
// state it is given, resets itself when its window's client size changes, and paces Present at
// 60 frames a second. Buffers hold the data written to them, and textures load their image files.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware = 1 }
	[Flags] public enum CreateFlags { SoftwareVertexProcessing = 0x20 }
	public enum SwapEffect { Discard = 1 }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	public enum PrimitiveType { LineList = 2, TriangleList = 4 }
	public enum Cull { Clockwise = 2, CounterClockwise = 3 }
	public enum Blend { One = 2 }
	public enum TextureOperation { Disable = 1, Modulate = 4, Add = 7 }
	public enum TextureArgument { TextureColor = 2 }
	public enum TextureAddress { Clamp = 3 }
	public enum TextureFilter { Linear = 2 }
	[Flags] public enum Usage { None = 0, RenderTarget = 1, WriteOnly = 8 }
	public enum Pool { Default, Managed }
	[Flags] public enum LockFlags { None = 0 }
	public enum Format { A8R8G8B8 = 21 }
	public enum DepthFormat { D16 = 80 }
	public enum MultiSampleType { None }
	[Flags] public enum VertexFormats { Position = 0x2, Normal = 0x10, Diffuse = 0x40, Texture1 = 0x100 }
	public enum DeclarationType { Float3 = 2 }
	public enum DeclarationMethod { Default }
	public enum DeclarationUsage { Position = 0, TextureCoordinate = 5 }
	[Flags] public enum ShaderFlags { None = 0 }

	public class PresentParameters
	{
		public bool Windowed;
		public SwapEffect SwapEffect;
	}

	public class Transforms
	{
		public Matrix World, View, Projection;
	}

	public class RenderStates
	{
		public Color Ambient;
		public bool Lighting, SpecularEnable, AlphaBlendEnable, ZBufferEnable = true, ZBufferWriteEnable = true;
		public Cull CullMode = Cull.CounterClockwise;
		public Blend SourceBlend, DestinationBlend;
	}

	public class SamplerStates
	{
		public TextureAddress AddressU, AddressV;
		public TextureFilter MagFilter, MinFilter, MipFilter;
	}

	public class TextureStates
	{
		public TextureOperation ColorOperation, AlphaOperation;
		public TextureArgument ColorArgument0, ColorArgument1;
	}

	public struct Material
	{
		public Color Emissive, Ambient, Diffuse, Specular;
		public float SpecularSharpness;
	}

	public class Device : IDisposable
	{
		public Transforms Transform = new Transforms();
		public RenderStates RenderState = new RenderStates();
		public SamplerStates[] SamplerState = new SamplerStates[8];
		public TextureStates[] TextureState = new TextureStates[8];
		public Material Material;
		public VertexFormats VertexFormat;
		public IndexBuffer Indices;
		public Surface DepthStencilSurface;
		public VertexShader VertexShader;
		public PixelShader PixelShader;
		public VertexDeclaration VertexDeclaration;
		public event EventHandler DeviceReset;

		private Control _window;
		private Size _size;
		private Surface[] _render_target = new Surface[4];
		private BaseTexture[] _texture = new BaseTexture[8];
		private Stopwatch _clock = Stopwatch.StartNew();

		/// <summary>
		/// Adapter, device type, behaviour flags and presentation parameters are ignored here. The
		/// real constructor creates a device from them and fails when it cannot.
		/// </summary>
		public Device( int adapter, DeviceType device_type, Control render_window, CreateFlags behavior_flags, params PresentParameters[] presentation_parameters)
		{
			for( int i = 0; i < 8; i ++)
			{
				SamplerState[i] = new SamplerStates();
				TextureState[i] = new TextureStates();
			}
			_window = render_window;
			_size = render_window.ClientSize;
			_render_target[0] = new Surface();
			DepthStencilSurface = new Surface();
			_window.Resize += OnResize;
		}

		// The real device resets itself when its window's client area changes size: a new back
		// buffer and depth surface, then DeviceReset.
		private void OnResize( object sender, EventArgs e)
		{
			if( _window.ClientSize == _size)
				return;
			_size = _window.ClientSize;
			_render_target[0] = new Surface();
			DepthStencilSurface = new Surface();
			if( DeviceReset != null)
				DeviceReset( this, EventArgs.Empty);
		}

		public Surface GetRenderTarget( int index) { return _render_target[index]; }
		public void SetRenderTarget( int index, Surface surface) { _render_target[index] = surface; }
		public void SetTexture( int stage, BaseTexture texture) { _texture[stage] = texture; }

		/// <summary>
		/// Size, format and multisampling are ignored and a blank surface is returned. The real
		/// call makes a depth surface of that size and format.
		/// </summary>
		public Surface CreateDepthStencilSurface( int width, int height, DepthFormat format, MultiSampleType multi_sample, int multi_sample_quality, bool discard)
		{
			return new Surface();
		}

		// Nothing is drawn.
		public void Clear( ClearFlags flags, Color color, float z, int stencil) {}
		public void BeginScene() {}
		public void EndScene() {}
		public void SetStreamSource( int stream, VertexBuffer buffer, int offset, int stride) {}
		public void DrawPrimitives( PrimitiveType type, int start_vertex, int primitive_count) {}
		public void DrawIndexedPrimitives( PrimitiveType type, int base_vertex, int min_vertex_index, int num_vertices, int start_index, int primitive_count) {}
		public void SetVertexShaderConstant( int register, Matrix[] data) {}
		public void SetVertexShaderConstant( int register, Vector4[] data) {}
		public void SetPixelShaderConstant( int register, float[] data) {}

		/// <summary>Waits for the next 1/60 s, as a vsynced swap does.</summary>
		public void Present()
		{
			double now = _clock.Elapsed.TotalMilliseconds;
			double next = (Math.Floor( now * 60 / 1000) + 1) * 1000 / 60;
			Thread.Sleep( (int)Math.Ceiling( next - now));
		}

		/// <summary>
		/// Only unhooks the resize handler; the real Dispose also releases the device.
		/// </summary>
		public void Dispose() { _window.Resize -= OnResize; }
	}

	public class Resource : IDisposable
	{
		/// <summary>
		/// Frees nothing here, unlike the real Dispose, which releases the resource.
		/// </summary>
		public void Dispose() {}
	}

	public class Surface : Resource {}

	public class BaseTexture : Resource {}

	public class Texture : BaseTexture
	{
		private Surface _surface = new Surface();

		/// <summary>
		/// Size, level count, usage, format and pool are ignored, where the real constructor
		/// allocates a texture from them.
		/// </summary>
		public Texture( Device device, int width, int height, int num_levels, Usage usage, Format format, Pool pool) {}

		/// <summary>
		/// Every level gives the same surface here, while a real texture has one surface per mip
		/// level.
		/// </summary>
		public Surface GetSurfaceLevel( int level) { return _surface; }
	}

	public class TextureLoader
	{
		/// <summary>Reads the image with System.Drawing; a missing or bad file throws.</summary>
		public static Texture FromFile( Device device, string file_name)
		{
			using( Bitmap bitmap = new Bitmap( file_name))
				return new Texture( device, bitmap.Width, bitmap.Height, 1, Usage.None, Format.A8R8G8B8, Pool.Managed);
		}
	}

	/// <summary>Holds an array of the type it was made with; Lock returns that same array.</summary>
	public class VertexBuffer : Resource
	{
		private Array _data;

		public VertexBuffer( Type vertex_type, int num_vertices, Device device, Usage usage, VertexFormats format, Pool pool)
		{
			_data = Array.CreateInstance( vertex_type, num_vertices);
		}

		/// <summary>
		/// The offset is ignored and every lock returns the same array, so writes persist without
		/// Unlock. The real lock starts at the offset.
		/// </summary>
		public Array Lock( int offset_to_lock, LockFlags flags) { return _data; }
		public void Unlock() {}
	}

	public class IndexBuffer : Resource
	{
		private Array _data;

		public IndexBuffer( Type index_type, int num_indices, Device device, Usage usage, Pool pool)
		{
			_data = Array.CreateInstance( index_type, num_indices);
		}

		public Array Lock( int offset_to_lock, LockFlags flags) { return _data; }
		public void Unlock() {}
	}

	public class CustomVertex
	{
		public struct PositionNormalTextured
		{
			public float X, Y, Z, Nx, Ny, Nz, Tu, Tv;
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;

			public void SetPosition( Vector3 v) { X = v.X; Y = v.Y; Z = v.Z; }
			public void SetNormal( Vector3 v) { Nx = v.X; Ny = v.Y; Nz = v.Z; }
		}

		public struct PositionColored
		{
			public float X, Y, Z;
			public int Color;
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
		}

		public struct PositionTextured
		{
			public float X, Y, Z, Tu, Tv;
			public const VertexFormats Format = VertexFormats.Position | VertexFormats.Texture1;

			public PositionTextured( float x, float y, float z, float u, float v) { X = x; Y = y; Z = z; Tu = u; Tv = v; }
		}
	}

	public struct VertexElement
	{
		public static readonly VertexElement VertexDeclarationEnd = new VertexElement( 0xff, 0, (DeclarationType)17, 0, 0, 0);

		/// <summary>
		/// Every argument is dropped, so all elements are alike here, unlike the real struct, which
		/// keeps them.
		/// </summary>
		public VertexElement( short stream, short offset, DeclarationType type, DeclarationMethod method, DeclarationUsage usage, byte usage_index) {}
	}

	public class VertexDeclaration : Resource
	{
		public VertexDeclaration( Device device, VertexElement[] elements) {}
	}

	/// <summary>Shader text as bytes: nothing is compiled.</summary>
	public class GraphicsStream : MemoryStream
	{
		public GraphicsStream( byte[] data) : base( data) {}
	}

	public class Include {}

	public class ShaderLoader
	{
		/// <summary>
		/// Source with errors is accepted here; the real loader compiles it and throws on errors.
		/// </summary>
		public static GraphicsStream FromString( string source, Include include_file, ShaderFlags flags)
		{
			return new GraphicsStream( Encoding.ASCII.GetBytes( source));
		}
	}

	public class VertexShader : Resource
	{
		public VertexShader( Device device, GraphicsStream function) {}
	}

	public class PixelShader : Resource
	{
		public PixelShader( Device device, GraphicsStream function) {}
	}

	/// <summary>D3DX's font: nothing in the game draws text.</summary>
	public class D3DXFont
	{
		public D3DXFont( string font_name, FontStyle style) {}
		public void InitializeDeviceObjects( Device device) {}
	}
}
