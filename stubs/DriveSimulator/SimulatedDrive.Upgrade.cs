/*
 * Stand-in for the drive's side of the FPGA upgrade and of the status monitor, mirroring the
 * payload table beside the upgrade program's Protocol (002_FPGAUpgradeUI/src/FPGAUpgrade/Protocol.cs):
 *   FPGA_PROGRAM 0x23   0, code        -> status, 0 ready (2 while ServoOn)
 *                       1, flash       -> status, 1 (erase started; the flash image is emptied)
 *                       2, flash       -> status, 1 (erased)
 *                       3, flash       -> status, 1 (last packet burned)
 *   FPGA_FW_DATA 0x24   total, index, data -> status, index (data written at index * 256)
 *   MONITOR 0x11        code, count, ids   -> status, count, value32 per id (code 0x8000 first clears
 *                                            the power-on flag, bit 10 of id 16)
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DriveSimulator
{
    public partial class SimulatedDrive
    {
        /// <summary>
        /// When true the upgrade request is refused with 2 (servo ON).
        /// </summary>
        public bool ServoOn;
        /// <summary>
        /// Per flash (0 master, 1 backup), the bytes written since its last erase.
        /// </summary>
        public readonly MemoryStream[] Flash = { new MemoryStream(), new MemoryStream() };
        /// <summary>
        /// Monitor values by id; id 16 is the system status, which starts with the power-on flag.
        /// </summary>
        public readonly Dictionary<ushort, uint> Monitor = new Dictionary<ushort, uint> { [16] = 0x400 };

        private int _flash;

        [Command(0x23)]
        private byte[] FpgaProgram(Request request)
        {
            ushort arg = request.Word(1);
            switch (request.Word(0))
            {
                case 0:
                    return Words(0, (ushort)(ServoOn ? 2 : 0));
                case 1:
                    _flash = arg;
                    Flash[arg].SetLength(0);
                    return Words(0, 1);
                case 2:
                case 3:
                    return Words(0, 1);
                default:
                    return Words(1, 0);
            }
        }

        [Command(0x24)]
        private byte[] FpgaFirmwareData(Request request)
        {
            ushort index = request.Word(1);
            Flash[_flash].Position = index * 256;
            Flash[_flash].Write(request.Data, 4, request.Data.Length - 4);
            return Words(0, index);
        }

        [Command(0x11)]
        private byte[] MonitorRead(Request request)
        {
            ushort count = request.Word(1);
            if (request.Word(0) == 0x8000)
            { Monitor[16] &= ~0x400u; }
            var reply = new List<byte>(Words(0, count));
            for (int i = 0; i < count; i++)
            {
                Monitor.TryGetValue(request.Word(2 + i), out uint value);
                reply.AddRange(BitConverter.GetBytes(value));
            }
            return reply.ToArray();
        }
    }
}
