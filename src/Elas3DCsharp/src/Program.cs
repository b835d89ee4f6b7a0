/*
 * Runs one elastic simulation from the command line. It reads the control file and its image,
 * relaxes the model under the applied strain, and turns the averaged stress and strain into
 * effective moduli and velocities, printed with the volume fractions. The image array goes from
 * the reader to the solver and then to the phase count.
 */
using System;

namespace Elas3DCsharp
{
    static class Program
    {
        /// <summary>
        /// Read the control file named by the one argument and its image, echo the input,
        /// relax the elastic model and report the volume fractions and the effective properties
        /// </summary>
        /// <param name="args">Path of the control file</param>
        static void Main(string[] args)
        {
            // Any argument count other than one prints the usage line and ends before reading
            // anything.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: dotnet run --project src/Elas3DCsharp -- <control file>");
                return;
            }

            // The image starts null and is passed by ref so that readInput can set it. Both relax
            // and the phase count below read the array it leaves.
            int[] image = null;
            var (size, convergence, isWriteStress, nPhases, materialProperties, densities, strains) = InputOutput.readInput(args[0], ref image);
            var (stress, strain) = ElasticSolver.relax(size, convergence, isWriteStress, materialProperties, strains, image);

            var counts = new int[nPhases];
            foreach (var phase in image)
            {
                // Each voxel's phase indexes counts directly, so an image value outside 0 to
                // nPhases-1 throws here.
                counts[phase]++;
            }
            // The cast to float comes before the division, so the result is not an integer
            // quotient. For example, 3 voxels out of 12 give 0.25.
            var volumeFractions = Array.ConvertAll(counts, x => (float)x / image.Length);

            var density = RockPhysics.calcEffectiveDensity(densities, volumeFractions);
            var bulkModulus = RockPhysics.calcBulkModulus(stress, strain);
            var shearModulus = RockPhysics.calcShearModulus(stress, strain);

            Console.Write("Volume fractions\t");
            Debug.printArray1D(volumeFractions);
            Console.Write("Average stress\t\t");
            Debug.printArray1D(stress);
            Console.Write("Average strain\t\t");
            Debug.printArray1D(strain);
            Console.WriteLine("Effective density\t" + density.ToString());
            Console.WriteLine("Effective bulk modulus\t" + bulkModulus.ToString());
            Console.WriteLine("Effective shear modulus\t" + shearModulus.ToString());
            Console.WriteLine("P-wave velocity\t\t" + RockPhysics.calcCompressionalVelocity(bulkModulus, shearModulus, density).ToString());
            Console.WriteLine("S-wave velocity\t\t" + RockPhysics.calcShearVelocity(shearModulus, density).ToString());
            Console.WriteLine("Young's modulus\t\t" + RockPhysics.calcYoungModulus(bulkModulus, shearModulus).ToString());
            Console.WriteLine("Poisson's ratio\t\t" + RockPhysics.calcPoissonRatio(bulkModulus, shearModulus).ToString());
        }
    }
}
