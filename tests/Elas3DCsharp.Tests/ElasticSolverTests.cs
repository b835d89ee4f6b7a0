/*
 * Checks ElasticSolver.relax end to end on tiny images written to temporary folders. A uniform
 * image must give back its phase's own moduli and one stress line per voxel. A layered image must
 * give fixed laminate values. The helper joins the calls as Main does, but leaves out density and
 * volume fractions.
 */
using System.IO;
using Xunit;

namespace Elas3DCsharp.Tests
{
    public class ElasticSolverTests
    {
        //readInput, then the relaxation and RockPhysics, as Main joins them
        private static (float, float) relax(string controlFile)
        {
            int[] image = null;
            var (size, convergence, isWriteStress, _, materialProperties, _, strains) = InputOutput.readInput(controlFile, ref image, false);
            var (stress, strain) = ElasticSolver.relax(size, convergence, isWriteStress, materialProperties, strains, image);
            return (RockPhysics.calcBulkModulus(stress, strain), RockPhysics.calcShearModulus(stress, strain));
        }

        [Fact]
        public void onePhaseGivesItsOwnModuliAndWritesOneStressLineAVoxel()
        {
            // The solver writes stressField.dat into the working directory. Deleting it first
            // makes the count below read this run's file.
            File.Delete("stressField.dat");
            // Twelve zeros fill the 3 by 2 by 2 grid with phase 0. The 1 turns stress writing on.
            var file = InputOutputTests.writeInput("3 2 2", 1, new[] { "36 44 2.65" }, "0.01 -0.02 0.005 0.01 0.02 -0.03", new int[12]);

            var (bulkModulus, shearModulus) = relax(file);

            Assert.Equal(36, bulkModulus, 1e-3);
            Assert.Equal(44, shearModulus, 1e-3);
            Assert.Equal(12, File.ReadAllLines("stressField.dat").Length);
        }

        [Fact]
        public void layersGiveTheExactLaminateModuli()
        {
            // With x fastest, each z plane holds 6 voxels: plane 0 is phase 0, planes 1 and 2 are
            // phase 1, and plane 3 is phase 0.
            var layers = new[] { 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0 };
            var file = InputOutputTests.writeInput("3 2 4", 0, new[] { "10 5 1", "40 30 1" }, "0.01 0.01 0.01 0.02 0.02 0.02", layers);

            var (bulkModulus, shearModulus) = relax(file);

            Assert.Equal(20.345, bulkModulus, 1e-3);
            Assert.Equal(11.548, shearModulus, 1e-3);
        }
    }
}
