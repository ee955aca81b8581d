// Stand-in for OpenTK's GLControl, which is not served for OpenTK 2.0: a Windows Forms control
// that owns an OpenGL context on its own X11 window under Mono, with the members the examples call.
using System;
using System.Reflection;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
    public class GLControl : Control
    {
        GraphicsContext context;
        IWindowInfo windowInfo;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Toolkit.Init(new ToolkitOptions { Backend = PlatformBackend.PreferNative });
            Type x11 = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            Func<string, object> field = name => x11.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
            windowInfo = Utilities.CreateX11WindowInfo((IntPtr)field("DisplayHandle"), (int)field("ScreenNo"), Handle, (IntPtr)field("RootWindow"), IntPtr.Zero);
            context = new GraphicsContext(GraphicsMode.Default, windowInfo);
            context.MakeCurrent(windowInfo);
            context.LoadAll();
        }

        public void MakeCurrent()
        {
            context.MakeCurrent(windowInfo);
        }

        public void SwapBuffers()
        {
            context.SwapBuffers();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && context != null)
                context.Dispose();
            base.Dispose(disposing);
        }
    }
}
