using System.Drawing;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;

namespace Scene
{
	/// <summary>
	/// Glow pass: edges are drawn into _glow_surface_1, blurred horizontally into _glow_surface_2,
	/// blurred vertically back into _glow_surface_1, and then added over the saved render target.
	/// </summary>
	public class EffectGlow 
	{
		public Texture _glow_surface_1;
		public Texture _glow_surface_2;
		public Surface _glow_depth;
		private Microsoft.DirectX.Direct3D.PixelShader _glow_pixel_shader;
		private Microsoft.DirectX.Direct3D.VertexShader _glow_vertex_shader;
		public bool _render_ok=false;
		private VertexBuffer _quad;           // Vertex buffer of the quad object
		protected VertexDeclaration _vertex_declaration;
		protected GaussianBlur _gaussian_blur=null;
		private Vector4[] _mapping = null;
		protected float _texel_width;
		protected float _texel_height;
		private Matrix[] _full_coverage_matrix = null;
		public void CreateShaderDeclaration( Device d3d_device ) 
		{
			// Each vertex is 12 bytes of position followed by a float3 texture coordinate at
			// offset 12.
			VertexElement[] ve = new VertexElement[] 
			{
				new VertexElement(0, (short)0, DeclarationType.Float3,
				DeclarationMethod.Default, DeclarationUsage.Position, 0),
				new VertexElement(0, (short)12, DeclarationType.Float3,
				DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0),

				VertexElement.VertexDeclarationEnd
			};    
		    
			_vertex_declaration = new VertexDeclaration(d3d_device, ve); 

		}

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
			// These targets are saved before the _render_ok check, so they are read even when no
			// glow is drawn.
			old_render = device.GetRenderTarget( 0 );
			old_depth = device.DepthStencilSurface;

			if( !_render_ok ) return;

			int k;
			// Clamp addressing stops blur taps at the border from wrapping in colour from the
			// opposite edge.
			for( k=0 ; k<4 ; k++ ) 
			{
				device.SamplerState[k].AddressU = TextureAddress.Clamp;
				device.SamplerState[k].AddressV = TextureAddress.Clamp;
				device.SamplerState[k].MagFilter = TextureFilter.Linear;
				device.SamplerState[k].MinFilter = TextureFilter.Linear;
				device.SamplerState[k].MipFilter = TextureFilter.Linear;
			}


			device.SetRenderTarget( 0 , _glow_surface_1.GetSurfaceLevel( 0 ) );
			device.DepthStencilSurface = _glow_depth;
			// Clear the viewport
			device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, 
				Color.Black, 1.0f, 1 );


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
			device.SetRenderTarget( 0 , _glow_surface_2.GetSurfaceLevel( 0 ) );

			device.SetStreamSource(0, _quad , 0 ,
				DXHelp.GetTypeSize(typeof(CustomVertex.PositionTextured)) );

			device.RenderState.AlphaBlendEnable = false;
			device.RenderState.SourceBlend = Blend.One;
            device.RenderState.DestinationBlend = Blend.One;
			device.SetTexture( 0 , _glow_surface_1 );
			device.SetTexture( 1 , _glow_surface_1 );
			device.SetTexture( 2 , _glow_surface_1 );
			device.SetTexture( 3 , _glow_surface_1 );
			float duu1,dvv1;
			// The half-texel offset aligns texels with pixels under Direct3D's sampling rules.
			float base_u = _texel_width*.5f;
			float base_v = _texel_height*.5f;
			// Four taps are handled per draw, one per sampler, which is why _real_size is padded
			// to a multiple of 4. The first draw overwrites the target and later draws add to it,
			// because blending turns on when j reaches 4.
			for( int j=0 ; j<_gaussian_blur._real_size ; j+=4 ) 
			{
				if( j==4 ) device.RenderState.AlphaBlendEnable = true;
				for( k=0 ; k<4 ; k++ ) 
				{
					// All four channels get the same weight, so alpha is blurred along with
					// colour.
					float c = _gaussian_blur._elements[j+k].coeff*_gaussian_blur._color_attenuation;
					pix_mult[k*4] = c;
					pix_mult[k*4+1] = c;
					pix_mult[k*4+2] = c;
					pix_mult[k*4+3] = c;
					duu1 = _texel_width * _gaussian_blur._elements[j+k].du;
					dvv1 = _texel_height * _gaussian_blur._elements[j+k].dv;
					mapping[k].X = base_u + duu1;
					mapping[k].Y = base_v + dvv1;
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
					// du and dv are swapped here, which makes this pass step vertically.
					duu1 = _texel_width * _gaussian_blur._elements[j+k].dv;
					dvv1 = _texel_height * _gaussian_blur._elements[j+k].du;
					mapping[k].X = base_u + duu1;
					mapping[k].Y = base_v + dvv1;
					mapping[k].Z = 0;
					mapping[k].W = 0;
				}
				device.SetPixelShaderConstant( 0 , pix_mult );
				device.SetVertexShaderConstant( 4 , mapping );
    			device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);
			}
			device.PixelShader = null;

			device.SetRenderTarget( 0 , old_render );
			device.DepthStencilSurface = old_depth;
			// The final blurred surface is added onto the saved target with additive blending.
			device.SetTexture( 0 , _glow_surface_1 );

			device.RenderState.AlphaBlendEnable = true;
            device.SetVertexShaderConstant( 0 , _full_coverage_matrix );
            device.SetVertexShaderConstant( 4 , _mapping );

			// This texture stage setup takes effect here because the pixel shader has been cleared
			// to null.
			device.TextureState[0].ColorOperation = TextureOperation.Add;
            device.TextureState[0].ColorArgument0 = TextureArgument.TextureColor;
			device.TextureState[0].AlphaOperation = TextureOperation.Disable;
			device.TextureState[1].ColorOperation = TextureOperation.Disable;

    		device.DrawPrimitives(PrimitiveType.TriangleList, 0, 2);

			device.VertexShader = null;
			device.VertexDeclaration = null;

			// The render states changed above are restored to what the rest of the scene expects.
			device.RenderState.CullMode = Cull.CounterClockwise;
			device.RenderState.AlphaBlendEnable = false;
			device.RenderState.ZBufferEnable = true;
			device.RenderState.ZBufferWriteEnable = true;
			device.SetTexture( 0 , null );
			device.TextureState[0].ColorOperation = TextureOperation.Modulate;
			device.TextureState[0].AlphaOperation = TextureOperation.Disable;

		}

        protected Microsoft.DirectX.Direct3D.Surface old_render;
        protected Microsoft.DirectX.Direct3D.Surface old_depth;
	}
}
