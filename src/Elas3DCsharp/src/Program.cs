using System;

namespace Elas3DCsharp
{
    static class Program
    {
        /// <summary>
        /// Read the control file named by the one argument and its image, and echo the input
        /// </summary>
        /// <param name="args">Path of the control file</param>
        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: dotnet run --project src/Elas3DCsharp -- <control file>");
                return;
            }

            int[] image = null;
            InputOutput.readInput(args[0], ref image);
        }
    }
}
