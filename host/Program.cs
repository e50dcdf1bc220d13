// The start: plays the Unity player (frame loop), the editor (scenes built in code) and the user (a command script).
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader script = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            Boot.Start();
            return new ScriptRunner(Console.Out).Run(script);
        }
    }
}
