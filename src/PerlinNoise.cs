using System;

namespace MystifyScreensaver
{
    /// <summary>
    /// Seeded 3-D gradient (Perlin) noise. The permutation table is shuffled with the given
    /// Random, so each instance describes a different field. Output is smooth, signed and about
    /// −1 to 1, and it is exactly 0 on every integer lattice point.
    /// </summary>
    internal sealed class PerlinNoise
    {
        private const int TableSize = 256;

        // Doubled so that a hash of one lattice coordinate plus the next one never runs off the
        // end of the table.
        private readonly int[] permutation = new int[TableSize * 2];

        public PerlinNoise(Random random)
        {
            for (int index = 0; index < TableSize; index++)
            {
                permutation[index] = index;
            }

            // Fisher–Yates shuffle of the first half, then the copy into the second half.
            for (int index = TableSize - 1; index > 0; index--)
            {
                int swapIndex = random.Next(index + 1);
                int held = permutation[index];
                permutation[index] = permutation[swapIndex];
                permutation[swapIndex] = held;
            }

            Array.Copy(permutation, 0, permutation, TableSize, TableSize);
        }

        public double Noise(double x, double y, double z)
        {
            double floorX = Math.Floor(x);
            double floorY = Math.Floor(y);
            double floorZ = Math.Floor(z);

            // The lattice repeats every 256 cells, so any coordinate, however large or negative,
            // lands inside the table.
            int cellX = (int)((long)floorX & (TableSize - 1));
            int cellY = (int)((long)floorY & (TableSize - 1));
            int cellZ = (int)((long)floorZ & (TableSize - 1));

            double fractionX = x - floorX;
            double fractionY = y - floorY;
            double fractionZ = z - floorZ;

            double u = Fade(fractionX);
            double v = Fade(fractionY);
            double w = Fade(fractionZ);

            int a = permutation[cellX] + cellY;
            int aa = permutation[a] + cellZ;
            int ab = permutation[a + 1] + cellZ;
            int b = permutation[cellX + 1] + cellY;
            int ba = permutation[b] + cellZ;
            int bb = permutation[b + 1] + cellZ;

            double x1 = Lerp(u, Gradient(permutation[aa], fractionX, fractionY, fractionZ),
                Gradient(permutation[ba], fractionX - 1, fractionY, fractionZ));
            double x2 = Lerp(u, Gradient(permutation[ab], fractionX, fractionY - 1, fractionZ),
                Gradient(permutation[bb], fractionX - 1, fractionY - 1, fractionZ));
            double y1 = Lerp(v, x1, x2);

            double x3 = Lerp(u, Gradient(permutation[aa + 1], fractionX, fractionY, fractionZ - 1),
                Gradient(permutation[ba + 1], fractionX - 1, fractionY, fractionZ - 1));
            double x4 = Lerp(u, Gradient(permutation[ab + 1], fractionX, fractionY - 1, fractionZ - 1),
                Gradient(permutation[bb + 1], fractionX - 1, fractionY - 1, fractionZ - 1));
            double y2 = Lerp(v, x3, x4);

            return Lerp(w, y1, y2);
        }

        // 6t⁵ − 15t⁴ + 10t³: flat at both ends, so the noise has no creases at cell borders.
        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        private static double Lerp(double amount, double from, double to)
        {
            return from + amount * (to - from);
        }

        // Dot product of the offset with one of twelve cube-edge directions picked by the hash
        // (the last four repeat four of them so sixteen cases cover the low bits evenly).
        private static double Gradient(int hash, double x, double y, double z)
        {
            int h = hash & 15;
            double u = h < 8 ? x : y;
            double v = h < 4 ? y : (h == 12 || h == 14 ? x : z);
            return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
        }
    }
}
