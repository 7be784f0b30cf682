/*
 * The drive communication engine behind DorveDor.COM. It owns one serial port (460800 8N1) and a
 * queue of commands served one at a time by priority (High, then Normal, then Low; first come first
 * served within a level). A looping command goes back to the end of the queue at Low after each run
 * until RemoveLoopCommand, so it never outranks a command that waits. CONNECT, whose caller gets no
 * command to remove, runs once. Each command method builds the request frame, queues it and blocks
 * until its first run is over. A run sends the frame, waits for the matching reply, and raises
 * EventData with the request arguments boxed as DorveDor's reply handler unboxes them. The handler
 * sets bResult and signals AutoEvent; with no handler attached the command fails. A reply that does
 * not come within the read timeout sets IsTimeOut, and a reply that fails its CRC or end mark is
 * refused; both raise ErrorEvent.
 *
 * Request: AA AA | axis | module | len lo,hi | cmd | prop | data... | crc lo,hi | 55 55
 * Reply:   AB AB | axis | module | len lo,hi | cmd | control mode | CiA402 lo,hi | 0,0 | payload... | crc lo,hi | 55 55
 * len counts the 16-bit words from the len field to the end of the data; the CRC covers the same bytes.
 * BLOCK_DATA_READ is answered with BlockQty frames. Each has the payload count, (number << 8) | (qty - 1),
 * then count 32-bit values.
 *
 * Request data, one table for all commands. The values are 16-bit little-endian words. "32" is a
 * 32-bit value in two words, low first, and "64" takes four words. "f" is a float in two words. "s"
 * is the text's GB2312 bytes, padded to an even length. "[n]" gives that many elements.
 *   ID_RD 00                  -
 *   ALM_HIS_RD 01             code
 *   ALM_HIS_CLR 02            hisErr, detHisErr, errNum
 *   FAULT_TRACE_CONFIGURE 03  rw, sample, n, chans[n], addrs32[]
 *   SEARCH 04                 code
 *   SOFTWARE_RESET 05         ctrl, cpu
 *   ID_WR 06                  code, idNo, data (s, the remark as hex digits; or 32)
 *   DEBUG_RD 07               n, addrs32[n], sizes[n]
 *   DEBUG_WR 08               addr32, data64, type, cpu
 *   TRACE_CONFIGURE 09        sample, chanQty, chanLen, outMode, trigBitMode, trigChan, trigBit, trigMode,
 *                             level32, pos, cpuBit, n, datSel[n], addrs32[n]
 *   TRACE_START 0A            code
 *   OBJECT_RD 0B              index, subIndex, len, num
 *   PDO_OBJ_RD 0C             num, rx/tx, type
 *   EEPROM_RW 0D              code, addr, data0, data1
 *   FW_PROGRAM 0E             code
 *   SERVO_CMD 0F              code, subCode
 *   ENCODER_CMD 10            code, encoder
 *   MONITOR 11                code, len, ids[len]
 *   SVPRM_RD 12               code, len, addrs[len]
 *   SVPRM_WR 13               code, addr, data32
 *   TEST_RD 14                addr, len
 *   TEST_WR 15                addr, data32
 *   SVPRM_INIT 16             code
 *   ADCAL_RD 17               -
 *   ADCAL_WR 18               sel, value f
 *   CONNECT 19                id, req
 *   OBJECT_WR 1A              index, subIndex, len, data32
 *   MOTOR_PRM_ESTIMATE 1B     rw, index, len, value32
 *   DO_CTRL 1C                motorBrake, dynamicBrake, do1, do2, do3
 *   VER_RD 1D                 -
 *   TRIAL_RUN 1E              rw, num, count, value32
 *   ALARM_CFG 1F              rw, index, resetSta, group, len
 *   SYSTEM_PRM_IDENTIFY 20    rw, index, len, value32
 *   ALM_CNT_RD 22             start, len
 *   ERRTABLE_PARA_RD 25       sel
 *   ERRTABLE_PARA_WR 26       sel, value (f or 32)
 *   ERRTABLE_DATA_RD 27       n, addrs[n]
 *   ERRTABLE_DATA_WR 28       n, addrs[n], values f[n]
 *   MECH_ANALYSIS_PARA_WR 29  num, value32
 *   MECH_ANALYSIS_PARA_RD 2A  n, nums[n]
 *   MECH_ANALYSIS_DATA_RD 2B  type, block, len
 *   BLOCK_DATA_READ 30        code, subCode
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static DorveDor.Enums;

/// <summary>
/// 队列中的一条驱动器命令；应答处理函数置bResult/Tag并Set AutoEvent
/// </summary>
public class CommandSerialPort
{
    /// <summary>
    /// Serve clears this before each run and forces it false when the handler does not signal
    /// AutoEvent in time, so only a signalled reply leaves it true.
    /// </summary>
    public bool bResult;
    /// <summary>
    /// This is auto-reset, so one Set releases one WaitOne in Serve. A Set made by the handler
    /// before Serve starts waiting is kept, and the wait then returns at once.
    /// </summary>
    public AutoResetEvent AutoEvent = new AutoResetEvent(false);
    /// <summary>
    /// The reply handler may fill this slot. FaultTraceConfiguer, ReadErrTablePara and the methods
    /// that return the command itself pass it on to callers.
    /// </summary>
    public object Tag;

    internal CMD Cmd;
    /// <summary>
    /// The boxed arguments that go back to the EventData handler so it can decode the reply. It is
    /// null for commands that pass nothing.
    /// </summary>
    internal object Request;
    /// <summary>
    /// Built once in Send and written unchanged on every run, including each repeat of a loop
    /// command.
    /// </summary>
    internal byte[] Frame;
    internal byte Axis;
    internal string Comment;
    /// <summary>
    /// This is the starting priority. Work lowers it to Low when a loop command goes back into the
    /// queue.
    /// </summary>
    internal CommunicationProtocol.CommandPriorityLevel Level;
    /// <summary>
    /// Manual-reset, so the first completion releases the caller of Send and stays set through
    /// later loop runs. It is also set when the command is dropped from the queue, which leaves
    /// bResult false.
    /// </summary>
    internal readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);
}

/// <summary>
/// One instance drives one serial link. _lock guards the queue, the loop list and the port
/// snapshot, and it is also the monitor the worker thread waits on.
/// </summary>
public class CommunicationProtocol
{
    /// <summary>
    /// The numeric order matters: Work takes the smallest value first, so High (0) is served before
    /// Normal (1), and Normal before Low (2).
    /// </summary>
    public enum CommandPriorityLevel
    {
        High,
        Normal,
        Low,
    }

    public delegate void ErrorEventHandle(byte axis, string message);
    /// <summary>
    /// pending refers to the command being answered. The handler sets its bResult and Tag and
    /// signals its AutoEvent; Serve then reads the command it holds itself.
    /// </summary>
    public delegate void EventDataHandle(CMD cmd, object request, byte[] reply, ref CommandSerialPort pending);
    public delegate void RawDataEventHandle(byte axis, string hex);
    public delegate void USBEventHandle(string[] names, string[] items);

    public event ErrorEventHandle ErrorEvent;
    public event EventDataHandle EventData;
    public event RawDataEventHandle SendRawDataEvent;
    public event RawDataEventHandle RecvRawDataEvent;
    public event USBEventHandle USBInsertEvent;
    public event USBEventHandle USBRemoveEvent;

    public SerialPort _COM;

    /// <summary>
    /// Assigned in the static constructor only after the code-page provider is registered, because
    /// without that provider GetEncoding("GB2312") throws on .NET Core and later.
    /// </summary>
    private static readonly Encoding Gb2312;
    private readonly object _lock = new object();
    /// <summary>
    /// Waiting commands are kept in arrival order. OrderBy in Work is a stable sort, so commands of
    /// equal level leave first in, first out.
    /// </summary>
    private readonly List<CommandSerialPort> _queue = new List<CommandSerialPort>();
    /// <summary>
    /// Membership here, not the Level value, decides whether Work puts a command back into the
    /// queue after its run.
    /// </summary>
    private readonly List<CommandSerialPort> _loops = new List<CommandSerialPort>();
    private Thread _worker;
    /// <summary>
    /// Set by CloseCore and read by Work and Send. It is volatile so the worker sees the change
    /// without the value being cached.
    /// </summary>
    private volatile bool _stop;
    /// <summary>
    /// In milliseconds. Receive uses it as the reply window, restarted after each matching frame,
    /// and Serve uses it again for the handler's signal, so one run can take longer than this
    /// value.
    /// </summary>
    private int _readTimeout = 500;
    /// <summary>
    /// The last seen list of port names. CheckPorts compares the new list against it and replaces
    /// it while holding _lock.
    /// </summary>
    private string[] _ports;
    /// <summary>
    /// Created only when the WMI watcher is not in use.
    /// </summary>
    private readonly Timer _portTimer;
    private readonly ManagementEventWatcher _portWatcher;

    static CommunicationProtocol()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Gb2312 = Encoding.GetEncoding("GB2312");
    }

    /// <summary>
    /// 串口出现/消失时发出USBInsertEvent/USBRemoveEvent：Windows上由WMI设备变化事件触发，其他系统每秒查看一次
    /// </summary>
    public CommunicationProtocol()
    {
        // The snapshot is taken first, so the first check reports only ports that appear or vanish
        // after construction.
        _ports = SerialPort.GetPortNames();
        if (OperatingSystem.IsWindows())
        {
            try
            {
                _portWatcher = new ManagementEventWatcher("SELECT * FROM Win32_DeviceChangeEvent");
                // Any device change, serial or not, triggers a full list comparison, and no event
                // is raised when the port list is unchanged.
                _portWatcher.EventArrived += (s, e) => CheckPorts();
                _portWatcher.Start();
                // Returning here leaves _portTimer null. The timer is used only off Windows or
                // when setting up WMI throws ManagementException.
                return;
            }
            catch (ManagementException)
            {
                _portWatcher = null;
            }
        }
        // The first check runs after one second and then every second. The callback runs on a
        // thread-pool thread.
        _portTimer = new Timer(_ => CheckPorts(), null, 1000, 1000);
    }

    #region 串口与队列
    public bool IsConnected => _COM?.IsOpen == true;

    public bool IsTimeOut { get; private set; }

    /// <summary>
    /// 端口名末尾的数字（COM12 → 12），没有则为0
    /// </summary>
    public int PortNumber
    {
        get
        {
            string name = _COM?.PortName ?? "";
            int i = name.Length;
            // Walks back over the trailing digits. For "COM12", i goes 5 → 4 → 3 and stops at 'M',
            // so Substring(3) gives 12. For "COM", i stays at 3, which equals the length, so the
            // result is 0.
            while (i > 0 && char.IsDigit(name[i - 1]))
            {
                i--;
            }
            return i < name.Length ? int.Parse(name.Substring(i)) : 0;
        }
    }

    /// <summary>
    /// Counts only waiting commands. The one being served is not counted, and loop commands count
    /// while they wait for their next run.
    /// </summary>
    public int RemainingTotalAmount { get { lock (_lock) { return _queue.Count; } } }

    public int RemainingHighAmount { get { lock (_lock) { return _queue.Count(c => c.Level == CommandPriorityLevel.High); } } }

    /// <summary>
    /// 排队中的非High命令数
    /// </summary>
    public int RemainingNormalAmount { get { lock (_lock) { return _queue.Count(c => c.Level != CommandPriorityLevel.High); } } }

    public Task<bool> Open(string port)
    {
        // Runs on the thread pool, so the caller is not blocked by closing the old port or joining
        // its worker.
        return Task.Run(() =>
        {
            // Stops any earlier worker and port first, so a new worker never starts beside an old
            // one.
            CloseCore(false);
            try
            {
                _COM = new SerialPort(port, 460800, Parity.None, 8, StopBits.One);
                _COM.Open();
            }
            catch (Exception ex)
            {
                // Port-level errors use axis 0xFF because no drive axis is involved.
                ErrorEvent?.Invoke(0xFF, port + ": " + ex.Message);
                return false;
            }
            // _stop is cleared before the worker starts; otherwise the new worker would see the
            // flag left by CloseCore and return at once.
            _stop = false;
            IsTimeOut = false;
            // As a background thread, it does not keep the process alive on exit.
            _worker = new Thread(Work) { IsBackground = true, Name = "CommunicationProtocol" };
            _worker.Start();
            return true;
        });
    }

    /// <summary>
    /// 停止队列并关闭串口；设备已拔出时关闭出错不算失败
    /// </summary>
    public Task<bool> Close(bool isDeviceRemove)
    {
        return Task.Run(() => CloseCore(isDeviceRemove));
    }

    private bool CloseCore(bool isDeviceRemove)
    {
        _stop = true;
        lock (_lock)
        {
            // Wakes the worker if it is waiting in Monitor.Wait, so it sees _stop and returns.
            System.Threading.Monitor.PulseAll(_lock);
        }
        // Skipped when CloseCore runs on the worker itself, which would otherwise wait for its own
        // end forever.
        if (_worker != null && _worker != Thread.CurrentThread)
        {
            // Waits for any run in progress to finish, which can take up to that run's read and
            // handler timeouts.
            _worker.Join();
        }
        _worker = null;
        // Waiting callers are released with bResult false, because their commands never ran.
        CleanQueue();
        ClearList();
        try
        {
            _COM?.Close();
        }
        catch (Exception ex)
        {
            // After the device is removed, an error on Close is expected. It is not reported, and
            // the method returns true.
            if (!isDeviceRemove)
            {
                ErrorEvent?.Invoke(0xFF, ex.Message);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// 应答超时（毫秒）
    /// </summary>
    public void SetReadTimeout(int v)
    {
        // Takes effect at the next run. With 0 or less, Receive reads nothing and every run ends
        // as a timeout.
        _readTimeout = v;
    }

    /// <summary>
    /// 丢弃排队中的命令（等待者得到bResult=false）
    /// </summary>
    public void CleanQueue()
    {
        lock (_lock)
        {
            foreach (CommandSerialPort c in _queue)
            {
                // Releases each caller still blocked in Send. bResult stays false because these
                // commands were never served.
                c.Done.Set();
            }
            // A loop command dropped here stays in _loops but is not queued again, unless it is
            // the one being served at that moment.
            _queue.Clear();
        }
    }

    /// <summary>
    /// 停止所有循环命令
    /// </summary>
    public void ClearList()
    {
        lock (_lock)
        {
            // The command being served at this moment is also stopped, because Work checks _loops
            // only after its run.
            _loops.Clear();
        }
    }

    public bool RemoveLoopCommand(CommandSerialPort obj)
    {
        lock (_lock)
        {
            // The return value tells whether the command was looping, not whether it was still
            // waiting in the queue.
            bool ret = _loops.Remove(obj);
            // If the command is being served right now it is not in _queue, and Work drops it
            // after the run because it is gone from _loops.
            if (_queue.Remove(obj))
            {
                obj.Done.Set();
            }
            return ret;
        }
    }

    /// <summary>
    /// 命令是否仍在循环（RemoveLoopCommand、ClearList或关闭串口后不再循环）
    /// </summary>
    public bool IsLoopCommand(CommandSerialPort obj)
    {
        lock (_lock)
        {
            return _loops.Contains(obj);
        }
    }

    /// <summary>
    /// 组帧、排队，并等到该命令第一次执行完毕
    /// </summary>
    private CommandSerialPort Send(CMD cmd, object request, byte[] data, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level, bool isLoop = false)
    {
        var c = new CommandSerialPort { Cmd = cmd, Request = request, Axis = axis, Comment = comment, Level = level };
        // len counts words from the len field to the end of the data: the len word, the cmd/prop
        // word and the data words. With 4 data bytes, len = 2 + 2 = 4. W always returns an even
        // number of bytes, so the halving is exact.
        int len = 2 + data.Length / 2;
        var frame = new List<byte> { 0xAA, 0xAA, axis, module, (byte)len, (byte)(len >> 8), (byte)cmd, prop };
        frame.AddRange(data);
        // At this point the frame is header plus data, so the CRC covers frame.Count - 4 bytes
        // from offset 4 (8 bytes in the example above). BitConverter writes in host order, which
        // on little-endian machines puts the low byte first.
        frame.AddRange(BitConverter.GetBytes(CRC16(frame.ToArray(), 4, frame.Count - 4)));
        frame.Add(0x55);
        frame.Add(0x55);
        c.Frame = frame.ToArray();
        lock (_lock)
        {
            // When the port is closed or closing, the command is returned unqueued with bResult
            // false, and the caller does not block.
            if (!IsConnected || _stop)
            {
                return c;
            }
            if (isLoop)
            {
                // Registered as a loop before it is queued, both under the lock, so Work sees both
                // at once.
                _loops.Add(c);
            }
            _queue.Add(c);
            // Wakes the worker if it is waiting on an empty queue.
            System.Threading.Monitor.PulseAll(_lock);
        }
        // Blocks the calling thread, with no timeout of its own, until the first run ends or the
        // command is dropped.
        c.Done.Wait();
        return c;
    }

    private void Work()
    {
        while (true)
        {
            CommandSerialPort c;
            lock (_lock)
            {
                // Looping on the condition keeps the worker waiting through wakeups that leave the
                // queue empty.
                while (!_stop && _queue.Count == 0)
                {
                    System.Threading.Monitor.Wait(_lock);
                }
                if (_stop)
                {
                    return;
                }
                // For example, with [Low A, Normal B, Normal C] waiting, B is taken, and C comes
                // after it.
                c = _queue.OrderBy(x => x.Level).First();
                _queue.Remove(c);
            }
            // Served outside the lock, so other threads can queue commands during the run.
            Serve(c);
            // Set before the command goes back into the queue, so the caller of Send returns with
            // the first run's result. On later runs Done is already set.
            c.Done.Set();
            lock (_lock)
            {
                if (!_stop && _loops.Contains(c))
                {
                    // At Low, a repeating command waits behind every High and Normal command and
                    // after Low commands already queued.
                    c.Level = CommandPriorityLevel.Low;
                    _queue.Add(c);
                }
            }
        }
    }

    /// <summary>
    /// 执行一次命令：发送、接收应答、交给EventData处理
    /// </summary>
    private void Serve(CommandSerialPort c)
    {
        // Cleared every run, because loop commands reuse the same object.
        c.bResult = false;
        byte[] reply;
        string error = null;
        try
        {
            // Drops leftover bytes from earlier traffic, so they cannot be taken as this command's
            // reply.
            _COM.DiscardInBuffer();
            _COM.Write(c.Frame, 0, c.Frame.Length);
            SendRawDataEvent?.Invoke(c.Axis, Hex(c.Frame));
            reply = Receive(c, ref error);
        }
        catch (Exception ex)
        {
            reply = null;
            error = ex.Message;
        }
        if (reply == null)
        {
            // A null reply with no error means nothing matched within the window. A reply of null
            // with an error comes from an exception or a bad frame, and IsTimeOut is left as it
            // was.
            if (error == null)
            {
                IsTimeOut = true;
                // The enum member's name is used as the message text.
                error = RXSTATUS.无数据返回.ToString();
            }
            ErrorEvent?.Invoke(c.Axis, $"{c.Cmd} {c.Comment}: {error}");
            return;
        }
        IsTimeOut = false;
        RecvRawDataEvent?.Invoke(c.Axis, Hex(reply));
        // Copied to a local, so the check and the call use the same handler even if subscribers
        // change in between.
        EventDataHandle handler = EventData;
        if (handler == null)
        {
            // With no handler attached, bResult stays false.
            return;
        }
        CommandSerialPort pending = c;
        try
        {
            // The handler may signal AutoEvent before WaitOne starts. The auto-reset event keeps
            // that signal, so the wait below returns at once.
            handler(c.Cmd, c.Request, reply, ref pending);
        }
        catch (Exception ex)
        {
            ErrorEvent?.Invoke(c.Axis, $"{c.Cmd} {c.Comment}: {ex.Message}");
            return;
        }
        // A handler that sets bResult without signalling within the timeout still ends with false.
        if (!c.AutoEvent.WaitOne(_readTimeout))
        {
            c.bResult = false;
        }
    }

    /// <summary>
    /// 收取与命令相符的应答帧（BLOCK_DATA_READ收齐全部帧后首尾相接）；超时返回null，帧尾或CRC错误时返回null并给出error
    /// </summary>
    private byte[] Receive(CommandSerialPort c, ref string error)
    {
        var buf = new List<byte>();
        var frames = new List<byte>();
        // Reused for each Read, whose bytes are copied into buf, which holds partial frames
        // between reads.
        var chunk = new byte[4096];
        int got = 0;
        // One frame is expected unless the first BLOCK_DATA_READ frame reports more.
        int qty = 1;
        var sw = Stopwatch.StartNew();
        while (sw.ElapsedMilliseconds < _readTimeout)
        {
            // Each blocking Read gets only the remaining time, at least 1 ms, so one read cannot
            // run far past the overall window.
            _COM.ReadTimeout = Math.Max(1, _readTimeout - (int)sw.ElapsedMilliseconds);
            int n;
            try
            {
                n = _COM.Read(chunk, 0, chunk.Length);
            }
            catch (TimeoutException)
            {
                // A read timeout ends the wait, and the method returns null with no error, which
                // Serve treats as a timeout.
                break;
            }
            buf.AddRange(chunk.Take(n));
            byte[] f;
            while ((f = TakeFrame(buf, ref error)) != null)
            {
                // Frames for another command or axis are skipped. A reply addressed to axis 0xFF
                // matches any axis.
                if (f[6] != (byte)c.Cmd || (f[2] != c.Axis && f[2] != 0xFF))
                {
                    continue;
                }
                // Byte 14 is the low byte of the word (number << 8) | (qty - 1) that follows the
                // payload count at bytes 12–13. For example, f[14] = 3 means 4 frames. The 20-byte
                // minimum covers that word plus the CRC and end mark.
                if (c.Cmd == CMD.BLOCK_DATA_READ && got == 0 && f.Length >= 20)
                {
                    qty = f[14] + 1;
                }
                // Whole frames, headers included, are joined in arrival order for the handler.
                frames.AddRange(f);
                if (++got == qty)
                {
                    return frames.ToArray();
                }
                // Each accepted frame restarts the window, so a read of qty frames can take up to
                // qty times the timeout.
                sw.Restart();
            }
            // A bad frame ends the receive at once, and any frames still in buf are discarded with
            // it.
            if (error != null)
            {
                return null;
            }
        }
        return null;
    }

    private static byte[] TakeFrame(List<byte> buf, ref string error)
    {
        // Drops bytes until buf starts with the AB AB reply mark. A single byte left over is kept
        // until more data arrives.
        while (buf.Count >= 2 && (buf[0] != 0xAB || buf[1] != 0xAB))
        {
            buf.RemoveAt(0);
        }
        // Six bytes are needed before the len field at bytes 4–5 can be read.
        if (buf.Count < 6)
        {
            return null;
        }
        // len words plus 8 bytes: the 4 bytes before len and the CRC and end mark after the data.
        // For example, len = 6 gives a 20-byte frame.
        int length = (buf[4] | (buf[5] << 8)) * 2 + 8;
        if (buf.Count < length)
        {
            return null;
        }
        byte[] f = buf.GetRange(0, length).ToArray();
        // The frame is removed even when it turns out bad, so the next search starts after it.
        buf.RemoveRange(0, length);
        if (f[length - 2] != 0x55 || f[length - 1] != 0x55)
        {
            error = RXSTATUS.结束符错误.ToString();
        }
        else if (BitConverter.ToUInt16(f, length - 4) != CRC16(f, 4, length - 8))
        {
            error = RXSTATUS.CRC错误.ToString();
        }
        return error == null ? f : null;
    }

    /// <summary>
    /// 驱动器的CRC16（多项式0x8005，初值0）：按16位小端字、高字节在前计算
    /// </summary>
    private static ushort CRC16(byte[] buff, int offset, int length)
    {
        ushort crc = 0;
        for (int i = 0; i < length; i++)
        {
            // i ^ 1 swaps the two bytes of each word, so bytes b0 b1 b2 b3 are fed as b1, b0, b3,
            // b2, which means each little-endian word is fed high byte first.
            crc ^= (ushort)(buff[offset + (i ^ 1)] << 8);
            for (int bit = 0; bit < 8; bit++)
            {
                // Shifts most significant bit first with polynomial 0x8005, with no bit reflection
                // and no final XOR.
                crc = (ushort)((crc & 0x8000) != 0 ? (crc << 1) ^ 0x8005 : crc << 1);
            }
        }
        return crc;
    }

    private static string Hex(byte[] data)
    {
        // For example, bytes 01 AB become "01 AB".
        return BitConverter.ToString(data).Replace('-', ' ');
    }

    private void CheckPorts()
    {
        string[] now = SerialPort.GetPortNames();
        string[] added, gone;
        lock (_lock)
        {
            // Set differences, so duplicate names collapse. Both lists are taken under the lock so
            // that timer or WMI callbacks that overlap each see a consistent snapshot.
            added = now.Except(_ports).ToArray();
            gone = _ports.Except(now).ToArray();
            _ports = now;
        }
        // The events are raised outside the lock. The first argument is the full current list, and
        // the second is only the names that changed.
        if (added.Length > 0)
        {
            USBInsertEvent?.Invoke(now, added);
        }
        if (gone.Length > 0)
        {
            USBRemoveEvent?.Invoke(now, gone);
        }
    }

    /// <summary>
    /// 请求数据：枚举、整数、bool为一个字；uint、float为两个字；ulong四个字；数组逐个元素；字符串按GB2312字节补齐偶数
    /// </summary>
    private static byte[] W(params object[] args)
    {
        var b = new List<byte>();
        foreach (object a in args)
        {
            switch (a)
            {
                case string s:
                    b.AddRange(Gb2312.GetBytes(s));
                    // b holds only whole words before this point, so checking the total pads this
                    // string alone. For example, "AB" stays at 2 bytes, and "ABC" gets a zero byte
                    // to make 4.
                    if (b.Count % 2 != 0)
                    {
                        b.Add(0);
                    }
                    break;
                // Each element goes through W again, so a ushort[] gives one word per element and
                // a uint[] gives two.
                case Array arr:
                    foreach (object item in arr)
                    {
                        b.AddRange(W(item));
                    }
                    break;
                // The uint, float and ulong cases come before default so they keep their 4 or 8
                // bytes. An int falls to default and keeps only its low 16 bits: 70000 is sent as
                // 4464, and -1 as 0xFFFF.
                case uint u: b.AddRange(BitConverter.GetBytes(u)); break;
                case float f: b.AddRange(BitConverter.GetBytes(f)); break;
                case ulong l: b.AddRange(BitConverter.GetBytes(l)); break;
                // Enums and bool take this path. Convert.ToInt32 throws OverflowException for a
                // long outside the int range.
                default: b.AddRange(BitConverter.GetBytes((ushort)Convert.ToInt32(a))); break;
            }
        }
        return b.ToArray();
    }
    #endregion

    #region 命令
    public bool VersionRead(byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // An empty W() sends no data words, so len is 2.
        return Send(CMD.VER_RD, null, W(), module, axis, prop, comment, level).bResult;
    }

    public bool IDRead(byte module, byte axis, byte prop)
    {
        return Send(CMD.ID_RD, null, W(), module, axis, prop, "", CommandPriorityLevel.High).bResult;
    }

    /// <summary>
    /// 文本按字节写入，备注按DorveDor读取时的方式写成十六进制字符；数值为32位
    /// </summary>
    public bool IDWrite(ID_WR_CODE code, int idNo, object data, string idDbVer, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // A remark is sent as the hex digits of its UTF-8 bytes: "AB" becomes "4142", which GB2312
        // then encodes as eight ASCII bytes. Any other value goes through Convert.ToUInt32 and is
        // sent in two words; a negative number throws.
        object value = !(data is string s) ? Convert.ToUInt32(data)
            : code == ID_WR_CODE.REMARK ? string.Concat(Encoding.UTF8.GetBytes(s).Select(x => x.ToString("X2"))) : s;
        return Send(CMD.ID_WR, null, W(code, idNo, value), module, axis, prop, comment, level).bResult;
    }

    public bool Connect(CONNECT_ID id, CONNECT_REQ req, bool isRecycle, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // Sent without the loop flag, so it runs once whatever isRecycle holds.
        return Send(CMD.CONNECT, null, W(id, req), module, axis, prop, comment, level).bResult;
    }

    public bool Search(SEARCH_CODE code, byte module, byte axis, byte prop)
    {
        return Send(CMD.SEARCH, null, W(code), module, axis, prop, "", CommandPriorityLevel.High).bResult;
    }

    public bool SoftwareReset(SWR_CTRL ctrl, SWR_CPU cpu, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.SOFTWARE_RESET, null, W(ctrl, cpu), module, axis, prop, comment, level).bResult;
    }

    public bool FirmwareBurn(FW_PRG_CODE code, byte module, byte axis, byte prop)
    {
        return Send(CMD.FW_PROGRAM, code, W(code), module, axis, prop, "", CommandPriorityLevel.High).bResult;
    }

    public CommandSerialPort Monitor(MON_CODE code, int len, ushort[] ids, bool isCycle, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // Only the first len ids are sent, and the full array stays in Request for the handler.
        // The command itself is returned so the caller can pass it to RemoveLoopCommand.
        return Send(CMD.MONITOR, new object[] { code, len, ids }, W(code, len, ids.Take(len).ToArray()), module, axis, prop, comment, level, isCycle);
    }

    public bool ServoParamaterRead(PRM_RD_CODE code, int len, ushort[] addrs, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.SVPRM_RD, new object[] { code, len, addrs }, W(code, len, addrs.Take(len).ToArray()), module, axis, prop, comment, level).bResult;
    }

    public bool ServoParamaterWrite(PRM_WR_CODE code, int addr, uint data, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.SVPRM_WR, null, W(code, addr, data), module, axis, prop, comment, level).bResult;
    }

    public bool ServoParameterInit(CTRL_CODE code, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.SVPRM_INIT, null, W(code), module, axis, prop, comment, level).bResult;
    }

    public CommandSerialPort TrialRun(TRIAL_RUN_RW rw, int num, int count, int value, bool isRecycle, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // The cast keeps the bits of negative values, so -1 is sent as 0xFFFFFFFF in two words.
        return Send(CMD.TRIAL_RUN, new object[] { rw, num, count }, W(rw, num, count, (uint)value), module, axis, prop, comment, level, isRecycle);
    }

    public bool ServoCommand(SERVO_CODE code, SERVO_SUBCODE subCode, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.SERVO_CMD, null, W(code, subCode), module, axis, prop, comment, level).bResult;
    }

    public bool EncoderOperation(ENCODER_CODE code, ENCODER_ID id, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.ENCODER_CMD, new object[] { code, id }, W(code, id), module, axis, prop, comment, level).bResult;
    }

    public bool DigitalOutputControl(DO_SEL_MOTOR_BRAKE motorBrake, DO_SEL_DYNAMIC_BRAKE dynamicBrake, DO_SEL_CTL do1, DO_SEL_CTL do2, DO_SEL_CTL do3, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.DO_CTRL, null, W(motorBrake, dynamicBrake, do1, do2, do3), module, axis, prop, comment, level).bResult;
    }

    public bool AlarmHistoryRead(HIS_CODE code, bool isCycle, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // Only bResult is returned, so a looping read started here can be stopped by ClearList or
        // by closing the port.
        return Send(CMD.ALM_HIS_RD, code, W(code), module, axis, prop, comment, level, isCycle).bResult;
    }

    public bool AlarmHistoryClear(ALM_CLR_CODE hisErr, ALM_CLR_CODE detHisErr, ALM_CLR_CODE errNum, byte module, byte axis, byte prop)
    {
        return Send(CMD.ALM_HIS_CLR, null, W(hisErr, detHisErr, errNum), module, axis, prop, "", CommandPriorityLevel.High).bResult;
    }

    public bool AlarmConfig(ALARM_CFG_RW rw, int index, ALARM_CFG_RESETSTA resetSta, ushort group, ushort len, bool isCycle, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.ALARM_CFG, new object[] { rw, index, resetSta, group, len }, W(rw, index, resetSta, group, len), module, axis, prop, comment, level, isCycle).bResult;
    }

    public bool FaultStatisticsRead(ushort start, ushort len, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // Request is a ushort[] of { start, len } rather than an object[].
        return Send(CMD.ALM_CNT_RD, new ushort[] { start, len }, W(start, len), module, axis, prop, comment, level).bResult;
    }

    public bool AdcalRead(string netType, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // netType is not sent. It reaches the handler as the request.
        return Send(CMD.ADCAL_RD, netType, W(), module, axis, prop, comment, level).bResult;
    }

    public bool AdcalWrite(ADCAL_WR_SEL sel, float value, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.ADCAL_WR, null, W(sel, value), module, axis, prop, comment, level).bResult;
    }

    public CommandSerialPort MotorParameterEstimate(ESTIMATE_CTRL_CODE_RW rw, int index, ushort len, uint value, bool isCycle, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.MOTOR_PRM_ESTIMATE, new object[] { rw, index, len }, W(rw, index, len, value), module, axis, prop, comment, level, isCycle);
    }

    public CommandSerialPort ParamIdentify(SYSTEM_PRM_IDENTIFY_RW rw, int index, int len, uint value, bool isCycle, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.SYSTEM_PRM_IDENTIFY, new object[] { rw, index, len }, W(rw, index, len, value), module, axis, prop, comment, level, isCycle);
    }

    public bool DebugRead(uint[] addrs, ushort[] sizes, bool clear, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // The count word is addrs.Length, and sizes is cut to the same count. clear is not sent
        // and reaches the handler only through Request.
        return Send(CMD.DEBUG_RD, new object[] { addrs, sizes, clear }, W(addrs.Length, addrs, sizes.Take(addrs.Length).ToArray()), module, axis, prop, comment, level).bResult;
    }

    public bool DebugWrite(uint addr, ulong data, DEBUG_DATA_TYPE type, CPU cpu, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.DEBUG_WR, null, W(addr, data, type, cpu), module, axis, prop, comment, level).bResult;
    }

    public bool TraceConfigure(int sample, int chanQty, int chanLen, OUT_MODE outMode, TRIG_BITMODE trigBitMode, int trigChan, int trigBit, TRIG_MODE trigMode,
        double trigLevel, int trigPos, int cpuBit, ushort[] datSel, uint[] addrs, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // trigLevel is truncated toward zero and keeps its two's-complement bits: 100.7 is sent as
        // 100, and -1.5 as 0xFFFFFFFF. Only as many addresses as datSel entries are sent.
        byte[] data = W(sample, chanQty, chanLen, outMode, trigBitMode, trigChan, trigBit, trigMode, (uint)(long)trigLevel, trigPos, cpuBit, datSel.Length, datSel, addrs.Take(datSel.Length).ToArray());
        return Send(CMD.TRACE_CONFIGURE, null, data, module, axis, prop, comment, level).bResult;
    }

    /// <summary>
    /// 按配置下发追踪设置；通道选择字同故障追踪：监视项为编号，PDO为0x4000|(Tx时0x2000)|编号，地址变量为0x8000|调试类型
    /// </summary>
    public bool TraceConfigureEx(DriveMaster.DataTraceConfig cfg, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        var chans = cfg.Channels.ToArray();
        // For example, a Tx PDO channel number 5 gives 0x4000 | 0x2000 | 5 = 0x6005. Mode 0 sends
        // the monitor number as it is, and any mode other than 0 or 1 takes the address-variable
        // form. Only the low byte of the PDO number is kept.
        ushort[] datSel = chans.Select(ch => (ushort)(ch.ChSelectMode == 0 ? ch.MonNumber
            : ch.ChSelectMode == 1 ? 0x4000 | (ch.PdoMode == 1 ? 0x2000 : 0) | (ch.PdoNumber & 0xFF)
            : 0x8000 | (int)ch.DebugDataType)).ToArray();
        uint[] addrs = chans.Select(ch => ch.DebugAddress).ToArray();
        return TraceConfigure(cfg.SampleTime, cfg.ChannelQty, cfg.ChannelDataLen, cfg.OutMode, cfg.TrigBitMode, cfg.TrigChannel, cfg.TrigBit, cfg.TrigMode,
            cfg.TrigLevel, cfg.TrigPos, cfg.cpu, datSel, addrs, module, axis, prop, comment, level);
    }

    public bool TraceStart(START_CODE code, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.TRACE_START, null, W(code), module, axis, prop, comment, level).bResult;
    }

    public bool BlockDataRead(BLOCK_CODE code, BLOCK_SUBCODE subCode, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.BLOCK_DATA_READ, new object[] { code, subCode }, W(code, subCode), module, axis, prop, comment, level).bResult;
    }

    /// <summary>
    /// 返回{bResult, 读到的配置字（读）或所写通道}
    /// </summary>
    public object[] FaultTraceConfiguer(CFG_RW rw, ushort sample, ushort[] chans, uint[] addrs, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        CommandSerialPort c = Send(CMD.FAULT_TRACE_CONFIGURE, new object[] { rw, sample, chans }, W(rw, sample, chans.Length, chans, addrs), module, axis, prop, comment, level);
        // Without a Tag from the handler, the second element falls back to the channels that were
        // passed in.
        return new object[] { c.bResult, c.Tag ?? chans };
    }

    public bool ObjectRead(int index, int subIndex, int len, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // Reads a single element (num = 1).
        return ObjectReadEx(index, subIndex, len, 1, module, axis, prop, comment, level);
    }

    public bool ObjectReadEx(int index, int subIndex, int len, int num, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.OBJECT_RD, new object[] { index, subIndex, len, num }, W(index, subIndex, len, num), module, axis, prop, comment, level).bResult;
    }

    public bool ObjectWrite(int index, int subIndex, int len, uint data, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.OBJECT_WR, null, W(index, subIndex, len, data), module, axis, prop, comment, level).bResult;
    }

    public bool PDO_ObjectRead(ushort num, OBJ_READ rxTx, OBJ_TYPE type, uint[] buf, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // buf is not sent. It reaches the reply handler as the request.
        return Send(CMD.PDO_OBJ_RD, buf, W(num, rxTx, type), module, axis, prop, comment, level).bResult;
    }

    public bool EepromReadOrWrite(EVM_CODE code, ushort addr, ushort data0, ushort data1, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.EEPROM_RW, code, W(code, addr, data0, data1), module, axis, prop, comment, level).bResult;
    }

    public bool TestRead(int addr, int len, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        return Send(CMD.TEST_RD, new object[] { addr, len }, W(addr, len), module, axis, prop, comment, level).bResult;
    }

    public bool TestWrite(int addr, uint data, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // The address alone is passed as Request for the handler.
        return Send(CMD.TEST_WR, addr, W(addr, data), module, axis, prop, comment, level).bResult;
    }

    public bool ReadErrTablePara(ERRTABLE_WR_SEL sel, out object value, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // value is whatever the handler left in Tag. It is null when no reply was handled.
        CommandSerialPort c = Send(CMD.ERRTABLE_PARA_RD, new object[] { sel, null }, W(sel), module, axis, prop, comment, level);
        value = c.Tag;
        return c.bResult;
    }

    public bool WriteErrTablePara(ERRTABLE_WR_SEL sel, object value, byte module, byte axis, byte prop)
    {
        // A float or double is sent as the IEEE bits of a float, so 1.5 becomes 0x3FC00000.
        // Anything else goes through Convert.ToUInt32, which throws on negative numbers.
        object v = value is float || value is double ? Convert.ToSingle(value) : Convert.ToUInt32(value);
        return Send(CMD.ERRTABLE_PARA_WR, null, W(sel, v), module, axis, prop, "", CommandPriorityLevel.High).bResult;
    }

    public bool ReadErrTableData(ushort[] addrs, float[] data, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // data is not sent. It goes to the handler with the addresses through Request.
        return Send(CMD.ERRTABLE_DATA_RD, new object[] { addrs, data }, W(addrs.Length, addrs), module, axis, prop, comment, level).bResult;
    }

    public bool WriteErrTableData(ushort[] addrs, float[] datas, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // datas is cut to addrs.Length, so each address is followed in the frame by one float per
        // address, all after the address list.
        return Send(CMD.ERRTABLE_DATA_WR, null, W(addrs.Length, addrs, datas.Take(addrs.Length).ToArray()), module, axis, prop, comment, level).bResult;
    }

    /// <summary>
    /// 读到的数据填入data并放在Tag中
    /// </summary>
    public CommandSerialPort ReadAnalyzeParam(List<DorveDor.Property.MechAnalysisParam> analysisParams, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // Sends the count and then each parameter's Num. The list itself goes to the handler as
        // the request.
        return Send(CMD.MECH_ANALYSIS_PARA_RD, analysisParams, W(analysisParams.Count, analysisParams.Select(p => p.Num).ToArray()), module, axis, prop, comment, level);
    }

    public bool WriteAnalyzeParam(DorveDor.Property.MechAnalysisParam analysisParam, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // LocalValue goes through Int64 and then uint, so -2 is sent as 0xFFFFFFFE.
        return Send(CMD.MECH_ANALYSIS_PARA_WR, analysisParam, W(analysisParam.Num, (uint)Convert.ToInt64(analysisParam.LocalValue)), module, axis, prop, comment, level).bResult;
    }

    public CommandSerialPort ReadAnalyzeData(ushort type, ushort block, float[] data, byte module, byte axis, byte prop, string comment, CommandPriorityLevel level)
    {
        // data.Length is sent as the length to read. The array is passed to the handler through
        // Request.
        return Send(CMD.MECH_ANALYSIS_DATA_RD, data, W(type, block, data.Length), module, axis, prop, comment, level);
    }
    #endregion
}
