// Stand-in for the outside licence manager LicMan.exe that the Info dialog's Activate button
// starts. It activates nothing: it always refuses, says so, and exits with a nonzero code.
using System;

namespace LicMan
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Console.WriteLine("LicMan stand-in: activation refused; no licence can be activated here.");
            return 1;
        }
    }
}
