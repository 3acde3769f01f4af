// Stand-in for the host program's 3-D viewer (DentalBaseDotNet, DentalBase), a renderer that is not
// here. It draws nothing; InvokeRequired and BeginInvoke are the real Windows Forms ones.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DentalBase
{
    public enum MouseButtons
    {
        Left
    }
}

namespace DentalBaseDotNet
{
    public enum PolygonSelectionMode
    {
        None
    }

    /// <summary>
    /// One click of a polygon selection on the viewer.
    /// </summary>
    public class PolygonSelectionClick
    {
    }

    public class AsyncOperationWatchDog
    {
    }

    public class RenderMaterial
    {
        public double BackSideColorScaling;
    }

    public class ViewerObject
    {
        public RenderMaterial RenderMaterial { get; set; }

        public void SetColorDiffuseAndSpecular(Color color)
        {
        }
    }

    public class Viewer : System.Windows.Forms.Control
    {
        public bool IsInitialized => IsHandleCreated;

        public bool IsMouseViewIsActivated => false;

        public PolygonSelectionMode PolygonSelectionMode => PolygonSelectionMode.None;

        public List<PolygonSelectionClick> PolygonSelectionClicks { get; } = new List<PolygonSelectionClick>();

        public ABox3 SceneBox => new ABox3();

        public static void LogPrintf(string message)
        {
            Console.Error.WriteLine(message);
        }

        public IntPtr getViewerNative()
        {
            return Handle;
        }

        public void SetViewAxes(Vec3 side, Vec3 front, Vec3 up)
        {
        }

        public void SetViewCenter(Vec3 center)
        {
        }

        public void ZoomToBox(ABox3 box)
        {
        }

        public void ZoomToFullScene()
        {
        }

        public void EnforceDrawNow()
        {
            Invalidate();
        }
    }

    public static class ViewerNativeMethods
    {
        /// <summary>
        /// No mouse is reached through the native viewer here.
        /// </summary>
        public static bool IsMouseButtonPressed(IntPtr viewerNative, DentalBase.MouseButtons button)
        {
            return false;
        }
    }
}
