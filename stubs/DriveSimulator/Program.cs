/*
 * Stand-in for the drive, as a console program: serves the drive's frame protocol on the port
 * given (e.g. one end of `socat pty,raw,echo=0,link=A pty,raw,echo=0,link=B`, or one COM port of
 * a virtual pair on Windows) until Enter, then writes the two flash images to flash0.bin and
 * flash1.bin. A fault number (1..5) typed before Enter raises that fault, which the drive stores
 * as a fault trace.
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
                Console.WriteLine($"serving {args[0]}; a fault number (1..5) and Enter raises that fault, Enter alone stops");
                string line;
                while (!string.IsNullOrEmpty(line = Console.ReadLine()))
                {
                    if (int.TryParse(line, out int fault) && fault > 0 && fault < SimulatedDrive.FaultCodes.Length)
                    { drive.RaiseFault(fault); }
                }
                for (int i = 0; i < drive.Flash.Length; i++)
                { File.WriteAllBytes($"flash{i}.bin", drive.Flash[i].ToArray()); }
            }
            return 0;
        }
    }
}
