/*
 * Stand-in for the drive, as a console program: serves the drive's frame protocol on the port
 * given (e.g. one end of `socat pty,raw,echo=0,link=A pty,raw,echo=0,link=B`, or one COM port of
 * a virtual pair on Windows) until Enter, then writes the two flash images to flash0.bin and
 * flash1.bin.
 *   DriveSimulator <port> [--servo-on]
 */
using System;
using System.IO;
using System.Linq;

namespace DriveSimulator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: DriveSimulator <port> [--servo-on]");
                return 1;
            }
            using (var drive = new SimulatedDrive { ServoOn = args.Contains("--servo-on"), Log = Console.WriteLine })
            {
                drive.Start(args[0]);
                Console.WriteLine($"serving {args[0]}; Enter stops");
                Console.ReadLine();
                for (int i = 0; i < drive.Flash.Length; i++)
                { File.WriteAllBytes($"flash{i}.bin", drive.Flash[i].ToArray()); }
            }
            return 0;
        }
    }
}
