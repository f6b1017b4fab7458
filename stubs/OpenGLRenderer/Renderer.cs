// Stand-in for the OpenGLRenderer and OpenGL4NET libraries, which no package registry serves.
// It is not a renderer: a plain Windows Forms window draws each frame's triangle outlines, x to
// the right and y up, scaled to fit, with no GL, depth, lighting or culling behind it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using OpenGLRenderer.Geometry;

namespace OpenGLRenderer.Geometry
{
    public struct Float3
    {
        public float X, Y, Z;

        public Float3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}

namespace OpenGL4NET
{
    public static class gl
    {
        // No GL stands behind the stand-in, so a capability has nothing to enable.
        public static void Enable(int cap) { }
    }
}

namespace OpenGLRenderer
{
    public class Renderer
    {
        private readonly Form form = new Form { ClientSize = new Size(800, 600), Text = "OpenGLRenderer" };
        private List<Float3[]> frame = new List<Float3[]>();
        private List<Float3[]> shown = new List<Float3[]>();

        public bool IsAlive { get; private set; } = true;

        public Renderer()
        {
            form.Paint += Draw;
            form.FormClosed += (s, e) => IsAlive = false;
            form.Show();
            Application.DoEvents();
        }

        public void SetDefaultTransformations()
        {
            frame = new List<Float3[]>();
        }

        public void AddTriangle(Float3 a, Float3 b, Float3 c, Float3 normal)
        {
            frame.Add(new[] { a, b, c });
        }

        public void Render()
        {
            shown = frame;
            form.Text = "OpenGLRenderer - " + shown.Count + " triangles";
            form.Invalidate();
            Application.DoEvents();
            Thread.Sleep(15);
        }

        private void Draw(object sender, PaintEventArgs e)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Float3[] triangle in shown)
                foreach (Float3 v in triangle)
                {
                    minX = Math.Min(minX, v.X);
                    maxX = Math.Max(maxX, v.X);
                    minY = Math.Min(minY, v.Y);
                    maxY = Math.Max(maxY, v.Y);
                }

            const float margin = 10;
            Size size = form.ClientSize;
            float scale = Math.Min((size.Width - 2 * margin) / Math.Max(maxX - minX, 1e-6f),
                                   (size.Height - 2 * margin) / Math.Max(maxY - minY, 1e-6f));
            foreach (Float3[] triangle in shown)
            {
                PointF[] corners = new PointF[3];
                for (int k = 0; k < 3; k++)
                    corners[k] = new PointF(margin + (triangle[k].X - minX) * scale,
                                            size.Height - margin - (triangle[k].Y - minY) * scale);
                e.Graphics.DrawPolygon(Pens.Black, corners);
            }
        }
    }
}
