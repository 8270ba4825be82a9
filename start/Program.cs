using System;

namespace TalviNix.Start
{
    /// <summary>
    /// The host's part: boots the stand-in engine and runs frames until the end of standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
            }
            return 0;
        }
    }
}
