/*
 * Runs the native analysis once per call to Analysis. It loads the wrapper library, looks up
 * AnalysisWrapper by name, invokes it through a delegate and then unloads the library. Inputs and
 * the six result counts live in static fields, so callers set the fields before calling Analysis
 * and read the counts after it returns.
 */
using System;
using System.Runtime.InteropServices;

namespace PixcavatorFrameworkNET
{
    static class PixcavatorFacade
    {
        private static class NativeMethods
        {
            [DllImport("PixcavatorWrapper_L.dll")]
            public static extern void AnalysisWrapper(string inputFile, string outputFile, string outputPointsFile, int area, int contrast, int roundness, int saliency, ref int ndoR, ref int nloR, ref int ndoG, ref int nloG, ref int ndoB, ref int nloB);

            [DllImport("kernel32.dll")]
            public static extern bool FreeLibrary(IntPtr hModule);

            [DllImport("kernel32.dll")]
            public static extern bool LoadLibraryA(string hModule);

            [DllImport("kernel32.dll")]
            public static extern bool GetModuleHandleExA(int dwFlags, string ModuleName, out IntPtr phModule);

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);
        }

        /// <summary>
        /// Declares the call shape used at runtime, including the channel argument that follows
        /// saliency.
        /// </summary>
        private delegate void AnalysisWrapperDelegate(string inputFile, string outputFile, string outputPointsFile, int area, int contrast, int roundness, int saliency, int channel, ref int ndoR, ref int nloR, ref int ndoG, ref int nloG, ref int ndoB, ref int nloB);

        public static string inputFile;
        public static string outputFile;
        public static string outputPointsFile;
        public static int size, contrast, roundness, saliency;
        /// <summary>
        /// AnalyzeImage sets this to 2 before each run.
        /// </summary>
        public static int channel = 2;
        public static int ndoR, nloR, ndoG, nloG, ndoB, nloB;

        public static void Analysis()
        {
            const string dllName = "PixcavatorWrapper_L.dll";
            const string moduleName = "pixcavatorwrapper_L";

            NativeMethods.LoadLibraryA(dllName);
            IntPtr module;
            // With flags 0, this lookup also adds a reference to the module, which the unload loop
            // later releases.
            NativeMethods.GetModuleHandleExA(0, moduleName, out module);
            IntPtr procAnalysis = NativeMethods.GetProcAddress(module, "AnalysisWrapper");
            AnalysisWrapperDelegate analysisWrapper = Marshal.GetDelegateForFunctionPointer<AnalysisWrapperDelegate>(procAnalysis);

            // Reset so that counts from a previous run do not survive if the native call fails.
            ndoR = 0;
            nloR = 0;
            ndoG = 0;
            nloG = 0;
            ndoB = 0;
            nloB = 0;

            // Any exception from the native call is discarded, and the method continues to
            // unloading. Callers then see whatever the counts hold.
            try
            {
                analysisWrapper(inputFile, outputFile, outputPointsFile, size, contrast, roundness, saliency, channel, ref ndoR, ref nloR, ref ndoG, ref nloG, ref ndoB, ref nloB);
            }
            catch
            {
            }

            // FreeLibrary is repeated until it fails, releasing every reference the process holds,
            // including those from LoadLibraryA and both handle lookups, so the next Analysis
            // loads the library fresh.
            if (NativeMethods.GetModuleHandleExA(0, moduleName, out module))
            {
                bool result;
                do
                {
                    result = NativeMethods.FreeLibrary(module);
                }
                while (result);
            }
        }
    }
}
