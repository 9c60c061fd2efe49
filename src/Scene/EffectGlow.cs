/*
 * Produces a glow around chosen scene objects. RenderGlow draws their edge passes into a small
 * square render target, blurs that horizontally into a second target and vertically back into the
 * first, then adds the result over whatever render target was current. The blur uses a four-tap
 * vertex and pixel shader pair fed by GaussianBlur's tap list, drawing one full-screen quad per
 * group of four taps. The constructor sizes both targets and their depth surface from the chosen
 * blur type, builds the shaders and the quad, and sets _render_ok only when all of them were
 * created. Destroy releases them.
 */
using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;

namespace Scene
{
	public class EffectGlow 
	{
		/// <summary>
		/// Both targets are square A8R8G8B8 textures of 128 or 256 texels, depending on the blur
		/// type, and they ping-pong. Surface 1 first holds the edges, surface 2 the horizontal
		/// blur, and surface 1 again the finished blur.
		/// </summary>
		public Texture _glow_surface_1;
		public Texture _glow_surface_2;
		public Surface _glow_depth;
		private Microsoft.DirectX.Direct3D.PixelShader _glow_pixel_shader;
		private Microsoft.DirectX.Direct3D.VertexShader _glow_vertex_shader;
		public bool _render_ok=false;
		private VertexBuffer _quad;           // Vertex buffer of the quad object
		protected VertexDeclaration _vertex_declaration;
		protected GaussianBlur _gaussian_blur=null;
		/// <summary>
		/// Four identical half-texel offsets, used for the final composite.
		/// </summary>
		private Vector4[] _mapping = null;
		protected float _texel_width;
		protected float _texel_height;
		private Matrix[] _full_coverage_matrix = null;

		// Takes the position through c0-c3 and writes the four taps' coordinates, v1 plus c4-c7.
		private const string _vertex_shader_text =
			"vs_1_1\n" +
			"dcl_position v0\n" +
			"dcl_texcoord v1\n" +
			"m4x4 oPos, v0, c0\n" +
			"add oT0, v1, c4\n" +
			"add oT1, v1, c5\n" +
			"add oT2, v1, c6\n" +
			"add oT3, v1, c7\n";
		// Sums the four stages, weighted by c0-c3.
		private const string _pixel_shader_text =
			"ps_1_1\n" +
			"tex t0\n" +
			"tex t1\n" +
			"tex t2\n" +
			"tex t3\n" +
			"mul r0, t0, c0\n" +
			"mad r0, t1, c1, r0\n" +
			"mad r0, t2, c2, r0\n" +
			"mad r0, t3, c3, r0\n";

		public EffectGlow( Device device , int type )
		{
			try
			{
				Destroy();
				_gaussian_blur = new GaussianBlur();
				_gaussian_blur.SetFlareLook( type );
				int size = _gaussian_blur._texture_size;
				_glow_surface_1 = new Texture( device , size , size , 1 , Usage.RenderTarget , Format.A8R8G8B8 , Pool.Default );
				_glow_surface_2 = new Texture( device , size , size , 1 , Usage.RenderTarget , Format.A8R8G8B8 , Pool.Default );
				_glow_depth = device.CreateDepthStencilSurface( size , size , DepthFormat.D16 , MultiSampleType.None , 0 , true );
				// Texel size in texture coordinates; for example, 1/128 = 0.0078125 for a 128
				// target.
				_texel_width = 1.0f/size;
				_texel_height = 1.0f/size;
				CreateShaderDeclaration( device );
				_glow_vertex_shader = new VertexShader( device , ShaderLoader.FromString( _vertex_shader_text , null , ShaderFlags.None ) );
				_glow_pixel_shader = new PixelShader( device , ShaderLoader.FromString( _pixel_shader_text , null , ShaderFlags.None ) );

				// The full-screen quad in clip space, wound against the clockwise culling that
				// RenderGlow sets.
				_quad = new VertexBuffer( typeof(CustomVertex.PositionTextured) , 6 , device ,
					Usage.WriteOnly , CustomVertex.PositionTextured.Format , Pool.Default );
				CustomVertex.PositionTextured[] quad = (CustomVertex.PositionTextured[])_quad.Lock( 0 , LockFlags.None );
				quad[0] = new CustomVertex.PositionTextured( -1 , 1 , 0.5f , 0 , 0 );
				quad[1] = new CustomVertex.PositionTextured( -1 , -1 , 0.5f , 0 , 1 );
				quad[2] = new CustomVertex.PositionTextured( 1 , 1 , 0.5f , 1 , 0 );
				quad[3] = quad[2];
				quad[4] = quad[1];
				quad[5] = new CustomVertex.PositionTextured( 1 , -1 , 0.5f , 1 , 1 );
				_quad.Unlock();
				// An identity matrix, so the vertex shader passes the clip-space quad positions
				// through unchanged.
				_full_coverage_matrix = new Matrix[] { Matrix.Identity };

				// Half a texel moves each lookup onto texel centres, because Direct3D 9 places
				// pixel centres half a texel off.
				_mapping = new Vector4[4];
				for( int k=0 ; k<4 ; k++ )
					_mapping[k] = new Vector4( _texel_width*.5f , _texel_height*.5f , 0 , 0 );
				// Scratch arrays reused by every blur draw: sixteen floats for pixel shader
				// constants c0-c3, and four vectors for vertex shader constants c4-c7.
				pix_mult = new float[16];
				mapping = new Vector4[4];
				_render_ok = true;
			}
			catch( System.Exception e )
			{
				MessageBox.Show( e.Message , "Error in EffectGlow::EffectGlow" );
				Destroy();
			}
		}

		/// <summary>
		/// Stream 0 layout read by the glow vertex shader: position at byte 0 and texture
		/// coordinate at byte 12.
		/// </summary>
		public void CreateShaderDeclaration( Device d3d_device ) 
		{
			VertexElement[] ve = new VertexElement[] 
			{
				new VertexElement(0, 0, DeclarationType.Float3,
				DeclarationMethod.Default, DeclarationUsage.Position, 0),
				new VertexElement(0, 12, DeclarationType.Float3,
				DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),

				VertexElement.VertexDeclarationEnd
			};    
		    
			_vertex_declaration = new VertexDeclaration(d3d_device, ve); 

		}

        /// <summary>
        /// Releases every device resource and clears _render_ok. The constructor also runs it in
        /// its catch block to free whatever was created before the failure.
        /// </summary>
        public void Destroy()
        {
			if( _glow_surface_1 != null )
				_glow_surface_1.Dispose();
			if( _glow_surface_2 != null )
				_glow_surface_2.Dispose();
			if( _glow_depth != null )
				_glow_depth.Dispose();
			if( _glow_pixel_shader != null )
				_glow_pixel_shader.Dispose();
			if( _glow_vertex_shader != null )
				_glow_vertex_shader.Dispose();
			if( _quad != null )
				_quad.Dispose();
			if( _vertex_declaration != null )
				_vertex_declaration.Dispose();
			_gaussian_blur = null;
			_vertex_declaration = null;
			_quad = null;
			_glow_vertex_shader = null;
			_glow_pixel_shader = null;
			_glow_depth = null;
			_glow_surface_1 = null;
			_glow_surface_2 = null;
			_render_ok = false;
        }

		protected float[] pix_mult;
		protected Vector4[] mapping;

		public void RenderGlow( Device device , D3DMesh mesh1 , D3DMesh mesh2 , D3DMesh mesh3 , Score score ) 
		{
			// The current target and depth surface are saved even before the _render_ok check, and
			// are restored before the final composite.
			old_render = device.GetRenderTarget( 0 );
			old_depth = device.DepthStencilSurface;

			if( !_render_ok ) return;

			int k;
			// Clamp addressing keeps taps that fall past an edge on the border texels instead of
			// wrapping to the opposite side.
			for( k=0 ; k<4 ; k++ ) 
			{
				device.SamplerState[k].AddressU = TextureAddress.Clamp;
				device.SamplerState[k].AddressV = TextureAddress.Clamp;
				device.SamplerState[k].MagFilter = TextureFilter.Linear;
				device.SamplerState[k].MinFilter = TextureFilter.Linear;
				device.SamplerState[k].MipFilter = TextureFilter.Linear;
			}


			// The target is cleared to black with depth 1, so only what the edge calls draw can
			// glow.
			device.SetRenderTarget( 0 , _glow_surface_1.GetSurfaceLevel( 0 ) );
			device.DepthStencilSurface = _glow_depth;
			// Clear the viewport
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, 
				Color.Black, 1.0f, 1 );


			// The three meshes and the score draw their edge output into the glow target.
			mesh1.DisplayEdge( device );
			mesh2.DisplayEdge( device );
			mesh3.DisplayEdge( device );
			score.RenderEdge( device );

			// ZBuffer is no longer necesssary
			device.RenderState.ZBufferEnable = false;
			device.RenderState.ZBufferWriteEnable = false;
			// Set proper state for full coverage quad
			device.RenderState.CullMode = Cull.Clockwise;
			
			device.VertexShader = _glow_vertex_shader;		// using new shader
			device.PixelShader = _glow_pixel_shader;		// using new shader
			
			//Setup parameters for our shader and texture+vertices
			device.VertexDeclaration = _vertex_declaration;	// used to be a vertex_format now a decl
				
            // Setup Vertex shader constant registers
            device.SetVertexShaderConstant( 0 , _full_coverage_matrix );
			// The horizontal pass writes into surface 2 while sampling surface 1 on all four
			// stages.
			device.SetRenderTarget( 0 , _glow_surface_2.GetSurfaceLevel( 0 ) );

			device.SetStreamSource(0, _quad , 0 ,
				DXHelp.GetTypeSize(typeof(CustomVertex.PositionTextured)) );

			device.RenderState.AlphaBlendEnable = false;
			// One/One blending is set here but enabled only from the second group of taps. The
			// first draw therefore overwrites surface 2 and later draws add to it, so surface 2
			// needs no clear.
			device.RenderState.SourceBlend = Blend.One;
            device.RenderState.DestinationBlend = Blend.One;
			device.SetTexture( 0 , _glow_surface_1 );
			device.SetTexture( 1 , _glow_surface_1 );
			device.SetTexture( 2 , _glow_surface_1 );
			device.SetTexture( 3 , _glow_surface_1 );
			float offset_u,offset_v;
			float base_u = _texel_width*.5f;
			float base_v = _texel_height*.5f;
			// _real_size is a multiple of 4, so j+k stays inside _elements. For example, type 0
			// with 27 taps pads to 28 and draws seven quads per direction.
			for( int j=0 ; j<_gaussian_blur._real_size ; j+=4 ) 
			{
				if( j==4 ) device.RenderState.AlphaBlendEnable = true;
				for( k=0 ; k<4 ; k++ ) 
				{
					// Each tap's weight is its coefficient times the attenuation, copied into all
					// four components so RGB and alpha are scaled alike. Its lookup shifts by du
					// texels; for example, du -13 on a 128 target shifts by -13/128 in U.
					float c = _gaussian_blur._elements[j+k].coeff*_gaussian_blur._color_attenuation;
					pix_mult[k*4] = c;
					pix_mult[k*4+1] = c;
					pix_mult[k*4+2] = c;
					pix_mult[k*4+3] = c;
					offset_u = _texel_width * _gaussian_blur._elements[j+k].du;
					offset_v = _texel_height * _gaussian_blur._elements[j+k].dv;
					mapping[k].X = base_u + offset_u;
					mapping[k].Y = base_v + offset_v;
					mapping[k].Z = 0;
					mapping[k].W = 0;
				}
				device.SetPixelShaderConstant( 0 , pix_mult );
				device.SetVertexShaderConstant( 4 , mapping );
    			device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
			}
			device.SetTexture( 0 , null );
			device.SetTexture( 1 , null );
			device.SetTexture( 2 , null );
			device.SetTexture( 3 , null );


			// Second Pass - Vertical Blur of surface2 to surface1
			device.SetRenderTarget( 0 , _glow_surface_1.GetSurfaceLevel( 0 ) );
			device.SetTexture( 0 , _glow_surface_2 );
			device.SetTexture( 1 , _glow_surface_2 );
			device.SetTexture( 2 , _glow_surface_2 );
			device.SetTexture( 3 , _glow_surface_2 );
			// Reset so that the first group again overwrites surface 1, discarding the edge image
			// it held.
			device.RenderState.AlphaBlendEnable = false;
			for( int j=0 ; j<_gaussian_blur._real_size ; j+=4 ) 
			{
				if( j==4 ) device.RenderState.AlphaBlendEnable = true;
				for( k=0 ; k<4 ; k++ ) 
				{
					float c = _gaussian_blur._elements[j+k].coeff*_gaussian_blur._color_attenuation;
					pix_mult[k*4] = c;
					pix_mult[k*4+1] = c;
					pix_mult[k*4+2] = c;
					pix_mult[k*4+3] = c;
					// Swapping du and dv turns the horizontal tap list vertical. Since dv is
					// always 0, U stays at the half-texel base and V takes the du offset.
					offset_u = _texel_width * _gaussian_blur._elements[j+k].dv;
					offset_v = _texel_height * _gaussian_blur._elements[j+k].du;
					mapping[k].X = base_u + offset_u;
					mapping[k].Y = base_v + offset_v;
					mapping[k].Z = 0;
					mapping[k].W = 0;
				}
				device.SetPixelShaderConstant( 0 , pix_mult );
				device.SetVertexShaderConstant( 4 , mapping );
    			device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
			}
			// The final composite uses fixed-function texturing with the glow vertex shader still
			// bound, sampling stage 0 at the half-texel offsets in _mapping.
			device.PixelShader = null;

			device.SetRenderTarget( 0 , old_render );
			device.DepthStencilSurface = old_depth;
			device.SetTexture( 0 , _glow_surface_1 );

			// The One/One blend factors left from the blur passes make the final quad add the
			// blurred glow onto the restored render target.
			device.RenderState.AlphaBlendEnable = true;
            device.SetVertexShaderConstant( 0 , _full_coverage_matrix );
            device.SetVertexShaderConstant( 4 , _mapping );

			device.TextureState[0].ColorOperation = TextureOperation.Add;
            device.TextureState[0].ColorArgument0 = TextureArgument.TextureColor;
			device.TextureState[0].AlphaOperation = TextureOperation.Disable;
			device.TextureState[1].ColorOperation = TextureOperation.Disable;

    		device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);

			device.VertexShader = null;
			device.VertexDeclaration = null;

			// Sets counter-clockwise culling, blending off, depth test and writes on, no texture
			// and modulate colour on stage 0, regardless of what was set before the call.
			device.RenderState.CullMode = Cull.CounterClockwise;
			device.RenderState.AlphaBlendEnable = false;
			device.RenderState.ZBufferEnable = true;
			device.RenderState.ZBufferWriteEnable = true;
			device.SetTexture( 0 , null );
			device.TextureState[0].ColorOperation = TextureOperation.Modulate;
			device.TextureState[0].AlphaOperation = TextureOperation.Disable;

		}

        /// <summary>
        /// Targets saved at the start of RenderGlow and put back before the final composite.
        /// </summary>
        protected Microsoft.DirectX.Direct3D.Surface old_render;
        protected Microsoft.DirectX.Direct3D.Surface old_depth;
	}
}
