using System;
using System.Runtime.InteropServices;

namespace OpenGLInterface
{
	/// <summary>
	/// Opaque handle types of Windows: a device context and an OpenGL rendering context.
	/// </summary>
	internal struct HDC__
	{
		public int unused;
	}

	internal struct HGLRC__
	{
		public int unused;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct PIXELFORMATDESCRIPTOR
	{
		public ushort nSize;
		public ushort nVersion;
		public uint dwFlags;
		public byte iPixelType;
		public byte cColorBits;
		public byte cRedBits;
		public byte cRedShift;
		public byte cGreenBits;
		public byte cGreenShift;
		public byte cBlueBits;
		public byte cBlueShift;
		public byte cAlphaBits;
		public byte cAlphaShift;
		public byte cAccumBits;
		public byte cAccumRedBits;
		public byte cAccumGreenBits;
		public byte cAccumBlueBits;
		public byte cAccumAlphaBits;
		public byte cDepthBits;
		public byte cStencilBits;
		public byte cAuxBuffers;
		public byte iLayerType;
		public byte bReserved;
		public uint dwLayerMask;
		public uint dwVisibleMask;
		public uint dwDamageMask;
	}

	/// <summary>
	/// The native OpenGL, GLU, WGL, GDI and user32 functions that OpenGLInt calls.
	/// </summary>
	unsafe internal static class Module1
	{
		#region user32 / gdi32

		[DllImport("user32.dll")]
		public static extern HDC__* GetDC(IntPtr hWnd);

		[DllImport("gdi32.dll")]
		public static extern int ChoosePixelFormat(HDC__* hDC, PIXELFORMATDESCRIPTOR* pPfd);

		[DllImport("gdi32.dll")]
		public static extern int SetPixelFormat(HDC__* hDC, int iFormat, PIXELFORMATDESCRIPTOR* pPfd);

		[DllImport("gdi32.dll")]
		public static extern int SwapBuffers(HDC__* hDC);

		#endregion user32 / gdi32

		#region wgl

		[DllImport("opengl32.dll")]
		public static extern HGLRC__* wglCreateContext(HDC__* hDC);

		[DllImport("opengl32.dll")]
		public static extern int wglMakeCurrent(HDC__* hDC, HGLRC__* hGLRC);

		[DllImport("opengl32.dll")]
		public static extern int wglDeleteContext(HGLRC__* hGLRC);

		#endregion wgl

		#region gl

		[DllImport("opengl32.dll")]
		public static extern void glBegin(uint mode);

		[DllImport("opengl32.dll")]
		public static extern void glBindTexture(uint target, uint texture);

		[DllImport("opengl32.dll")]
		public static extern void glClear(uint mask);

		[DllImport("opengl32.dll")]
		public static extern void glColor3d(double red, double green, double blue);

		[DllImport("opengl32.dll")]
		public static extern void glColor3f(float red, float green, float blue);

		[DllImport("opengl32.dll")]
		public static extern void glDepthFunc(uint func);

		[DllImport("opengl32.dll")]
		public static extern void glDisable(uint cap);

		[DllImport("opengl32.dll")]
		public static extern void glEnable(uint cap);

		[DllImport("opengl32.dll")]
		public static extern void glEnd();

		[DllImport("opengl32.dll")]
		public static extern void glGenTextures(int n, uint* textures);

		[DllImport("opengl32.dll")]
		public static extern void glLoadIdentity();

		[DllImport("opengl32.dll")]
		public static extern void glLoadName(uint name);

		[DllImport("opengl32.dll")]
		public static extern void glMatrixMode(uint mode);

		[DllImport("opengl32.dll")]
		public static extern void glNormal3f(float nx, float ny, float nz);

		[DllImport("opengl32.dll")]
		public static extern void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar);

		[DllImport("opengl32.dll")]
		public static extern void glPolygonMode(uint face, uint mode);

		[DllImport("opengl32.dll")]
		public static extern void glPopAttrib();

		[DllImport("opengl32.dll")]
		public static extern void glPopMatrix();

		[DllImport("opengl32.dll")]
		public static extern void glPushAttrib(uint mask);

		[DllImport("opengl32.dll")]
		public static extern void glPushMatrix();

		[DllImport("opengl32.dll")]
		public static extern void glRotated(double angle, double x, double y, double z);

		[DllImport("opengl32.dll")]
		public static extern void glScaled(double x, double y, double z);

		[DllImport("opengl32.dll")]
		public static extern void glShadeModel(uint mode);

		[DllImport("opengl32.dll")]
		public static extern void glTexCoord2f(float s, float t);

		[DllImport("opengl32.dll")]
		public static extern void glTexEnvi(uint target, uint pname, int param);

		[DllImport("opengl32.dll")]
		public static extern void glTexImage2D(uint target, int level, int internalformat, int width, int height, int border, uint format, uint type, void* pixels);

		[DllImport("opengl32.dll")]
		public static extern void glTexParameteri(uint target, uint pname, int param);

		[DllImport("opengl32.dll")]
		public static extern void glTranslated(double x, double y, double z);

		[DllImport("opengl32.dll")]
		public static extern void glTranslatef(float x, float y, float z);

		[DllImport("opengl32.dll")]
		public static extern void glVertex3d(double x, double y, double z);

		[DllImport("opengl32.dll")]
		public static extern void glVertex3f(float x, float y, float z);

		[DllImport("opengl32.dll")]
		public static extern void glViewport(int x, int y, int width, int height);

		#endregion gl

		#region glu

		[DllImport("glu32.dll")]
		public static extern void gluLookAt(double eyeX, double eyeY, double eyeZ, double centerX, double centerY, double centerZ, double upX, double upY, double upZ);

		[DllImport("glu32.dll")]
		public static extern void gluOrtho2D(double left, double right, double bottom, double top);

		[DllImport("glu32.dll")]
		public static extern void gluPerspective(double fovy, double aspect, double zNear, double zFar);

		#endregion glu
	}
}
