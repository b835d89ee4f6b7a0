using System;
using System.IO;

namespace Elas3DCsharp
{
    static class ElasticSolver
    {
        // Conjugate-gradient steps at the most, so that every run ends
        const int maxSteps = 5000;

        /// <summary>
        /// Relax the finite-element model of the periodic image under the applied macroscopic strain by conjugate gradients,
        /// then average the stresses and strains over the voxels; write each voxel's stresses to stressField.dat when asked.
        /// Each voxel is a unit cubic trilinear element.
        /// return : (stress, strain), Voigt order xx yy zz xz yz xy, shear strains as engineering strains
        /// </summary>
        /// <param name="size">nx ny nz</param>
        /// <param name="convergence">Stop when the squared gradient falls below convergence * nx*ny*nz</param>
        /// <param name="isWriteStress">Write each voxel's stresses, one voxel a line in image order</param>
        /// <param name="materialProperties">[phase, 0 = bulk modulus, 1 = shear modulus]</param>
        /// <param name="strains">Applied strain exx eyy ezz exz eyz exy, shear components as engineering strains</param>
        /// <param name="image">Phase of each voxel, x fastest, then y, then z</param>
        public static (float[], float[]) relax(int[] size, float convergence, bool isWriteStress, float[,] materialProperties, float[] strains, int[] image)
        {
            // Only nx and ny are read here; nz enters through image.Length, so image must hold
            // nx*ny*nz phase numbers.
            int nx = size[0], ny = size[1], nCells = image.Length;
            var elasticity = new double[materialProperties.GetLength(0)][,];
            var stiffness = new double[elasticity.Length][,];
            // One elasticity and one element stiffness for each phase, indexed by the phase
            // numbers in image, so every phase in image must be below
            // materialProperties.GetLength(0).
            for (int p = 0; p < elasticity.Length; p++)
            {
                elasticity[p] = elasticMatrix(materialProperties[p, 0], materialProperties[p, 1]);
                stiffness[p] = elementStiffness(elasticity[p]);
            }

            //Applied strain tensor: half of each engineering shear strain
            double[,] e = { { strains[0], strains[5] / 2, strains[3] / 2 }, { strains[5] / 2, strains[1], strains[4] / 2 }, { strains[3] / 2, strains[4] / 2, strains[2] } };

            //The displacement starts as strain times position, node m at (m % nx, m / nx % ny, m / (nx * ny))
            var u = new double[3 * nCells];
            for (int m = 0; m < nCells; m++)
            {
                for (int d = 0; d < 3; d++)
                {
                    // Example with nx=3, ny=2: m=7 sits at (1, 0, 1).
                    u[3 * m + d] = e[d, 0] * (m % nx) + e[d, 1] * (m / nx % ny) + e[d, 2] * (m / (nx * ny));
                }
            }

            //A voxel's 24 corner values of v, corner c at offset (c & 1, c >> 1 & 1, c >> 2); a corner across a periodic boundary adds the jump of strain times the grid's length
            double[] gather(int m, double[] v, bool withJumps, int[] nodes)
            {
                var local = new double[24];
                int[] at = { m % nx, m / nx % ny, m / (nx * ny) };
                for (int c = 0; c < 8; c++)
                {
                    var jump = new double[3];
                    int node = 0;
                    // Going from z down to x builds node = (z*ny + y)*nx + x, the same order as
                    // image.
                    for (int a = 2; a >= 0; a--)
                    {
                        // x is at most size[a], so wrap is 0 inside the grid and size[a] only for
                        // a corner past the far face, which then maps back to index 0.
                        int x = at[a] + (c >> a & 1), wrap = x / size[a] * size[a];
                        node = node * size[a] + x - wrap;
                        for (int d = 0; d < 3; d++)
                        {
                            // Without jumps the gather is linear in v, which the product with a
                            // search direction needs.
                            jump[d] += withJumps ? e[d, a] * wrap : 0;
                        }
                    }
                    nodes[c] = node;
                    for (int d = 0; d < 3; d++)
                    {
                        local[3 * c + d] = v[3 * node + d] + jump[d];
                    }
                }
                return local;
            }

            //Element by element: gather each voxel's corners, multiply by its phase's stiffness, scatter back
            double[] multiply(double[] v, bool withJumps)
            {
                var result = new double[3 * nCells];
                // gather refills nodes for each voxel; entry a of the 24 belongs to corner a/3,
                // component a%3.
                var nodes = new int[8];
                for (int m = 0; m < nCells; m++)
                {
                    var force = product(stiffness[image[m]], gather(m, v, withJumps, nodes));
                    for (int a = 0; a < 24; a++)
                    {
                        // A corner shared by several voxels receives the sum of their forces,
                        // which assembles the global product.
                        result[3 * nodes[a / 3] + a % 3] += force[a];
                    }
                }
                return result;
            }

            //Conjugate gradients on the energy 1/2 uAu + bu + C, whose gradient Au + b is the product with the jumps
            var g = multiply(u, true);
            // The first search direction is the gradient itself.
            var h = (double[])g.Clone();
            double gg = dot(g, g);
            // Example: convergence 1e-8 over 12 voxels stops once gg falls below 1.2e-7; maxSteps
            // ends the loop if it never does.
            for (int step = 0; step < maxSteps && gg >= convergence * nCells; step++)
            {
                // The jumps are the constant part b, so A times h is the product without them.
                var ah = multiply(h, false);
                // Exact minimum of the energy along h when h·Ah is positive.
                double lambda = gg / dot(h, ah), ggLast = gg;
                for (int i = 0; i < u.Length; i++)
                {
                    // Stepping against h lowers the energy; g is updated by the same step on Ah,
                    // with no new product.
                    u[i] -= lambda * h[i];
                    g[i] -= lambda * ah[i];
                }
                gg = dot(g, g);
                for (int i = 0; i < u.Length; i++)
                {
                    // New direction: the gradient plus the previous direction scaled by gg/ggLast.
                    h[i] = g[i] + gg / ggLast * h[i];
                }
            }

            //Strains at the voxel's centre are its averages, and so are the stresses they give
            var stress = new double[6];
            var strain = new double[6];
            // Every voxel is the same unit cube, so one strain matrix at the centre serves them
            // all.
            var centre = strainMatrix(new[] { 0.5, 0.5, 0.5 });
            var corners = new int[8];
            // using accepts a null writer; the file goes to the working directory and replaces an
            // earlier one.
            using var writer = isWriteStress ? new StreamWriter("stressField.dat") : null;
            for (int m = 0; m < nCells; m++)
            {
                // The jumps are gathered again so voxels on the periodic faces see the applied
                // strain across the boundary.
                var voxelStrain = product(centre, gather(m, u, true, corners));
                var voxelStress = product(elasticity[image[m]], voxelStrain);
                for (int r = 0; r < 6; r++)
                {
                    // Dividing each term by nCells makes the sums volume averages.
                    strain[r] += voxelStrain[r] / nCells;
                    stress[r] += voxelStress[r] / nCells;
                }
                // Six stresses a line, in Voigt order.
                writer?.WriteLine(string.Join(" ", Array.ConvertAll(voxelStress, x => (float)x)));
            }

            return (Array.ConvertAll(stress, x => (float)x), Array.ConvertAll(strain, x => (float)x));
        }

        //Isotropic elasticity matrix in Voigt order from bulk and shear modulus, for engineering shear strains
        private static double[,] elasticMatrix(double bulkModulus, double shearModulus)
        {
            var c = new double[6, 6];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Off-diagonal normal terms are K - 2G/3 and the diagonal adds 2G. Example:
                    // K=36, G=44 gives 6.667 off the diagonal and 94.667 on it.
                    c[i, j] = bulkModulus - 2 * shearModulus / 3;
                }
                c[i, i] += 2 * shearModulus;
                // The shear diagonal is G, not 2G, because the shear strains are engineering
                // strains.
                c[i + 3, i + 3] = shearModulus;
            }
            return c;
        }

        //Voigt strains at a point of the unit cube from its 24 corner displacements: derivatives of the trilinear shape functions
        private static double[,] strainMatrix(double[] point)
        {
            // Voigt row r pairs displacement component first[r] with the derivative along
            // second[r]: xx yy zz xz yz xy.
            int[] first = { 0, 1, 2, 0, 1, 0 }, second = { 0, 1, 2, 2, 2, 1 };
            var b = new double[6, 24];
            for (int c = 0; c < 8; c++)
            {
                var gradient = new double[3];
                for (int a = 0; a < 3; a++)
                {
                    gradient[a] = 1;
                    for (int d = 0; d < 3; d++)
                    {
                        int offset = c >> d & 1;
                        // On axis a the linear factor differentiates to +1 or -1; the other axes
                        // keep the factor x or 1 - x. At the centre every entry is 0.25 or -0.25.
                        gradient[a] *= d == a ? 2 * offset - 1 : offset == 1 ? point[d] : 1 - point[d];
                    }
                }
                for (int r = 0; r < 6; r++)
                {
                    b[r, 3 * c + first[r]] += gradient[second[r]];
                    // Shear rows sum both cross derivatives, which gives the engineering strain.
                    if (first[r] != second[r])
                    {
                        b[r, 3 * c + second[r]] += gradient[first[r]];
                    }
                }
            }
            return b;
        }

        //Element stiffness: B'CB over the unit cube by two Gauss points a direction, exact for the trilinear element
        private static double[,] elementStiffness(double[,] c)
        {
            var k = new double[24, 24];
            for (int q = 0; q < 8; q++)
            {
                var point = new double[3];
                for (int d = 0; d < 3; d++)
                {
                    // Gauss points 0.5 ± 0.5/sqrt(3), about 0.211 and 0.789; each of the eight has
                    // weight 1/8, so the weights sum to the cube's volume.
                    point[d] = 0.5 + ((q >> d & 1) - 0.5) / Math.Sqrt(3);
                }
                var b = strainMatrix(point);
                for (int i = 0; i < 24; i++)
                {
                    for (int j = 0; j < 24; j++)
                    {
                        for (int r = 0; r < 6; r++)
                        {
                            for (int s = 0; s < 6; s++)
                            {
                                k[i, j] += b[r, i] * c[r, s] * b[s, j] / 8;
                            }
                        }
                    }
                }
            }
            return k;
        }

        /// <summary>
        /// Columns run over v's length, so a needs at least that many.
        /// </summary>
        private static double[] product(double[,] a, double[] v)
        {
            var result = new double[a.GetLength(0)];
            for (int i = 0; i < result.Length; i++)
            {
                for (int j = 0; j < v.Length; j++)
                {
                    result[i] += a[i, j] * v[j];
                }
            }
            return result;
        }

        /// <summary>
        /// b must be at least as long as a.
        /// </summary>
        private static double dot(double[] a, double[] b)
        {
            double sum = 0;
            for (int i = 0; i < a.Length; i++)
            {
                sum += a[i] * b[i];
            }
            return sum;
        }
    }
}
