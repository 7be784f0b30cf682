/*
 * Polls the PDO mapping and live PDO values of one or more drive axes and keeps them in a per-axis
 * cache for display. Start registers an axis, reads its TxPDO and RxPDO descriptions once, and
 * launches a single Read loop if none is running. That loop cycles over every cached axis until
 * the cache is empty, re-reads descriptions when the drive reports a mapping change, and writes
 * formatted values into the axis's own value column. Stop and AllStop shrink the cache, which is
 * what ends the loop. Subscribers are told through MyEvent which axis and which list changed.
 */
using static CommunicationProtocol;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DriveMaster.Src.EtherCATMonitor
{
    /// <summary>
    /// pdo读取读取相关信息
    /// </summary>
    public class ReadPdoAll : IReadPdoAll
    {
        /// <summary>
        /// axis轴号的列表
        /// </summary>
        public List<int> _axisAll { get; set; } = new List<int>();
        /// <summary>
        /// 特性对象数据，用于缓存，避免多次读取数据字典
        /// </summary>
        public AllAttributes allAttributes { get; set; } = new AllAttributes();
        /// <summary>
        /// 增加一个pdo
        /// </summary>
        public event Action AddRangePdo;

        /// <summary>
        /// Raised with (axis, code): 2 when a new axis is added to the cache, 1 after its TxPDO
        /// list is rebuilt, 0 after its RxPDO list is rebuilt.
        /// </summary>
        private event MyEventHandler myEvent;

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guards against a second Read loop; it is set before Read starts and cleared only when
        /// Read finds the cache empty.
        /// </summary>
        private bool _isReading;
        /// <summary>
        /// 刷新pdo
        /// </summary>
        public event MyEventHandler MyEvent
        {

            add { myEvent += value; }
            remove { myEvent -= value; }
        }

        /// <summary>
        /// 读取
        /// </summary>
        private async Task Read()
        {
            // Each pass refreshes every cached axis in turn, with 100 ms pauses between the Tx and
            // Rx value reads, so one sweep over n axes takes at least n × 200 ms.
            try
            {
                // The loop's only exit is an empty cache, emptied by Stop or AllStop, so an
                // awaited Read runs for as long as any axis is registered.
                while (allAttributes.KeyValuePairs.Count > 0)
                {
                    foreach (var item in allAttributes.KeyValuePairs)
                    {
                        //监控到式样更改以后,读取一次,
                        if (item.Value.CDX.Data.MonSta.SysInter.TxPDO == Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
                        {
                            // The old list is cleared before the await, so bindings show an empty
                            // list until the new one is assigned and the event fires.
                            item.Value.TxPdoDataList.Clear();
                            ObservableCollection<PdoData> res = await ReadPdoInfo(OBJ_READ.TXPDO, item.Value.CDX);
                            await Task.Delay(10);
                            item.Value.TxPdoDataList = res;
                            myEvent?.Invoke(item.Key, 1);
                        }
                        if (item.Value.CDX.Data.MonSta.SysInter.RxPDO == Monitor_SysInterSta.PDOSTA.PDO索引信息发生变化)
                        {
                            item.Value.RxPdoDataList.Clear();
                            ObservableCollection<PdoData> res = await ReadPdoInfo(OBJ_READ.RXPDO, item.Value.CDX);
                            await Task.Delay(10);
                            item.Value.RxPdoDataList = res;
                            myEvent?.Invoke(item.Key, 0);
                        }
                        // Values are read every cycle whether or not the descriptions changed, and
                        // they are written into the PdoData objects already in the lists.
                        await SetPdoValue(OBJ_READ.TXPDO, item.Value.CDX, item.Value.TxPdoDataList);
                        await Task.Delay(100);
                        await SetPdoValue(OBJ_READ.RXPDO, item.Value.CDX, item.Value.RxPdoDataList);
                        await Task.Delay(100);
                    }
                }
                _isReading = false;
            }
            catch (Exception ex)
            {
                // Any exception is logged and the whole loop restarts after 100 ms by recursion,
                // so the sweep goes on without the caller ever seeing the error.
                logger.Error(ex);
                await Task.Delay(100);
                await Read();
            }
        }
        /// <summary>
        /// 读取PDO索引及对象描述
        /// </summary>
        /// <returns></returns>
        private async Task<ObservableCollection<PdoData>> ReadPdoInfo(OBJ_READ dataKind, DriveMaster.DorveDor buf_cd)
        {
            //从PDO索引里读取多个对象索引，每次提取16个对象索引
            uint[] objData = new uint[18];
            var PdoDataMon = new ObservableCollection<PdoData>();

            // Only the first 16 of the 18 buffer slots are decoded below.
            bool ret = await buf_cd.PDO_ObjectRead(15, dataKind, OBJ_TYPE.READ_PDO_INDEX, objData, "");

            if (ret)
            {
                for (int i = 0; i != 16; i++)
                {
                    // A zero word is an empty mapping slot and adds nothing, so the list can be
                    // shorter than 16 while Number keeps the slot position.
                    uint obj = objData[i];
                    PdoData pdo = new PdoData();

                    if (obj != 0)
                    {
                        pdo.PdoKind = dataKind;
                        pdo.Number = i;
                        // Word layout: bits 31–16 index, bits 15–8 subindex, low seven bits size;
                        // for example 0x60410010 gives Index 0x6041, SubIndex 0x00, Size 16.
                        pdo.Index = (ushort)((obj & 0xffff0000) >> 16);
                        pdo.SubIndex = (byte)((obj & 0x0000ff00) >> 8);
                        pdo.Size = (byte)(obj & 0x0000007f);

                        // Description, unit, data type and mask type come from the axis's object
                        // dictionary; without a match only the description is set, so later
                        // formatting falls to the default cases.
                        ObjectData objDict = buf_cd.Data.Obj.Find(x => x.Index == pdo.Index && x.subIndex == pdo.SubIndex);

                        if (objDict != null)
                        {
                            pdo.Description = objDict.Name[0];
                            pdo.Unit = objDict.sUnit;
                            pdo.PdoDataType = objDict.DataType;
                            pdo.PdoObjDict = objDict;
                            pdo.MaskType = objDict.MaskType;
                            pdo.AxisPDO = buf_cd.Axis;
                        }
                        else
                            pdo.Description = Resources.未找到对象信息;

                        PdoDataMon.Add(pdo);
                    }
                }
            }

            return PdoDataMon;
        }
        /// <summary>
        /// 设置PDO数值
        /// </summary>
        /// <returns></returns>
        private async Task SetPdoValue(OBJ_READ dataKind, DriveMaster.DorveDor buf_cd, ObservableCollection<PdoData> buf_lstpdo)
        {
            uint[] objData = new uint[18];
            var res = await buf_cd.PDO_ObjectRead(15, dataKind, OBJ_TYPE.READ_MON_VAL, objData, "");
            await Task.Delay(10);
            if (res)
            {
                // The i-th value read is paired with the i-th entry in the list by list position,
                // not by PdoData.Number.
                int index = 0;
                foreach (PdoData pdo in buf_lstpdo)
                {
                    string text;
                    // Byte-mask objects are shown in hex, all others as converted numbers.
                    if (pdo.MaskType == OBJ_MASKTYPE.BYTES)
                        text = IntToHexValue(pdo.PdoDataType, objData[index]);
                    else
                    {
                        text = IntToValue(pdo.PdoDataType, objData[index]).ToString();
                    }
                    //写入本轴的数值列
                    switch (buf_cd.Axis)
                    {
                        case 0: pdo.ValueText1 = text; break;
                        case 1: pdo.ValueText2 = text; break;
                        case 2: pdo.ValueText3 = text; break;
                        case 3: pdo.ValueText4 = text; break;
                        case 4: pdo.ValueText5 = text; break;
                        case 5: pdo.ValueText6 = text; break;
                        case 6: pdo.ValueText7 = text; break;
                        case 7: pdo.ValueText8 = text; break;
                    }
                    index += 1;
                }
            }
        }
        /// <summary>
        /// pdo数值转hex值
        /// </summary>
        /// <returns></returns>
        private string IntToHexValue(string type, uint value)
        {
            string res = "-";
            switch (type)
            {
                case "INT8":
                    // Signed types are cast first, so hex shows the two's-complement bits of the
                    // narrowed value: 0xFFFFFF80 as INT8 gives 0x80.
                    res = "0x" + ((sbyte)value).ToString("X2");
                    break;
                case "UINT8":
                    res = "0x" + ((byte)value).ToString("X2");
                    break;
                case "INT16":
                    res = "0x" + ((short)value).ToString("X4");
                    break;
                case "UINT16":
                    res = "0x" + ((UInt16)value).ToString("X4");
                    break;
                case "INT32":
                case "UINT32":
                case "FLOAT32":
                    // The full 32 bits are printed as eight hex digits, so FLOAT32 shows its raw
                    // bit pattern.
                    res = value.ToString("X8");
                    break;
                default:
                    // Unknown type names, including a missing type when no dictionary entry was
                    // found, print the raw value in decimal.
                    res = value.ToString();
                    break;
            }
            return res;
        }

        /// <summary>
        /// pdo数值转回数值
        /// </summary>
        /// <returns></returns>
        private object IntToValue(string type, uint value)
        {
            object res = "-";
            switch (type)
            {
                case "INT8":
                    // Each cast keeps only the low bits of the raw word and reads them as the
                    // named type: 0xFFFFFFFF as INT16 becomes -1, as UINT16 65535.
                    res = (sbyte)value;
                    break;
                case "UINT8":
                    res = (byte)value;
                    break;
                case "INT16":
                    res = (short)value;
                    break;
                case "UINT16":
                    res = (UInt16)value;
                    break;
                case "INT32":
                    res = (int)value;
                    break;
                case "UINT32":
                    res = (uint)value;
                    break;
                case "FLOAT32":
                    Byte[] b = new byte[4];
                    // The word is split low byte first before BitConverter reads it, so on a
                    // little-endian host the IEEE bit pattern is kept: 0x3F800000 becomes 1.0.
                    b[0] = (byte)((value & 0x000000ff) >> 0);
                    b[1] = (byte)((value & 0x0000ff00) >> 8);
                    b[2] = (byte)((value & 0x00ff0000) >> 16);
                    b[3] = (byte)((value & 0xff000000) >> 24);
                    res = BitConverter.ToSingle(b, 0);
                    break;
                default:
                    res = value;
                    break;
            }
            return res;
        }

        /// <summary>
        /// 停止读取
        /// </summary>
        /// <param name="buf_cd"></param>
        public void Stop(DriveMaster.DorveDor buf_cd)
        {
            // _axisAll counts one entry per Start, so Remove drops a single one; after two Starts
            // and one Stop for axis 3 the cache entry stays, and only the second Stop removes it.
            _axisAll.Remove(buf_cd.Axis);
            if (_axisAll.Where(x => x == buf_cd.Axis).ToList().Count <= 0)
            {
                allAttributes.KeyValuePairs.Remove(buf_cd.Axis);
            }
        }

        /// <summary>
        /// 开始读取
        /// </summary>
        /// <param name="buf_cd">利用DorveDor去读取PDO</param>
        public async void Start(DriveMaster.DorveDor buf_cd)
        {
            // Every call adds a reference, even for an axis already cached.
            _axisAll.Add(buf_cd.Axis);
            if (!_isReading)
            {
                _isReading = true;
                // The description read happens only for an uncached axis; a cached axis just gets
                // the loop restarted.
                if (allAttributes.KeyValuePairs.Where(x => x.Key == buf_cd.Axis).ToList().Count <= 0)
                {
                    //读取
                    var resTx = await ReadPdoInfo(OBJ_READ.TXPDO, buf_cd);
                    var resRx = await ReadPdoInfo(OBJ_READ.RXPDO, buf_cd);
                    // Checked again after the awaits because another Start may have added the axis
                    // while its descriptions were being read.
                    if (!allAttributes.KeyValuePairs.ContainsKey(buf_cd.Axis))
                    {
                        allAttributes.KeyValuePairs.Add(buf_cd.Axis, new AllAttributes()
                        {
                            CDX = buf_cd,
                            RxPdoDataList = resRx,//读取到的PDO传出信号
                            TxPdoDataList = resTx,//读取到的PDO传入信号
                        });
                        myEvent?.Invoke(buf_cd.Axis, 2);
                    }
                }
                // Awaited here, so this async void call stays pending until the cache is emptied.
                await Read();
            }
            else
            {
                //读取
                if (allAttributes.KeyValuePairs.Where(x => x.Key == buf_cd.Axis).ToList().Count <= 0)
                {
                    var resTx = await ReadPdoInfo(OBJ_READ.TXPDO, buf_cd);
                    var resRx = await ReadPdoInfo(OBJ_READ.RXPDO, buf_cd);
                    // A concurrent Start that already cached this axis wins, and this call's reads
                    // are dropped.
                    if (allAttributes.KeyValuePairs.ContainsKey(buf_cd.Axis))
                        return;
                    allAttributes.KeyValuePairs.Add(buf_cd.Axis, new AllAttributes()
                    {
                        CDX = buf_cd,
                        RxPdoDataList = resRx,
                        TxPdoDataList = resTx,
                    });
                    myEvent?.Invoke(buf_cd.Axis, 2);
                    // Read may have ended while the descriptions were being read, so the loop is
                    // restarted if nothing is polling now.
                    if (!_isReading)
                    {
                        _isReading = true;
                        await Read();
                    }
                }
            }
        }

        /// <summary>
        /// 停止读取全部轴pdo
        /// </summary>
        public void AllStop()
        {
            // Clearing the cache makes the running Read loop exit on its next check and reset
            // _isReading.
            _axisAll.Clear();
            allAttributes.KeyValuePairs.Clear();
        }
    }
}
