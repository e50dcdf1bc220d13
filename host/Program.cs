// The start (SCRIPT [SCENE]): plays the Unity player (frame loop), the editor (scenes built in code) and the user (a command script).
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader script = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            // A second argument opens that scene alone, as Play in the editor with a level open.
            Boot.Start(args.Length > 1 ? args[1] : Boot.BootScene);
            return new ScriptRunner(Console.Out).Run(script);
        }
    }
}
