// Stand-in for Managed DirectX's Microsoft.DirectX math, which no registry serves: only the members
// that the game calls, with Direct3D's row-vector, left-handed conventions.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX
{
	public struct Vector2
	{
		public float X, Y;

		public Vector2( float x, float y) { X = x; Y = y; }

		public void Normalize()
		{
			float length = (float)Math.Sqrt( X * X + Y * Y);
			if( length != 0) { X /= length; Y /= length; }
		}
	}

	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3( float x, float y, float z) { X = x; Y = y; Z = z; }

		public static Vector3 operator +( Vector3 a, Vector3 b) { return new Vector3( a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -( Vector3 a, Vector3 b) { return new Vector3( a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Vector3 operator *( Vector3 a, float s) { return new Vector3( a.X * s, a.Y * s, a.Z * s); }

		public float Length() { return (float)Math.Sqrt( X * X + Y * Y + Z * Z); }

		public static Vector3 Cross( Vector3 a, Vector3 b)
		{
			return new Vector3( a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		/// <summary>The zero vector stays zero.</summary>
		public static Vector3 Normalize( Vector3 v)
		{
			float length = v.Length();
			return length == 0 ? v : v * (1 / length);
		}

		public void Normalize() { this = Normalize( this); }
	}

	public struct Vector4
	{
		public float X, Y, Z, W;

		public Vector4( float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
	}

	public struct Matrix
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		public static Matrix Identity
		{
			get { return new Matrix() { M11 = 1, M22 = 1, M33 = 1, M44 = 1 }; }
		}

		public static Matrix RotationX( float angle)
		{
			Matrix m = Identity;
			m.M22 = m.M33 = (float)Math.Cos( angle);
			m.M23 = (float)Math.Sin( angle);
			m.M32 = -m.M23;
			return m;
		}

		public static Matrix RotationY( float angle)
		{
			Matrix m = Identity;
			m.M11 = m.M33 = (float)Math.Cos( angle);
			m.M31 = (float)Math.Sin( angle);
			m.M13 = -m.M31;
			return m;
		}

		public static Matrix RotationZ( float angle)
		{
			Matrix m = Identity;
			m.M11 = m.M22 = (float)Math.Cos( angle);
			m.M12 = (float)Math.Sin( angle);
			m.M21 = -m.M12;
			return m;
		}

		public static Matrix Translation( float x, float y, float z)
		{
			Matrix m = Identity;
			m.M41 = x; m.M42 = y; m.M43 = z;
			return m;
		}

		public static Matrix Translation( Vector3 v) { return Translation( v.X, v.Y, v.Z); }

		public static Matrix Scaling( float x, float y, float z)
		{
			return new Matrix() { M11 = x, M22 = y, M33 = z, M44 = 1 };
		}

		public static Matrix OrthoLH( float width, float height, float z_near, float z_far)
		{
			return new Matrix() { M11 = 2 / width, M22 = 2 / height, M33 = 1 / (z_far - z_near), M43 = z_near / (z_near - z_far), M44 = 1 };
		}

		public static Matrix operator *( Matrix a, Matrix b)
		{
			float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
			for( int i = 0; i < 4; i ++)
				for( int j = 0; j < 4; j ++)
					for( int k = 0; k < 4; k ++)
						r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
			return new Matrix() { M11 = r[0], M12 = r[1], M13 = r[2], M14 = r[3], M21 = r[4], M22 = r[5], M23 = r[6], M24 = r[7],
				M31 = r[8], M32 = r[9], M33 = r[10], M34 = r[11], M41 = r[12], M42 = r[13], M43 = r[14], M44 = r[15] };
		}

		private float[] ToArray()
		{
			return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}
	}

	public class DXHelp
	{
		public static int GetTypeSize( Type type) { return Marshal.SizeOf( type); }
	}
}
