using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DriveSimulator;
using static DorveDor.Enums;

namespace DriveMaster.Tests
{
    /// <summary>
    /// What the cable tests share: a socat pseudo-terminal pair, the program opening end A and the drive
    /// stand-in serving end B, and the engine's replies going to the test's own handler (DorveDor's names
    /// WPF types). Unless a test overrides it, the handler keeps each command's last reply and passes it.
    /// </summary>
    public abstract class DriveCable : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("cable").FullName;
        private readonly Process _socat;
        protected readonly SimulatedDrive _drive = new SimulatedDrive();
        protected readonly CommunicationProtocol _com;
        protected readonly DorveDor _dd;
        protected readonly Dictionary<CMD, byte[]> _replies = new Dictionary<CMD, byte[]>();

        /// <summary>Through a bare drive object and its engine DorveDor.COM, the stand-in started at once.</summary>
        protected DriveCable() : this(DorveDor.COM)
        {
            _dd = BareDrive.Create();
            _drive.Start(B);
        }

        /// <summary>Through the test's own engine; the test starts the stand-in.</summary>
        protected DriveCable(CommunicationProtocol com)
        {
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}");
            for (int i = 0; i < 100 && !(File.Exists(A) && File.Exists(B)); i++)
            { Thread.Sleep(20); }
            _com = com;
            _com.EventData += OnData;
        }

        /// <summary>The rows of a query on a shipped database (db\&lt;name&gt;.db in the output).</summary>
        protected static List<object[]> Rows(string db, string sql)
        {
            var table = new DataTable();
            using (var adapter = new SQLiteDataAdapter(sql, "Data Source = " + Path.Combine(AppContext.BaseDirectory, "db", db + ".db") + "; Version = 3;"))
            { adapter.Fill(table); }
            return table.Rows.Cast<DataRow>().Select(r => r.ItemArray).ToList();
        }

        /// <summary>A block-read reply split into its words by DorveDor's own private splitter.</summary>
        protected uint[] SplitBlock(byte[] reply)
        {
            var frames = (List<DorveDor.CommandFrame>)typeof(DorveDor).GetMethod("SpliteBlockData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_dd, new object[] { reply });
            return frames.SelectMany(f => f.BlockValue).ToArray();
        }

        protected string A => Path.Combine(_dir, "A");
        protected string B => Path.Combine(_dir, "B");

        public void Dispose()
        {
            _com.EventData -= OnData;
            _com.Close(false).Wait();
            _drive.Dispose();
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_dir, true);
        }

        protected virtual void OnData(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending)
        {
            lock (_replies)
            { _replies[cmd] = reply; }
            pending.bResult = true;
            pending.AutoEvent.Set();
        }
    }
}
