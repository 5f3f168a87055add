/*
 * Draws a scene through a Windows OpenGL rendering context held as a device-context handle and a
 * render-context handle. A frame typically sizes the viewport with ResizeGLWindow, clears and sets
 * up the camera with InitDraw or InitDraw2 (which also paint a gradient background unless the
 * background is transparent), applies view transforms, then sends triangle faces and line edges in
 * immediate mode. SwapBuffersOGL then presents the frame. The render context is released by
 * Cleanup or Dispose, which share the nulled handle so it is deleted once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TreeModel;

namespace OpenGLInterface
{
	unsafe public partial class OpenGLInt : IDisposable
	{
		private void  em()
		{
		}
		public void InitDraw(double dLeft, double dRight, double dBottom, double dTop, double dZNear, double dZFar, double dDiag, int iWidth, int iHeight, int iPerspective)
		{
			// 16640 clears both the colour and depth buffers, so each frame starts from an empty
			// depth test.
			Module1.glClear(16640u);
			Module1.glLoadIdentity();
			//Set perspective, must be done after clearing. The camera looks at the centre of the bounds.
			Module1.gluLookAt(0.0, 0.0, dDiag * 2.0, (dRight + dLeft) * 0.5, (dTop + dBottom) * 0.5, (dZNear + dZFar) * 0.5, 0.0, 1.0, 0.0);
			if (!mbTransparentBackground)
			{
				DrawBackground();
			}
		}

		public void InitDraw2(double dLeft, double dRight, double dBottom, double dTop, double dZNear, double dZFar, int iWidth, int iHeight, int iPerspective)
		{
			Module1.glClear(16640u);
			Module1.glMatrixMode(5889u);
			Module1.glLoadIdentity();
			if (iPerspective == 0)
			{
				//Ortho
				Module1.glOrtho(dLeft, dRight, dBottom, dTop, dZNear, dZFar);
			}
			else
			{
				// The aspect ratio keeps circles round. For an 800 x 600 window it is 1.333. The
				// near and far planes here are fixed rather than taken from the bounds.
				Module1.gluPerspective(45.0, (double)iWidth/iHeight, 0.1f, 100.0);
			}
			Module1.glMatrixMode(5888u);
			Module1.glLoadIdentity();
			// Only exactly 1 gets this shift, which moves the scene back by half the far distance,
			// in front of the camera; other non-zero values get perspective with no translation.
			if (iPerspective == 1)
			{
				Module1.glTranslatef(0f, 0f, (float)(-dZFar*0.5));
			}
			if (!mbTransparentBackground)
			{
				DrawBackground();
			}
		}

		public void ResizeGLWindow(int iWidth, int iHeight, double dDiag)
		{
			// A zero height would make the aspect ratio below divide by zero, so it is raised to
			// 1.
			if (iHeight == 0)
			{
				iHeight = 1;
			}
			Module1.glViewport(0, 0, iWidth, iHeight);
			Module1.glMatrixMode(5889u);		//5889 = GL_PROJECTION
			Module1.glLoadIdentity();
			// The far plane at four times the diagonal reaches past a scene centred near the
			// origin when InitDraw puts the eye at twice the diagonal. With dDiag 10 the eye is at
			// 20 and the far plane at 40.
			Module1.gluPerspective(45.0, (double)iWidth/iHeight, 1.0, dDiag*4.0);
			Module1.glMatrixMode(5888u);		//5888 = GL_MODELVIEW
			Module1.glLoadIdentity();
		}

		public void DrawBackground()
		{
			// Saves lighting and polygon state so the changes below do not leak into the scene.
			Module1.glPushAttrib(72u);
			//Disable the lighting of our background.
			Module1.glPolygonMode(1028u, 6914u);
			Module1.glPolygonMode(1029u, 6914u);
			// Smooth shading blends the dark bottom colour into the light top colour across the
			// quad.
			Module1.glShadeModel(7425u);
			Module1.glDisable(2896u);
			//sets to a new matrix for our 2D background so that it will appear behind everything else.
			Module1.glMatrixMode(5889u);
			Module1.glPushMatrix();
			Module1.glLoadIdentity();
			// Unit ortho coordinates let the quad from 0 to 1 fill the whole viewport whatever its
			// size.
			Module1.gluOrtho2D(0.0, 1.0, 0.0, 1.0);
			Module1.glMatrixMode(5888u);
			Module1.glPushMatrix();
			Module1.glLoadIdentity();
			//Draw the background quad.
			Module1.glBegin(7u);
			Module1.glColor3d(0.38, 0.34, 0.38);
			// z = -1 lies at the far end of gluOrtho2D's depth range, so the quad's depth sits
			// behind any scene geometry.
			Module1.glVertex3d(0.0, 0.0, -1.0);
			Module1.glVertex3d(1.0, 0.0, -1.0);
			Module1.glColor3d(0.95, 0.85, 0.95);
			Module1.glVertex3d(1.0, 1.0, -1.0);
			Module1.glVertex3d(0.0, 1.0, -1.0);
			Module1.glEnd();
			//Restore the matrices and attributes.
			Module1.glMatrixMode(5889u);
			Module1.glPopMatrix();
			Module1.glMatrixMode(5888u);
			Module1.glPopMatrix();
			Module1.glPopAttrib();
			// Lighting and light 0 are switched on after the pop whatever their state was before
			// the call.
			Module1.glEnable(2896u);
			Module1.glEnable(16384u);
		}

		public void Cleanup()
		{
			Module1.wglDeleteContext(mhglrc);
			// Cleared, so Dispose does not delete the context a second time.
			mhglrc = null;
		}

		public void SetCurrentContext()
		{
			Module1.wglMakeCurrent(mhDC, mhglrc);
		}

		public void SwapBuffersOGL()
		{
			Module1.SwapBuffers(mhDC);
		}
		public int DrawDLFace(string strName, int iElementID, double dColR, double dColG, double dColB, string sTextureKey, Dictionary<string, Bitmap> objBitmap, int iSelectionMode, List<DLTriang> alVertices, List<DLTriang> alNormals, List<DLTriang> alTexCoords, bool bSelected)
		{
			if (iSelectionMode == 1)
			{
				// In selection mode only the element ID is loaded as the pick name, and no colour
				// or texture is set.
				Module1.glLoadName((uint)iElementID);
			}
			else
			{
				if (!bSelected)
				{
					if (sTextureKey.Length > 0)
					{
						//Texture
						Module1.glBindTexture(3553u, GetGLTexture(sTextureKey, objBitmap[sTextureKey]));
					}
					else
					{
						//Colour
						Module1.glColor3f((float)dColR, (float)dColG, (float)dColB);
					}
				}
				else
				{
					// Selected faces are drawn red instead of their colour or texture. Texture
					// coordinates are still sent when a key is set.
					Module1.glColor3f(1f, 0f, 0f);
				}
			}
			//Tri faces
			Module1.glBegin(4u);
			// Normals and texture coordinates are read at the same index as each vertex triangle,
			// so those lists need at least as many entries as alVertices.
			for (int iTriangle = 0; iTriangle < alVertices.Count; iTriangle++)
			{
				if (sTextureKey.Length > 0)
				{
					Module1.glTexCoord2f((float)alTexCoords[iTriangle].P1.X, (float)alTexCoords[iTriangle].P1.Y);
				}
				Module1.glNormal3f((float)alNormals[iTriangle].P1.X, (float)alNormals[iTriangle].P1.Y, (float)alNormals[iTriangle].P1.Z);
				Module1.glVertex3f((float)alVertices[iTriangle].P1.X, (float)alVertices[iTriangle].P1.Y, (float)alVertices[iTriangle].P1.Z);
				if (sTextureKey.Length > 0)
				{
					Module1.glTexCoord2f((float)alTexCoords[iTriangle].P2.X, (float)alTexCoords[iTriangle].P2.Y);
				}
				Module1.glNormal3f((float)alNormals[iTriangle].P2.X, (float)alNormals[iTriangle].P2.Y, (float)alNormals[iTriangle].P2.Z);
				Module1.glVertex3f((float)alVertices[iTriangle].P2.X, (float)alVertices[iTriangle].P2.Y, (float)alVertices[iTriangle].P2.Z);
				if (sTextureKey.Length > 0)
				{
					Module1.glTexCoord2f((float)alTexCoords[iTriangle].P3.X, (float)alTexCoords[iTriangle].P3.Y);
				}
				Module1.glNormal3f((float)alNormals[iTriangle].P3.X, (float)alNormals[iTriangle].P3.Y, (float)alNormals[iTriangle].P3.Z);
				Module1.glVertex3f((float)alVertices[iTriangle].P3.X, (float)alVertices[iTriangle].P3.Y, (float)alVertices[iTriangle].P3.Z);
			}
			Module1.glEnd();
			if (sTextureKey.Length > 0)
			{
				// Unbinding stops the texture from carrying over to faces drawn later.
				Module1.glBindTexture(3553u, 0u);
			}
			return 1;
		}

		public int DrawDLEdge(string strName, int iElementID, int iSelectionMode, List<DLLine> alVertices, bool bSelected)
		{
			// Edges are always white. Selection mode and the selected flag do not change them.
			Module1.glColor3f(1f, 1f, 1f);
			Module1.glBegin(1u);
			for (int iLine = 0; iLine < alVertices.Count; iLine++)
			{
				Module1.glVertex3f((float)alVertices[iLine].P1.X, (float)alVertices[iLine].P1.Y, (float)alVertices[iLine].P1.Z);
				Module1.glVertex3f((float)alVertices[iLine].P2.X, (float)alVertices[iLine].P2.Y, (float)alVertices[iLine].P2.Z);
			}
			Module1.glEnd();
			return 1;
		}

		public void Translate(double dX, double dY, double dZ)
		{
			Module1.glTranslated(dX, dY, dZ);
		}

		public void RotateX(int iValue)
		{
			// Angles are whole degrees about the X axis, multiplied onto the current matrix.
			Module1.glRotated(iValue, 1.0, 0.0, 0.0);
		}

		public void RotateY(int iValue)
		{
			Module1.glRotated(iValue, 0.0, 1.0, 0.0);
		}

		public void RotateZ(int iValue)
		{
			Module1.glRotated(iValue, 0.0, 0.0, 1.0);
		}

		public void Scale(double dX, double dY, double dZ)
		{
			Module1.glScaled(dX, dY, dZ);
		}

		public void SetViewpoint(double dTranslateX, double dTranslateY, double dTranslateZ, double dRotateX, double dRotateY, double dRotateZ, double dScaleX, double dScaleY, double dScaleZ)
		{
			// OpenGL multiplies in call order, so vertices are in effect scaled first, then
			// rotated about Z, Y and X, then translated.
			Module1.glTranslated(dTranslateX, dTranslateY, dTranslateZ);
			Module1.glRotated(dRotateX, 1.0, 0.0, 0.0);
			Module1.glRotated(dRotateY, 0.0, 1.0, 0.0);
			Module1.glRotated(dRotateZ, 0.0, 0.0, 1.0);
			Module1.glScaled(dScaleX, dScaleY, dScaleZ);
		}
		protected virtual void Dispose(bool disposing)
		{
			// After Cleanup the handle is null, so a second Dispose does nothing.
			if (mhglrc != null)
			{
				Cleanup();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Device context used both to make the render context current and to swap buffers.
		/// </summary>
		private HDC__* mhDC;

		private HGLRC__* mhglrc;

		private bool mbTransparentBackground;

		private Dictionary<string, uint> colTextures;

		private int miNumVertices;

		private int miNumNormals;

		private int miNumTexCoords;

		private int miTheEnd;

		private int mixrot;

		private float mixrotXY;
	}
}
