/*
 * Wraps a SerialPort for request and reply exchanges with a drive. Open configures and opens the
 * port. WriteReadBytes sends a frame through WriteBytes and then polls for the reply in ReadBytes.
 * ReadBytes takes the first chunk of at least 15 bytes as the header, works out the expected total
 * length from it, and keeps polling until that many bytes are buffered or the timeout passes.
 * Traffic counters, hex dumps, errors and response time build up in the shared Log. Setting IsOpen
 * stores nothing; it only raises PropertyChanged and OnSerialPortOpen, while the getter reports
 * the real port state.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Windows;

namespace DriveMaster
{
  public class Class_XCOMM : INotifyPropertyChanged
    {
        /// <summary>
        /// 해당 프로퍼티가 변경될 떄 발생됨
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string name = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }


    #region Serial port

    public SerialPort sPort = new SerialPort();
    public delegate void eventSerialPortOpen(object sender, EventArgs e);
    public event eventSerialPortOpen OnSerialPortOpen;
    public bool IsOpen
    {
      get { return sPort.IsOpen; }
      // Whatever value is assigned is ignored; Close assigns to it only to trigger the
      // notifications.
      set
      {
        OnPropertyChanged("IsOpen");
        if (OnSerialPortOpen != null) OnSerialPortOpen(this, new EventArgs());
      }
    }

    public int PortNumber = 0;
    public int timeout = 2000; // msec
    private Stopwatch swTimeout = new Stopwatch();
    private byte[] buff = {};
    private byte[] head = {};
    private byte[] tail = {};

    public bool ShowError = true;

    /// <summary>
    /// 가장 간단한 TX 로그 정보만 있는 구조체
    /// </summary>
    public struct COMMLOG
    {
      public COMMSTA Tx;
      public COMMSTA Rx;
      public int NoCommCount;
      public int ResponseTime;  // 실제 통신 소요시간, Timeout 발생 최대시간은 timeout,
      public string Error;
      public Stopwatch stopwatch;
    }
    public struct COMMSTA
    {
      public int Count;
      public int Bytes;
      public int TotalBytes;
      public string HexData;
    }

    /// <summary>
    /// Log is a struct field, so the methods below update its members in place and callers read the
    /// current values directly.
    /// </summary>
    public COMMLOG Log;

    public Class_XCOMM()
    {
      Log.stopwatch = new Stopwatch();
    }
    /// <summary>
    /// Closes the port when the object is finalized.
    /// </summary>
    ~Class_XCOMM()
    {
      Close();
    }

    /// <summary>
    /// 시리얼 통신 포트를 오픈
    /// </summary>
    /// <param name="port"></param>
    /// <param name="baudrate"></param>
    /// <param name="Databits"></param>
    /// <param name="stopbits"></param>
    /// <param name="parity"></param>
    /// <returns></returns>
    public bool Open(int port, int baudrate = 460800, int Databits = 8, StopBits stopbits = StopBits.One, Parity parity = Parity.None)
    {
      try
      {
        sPort.PortName = "COM" + port.ToString();
        sPort.BaudRate = baudrate;
        sPort.DataBits = Databits;
        sPort.StopBits = stopbits;
        sPort.Parity = parity;
        // Sets the driver's receive buffer to 85000 bytes.
        sPort.ReadBufferSize = 85000;
        try
        {
          sPort.Open();

        }
        catch (Exception)
        {

          // If the first open fails, the port is closed and opened again once; a second failure
          // returns false without setting Log.Error or showing a message.
          sPort.Close();
          try
          {
            sPort.Open();
          }
          catch
          {
            return false;
          }
        }

        PortNumber = port;
        IsOpen = sPort.IsOpen;
      }
      catch (Exception error) // 비정상 종료 처리(포트가 갑지기 단락됨)
      {
        Log.Error = error.Message;
        if (ShowError) MessageBox.Show(Log.Error, "XCOMM Error", MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
      }
      return IsOpen;
    }

    /// <summary>
    /// 현재 시리얼 포트를 닫음
    /// </summary>
    /// <returns></returns>
    public bool Close()
    {
      // A port that is already closed counts as a successful close.
      if (!IsOpen) return true;
      if (sPort != null)
      {
        sPort.Close();
        IsOpen = sPort.IsOpen;
      }
      return IsOpen == true ? false : true;
    }

    /// <summary>
    /// 바이트 단위로 전송
    /// </summary>
    /// <param name="tx"></param>
    /// <returns></returns>
    private bool WriteBytes(byte[] tx)
    {
      if (!IsOpen) return false;
      int cn = tx.Length;


      // TX Data 처리
      Log.stopwatch.Reset();
      Log.stopwatch.Start();
      Log.Tx.Count++;
      Log.Tx.Bytes = cn;
      Log.Tx.TotalBytes += cn;
      // For example, bytes 0x01 and 0xAB become "01 AB".
      Log.Tx.HexData = BitConverter.ToString(tx, 0, cn).Replace('-', ' ');

      try
      {
        // Clears any stale input, so that ReadBytes only counts bytes that arrive after this frame
        // is sent.
        sPort.DiscardInBuffer();
        sPort.Write(tx, 0, cn);
        return true;
      }
      catch (Exception error)
      {
        Log.Error = "WriteBytes : " + error.Message;
        Debug.WriteLine(Log.Error);
      }
      return false;
    }

    /// <summary>
    /// 바이트단위로 읽기
    /// COMEX 통신 버퍼는 2^32 바이트이나, 한번의 송수신 버퍼는 1500, 즉 16비트 영역 하나이다
    /// 바이트 인덱스 4,5 에 명령어 길이(Bytes 단위) 정보가 있음
    /// COMEX 통신 헤더는 8바이트, 따라서 Rx 는 8 + 명령 길이만큼 수신됨
    /// </summary>
    /// <returns></returns>
    private byte[] ReadBytes()
    {
      if (!IsOpen) return null;

      // RX Data 처리
      try
      {
        // Overwrites the public timeout on every read, so each read always waits up to 3000 ms.
        timeout = 3000;//WebUpdate UpdateMotorParameter 때문에 3초로 상향(기본 2초)
        swTimeout.Restart();
        bool DatalengthCheck = false;
        // This large start value keeps the loop polling until a header has arrived and set the
        // real length.
        int data_length_check = 6000;
        int rcnt_head = 0;
        int bytesToRead = 0;
        int rcnt_buf;
        do
        {
          if (!DatalengthCheck)
            if (sPort.BytesToRead >= 15)
            {
              // Waits briefly so that more of the frame is buffered before everything available is
              // read into head.
              System.Threading.Thread.Sleep(10);
              head = new byte[sPort.BytesToRead];
              rcnt_head = sPort.Read(head, 0, head.Length);
              DatalengthCheck = true;
              // Bytes 4 and 5, read in the machine's byte order, give a count that is doubled and
              // then increased by the 8-byte header; for example, 10 gives 28 bytes. When byte 6
              // is 0x30, the result is multiplied by head[14] + 1, so 28 with head[14] = 2 becomes
              // 84.
              data_length_check = System.BitConverter.ToInt16(head, 4);
              data_length_check *= 2;
              data_length_check += 8;
              if (head[6] == 0x30)
                data_length_check *= head[14] + 1;
            }
          // Counts the header bytes already taken plus the bytes still waiting in the driver.
          rcnt_buf = sPort.BytesToRead + rcnt_head;
          System.Threading.Thread.Sleep(2);
          if (swTimeout.ElapsedMilliseconds > timeout)
            break;
        } while (rcnt_buf < data_length_check);

        // Only a wait that finished within the timeout is treated as a reply; the rest of the
        // buffered bytes are appended after head.
        if (swTimeout.ElapsedMilliseconds < timeout)
        {
          bytesToRead = sPort.BytesToRead;
          tail = new byte[bytesToRead];
          int rcnt = sPort.Read(tail, 0, tail.Length);
          buff = new byte[head.Length + tail.Length];

          head.CopyTo(buff, 0);
          tail.CopyTo(buff, head.Length);

          Log.Rx.Count++;
          Log.Rx.Bytes = rcnt_head + rcnt;
          Log.Rx.TotalBytes += rcnt_head + rcnt;
          Log.Rx.HexData = System.BitConverter.ToString(buff, 0, buff.Length).Replace('-', ' ');
        }
        else
        {
          // A timeout returns null and counts as a missed reply.
          buff = null;
          Log.NoCommCount++;
        }
      }
      catch (Exception error)
      {
        buff = null;
        Log.Error = "ReadBytes : " + error.Message;
        Debug.WriteLine(Log.Error);
      }
      // Measured from the start of the read wait, so it does not include the time spent writing.
      Log.ResponseTime = (int)swTimeout.ElapsedMilliseconds;

      return buff;
    }

    /// <summary>
    /// 바이트 단위여 쓰고 읽기
    /// </summary>
    /// <param name="tx"></param>
    /// <returns></returns>
    public byte[] WriteReadBytes(byte[] tx)
    {
      // Returns null without waiting for a reply if the write fails or the port is closed.
      if (WriteBytes(tx)) return ReadBytes();
      else
        return null;
    }

    #endregion

  }
}
