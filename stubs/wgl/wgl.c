/* Stand-in for the Windows context calls of OpenGLInterface (user32 GetDC; gdi32
 * ChoosePixelFormat, SetPixelFormat, SwapBuffers; opengl32 wgl*), written on GLX for Mono under
 * X11. A device context is the X window that Control.Handle names; a rendering context is a GLX
 * context made for that window's own visual, so the only pixel format is the window's.
 * It is linked with -lGL, so the gl* imports of opengl32.dll resolve through it too. */
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <GL/glx.h>

static Display *g_pDisplay;

static Display *GetDisplay(void)
{
	if (g_pDisplay == NULL)
	{
		g_pDisplay = XOpenDisplay(NULL);
	}
	return g_pDisplay;
}

void *GetDC(void *hWnd)
{
	return hWnd;
}

int ChoosePixelFormat(void *hDC, const void *pPfd)
{
	return 1;
}

int SetPixelFormat(void *hDC, int iFormat, const void *pPfd)
{
	return iFormat == 1;
}

void *wglCreateContext(void *hDC)
{
	XWindowAttributes objAttr;
	XVisualInfo objTemplate;
	XVisualInfo *pInfo;
	GLXContext hContext;
	int iCount;
	if (GetDisplay() == NULL || !XGetWindowAttributes(g_pDisplay, (Window)(uintptr_t)hDC, &objAttr))
	{
		return NULL;
	}
	objTemplate.visualid = XVisualIDFromVisual(objAttr.visual);
	pInfo = XGetVisualInfo(g_pDisplay, VisualIDMask, &objTemplate, &iCount);
	if (pInfo == NULL)
	{
		return NULL;
	}
	hContext = glXCreateContext(g_pDisplay, pInfo, NULL, True);
	XFree(pInfo);
	return hContext;
}

int wglMakeCurrent(void *hDC, void *hGLRC)
{
	return GetDisplay() != NULL && glXMakeCurrent(g_pDisplay, (Window)(uintptr_t)hDC, (GLXContext)hGLRC);
}

int wglDeleteContext(void *hGLRC)
{
	if (GetDisplay() == NULL || hGLRC == NULL)
	{
		return 0;
	}
	if (glXGetCurrentContext() == (GLXContext)hGLRC)
	{
		glXMakeCurrent(g_pDisplay, None, NULL);
	}
	glXDestroyContext(g_pDisplay, (GLXContext)hGLRC);
	return 1;
}

int SwapBuffers(void *hDC)
{
	if (GetDisplay() == NULL)
	{
		return 0;
	}
	glXSwapBuffers(g_pDisplay, (Window)(uintptr_t)hDC);
	return 1;
}
