using System;

namespace MystifyScreensaver
{
    // Gray-Scott reaction-diffusion on a toroidal grid. U is the feed chemical and V the one that
    // consumes it: each step U += Du∇²U − UV² + F(1 − U) and V += Dv∇²V + UV² − (F + k)V, with a
    // time step of 1.
    internal sealed class GrayScottSimulation
    {
        /// <summary>
        /// The 5-point Laplacian's weights are 1 for each neighbour and −4 for the centre, so its
        /// most negative eigenvalue is −8 and an explicit step of 1 is stable while D &lt; 2 / 8 =
        /// 0.25. Du 0.2 keeps a margin; Dv is half of it, the ratio the usual patterns need.
        /// </summary>
        private const double DiffusionU = 0.2;
        private const double DiffusionV = 0.1;
        private const int SeedCount = 6;
        private const int SeedHalfSize = 5;
        // The classic perturbation: inside a seed patch U drops to a half and V rises to a quarter.
        private const double SeedU = 0.5;
        private const double SeedV = 0.25;

        private readonly int columns;
        private readonly int rows;
        private readonly double feed;
        private readonly double kill;

        private double[] u;
        private double[] v;
        private double[] uNext;
        private double[] vNext;

        public GrayScottSimulation(int columns, int rows, Random random, double feed, double kill)
        {
            this.columns = columns;
            this.rows = rows;
            this.feed = feed;
            this.kill = kill;
            // Row-major, indexed as row * columns + column. The Next arrays are fully overwritten
            // by every Step, so they need no start values.
            u = new double[columns * rows];
            v = new double[columns * rows];
            uNext = new double[columns * rows];
            vNext = new double[columns * rows];

            for (int index = 0; index < u.Length; index++)
            {
                u[index] = 1.0;
            }
            for (int seed = 0; seed < SeedCount; seed++)
            {
                AddSeed(random.Next(columns), random.Next(rows));
            }
        }

        public int Columns { get { return columns; } }
        public int Rows { get { return rows; } }

        /// <summary>
        /// Both fields swap to the other array after every Step, so callers must re-read them
        /// rather than keep the reference.
        /// </summary>
        public double[] U { get { return u; } }
        public double[] V { get { return v; } }

        // A square patch, wrapped across the edges like everything else on the torus.
        private void AddSeed(int centerX, int centerY)
        {
            for (int deltaY = -SeedHalfSize; deltaY <= SeedHalfSize; deltaY++)
            {
                for (int deltaX = -SeedHalfSize; deltaX <= SeedHalfSize; deltaX++)
                {
                    int index = WrapIndex(centerY + deltaY, rows) * columns + WrapIndex(centerX + deltaX, columns);
                    u[index] = SeedU;
                    v[index] = SeedV;
                }
            }
        }

        public void Step()
        {
            for (int y = 0; y < rows; y++)
            {
                int topRow = WrapIndex(y - 1, rows) * columns;
                int midRow = y * columns;
                int bottomRow = WrapIndex(y + 1, rows) * columns;

                for (int x = 0; x < columns; x++)
                {
                    int left = WrapIndex(x - 1, columns);
                    int right = WrapIndex(x + 1, columns);
                    int index = midRow + x;

                    double uHere = u[index];
                    double vHere = v[index];
                    double laplacianU = u[topRow + x] + u[bottomRow + x] + u[midRow + left] + u[midRow + right] - 4.0 * uHere;
                    double laplacianV = v[topRow + x] + v[bottomRow + x] + v[midRow + left] + v[midRow + right] - 4.0 * vHere;
                    // The reaction U + 2V → 3V turns U into V at the rate UV².
                    double reaction = uHere * vHere * vHere;

                    uNext[index] = uHere + DiffusionU * laplacianU - reaction + feed * (1.0 - uHere);
                    vNext[index] = vHere + DiffusionV * laplacianV + reaction - (feed + kill) * vHere;
                }
            }

            double[] swap = u;
            u = uNext;
            uNext = swap;
            swap = v;
            v = vNext;
            vNext = swap;
        }

        private static int WrapIndex(int value, int size)
        {
            // C# % keeps the sign of the dividend, so -1 % 10 is -1, which becomes 9.
            value %= size;
            if (value < 0) value += size;
            return value;
        }
    }
}
