/*
 * Runs UpgradeCore's firmware download against SimulatedDrive over a socat pseudo-terminal pair.
 * Each test builds a new Cable and writes a known image into fw.tdf, encrypted with AES-CBC. The
 * key is the SHA-256 of the core's Key, and the IV is the first 16 bytes of that hash. UpgradeCore
 * is a single shared instance, so the test constructor resets FileName, ProtName, SelectFlash and
 * Exit each time. Tests then check the flash contents, the reported progress, and whether the
 * core's private port was left closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DriveSimulator;
using FPGAUpgrade;
using FPGAUpgradeCore;
using Xunit;

namespace FPGAUpgrade.Tests
{
    /// <summary>
    /// A socat pseudo-terminal pair stands for the cable: UpgradeCore opens end A, the simulated
    /// drive serves end B.
    /// </summary>
    public sealed class Cable : IDisposable
    {
        /// <summary>
        /// Each cable gets a fresh temporary folder, which holds both link files and the image.
        /// </summary>
        public readonly string Dir = Directory.CreateTempSubdirectory("fpga").FullName;
        public readonly SimulatedDrive Drive = new SimulatedDrive();
        private readonly Process _socat;

        public Cable()
        {
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}");
            // Waits up to 100 × 20 ms, about two seconds, for socat to create both links, and
            // carries on even if they are still missing.
            for (int i = 0; i < 100 && !(File.Exists(A) && File.Exists(B)); i++)
            { Thread.Sleep(20); }
            // The drive opens end B, so it starts only after the wait.
            Drive.Start(B);
        }

        public string A => Path.Combine(Dir, "A");
        public string B => Path.Combine(Dir, "B");

        public void Dispose()
        {
            // The drive is stopped before socat is killed, and the folder holding the links is
            // deleted last.
            Drive.Dispose();
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The tests share the single UpgradeCore instance, so this collection keeps them from running
    /// in parallel.
    /// </summary>
    [Collection("UpgradeCore")]
    public class UpgradeCoreTests : IDisposable
    {
        private readonly Cable _cable = new Cable();
        private readonly UpgradeCore _core = UpgradeCore.Instance;
        /// <summary>
        /// Every reported (kind, value) is kept here in order.
        /// </summary>
        private readonly List<(FEEDBACK_KIND, int)> _reports = new List<(FEEDBACK_KIND, int)>();
        /// <summary>
        /// The decrypted image: a 97-byte header and 456 bytes to send, i.e. two packets, the last
        /// with 56 bytes of padding.
        /// </summary>
        private readonly byte[] _image = Enumerable.Range(0, 97 + 456).Select(i => (byte)(i * 7)).ToArray();

        public UpgradeCoreTests()
        {
            _core.FileName = Path.Combine(_cable.Dir, "fw.tdf");
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(_core.Key));
            using (var aes = Aes.Create())
            {
                aes.Key = hash;
                // The file is encrypted with the same key and IV, and the same SHA-256 of Key,
                // that the core is given.
                File.WriteAllBytes(_core.FileName, aes.EncryptCbc(_image, hash.AsSpan(0, 16)));
            }
            _core.ProtName = _cable.A;
            // Backup is the flash that appears as Flash[1] in the drive's state.
            _core.SelectFlash = FlashAddress.Backup;
            // The cancel test sets Exit on the shared instance, so it is cleared here.
            _core.Exit = false;
        }

        public void Dispose()
        {
            _cable.Dispose();
        }

        private void Download(Action<FEEDBACK_KIND, int> onProgress = null)
        {
            // Every report is recorded before onProgress runs. The second callback is ignored.
            _core.DownloadFirmware((kind, value) => { _reports.Add((kind, value)); onProgress?.Invoke(kind, value); }, _ => { });
        }

        private bool PortOpen()
        {
            // Reads the private _serialPort field by reflection, to see whether the core left the
            // port open.
            var port = (SerialPort)typeof(UpgradeCore).GetField("_serialPort", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_core);
            return port.IsOpen;
        }

        [Fact]
        public void DownloadLeavesDecryptedImagePaddedInTheChosenFlash()
        {
            Download();

            // The bytes after the 97-byte header, padded with 56 bytes of 0xFF: 456 + 56 = 512,
            // which is two packets of 256 bytes.
            var expected = _image.Skip(97).Concat(Enumerable.Repeat((byte)0xFF, 56)).ToArray();
            Assert.Equal(expected, _cable.Drive.Flash[1].ToArray());
            Assert.Empty(_cable.Drive.Flash[0].ToArray());
            // INITIAL with the packet count 2, one SCHEDULE per packet, then FINISH with 0.
            Assert.Equal(new[] { (FEEDBACK_KIND.INITIAL, 2), (FEEDBACK_KIND.SCHEDULE, 1), (FEEDBACK_KIND.SCHEDULE, 2), (FEEDBACK_KIND.FINISH, 0) }, _reports);
            Assert.False(PortOpen());
        }

        [Fact]
        public void ServoOnRefusesTheUpgrade()
        {
            _cable.Drive.ServoOn = true;

            // With the drive reporting servo on, the download must throw with the message checked
            // below.
            var ex = Assert.Throws<Exception>(() => Download());

            Assert.Equal("伺服ON中，禁止请求烧录", ex.Message);
            Assert.False(PortOpen());
            Assert.False(_core.Downloading);
        }

        [Fact]
        public void CancelReturnsEarlyWithThePortClosed()
        {
            // Exit is set on the first SCHEDULE report, so only one packet of 256 bytes reaches
            // the flash.
            Download((kind, value) => { if (kind == FEEDBACK_KIND.SCHEDULE) { _core.Exit = true; } });

            Assert.DoesNotContain(_reports, r => r.Item1 == FEEDBACK_KIND.FINISH);
            Assert.Equal(256, _cable.Drive.Flash[1].Length);
            Assert.False(PortOpen());
            Assert.False(_core.Downloading);
        }

        [Fact]
        public void FileExtensionVerificationTakesOnlyExistingTdf()
        {
            var other = Path.Combine(_cable.Dir, "fw.bin");
            var upper = Path.Combine(_cable.Dir, "FW.TDF");
            File.WriteAllText(other, "x");
            File.WriteAllText(upper, "x");

            // The file must exist and end in .tdf, and the upper-case name shows that case is
            // ignored.
            _core.FileName = Path.Combine(_cable.Dir, "missing.tdf");
            Assert.False(_core.FileExtensionVerification());
            _core.FileName = other;
            Assert.False(_core.FileExtensionVerification());
            _core.FileName = upper;
            Assert.True(_core.FileExtensionVerification());
        }
    }
}
