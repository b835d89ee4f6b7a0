/*
 * Derives isotropic elastic properties through stateless static methods. It computes a
 * proportion-weighted density, then bulk and shear moduli from six-component stress and strain
 * arrays, then uses those moduli for the compressional and shear velocities, Young's modulus and
 * Poisson's ratio.
 */
using System;


namespace Elas3DCsharp
{
    static class RockPhysics
    {
        public static float calcEffectiveDensity(float[] density, float[] proportions)
        {
            float effectiveDensity = 0.0f;
            // The loop length comes from density alone, so proportions must be at least as long.
            for (int i = 0, siz = density.Length; i < siz; i++)
            {
                effectiveDensity += density[i] * proportions[i];
            }

            return effectiveDensity;
        }

        public static float calcBulkModulus(float[] stress, float[] strain)
        {
            // Divides mean normal stress by volumetric strain. For example, stress 3,3,3 with
            // strain 1,1,1 gives 9/3/3 = 1. A zero strain sum gives Infinity or NaN rather than an
            // exception.
            float bulkModulus = (stress[0] + stress[1] + stress[2]) / (strain[0] + strain[1] + strain[2]) / 3;

            return bulkModulus;
        }

        public static float calcShearModulus(float[] stress, float[] strain)
        {
            // Averages the three shear stress-to-strain ratios at indices 3 to 5.
            float shearModulus = ((stress[3] / strain[3]) + (stress[4] / strain[4]) + (stress[5] / strain[5])) / 3;

            return shearModulus;
        }

        public static float calcCompressionalVelocity(float bulkModulus, float shearModulus, float density)
        {
            // A negative squared velocity makes Math.Sqrt return NaN.
            float squaredVelocity = (bulkModulus + 4f / 3f * shearModulus) / density;

            return (float)Math.Sqrt(squaredVelocity);
        }

        public static float calcShearVelocity(float shearModulus, float density)
        {
            float squaredVelocity = shearModulus / density;

            return (float)Math.Sqrt(squaredVelocity);
        }

        public static float calcYoungModulus(float bulkModulus, float shearModulus)
        {
            // With K = G = 1 this gives 9/4 = 2.25.
            float youngModulus = 9 * bulkModulus * shearModulus / (3 * bulkModulus + shearModulus);

            return youngModulus;
        }

        public static float calcPoissonRatio(float bulkModulus, float shearModulus)
        {
            // With K = G = 1 this gives 1/8 = 0.125.
            float poissonRatio = (3 * bulkModulus - 2 * shearModulus) / (6 * bulkModulus + 2 * shearModulus);

            return poissonRatio;
        }
    }
}
