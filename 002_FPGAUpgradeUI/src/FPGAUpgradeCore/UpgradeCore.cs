/*
 * Runs one FPGA firmware upgrade over a serial port through a single shared UpgradeCore. The
 * caller sets FileName, ProtName and SelectFlash, can check the file with
 * FileExtensionVerification, and then calls DownloadFirmware. That call asks the drive to enter
 * upgrade mode, checks its status bits, erases the chosen flash, decrypts the file to a temporary
 * copy and sends it in 256-byte packets with status polling and retries. Results go back through
 * the progress and log callbacks, and setting Exit from another thread makes every wait loop
 * return early.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using FirmwareEncryption;
using FPGAUpgrade;

namespace FPGAUpgradeCore
{
    public class UpgradeCore
    {
        /// <summary>
        /// Sets the size of the read buffer, the packet count and the padding on the last packet.
        /// </summary>
        private const int PacketSize = 256;
        /// <summary>
        /// Created on first use by the Instance getter and shared after that.
        /// </summary>
        private static UpgradeCore _instance;
        private readonly SerialPort _serialPort;
        private readonly Protocol _protocol;

        public int FileLength { get; set; } = 100;

        private bool _Downloading = false;
        private readonly object _DownloadingLock = new object();

        private string _FileName = string.Empty;
        private string _ProtName = string.Empty; //当前端口名

        private bool _Exit = false;
        private readonly object _ExitLock = new object();

        /// <summary>
        /// Passed as the key to Decrypt when the firmware file is decrypted.
        /// </summary>
        public string Key { get; } = "<firmware-decryption-key>";

        /// <summary>
        /// Private, so instances come only through Instance; the Protocol is built on this same
        /// SerialPort.
        /// </summary>
        private UpgradeCore()
        {
            _serialPort = new SerialPort();
            _protocol = new Protocol(_serialPort);
        }

        public static UpgradeCore Instance
        {
            get
            {
                if (_instance == null)
                { _instance = new UpgradeCore(); }
                return _instance;
            }
        }

        /// <summary>
        /// Returns false for a blank name, a missing file, or an extension other than .tdf in any
        /// letter case, so C:\fw.TDF passes.
        /// </summary>
        public bool FileExtensionVerification()
        {
            bool retval = true;
            if (FileName.Trim().Length == 0)
            { retval = false; }
            else if (!File.Exists(FileName))
            { retval = false; }
            else if (Path.GetExtension(FileName).ToLower() != ".tdf")
            { retval = false; }

            return retval;
        }

        public string FirmwareFileName()
        {
            return Path.GetFileNameWithoutExtension(FileName);
        }

        /// <summary>
        /// Blocks the calling thread and sleeps between polls, and every failure is raised as an
        /// exception whose message is meant for the user. On an early return for Exit, FINISH is
        /// not reported, but the finally block still deletes the temp file, closes the port and
        /// clears Downloading.
        /// </summary>
        public void DownloadFirmware(ProgressFeedback progress, ProgressLog log)
        {
            var core = UpgradeCore.Instance;
            Downloading = true;
            var tempfile = Path.GetTempFileName();
            try
            {
                Schedule = 0;
                _protocol.OpenCommunicate(ProtName);
                
                log("请求驱动器设备进入FPGA固件烧录状态...");
                // The upgrade request sends 2 for the master flash and 3 for the other, while the
                // erase and status calls below send 0 and 1.
                ushort backup = (ushort)((SelectFlash == FlashAddress.Master) ? 2 : 3);
                var requestUpgrad = _protocol.RequestFirmwareUpgrade(backup);
                // Per the messages, 1 is a failed internal FRAM write, 2 is servo ON, and 3 is a
                // drive already in upgrade mode; any other value continues.
                if (requestUpgrad == 1)
                { throw new Exception("写内部FRAM失败！"); }
                else if (requestUpgrad == 2)
                { throw new Exception("伺服ON中，禁止请求烧录"); }
                else if (requestUpgrad == 3)
                { throw new Exception("驱动器已经处于FPGA升级状态，不允许重复请求，请重新上电后再试！"); }

                log("驱动器已准备好FPGA固件升级.");
                Thread.Sleep(500);
                uint status;
                //查询下位机状态
                requestUpgrad = _protocol.QueryDeviceStatus(16, false, out status);
                // A result of 0 means the status word is valid, and a clear 0x400 bit at this
                // point means the drive has gone into normal running.
                if ((requestUpgrad == 0) && ((status & 0x400) == 0)) //驱动器加速运行态
                { throw new Exception("驱动器进入了正常运行状态,请重新给驱动上电！"); }

                log("请求驱动器上电标志位.");
                Thread.Sleep(100);
                // The second query passes true, and here a clear 0x400 bit is the expected
                // outcome; a nonzero result skips both branches.
                requestUpgrad = _protocol.QueryDeviceStatus(16, true, out status);
                if (requestUpgrad == 0)
                {
                    if ((status & 0x400) == 0)
                    { log("驱动器进入系统上电或软复位状态."); }
                    else
                    { throw new Exception("清除系统上电标志失败！"); }
                }

                log("开始擦除FPGA的Flash芯片内容.");
                backup = (ushort)((SelectFlash == FlashAddress.Master) ? 0 : 1);
                // Polling runs only when the erase start returns 1, checking mode 1 every 60 ms up
                // to 500 times, about 30 seconds, before it fails.
                if (_protocol.EraseAndStatus(0, backup) == 1)
                {
                    bool erasing = false;
                    for (int i = 0; i < 500; i++)
                    {
                        Thread.Sleep(60);
                        if (_protocol.EraseAndStatus(1, backup) == 1)
                        {
                            erasing = true;
                            break;
                        }
                        if (core.Exit)
                        { return; }
                    }
                    if (!erasing)
                    { throw new Exception("Flash擦除失败，固件升级失败，请重新升级！"); }
                }

                byte[] uploadBuf = new byte[PacketSize];
                FirmwareEncryption.DecryptionDecryption.Decrypt(core.FileName, tempfile, core.Key);
                //文件-->EEPROM
                using (var fileStream = File.Open(tempfile, FileMode.Open))
                {
                    // The decrypted image is sent from offset 97, so the first 97 bytes are never
                    // sent.
                    fileStream.Position = 97;//文件从97开始

                    ushort i = 0;
                    // The packets are counted from the bytes after the header: for example, a
                    // length of 1000 leaves 903 bytes, which gives 4 packets.
                    ushort packet = (ushort)((fileStream.Length - 97 + PacketSize - 1) / PacketSize);
                    log($"开始下载固件文件,总包数:{packet}.");
                    //通知调用者需要发送烧录的总包数量
                    progress(FEEDBACK_KIND.INITIAL, packet);

                    bool sent = false;
                    do
                    {
                        if (core.Exit)
                        { return; }
                        if (i != (packet - 1))
                        { fileStream.Read(uploadBuf, 0, uploadBuf.Length); }
                        else
                        {
                            // Following the same example, three full packets leave the position at
                            // 97 + 768 = 865, so 135 bytes are read and the other 121 are set to
                            // 0xFF.
                            int left = (int)(fileStream.Length - fileStream.Position);
                            fileStream.Read(uploadBuf, 0, left);
                            for (int j = left; j < uploadBuf.Length; j++)
                            { uploadBuf[j] = 0XFF; }
                        }

                        bool burning = false;
                        int retry = 3;
                        do
                        {
                            // DownloadData must return the current packet index, and any other
                            // value aborts at once with no retry. After a match, mode 2 is polled
                            // up to 50 times: 1 means the packet is burned, 2 or more stops
                            // polling as a failure, and 0 keeps polling.
                            if (_protocol.DownloadData(packet, i, uploadBuf) == i)
                            {
                                for (int j = 0; j < 50; j++)
                                {
                                    Thread.Sleep(1);
                                    backup = (ushort)((SelectFlash == FlashAddress.Master) ? 0 : 1);
                                    requestUpgrad = _protocol.EraseAndStatus(2, backup);
                                    if (requestUpgrad == 1)
                                    {
                                        burning = true;
                                        break;
                                    }
                                    else if (requestUpgrad >= 2)
                                    { break; }
                                    if (core.Exit)
                                    { return; }
                                }
                                if (burning)
                                {
                                    ++i;
                                    progress(FEEDBACK_KIND.SCHEDULE, i);
                                }
                            }
                            else
                            { throw new Exception($"固件下载失败，总包数：{packet}, 当前失败包：{i}"); }

                            if (!burning)
                            {
                                // The same buffer is sent again with the index unchanged, allowing
                                // three attempts in all.
                                --retry;
                                log($"第{i}包烧录错误，重发第{i}包");
                                continue;
                            }

                        } while ((!burning) && (retry > 0));
                        if ((retry <= 0) && (!burning))
                        { throw new Exception($"固件下载失败，总包数：{packet}, 当前失败包：{i}"); }

                        // The loop ends once every packet index from 0 to packet - 1 has been
                        // confirmed.
                        if (i >= packet)
                        { sent = true; }
                    } while (!sent);

                    //升级完成
                    log("FPGA固件升级完成");
                    progress(FEEDBACK_KIND.FINISH, 0);
                }
            }
            finally
            {
                if (File.Exists(tempfile))
                { File.Delete(tempfile); }
                _protocol.CloseCommunicate();
                Downloading = false;
            }
        }

        /// <summary>
        /// Set true only while DownloadFirmware runs, and cleared in its finally block.
        /// </summary>
        public bool Downloading
        {
            get => _Downloading;
            private set
            {
                lock (_DownloadingLock)
                { _Downloading = value; }
            }
        }

        public FlashAddress SelectFlash { get; set; }

        /// <summary>
        /// A blank value is ignored, so the previous name stays in place.
        /// </summary>
        public string FileName
        {
            get => _FileName;
            set
            {
                if (value.Trim().Length > 0)
                { _FileName = value; }
            }
        }

        public string ProtName
        {
            get => _ProtName;
            set
            {
                if (value.Trim().Length > 0)
                { _ProtName = value; }
            }
        }

        /// <summary>
        /// Reset to 0 when a download starts.
        /// </summary>
        public int Schedule { get; set; }

        /// <summary>
        /// Read inside the erase, packet and burn-status loops, so setting it true ends the
        /// download at the next check.
        /// </summary>
        public bool Exit
        {
            get => _Exit;
            set
            {
                lock (_ExitLock)
                { _Exit = value; }
            }
        }
    }
}
