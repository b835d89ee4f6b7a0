using System;
using System.IO;

namespace Elas3DCsharp
{
    static class InputOutput
    {
        /// <summary>
        /// Read Material and image from file input
        /// return : (size, convergence, isWriteStress, nPhases, materialProperties, densities, strains)
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="image">
        /// Image array
        /// size is as same as the voxel
        /// </param>
        /// <param name="isEchoInput">option when feed in the file</param>
        /// <returns></returns>
        public static (int[], float, bool, int, float[,], float[], float[]) readInput(string fileName, ref int[] image, bool isEchoInput = true)
        {
            string imageFileName;
            int[] gridSize;
            int nHeaderLines, nPhases;
            bool isWriteStress;
            float convergence;
            
            float[] densities, bulkModulus, shearModulus, strains;
            float[,] materialProperties;
    
            // Lines are read in fixed order: image file name, grid size, convergence, header line
            // count, write-stress flag, phase count, one line per phase, then applied strain.
            using (TextReader fileReader = File.OpenText(fileName))
            {
                imageFileName = extractInputString(fileReader.ReadLine());

                gridSize = string2Array<int>(extractInputString(fileReader.ReadLine()));

                // Parsing follows the current culture, so the decimal separator must match it.
                convergence = float.Parse(extractInputString(fileReader.ReadLine()));

                nHeaderLines = int.Parse(extractInputString(fileReader.ReadLine()));

                // Only the value 1 turns stress output on; any other integer leaves it off.
                isWriteStress = int.Parse(extractInputString(fileReader.ReadLine())) == 1;

                nPhases = int.Parse(extractInputString(fileReader.ReadLine()));

                densities = new float[nPhases];
                bulkModulus = new float[nPhases];
                shearModulus = new float[nPhases];
                materialProperties = new float[nPhases, 2];

                for (int i = 0; i < nPhases; i++)
                {
                    // Each phase line holds bulk modulus, shear modulus, then density, so it needs
                    // at least three values.
                    var phaseProperties = string2Array<float>(extractInputString(fileReader.ReadLine()));

                    densities[i] = phaseProperties[2];
                    bulkModulus[i] = phaseProperties[0];
                    shearModulus[i] = phaseProperties[1];

                    materialProperties[i, 0] = phaseProperties[0];
                    materialProperties[i, 1] = phaseProperties[1];
                }

                //Applied strain
                strains = string2Array<float>(extractInputString(fileReader.ReadLine()));

                fileReader.Close();
            }

            // Grid size must give at least three values; e.g. 10 10 20 expects 2000 image values.
            int nCells = gridSize[0] * gridSize[1] * gridSize[2];
            // A relative image path resolves against the working directory, not the input file's
            // folder.
            readImageFileName(imageFileName, ref image, nCells, nHeaderLines);

            //Write input to console
            if (isEchoInput)
            {
                Console.WriteLine("Filename\t\t" + imageFileName);
                Console.Write("Size\t\t\t");
                Debug.printArray1D(Debug.int2Float1D(gridSize));
                Console.WriteLine("Convergance\t\t" + convergence.ToString());
                Console.WriteLine("Headers\t\t\t" + nHeaderLines.ToString());
                Console.WriteLine("Write stress\t\t" + isWriteStress.ToString());
                Console.WriteLine("Number of phases\t" + nPhases.ToString());
                Console.Write("Density\t\t\t");
                Debug.printArray1D(densities);
                Console.Write("Bulk modulus\t\t");
                Debug.printArray1D(bulkModulus);
                Console.Write("Shear modulus\t\t");
                Debug.printArray1D(shearModulus);
                Console.Write("Applied strain\t\t");
                Debug.printArray1D(strains);
            }

            return (gridSize, convergence, isWriteStress, nPhases, materialProperties, densities, strains);
        }

        /// <summary>
        /// Read microstructure image data from the file path given.
        /// Resholving for variable image
        /// </summary>
        /// <param name="fileName">Name of the file</param>
        /// <param name="image">
        /// 3d array of image in 1d form
        /// </param>
        /// <param name="nCells">Number of voxel</param>
        /// <param name="nHeaderLines">Size of header</param>
        public static void readImageFileName(string fileName, ref int[] image, int nCells, int nHeaderLines = 0)
        {
            // A fresh array replaces the caller's, which is why image is passed by ref.
            image = new int[nCells];

            using (TextReader fileReader = File.OpenText(fileName))
            {
                for (int i = 0; i < nHeaderLines; i++)
                {
                    fileReader.ReadLine();
                }

                for (int i = 0; i < nCells; i++)
                {
                    // One integer per line; lines past nCells are ignored, and a short file hands
                    // null to int.Parse, which throws.
                    image[i] = int.Parse(fileReader.ReadLine());
                }

                fileReader.Close();
            }
        }

        /// <summary>
        /// Keep the part of the line before ':' and drop the rest
        /// </summary>
        /// <param name="rawInput">input of the string to extract from</param>
        /// <returns></returns>
        private static string extractInputString(string rawInput)
        {
            // A line with no ':' comes back whole and trimmed; reading past the end of the file
            // gives null, which throws here.
            string[] inputSplit = rawInput.Split(':');
            string inputString = inputSplit[0].Trim();
            return inputString;
        }

        //Convert string to array of type T
        private static T[] string2Array<T>(string input)
        {
            // Values must be separated by exactly one space, since a double space yields an empty
            // item that fails conversion.
            T[] result = Array.ConvertAll(input.Split(' '), i => (T)Convert.ChangeType(i, typeof(T)));
            return result;
        }

        /// <summary>
        /// Convert an object to type T.
        /// </summary>
        /// <param name="obj">object to convert</param>
        /// <returns>Converted value</returns>
        public static T ChangeType<T>(this object obj)
        {
            return (T)Convert.ChangeType(obj, typeof(T));
        }
    }
}
