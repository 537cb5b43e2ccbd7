using System;

namespace WeldaVio
{
    public static class Program
    {
        /// <summary>
        /// Runs the program once per session: a later launch hands its argument (a PDF to open)
        /// to the running copy.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            new SingleInstanceManager().Run(args);
        }
    }
}
