/*
 * Writes float arrays to the console as tab- or space-separated text, with 1D, 2D and 3D layouts,
 * and converts int arrays to float so integer data such as the grid size echoed by readInput can
 * be printed through the same float printers.
 */
using System;

namespace Elas3DCsharp
{
    static class Debug
    {

        /// <summary>
        /// Prints one row per first index, each value followed by a space and tab; a zero-row array
        /// prints nothing.
        /// </summary>
        public static void printArray2D(float[,] arr)
        {
            var rows = arr.GetLength(0);
            var cols = arr.GetLength(1);

            for (int i = 0; i < rows; i++)
            {
                
                for (int j = 0; j < cols; j++)
                {
                    Console.Write("{0} \t", arr[i, j]);
                }
                Console.Write(Environment.NewLine);
            }
        }

        public static void printArray1D(float[] arr)
        {
            var nCol = arr.GetLength(0);

            for (int i = 0; i < nCol; i++)
                Console.Write("{0} ", arr[i]);
            Console.Write(Environment.NewLine);
        }

        public static void printArray3D(float[,,] arr)
        {
            var n1 = arr.GetLength(0);
            var n2 = arr.GetLength(1);
            var n3 = arr.GetLength(2);

            // The third index is the outer loop, so a 2×3×4 array prints four labelled blocks of 2
            // rows by 3 columns, each followed by a blank line.
            for (int i = 0; i < n3; i++)
            {
                Console.Write("Matrix for Z = " + i + Environment.NewLine);
                    
                for (int j = 0; j < n1; j++)
                {
                    for (int k = 0; k < n2; k++)
                    {
                        Console.Write("{0} \t", arr[j, k, i]);
                    }
                    Console.Write(Environment.NewLine);
                }
                Console.Write(Environment.NewLine);
            }
        }

        public static float[] int2Float1D(int[] intArray)
        {
            var floatArray = Array.ConvertAll(intArray, x => (float)x);
            return floatArray;
        }

        public static float[,] int2Float2D(int[,] intArray)
        {
            var n1 = intArray.GetLength(0);
            var n2 = intArray.GetLength(1);
            var floatArray = new float[n1, n2];

            // Each int widens implicitly to float.
            for (int i = 0; i < n1; i++)
                for (int j = 0; j < n2; j++)
                    floatArray[i, j] = intArray[i, j];

            return floatArray;
        }
        
    }
}
