/*
 * The drive's serial frame protocol, as DriveMaster speaks it (460800 8N1), for the FPGA upgrade.
 *
 * Request: AA AA | axis | module | len lo,hi | cmd | prop | data... | crc lo,hi | 55 55
 * Reply:   AB AB | axis | module | len lo,hi | cmd | control mode | CiA402 lo,hi | 0,0 | payload... | crc lo,hi | 55 55
 * len counts the 16-bit words from the len field to the end of the data; the CRC covers the same bytes.
 *
 * Payloads, in little-endian 16-bit words (value32 is a 32-bit word):
 *   cmd                 request data                          reply payload
 *   FPGA_PROGRAM 0x23   0, code (2 master, 3 backup)          status, result: 0 ready, 1 FRAM write failed,
 *                                                             2 servo ON, 3 already upgrading
 *                       1, flash (0 master, 1 backup)         status, result: 1 erase started
 *                       2, flash                              status, result: 1 erased, 0 busy
 *                       3, flash                              status, result: burn of the last packet:
 *                                                             0 busy, 1 done, 2 and up failed
 *   FPGA_FW_DATA 0x24   total, index, 256 data bytes          status, index
 *   MONITOR 0x11        code (0 read, 0x8000 clear the        status, count, value32 per id (read after the
 *                       power-on flag), count, ids            clear)
 * The status is 0 when the drive took the command.
 */
using System;
using System.IO.Ports;

namespace FPGAUpgrade
{
    public class Protocol
    {
        private const byte CMD_MONITOR = 0x11;
        private const byte CMD_FPGA_PROGRAM = 0x23;
        private const byte CMD_FPGA_FW_DATA = 0x24;
        private const ushort RESET_PWR_FLAG = 0x8000;
        /// <summary>
        /// Axes count from 1; 0 is the broadcast.
        /// </summary>
        private const byte Axis = 1;
        private const byte Module = 0;

        private readonly SerialPort _port;

        public Protocol(SerialPort port)
        {
            _port = port;
        }

        public void OpenCommunicate(string portName)
        {
            _port.PortName = portName;
            _port.BaudRate = 460800;
            _port.DataBits = 8;
            _port.StopBits = StopBits.One;
            _port.Parity = Parity.None;
            _port.ReadTimeout = 3000;
            _port.Open();
        }

        public void CloseCommunicate()
        {
            _port.Close();
        }

        /// <summary>
        /// code 2 asks for the master flash, 3 for the backup; returns the drive's answer (see the table).
        /// </summary>
        public int RequestFirmwareUpgrade(ushort code)
        {
            return Program(0, code);
        }

        /// <summary>
        /// Returns the reply status (0 = the value is valid); clear also clears the power-on flag.
        /// </summary>
        public int QueryDeviceStatus(int id, bool clear, out uint status)
        {
            var rx = Send(CMD_MONITOR, Words(clear ? RESET_PWR_FLAG : (ushort)0, 1, (ushort)id), 8);
            status = BitConverter.ToUInt32(rx, 16);
            return BitConverter.ToUInt16(rx, 12);
        }

        /// <summary>
        /// mode 0 starts the erase, 1 asks whether it is done, 2 asks for the burn of the last packet.
        /// </summary>
        public int EraseAndStatus(int mode, ushort flash)
        {
            return Program((ushort)(mode + 1), flash);
        }

        /// <summary>
        /// Returns the packet index the drive echoes.
        /// </summary>
        public int DownloadData(ushort total, ushort index, byte[] data)
        {
            var head = Words(total, index);
            var buf = new byte[head.Length + data.Length];
            head.CopyTo(buf, 0);
            data.CopyTo(buf, head.Length);
            var rx = Send(CMD_FPGA_FW_DATA, buf, 4);
            CheckStatus(rx);
            return BitConverter.ToUInt16(rx, 14);
        }

        private int Program(ushort sub, ushort arg)
        {
            var rx = Send(CMD_FPGA_PROGRAM, Words(sub, arg), 4);
            CheckStatus(rx);
            return BitConverter.ToUInt16(rx, 14);
        }

        private static void CheckStatus(byte[] rx)
        {
            ushort status = BitConverter.ToUInt16(rx, 12);
            if (status != 0)
            { throw new Exception($"驱动器拒绝FPGA升级命令，状态：{status}"); }
        }

        private static byte[] Words(params ushort[] words)
        {
            var buf = new byte[words.Length * 2];
            for (int i = 0; i < words.Length; i++)
            { BitConverter.TryWriteBytes(buf.AsSpan(i * 2), words[i]); }
            return buf;
        }

        /// <summary>
        /// Sends one frame and returns the checked reply, whose payload holds at least
        /// payloadLength bytes.
        /// </summary>
        private byte[] Send(byte cmd, byte[] data, int payloadLength)
        {
            var tx = new byte[12 + data.Length];
            tx[0] = 0xAA;
            tx[1] = 0xAA;
            tx[2] = Axis;
            tx[3] = Module;
            BitConverter.TryWriteBytes(tx.AsSpan(4), (ushort)(2 + data.Length / 2));
            tx[6] = cmd;
            tx[7] = 0;
            data.CopyTo(tx, 8);
            ushort crc = CRC16td(tx, 4, 4 + data.Length);
            BitConverter.TryWriteBytes(tx.AsSpan(8 + data.Length), crc);
            tx[10 + data.Length] = 0x55;
            tx[11 + data.Length] = 0x55;
            _port.DiscardInBuffer();
            _port.Write(tx, 0, tx.Length);

            var rx = new byte[6];
            Read(rx, 0, 6);
            int length = BitConverter.ToUInt16(rx, 4) * 2 + 8;
            if ((rx[0] != 0xAB) || (rx[1] != 0xAB) || (length < 16 + payloadLength))
            { throw new Exception("驱动器应答帧错误！"); }
            Array.Resize(ref rx, length);
            Read(rx, 6, length - 6);
            bool broadcast = (rx[2] == 0xFF) && (rx[3] == 0xFF);
            if ((!broadcast && ((rx[2] != Axis) || (rx[3] != Module)))
                || (rx[6] != cmd)
                || (rx[length - 2] != 0x55) || (rx[length - 1] != 0x55)
                || (BitConverter.ToUInt16(rx, length - 4) != CRC16td(rx, 4, length - 8)))
            { throw new Exception("驱动器应答帧错误！"); }
            return rx;
        }

        private void Read(byte[] buf, int offset, int count)
        {
            try
            {
                while (count > 0)
                {
                    int n = _port.Read(buf, offset, count);
                    offset += n;
                    count -= n;
                }
            }
            catch (TimeoutException)
            { throw new Exception("驱动器无应答，请检查串口连接！"); }
        }

        #region CRC16-TD (as DriveMaster's DorveDor.CRC16td)

        private static UInt16 CRC16td(byte[] buff, int offset, int length)
        {
            UInt32 data = 0;
            for (int i = 0; i < length; i += 2)
            {
                data |= BitConverter.ToUInt16(buff, offset + i);
                data = Residual32(data);
            }
            data = Residual32(data);
            return (ushort)(data >> 16);
        }

        private static uint Residual32(uint data)
        {
            uint result = data;
            int bits_cnt = 0;
            while (bits_cnt < 16)
            {
                while (((result & 0x80000000) == 0) && bits_cnt < 16)
                {
                    bits_cnt++;
                    result <<= 1;
                }
                if (bits_cnt < 16)
                    result ^= 0xc0028000;
            }
            return result;
        }

        #endregion
    }
}
