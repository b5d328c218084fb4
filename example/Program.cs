using System;
using System.IO;
using GPAction = ALRELIA.GP.GPMATCH.GPMATCH.Action;

namespace ALRELIA.GP.GPMATCH.Example
{
    /// <summary>
    /// Calls the library the way a host program does:
    ///   save FILE STONE OVERWRITE COPYFILE SHAPE
    ///   search FILE NUMBEROFRESULTS TOLERANCE MAXSPOTSDIFF SHAPE
    ///   get STONE ENCODE
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("Stones loaded: " + GPAction.Initialize());
            string answer;
            if (args.Length == 6 && args[0] == "save")
                answer = GPAction.SaveImage(File.ReadAllBytes(args[1]), args[2], int.Parse(args[3]), int.Parse(args[4]), args[5]);
            else if (args.Length == 6 && args[0] == "search")
                answer = GPAction.Search(File.ReadAllBytes(args[1]), int.Parse(args[2]), int.Parse(args[3]), int.Parse(args[4]), args[5]);
            else if (args.Length == 3 && args[0] == "get")
                answer = GPAction.GetImage(args[1], args[2] == "1");
            else
            {
                Console.Error.WriteLine("usage: save FILE STONE OVERWRITE COPYFILE SHAPE | search FILE NUMBEROFRESULTS TOLERANCE MAXSPOTSDIFF SHAPE | get STONE ENCODE");
                GPAction.Shutdown();
                return 2;
            }
            Console.WriteLine(answer);
            GPAction.Shutdown();
            return 0;
        }
    }
}
