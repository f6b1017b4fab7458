/*
 * Reads a 2D profile from the first line of an input file, revolves it into rings of 20 points,
 * and joins each pair of neighbouring rings with a band of triangles. It then computes a normal
 * and the adjacent triangles for each triangle, writes the mesh to a text file, and draws it every
 * frame. All data lives in static fields, so the call order matters: Main derives the counts that
 * size the arrays, PointPlace needs NOAP, GetNormalVectors needs points and triangles, and
 * SaveOutput needs the neighbours set. The render loop only reads the finished arrays.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using OpenGLRenderer.Geometry;
using System.IO;

namespace ZPG_2_Rotacni_teleso
{
    class Program
    {
        /// <summary>
        /// Points per ring. PointPlace spaces them 360/20 = 18 degrees apart, and every ring and
        /// band count below is derived from it.
        /// </summary>
        private static int NOPOC = 20;
        /// <summary>
        /// Profile point count, set only by LoadPoints from the input line.
        /// </summary>
        private static int NOP;
        /// <summary>
        /// Total revolved points, NOP * NOPOC; this is the row count of points.
        /// </summary>
        private static int NOAP; 
        /// <summary>
        /// Triangle count: two per cell, NOPOC cells per band, and NOP - 1 bands. For example, 5
        /// profile points give 2 * 20 * 4 = 160.
        /// </summary>
        private static int NOT;  
        /// <summary>
        /// Triangles in one band (40 here). SetTrianglesNeighbour uses it to find band starts and
        /// to wrap around a band.
        /// </summary>
        private static int NOTIR;

        /// <summary>
        /// [i,0] is the distance from the rotation axis and [i,1] the height of profile point i.
        /// </summary>
        private static float[,] loadPoints;
        /// <summary>
        /// Revolved points stored ring by ring, so point j of profile point s sits at index s *
        /// NOPOC + j.
        /// </summary>
        private static float[,] points;
        /// <summary>
        /// [t,1,k] holds the three point indices of triangle t, and [t,0,k] holds its three
        /// neighbour triangle indices or -1.
        /// </summary>
        private static int[,,] triangles;
        private static int[,] neighbours;
        /// <summary>
        /// Per-triangle normals from the cross product, not normalized.
        /// </summary>
        private static float[,] vectors;


        static void Main(string[] args)
        {
            OpenGLRenderer.Renderer window = new OpenGLRenderer.Renderer();

            // With no arguments, or an input file that can't be read, NOT stays 0 and the window
            // opens with nothing drawn.
            if (args.Length == 0)
            {
                MessageBox.Show("No input arguments.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (LoadPoints(args[0]))
            {   
                // Example: NOP = 5 gives NOAP = 100, NOT = 160 and NOTIR = 40. NOP = 1 gives NOT =
                // 0, so nothing is drawn.
                NOAP = NOP * NOPOC;
                NOT = 2 * NOPOC * (NOP - 1);
                NOTIR = 2 * NOPOC;

                // Must run after NOAP is set, because it sizes points from it.
                PointPlace(NOPOC);

                triangles = new int[NOT, 2, 3];

                CreateTriangles();

                GetNormalVectors();
                SetTrianglesNeighbour();

                SaveOutput(args[0]);           // Saves calculated data to new file
            }

            // With culling on, which side of each triangle shows depends on the vertex order
            // CreateTriangles chose.
            OpenGL4NET.gl.Enable(2884);            // GL_CULL_FACE
            while (window.IsAlive)                 // Rendering cycle
            {  
                // Each pass resets the transformations and hands every triangle to the window
                // again before Render.
                window.SetDefaultTransformations();
                
                int point1;
                int point2;
                int point3;

                for (int i = 0; i < NOT; i++)
                {
                    // Only the [i,1,*] slot holds point indices; [i,0,*] holds neighbour
                    // triangles.
                    point1 = triangles[i, 1, 0];
                    point2 = triangles[i, 1, 1];
                    point3 = triangles[i, 1, 2];

                    // The first two coordinates are swapped when drawing, so the profile height is
                    // drawn along x. The normal's first two are swapped the same way.
                    window.AddTriangle(new Float3(points[point1, 1], points[point1, 0], points[point1, 2]),
                                       new Float3(points[point2, 1], points[point2, 0], points[point2, 2]),
                        new Float3(points[point3, 1], points[point3, 0], points[point3, 2]), new Float3(vectors[i, 1], vectors[i, 0], vectors[i, 2]));
                }

                window.Render();
            }
        }//main

        /// <summary>
        /// Expects one line of tokens separated by single spaces. Token 2 is the count, then come
        /// distance/height pairs, for example "x x 2 1 0 1.5 2" gives (1, 0) and (1.5, 2). Tokens 0
        /// and 1 are ignored, as are tokens after the last pair. A double space makes an empty
        /// token, which fails to parse and lands in the catch.
        /// </summary>
        public static bool LoadPoints(string inputFile)
        {
            try
            {
                string line;

                StreamReader file = new System.IO.StreamReader(inputFile);
                line = file.ReadLine();
                // Only the first line is used, so the file is closed straight away.
                file.Close(); //zavřeni souboru
                //Split data into array
                string[] data = Regex.Split(line, @" ");

                // Too few tokens or a non-numeric token throws here or in the loop, and the catch
                // returns false.
                NOP = Int32.Parse(data[2]);

                loadPoints = new float[NOP, 2];   // define matrix for selected points

                Console.WriteLine("---NACTENE BODY (" + NOP + ")---");

                int t = 0;
                // t advances by 2, so point i reads tokens 3 + 2i and 4 + 2i.
                for (int i = 0; i < NOP; i++)
                {
                    loadPoints[i, 0] = float.Parse(data[t + 3]);
                    loadPoints[i, 1] = float.Parse(data[t + 4]);
                    Console.WriteLine(i + "[" + loadPoints[i, 0] + "; " + loadPoints[i, 1] + "]");
                    t += 2;
                }

                return true;
            }
            catch (Exception e)
            {
                // The error is shown, and false tells Main not to build from what was read.
                MessageBox.Show("Exception (" + e.Source + "): " + e.Message + "\n" + e.ToString(), "Can not read input file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }//Load points

        /// <summary>
        /// Rotates each profile point about the height axis: its height is copied to y, and its
        /// distance l traces a circle in x/z. Example with N = 20 and l = 2: j = 5 gives an angle
        /// of 90 degrees, so x = 2 and z ≈ 0, while j = 0 lies at z = 2. A distance of 0 puts all N
        /// points of that ring at the same spot.
        /// </summary>
        public static void PointPlace(int N)
        {
            double l;                       
            double step = 2 * Math.PI / N;
            points = new float[NOAP, 3];
            double uhel;

            int c = 0;                                    
            for (int s = 0; s < NOP; s++)
            {
                l = loadPoints[s, 0];

                for (int j = 0; j < N; j++)
                {
                    uhel = j * step;
                    points[c, 0] = (float)(l * Math.Sin(uhel));
                    points[c, 1] = loadPoints[s, 1];
                    points[c, 2] = (float)(l * Math.Cos(uhel));
                    c++;
                }
            }
        }//PointPlace

        public static void CreateTriangles_Welroto()
        {
            int p = 0;             //Pointer index
            int n = 0;             //Point counter
            int t = 0;             //Area counter
            // Stops before the last ring, since every point is joined to the ring above it.
            while (p < NOAP - NOPOC)
            {
                if (n < NOPOC - 1)
                {
                    //vyroba prvniho trojuhelniku
                    triangles[t, 1, 0] = p;
                    // This variant splits each cell along the p to p + NOPOC + 1 diagonal. The
                    // neighbour layout in SetTrianglesNeighbour matches CreateTriangles' split
                    // instead.
                    triangles[t, 1, 1] = p + NOPOC;
                    triangles[t, 1, 2] = p + NOPOC + 1;
                    t++;

                    //vyroba druheho trojuhelniku
                    triangles[t, 1, 0] = p;
                    triangles[t, 1, 1] = p + NOPOC + 1;
                    triangles[t, 1, 2] = p + 1;
                    t++;
                }
                else
                {
                    //vyroba prvniho trojuhelniku
                    triangles[t, 1, 0] = p;
                    triangles[t, 1, 1] = p + NOPOC;
                    triangles[t, 1, 2] = p + 1;
                    t++;

                    //vyroba druheho trojuhelniku
                    triangles[t, 1, 0] = p;
                    triangles[t, 1, 1] = p + 1;
                    // For the last column, p + 1 starts the next ring and p - (NOPOC - 1) starts
                    // this ring. For p = 19 this gives (19, 39, 20) and (19, 20, 0).
                    triangles[t, 1, 2] = p - (NOPOC - 1);
                    t++;

                    n = -1;
                }

                p++;
                n++;
            }
        }

        /// <summary>
        /// Walks point p around each ring and writes two triangles per cell, so triangles 2k and 2k
        /// + 1 belong to point k. The split runs along the p + 1 to p + NOPOC diagonal. The loop
        /// ends when t reaches NOT, which happens after the second-to-last ring, so no index
        /// exceeds NOAP - 1.
        /// </summary>
        public static void CreateTriangles()
        {
            int p = 0;             
            int n = 0;             
            int t = 0;             

      #region echo0
        //trojuhelniky
        Console.WriteLine("Pocet trojuhelniku: " + NOT + "; pocet bodu: " + NOAP + "; bodu na radku: " + NOPOC);
      #endregion

                while (t < NOT)
                { 
                    // n is p's column in its ring. Every column except the last joins to p + 1 in
                    // the same ring.
                    if (n < NOPOC - 1)
                    {
                        triangles[t, 1, 0] = p;
                        triangles[t, 1, 1] = p + 1;
                        triangles[t, 1, 2] = p + NOPOC;

#region echo1
                if (t < 200) { Console.Write("TR č: " + t + " = [" + triangles[t, 1, 0] + "," + triangles[t, 1, 1] + "," + triangles[t, 1, 2] + "]   "); }
#endregion
                        t++;

                        triangles[t, 1, 0] = p + NOPOC;
                        triangles[t, 1, 1] = p + 1;
                        triangles[t, 1, 2] = p + NOPOC + 1;

#region echo2
                if (t < 200) { Console.WriteLine("TR č: " + t + " = [" + triangles[t, 1, 0] + "," + triangles[t, 1, 1] + "," + triangles[t, 1, 2] + "] u = " + n); }
#endregion
                        t++;
                    }
                    else
                    {
                        // In the last column the ring wraps: p - (NOPOC - 1) is this ring's first
                        // point and p + 1 the next ring's first point. For p = 19 this gives (19,
                        // 0, 39) and (39, 0, 20).
                        triangles[t, 1, 0] = p;
                        triangles[t, 1, 1] = p - (NOPOC - 1);
                        triangles[t, 1, 2] = p + NOPOC;
#region echo3
                if (t < 200) { Console.Write("TR č: " + t + " = [" + triangles[t, 1, 0] + "," + triangles[t, 1, 1] + "," + triangles[t, 1, 2] + "]   "); }
#endregion
                        t++;

                        triangles[t, 1, 0] = p + NOPOC;
                        triangles[t, 1, 1] = p - (NOPOC - 1);
                        triangles[t, 1, 2] = p + 1;
#region echo4
                        if (t < 200) { Console.WriteLine("TR č: " + t + " = [" + triangles[t, 1, 0] + "," + triangles[t, 1, 1] + "," + triangles[t, 1, 2] + "] u = " + n); }
#endregion
                        t++;
                                            

                        // Set to -1 so the n++ below restarts the column count at 0 for the next
                        // ring.
                        n = -1; 
                    }

                    p++;      // dalsi bod
                    n++;      // konec radku ?
                }

#region echo5
            Console.WriteLine("Počet trojúhelníků: " + NOT);
#endregion
        }// create triangles - new version

        public static void CreateTriangles_old()
        {
            int t = 0;
            int p1, p2, p3, begin, end, currentRowEnd;
            bool done = false;
            for (int nOR = 1; nOR < NOP && !done; nOR++)                // Generate legs area, degenerated dolni zakryti a horni zakryti
            {
                begin = NOPOC * (nOR - 1);                              // Jeden radek
                end = NOPOC + nOR + NOPOC;                              // Modul - konec celkovych obrazovek
                currentRowEnd = NOPOC * nOR;

                for (int i = begin; i < currentRowEnd && !done; i++)
                {
                    // triangles has exactly NOT rows, so writing stops as soon as t reaches it.
                    if (t >= NOT) { done = true; break; }
                    p1 = (i) % end;
                    p2 = (i + NOPOC) % end;
                    p3 = (i + NOPOC + 1) % end;
                    if (p3 == 0)
                        p3 = currentRowEnd;
                    triangles[t, 1, 0] = p1;            // Save bod 1
                    triangles[t, 1, 1] = p2;            // Save bod 2
                    triangles[t, 1, 2] = p3;            // Save bod 3
                    t++;
                    if (t >= NOT) { done = true; break; }
                    p1 = (i) % end;
                    p2 = (i + NOPOC + 1) % end;
                    if (p2 == 0)
                        p2 = currentRowEnd;
                    p3 = (i + 1) % currentRowEnd;
                    if (p3 == 0)
                        p3 = begin;
                    triangles[t, 1, 0] = p1;            // Save bod 1
                    triangles[t, 1, 1] = p2;            // Save bod 2
                    triangles[t, 1, 2] = p3;            // Save bod 3
                    t++;
                }
            }
        }// create trinagles - old version

        public static void SetTrianglesNeighbour()
        {
            int n1, n2, n3;

            //Set neighbour for legs
            //Keep in mind triangles and neighbour's id can be up to (NOT - 1) or -1
            for (int i = 0; i < NOT; i++)
            {
                // Even triangle (p, p+1, p+NOPOC): neighbour k shares the edge from vertex k to
                // the next vertex. n1 is the odd triangle of the same column in the band below, or
                // -1 in the first band. For example, i = 42 gives 3, and triangles 3 and 42 share
                // points 21 and 22.
                if (i % 2 == 0)
                {
                    n1 = i - (NOTIR - 1);
                    if (n1 > NOT ||  n1 < 0)
                        n1 = -1;

                    n2 = i + 1;
                    // The side neighbour wraps within the triangle's own band: for i = 0 it is
                    // NOTIR - 1 = 39.
                    n3 = i - i % NOTIR + (i + NOTIR - 1) % (NOTIR);

                    // This order is written unchanged to the output file by SaveOutput.
                    triangles[i, 0, 0] = n1;  //Save neighbour info
                    triangles[i, 0, 1] = n2;
                    triangles[i, 0, 2] = n3;
                }
                else
                {
                    // Odd triangle (p+NOPOC, p+1, p+NOPOC+1): n1 shares edge v1–v2, n2 shares
                    // v2–v0, and n3 (its cell partner) shares v0–v1. n1 is the next triangle in
                    // the band and wraps, so i = 39 gives 0.
                    n1 = i - i % NOTIR + (i + 1) % (NOTIR);
                    // The even triangle of the same column in the band above. In the top band this
                    // reaches NOT or more and becomes -1.
                    n2 = (i + (NOTIR - 1));
                    if (n2 < 0 || n2 >= NOT)
                        n2 = -1;
                    n3 = i - 1;

                    triangles[i, 0, 0] = n1;  //Save neighbour info
                    triangles[i, 0, 1] = n2;
                    triangles[i, 0, 2] = n3;
                }

            }
        } // Set triangles neighbours

        /// <summary>
        /// Uses A = p1 - p2 and B = p1 - p3. A × B equals (p2 - p1) × (p3 - p1), so the normal
        /// follows the vertex order by the right-hand rule. Example: p1 = (0,0,0), p2 = (1,0,0) and
        /// p3 = (0,1,0) give A = (-1,0,0), B = (0,-1,0) and a normal of (0,0,1). The length is
        /// twice the triangle's area.
        /// </summary>
        public static void GetNormalVectors()
        {
            vectors = new float[NOT, 3];

            for (int i = 0; i < NOT; i++)   // Foreach triangle do
            {
                int point1 = triangles[i, 1, 0];
                int point2 = triangles[i, 1, 1];
                int point3 = triangles[i, 1, 2];

                float[] vectorA = GetVector(point1, point2);
                float[] vectorB = GetVector(point1, point3);

                float normalVectorX = (vectorA[1] * vectorB[2]) - (vectorA[2] * vectorB[1]);
                float normalVectorY = (vectorA[2] * vectorB[0]) - (vectorA[0] * vectorB[2]);
                float normalVectorZ = (vectorA[0] * vectorB[1]) - (vectorA[1] * vectorB[0]);

                vectors[i, 0] = normalVectorX;
                vectors[i, 1] = normalVectorY;
                vectors[i, 2] = normalVectorZ;
            }

        } // Get normal vectors foreach triangle

        /// <summary>
        /// Returns pointA minus pointB.
        /// </summary>
        public static float[] GetVector(int pointA, int pointB)
        {
            // Only the second index is reduced. Indices below NOAP, which are all that
            // CreateTriangles produces, pass through unchanged.
            pointB %= NOAP;

            float[] vector = new float[3];
            vector[0] = points[pointA, 0] - points[pointB, 0];
            vector[1] = points[pointA, 1] - points[pointB, 1];
            vector[2] = points[pointA, 2] - points[pointB, 2];

            return vector;
        }

        public static void SaveOutput(String inname)
        {
            string outname = inname + "_out.txt";
            // Creating and closing the file first empties it, so the append-mode writer below
            // holds only this run's data.
            new System.IO.StreamWriter(outname).Close();

            using (StreamWriter file = new StreamWriter(outname, true))
            {                  
                file.WriteLine(NOT);
                for (int i = 0; i < NOT; i++)
                { 
                    // Each line holds three neighbour indices (with -1 for none), then three point
                    // indices.
                    file.WriteLine(triangles[i,0,0] + " " + triangles[i, 0, 1] + " " + triangles[i, 0, 2] + " " + triangles[i, 1, 0] + " " + triangles[i, 1, 1] + " " + triangles[i, 1, 2]);
                }

                // Points are written in computed order, without the x/y swap used for drawing.
                file.WriteLine(NOAP);
                for (int i = 0; i < NOAP; i++)
                    file.WriteLine(points[i, 0] + " " + points[i, 1] + " " + points[i, 2]);
            }       
        }
    }
}
