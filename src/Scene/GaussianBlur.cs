/*
 * Builds a one-dimensional list of blur taps for the glow effect. SetFlareLook picks the texture
 * size, tap count, attenuation and up to two Gaussian terms for a numbered look.
 * CreateGaussianBlur then fills _elements with horizontal offsets and summed weights, padded with
 * zero taps to a multiple of four for the four-tap shader.
 */
using System;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectSound;

namespace Scene
{
	public class FilterElement 
	{
		public float du;			// change in U from center pixel
		public float dv;			// change in V from center pixel
		public float coeff;			// filter coefficient
	}

	public class GaussianProperty 
	{
		/// <summary>
		/// Sets how fast the term falls off across the tap range; amplitude is the term's weight at
		/// the centre tap.
		/// </summary>
		public Single radius_scale = 0;
		public Single amplitude = 0;
	}

	public class GaussianBlur 
	{
		public FilterElement[] _elements = null;
		public GaussianProperty[] _property = null;
        public float _color_attenuation;
		public int _gaussian_pass;
		public int _gaussian_size;
		public int _type;
		public int _texture_size;
		public int _real_size;

		protected void CreateGaussianBlur()
		{
			// Padding example: 27 taps gives 27%4 = 3 and (4-3)%4 = 1, so _real_size is 28. 28
			// taps gives no padding.
			float hWidth = (_gaussian_size-1)*.5f;
			int n = _gaussian_size%4;
			n = (4-n)%4;
			_real_size = _gaussian_size+n;
			_elements = new FilterElement[_real_size];
			for( int i=0 ; i<_real_size ; i++ ) 
				_elements[i] = new FilterElement();
			for( int x=0 ; x<_gaussian_size ; x++ ) 
			{
				// Offsets are symmetric about the centre: 27 taps gives hWidth 13 and du from -13
				// to 13. temp runs from 0 at the centre to 1 at both ends.
				_elements[x].du = x - hWidth;
				_elements[x].dv = 0;
				float temp = (_elements[x].du * _elements[x].du)/(hWidth * hWidth);
				_elements[x].coeff = 0.0f;
				float cc;
				for( int i=0 ; i<_gaussian_pass ; i++ ) 
				{
					cc = temp*_property[i].radius_scale;
					// Each pass adds amplitude*exp(-temp*radius_scale). For look 0 the centre tap
					// gets 0.06+0.11 = 0.17 and an end tap about 0.05.
					cc = (float)(1.0/Math.Exp( cc ));
					_elements[x].coeff += cc*_property[i].amplitude;
				}
			}
			for( int i=0 ; i<n ; i++ ) 
			{
				_elements[_gaussian_size+i].coeff = 0;
				_elements[_gaussian_size+i].du = 0;
				_elements[_gaussian_size+i].dv = 0;
			}
		}

		public void SetFlareLook( int type )
		{
			// Looks 0 and 1 shrink the target to 128 and the rest keep 256. Looks with
			// _gaussian_pass 1 use only _property[0].
			_texture_size = 256;
			_type = type;
			_property = new GaussianProperty[2];
			_property[0] = new GaussianProperty();
			_property[1] = new GaussianProperty();
			switch( type ) 
			{
				case 0:
					_texture_size = 128;
					_gaussian_pass = 2;
					_property[0].radius_scale = 0.18f;
					_property[0].amplitude = 0.06f;
					_property[1].radius_scale = 4.5f;
					_property[1].amplitude = 0.11f;
					_gaussian_size = 27;
					_color_attenuation = 0.9f;
					break;
				case 1:
					_texture_size = 128;
					_gaussian_pass = 2;
					_property[0].radius_scale = 0.25f;
					_property[0].amplitude = 0.06f;
					_property[1].radius_scale = 3.000f;
					_property[1].amplitude = 0.15f;
					_gaussian_size = 17;
					_color_attenuation = 1.6f;
					break;
				case 2:
					_gaussian_pass = 1;
					_property[0].radius_scale = 0.50f;
					_property[0].amplitude = 0.5500f;
					_gaussian_size = 28;
					_color_attenuation = 0.379f;
					break;
				case 3:
					_gaussian_pass = 2;
					_property[0].radius_scale = 0.18f;
					_property[0].amplitude = 0.24f;
					_property[1].radius_scale = 4.5000f;
					_property[1].amplitude = 0.41f;
					_gaussian_size = 44;
					_color_attenuation = 0.2f;
					break;
				case 4:
					_gaussian_pass = 1;
					_property[0].radius_scale = 0.2f;
					_property[0].amplitude = 0.3000f;
					_gaussian_size = 22;
					_color_attenuation = 0.33f;
					break;
				case 5:
					_gaussian_pass = 2;
					_property[0].radius_scale = 0.11f;
					_property[0].amplitude = 0.1f;
					_property[1].radius_scale = 4.5f;
					_property[1].amplitude = 0.11f;
					_gaussian_size = 21;
					_color_attenuation = 0.9f;
					break;
				case 6:
					_gaussian_pass = 1;
					_property[0].radius_scale = 0.09f;
					_property[0].amplitude = 0.3000f;
					_gaussian_size = 28;
					_color_attenuation = 0.9f;
					break;
				// On a fresh object, an unknown type leaves the tap count and pass count at 0.
				// _real_size is then 0 and EffectGlow draws no blur quads.
				default:
					break;
			}
			CreateGaussianBlur();
		}
	}

}
