/*
 * Builds control files for tests and checks that InputOutput.readInput returns every field of one.
 * ElasticSolverTests also uses writeInput. Each call makes a fresh temporary folder, so files from
 * different tests never collide.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Elas3DCsharp.Tests
{
    public class InputOutputTests
    {
        /// <summary>
        /// Write a control file and its image (one header line) to a new folder and return the control file's path
        /// </summary>
        internal static string writeInput(string size, int writeStress, string[] phases, string strains, int[] image)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var imageFile = Path.Combine(folder, "image.txt");
            // The single header line matches the "1 : header lines" entry written below. The image
            // values follow, one per line.
            File.WriteAllLines(imageFile, new[] { "header" }.Concat(image.Select(p => p.ToString())));
            // Each control line puts its value before the " : " label. The phase lines follow the
            // phase count, one line per phase, and the strain line comes last.
            var control = new[] { imageFile + " : image", size + " : size", "1e-8 : convergence", "1 : header lines", writeStress + " : write stress", phases.Length + " : phases" }
                .Concat(phases.Select(p => p + " : bulk shear density")).Append(strains + " : strain");
            var controlFile = Path.Combine(folder, "input.txt");
            File.WriteAllLines(controlFile, control);
            return controlFile;
        }

        [Fact]
        public void readInputReturnsTheControlFileAndImage()
        {
            // Image {1, 0} sets voxel 0 to phase 1, so reading the values in the wrong order fails
            // the final assertion.
            var file = writeInput("2 1 1", 1, new[] { "10 5 1.5", "40 30 2.5" }, "0.01 0.02 0.03 0.04 0.05 0.06", new[] { 1, 0 });
            int[] image = null;

            var (size, convergence, isWriteStress, nPhases, properties, densities, strains) = InputOutput.readInput(file, ref image, false);

            Assert.Equal(new[] { 2, 1, 1 }, size);
            Assert.Equal(1e-8f, convergence);
            Assert.True(isWriteStress);
            Assert.Equal(2, nPhases);
            Assert.Equal(new float[,] { { 10, 5 }, { 40, 30 } }, properties);
            Assert.Equal(new[] { 1.5f, 2.5f }, densities);
            Assert.Equal(new[] { 0.01f, 0.02f, 0.03f, 0.04f, 0.05f, 0.06f }, strains);
            Assert.Equal(new[] { 1, 0 }, image);
        }
    }
}
