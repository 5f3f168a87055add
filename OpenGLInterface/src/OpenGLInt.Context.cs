using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OpenGLInterface
{
	unsafe public partial class OpenGLInt
	{
		/// <summary>
		/// Opens an OpenGL rendering context on the control's window and makes it current.
		/// </summary>
		public OpenGLInt(Control objControl, bool bTransparentBackground)
		{
			mbTransparentBackground = bTransparentBackground;
			colTextures = new Dictionary<string, uint>();
			mhDC = Module1.GetDC(objControl.Handle);
			PIXELFORMATDESCRIPTOR objPfd = new PIXELFORMATDESCRIPTOR();
			objPfd.nSize = (ushort)sizeof(PIXELFORMATDESCRIPTOR);
			objPfd.nVersion = 1;
			// 37 is PFD_DRAW_TO_WINDOW | PFD_SUPPORT_OPENGL | PFD_DOUBLEBUFFER (4 + 32 + 1); pixel
			// type 0 is RGBA.
			objPfd.dwFlags = 37u;
			objPfd.cColorBits = 24;
			objPfd.cDepthBits = 24;
			int iPixelFormat = Module1.ChoosePixelFormat(mhDC, &objPfd);
			Module1.SetPixelFormat(mhDC, iPixelFormat, &objPfd);
			mhglrc = Module1.wglCreateContext(mhDC);
			Module1.wglMakeCurrent(mhDC, mhglrc);
			// Depth test (2929) with GL_LEQUAL (515), so the background quad drawn at the far
			// plane passes against the cleared depth.
			Module1.glEnable(2929u);
			Module1.glDepthFunc(515u);
			// Colour material (2903), so glColor shows under lighting, and 2D texturing (3553);
			// DrawDLFace sets no colour for a textured face, so its texture replaces the colour
			// (GL_TEXTURE_ENV 8960, GL_TEXTURE_ENV_MODE 8704, GL_REPLACE 7681).
			Module1.glEnable(2903u);
			Module1.glEnable(3553u);
			Module1.glTexEnvi(8960u, 8704u, 7681);
		}

		/// <summary>
		/// Returns the texture name of the key, uploading the bitmap on the first call for it.
		/// </summary>
		public uint GetGLTexture(string sKey, Bitmap objBitmap)
		{
			uint uiTexture = 0u;
			if (colTextures.TryGetValue(sKey, out uiTexture))
			{
				return uiTexture;
			}
			Module1.glGenTextures(1, &uiTexture);
			Module1.glBindTexture(3553u, uiTexture);
			// GL_TEXTURE_MIN_FILTER (10241) and GL_TEXTURE_MAG_FILTER (10240) GL_LINEAR (9729): no
			// mipmaps are made, and the default minifying filter would need them.
			Module1.glTexParameteri(3553u, 10241u, 9729);
			Module1.glTexParameteri(3553u, 10240u, 9729);
			BitmapData objData = objBitmap.LockBits(new Rectangle(0, 0, objBitmap.Width, objBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				// Format32bppArgb lies in memory as B, G, R, A: GL_BGRA (32993), GL_UNSIGNED_BYTE
				// (5121), stored as GL_RGBA (6408).
				Module1.glTexImage2D(3553u, 0, 6408, objBitmap.Width, objBitmap.Height, 0, 32993u, 5121u, (void*)objData.Scan0);
			}
			finally
			{
				objBitmap.UnlockBits(objData);
			}
			colTextures.Add(sKey, uiTexture);
			return uiTexture;
		}
	}
}
