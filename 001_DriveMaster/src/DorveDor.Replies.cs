/*
 * Decodes reply frames from the drive and copies their contents into the shared Data model, with
 * one switch branch per CMD. Each branch builds a list of zeroed values whose types and count
 * match the fields expected in the reply. After ConvertRespsonData, the branch reads the parsed
 * values back from the same positions into Data, its display lists or e.Tag. A branch that
 * completes writes e.bResult first and then sets e.AutoEvent. Replies for another axis are
 * dropped, and an Axis of 65535 disposes the instance. ID_RD relies on the protocol versions that
 * VER_RD stores.
 */
using static DorveDor.Property;
using Newtonsoft.Json;
using NLog;
using NLog.Config;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using static DorveDor.Enums;

namespace DriveMaster
{
    public partial class DorveDor : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Completes one pending request from a decoded reply. cmd names the request the frame
        /// answers, and obj carries that request's parameters: an object array, a code, a string or
        /// an array, depending on cmd. arg holds the raw frame bytes, and e is the request record
        /// whose bResult, Tag and AutoEvent are written here. A branch whose parameter-count check
        /// fails breaks without touching e, and a few status codes throw instead of completing it.
        /// </summary>
        private void EventHandleDataFunc(CMD cmd, object obj, byte[] arg, ref CommandSerialPort e)
        {
            // Set for every reply that reaches this method, before the axis filter. A frame meant
            // for another axis therefore still marks the link as answering.
            CommOK = true;
            // Axis 65535 is handled as a special value. The first reply that arrives disposes this
            // instance and returns at once, with no parsing and without signalling e.AutoEvent.
            if (Axis == 65535)
            {
                Dispose();
                return;
            }
            else
            {
                // Byte 2 of the frame carries the axis the reply belongs to. On a mismatch the
                // method returns without writing e, so that request stays pending; for example,
                // Axis 3 ignores a frame whose byte 2 is 1.
                if (Axis != arg[2])
                {
                    return;
                }
            }
            // nRet serves only the CONNECT and VER_RD branches. Every other branch declares its
            // own nRet1, which starts false.
            bool nRet = false;
            switch (cmd)
            {
                case CMD.CONNECT:
                    {
                        // The zeroed entries act as a layout: their types and count match the
                        // fields expected in the reply, and after ConvertRespsonData the code
                        // reads the parsed values from the same positions. Slot 0 is skipped when
                        // reading. It is followed by the protocol type, a 32-character text field,
                        // a 16-character text field and a packed version number.
                        List<object> rspDat = new List<object>();
                        rspDat.Add((ushort)0);
                        rspDat.Add((ushort)0);
                        rspDat.Add(new string(' ', 32));
                        rspDat.Add(new string(' ', 16));
                        rspDat.Add((uint)0);
                        // Replies longer than 72 bytes carry one more uint, the firmware branch
                        // number, so the layout gets a sixth slot before parsing. A reply of 72
                        // bytes or fewer takes the shorter path below, and FirmwareBranchNumber
                        // keeps whatever value it already had. The break at the end of this block
                        // stops the short path from also running.
                        if (arg.Length > 72)
                        {
                            rspDat.Add((uint)0);
                            nRet = ConvertRespsonData(arg, ref rspDat, 0);
                            if (nRet)
                            {
                                // Reading starts at index 1 because slot 0 is not part of the
                                // connection info. curIndex++ walks the remaining slots in layout
                                // order, so the read order here must match the Add order above.
                                var curIndex = 1;
                                var Tmp = (ushort)rspDat[curIndex++];
                                // Protocol types 0, 1 and 2 map to the three localized protocol
                                // names in this array. Any other value is shown as its decimal
                                // number; for example, 7 becomes the text 7 instead of indexing
                                // past the array.
                                var strPtocol = new string[] { Properties.Resources.串口协议, Properties.Resources.USB_协议, Properties.Resources.以太网协议 };
                                Data.Info.Connection.ProtocolType = Tmp < strPtocol.Length ? strPtocol[Tmp] : Tmp.ToString();
                                // The text fields are fixed width, so NUL padding is trimmed first
                                // and then surrounding whitespace. The null-conditional chain
                                // yields null instead of throwing if a slot holds null.
                                Data.Info.Connection.DeviceType = rspDat[curIndex++]?.ToString()?.Trim('\0')?.Trim();
                                Data.Info.Connection.DeviceName = rspDat[curIndex++]?.ToString()?.Trim('\0')?.Trim();
                                // VerToString turns the packed uint into the display string. The
                                // same helper formats every version field in this method.
                                Data.Info.Connection.ProtocolVersion = VerToString((uint)rspDat[curIndex++]);
                                Data.Info.Connection.FirmwareBranchNumber = (uint)rspDat[curIndex++];
                            }
                            // bResult is written before the event is set, so whoever wakes on
                            // e.AutoEvent reads the final result. Every branch below keeps this
                            // order.
                            e.bResult = nRet;
                            e.AutoEvent.Set();
                            break;
                        }
                        // Short-reply path: the same five-slot layout and the same field mapping
                        // as above, without FirmwareBranchNumber.
                        nRet = ConvertRespsonData(arg, ref rspDat, 0);
                        if (nRet)
                        {
                            var curIndex = 1;
                            var Tmp = (ushort)rspDat[curIndex++];
                            var strPtocol = new string[] { Properties.Resources.串口协议, Properties.Resources.USB_协议, Properties.Resources.以太网协议 };
                            Data.Info.Connection.ProtocolType = Tmp < strPtocol.Length ? strPtocol[Tmp] : Tmp.ToString();
                            Data.Info.Connection.DeviceType = rspDat[curIndex++]?.ToString()?.Trim('\0')?.Trim();
                            Data.Info.Connection.DeviceName = rspDat[curIndex++]?.ToString()?.Trim('\0')?.Trim();
                            Data.Info.Connection.ProtocolVersion = VerToString((uint)rspDat[curIndex++]);
                        }
                        e.bResult = nRet;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.VER_RD:
                    {
                        // Sixteen uint slots, parsed with offset -1. In offset -1 branches the
                        // code reads data from index 0, unlike the offset-0 branches that keep a
                        // status word there. Fourteen slots are always mapped; the last two are
                        // mapped only for newer protocol versions, and unmapped slots are ignored.
                        List<object> rspDat = new List<object>();
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        rspDat.Add((uint)0);
                        nRet = ConvertRespsonData(arg, ref rspDat, -1);
                        if (nRet)
                        {
                            var curIndex = 0;
                            // Each packed uint is formatted with VerToString in a fixed order.
                            // Moving a line here shifts every later field, because one curIndex is
                            // shared by all the assignments.
                            Data.Info.DbVersion.DriveProProtocol = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.StandardServoParameter = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.ObjectDictionary = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.Eeprom = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.ProductTestDatabase = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.MonitorDatabase = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.IoDatabase = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.InnerIoDatabase = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.SystemInitStatus = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.SystemErrorCode = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.CustomServoParameter = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.TrialRunDatabase = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.SystemIdentifyDatabase = VerToString((uint)rspDat[curIndex++]);
                            Data.Info.DbVersion.MotorIdentifyDatabase = VerToString((uint)rspDat[curIndex++]);

                            var ver317 = new Version("3.0.1.4");
                            var devVer = new Version(Data.Info.DbVersion.DriveProProtocol.Substring(1));
                            if (devVer >= ver317)
                            {
                                Data.Info.DbVersion.MechAnalysisDatabase = VerToString((uint)rspDat[curIndex++]);
                            }

                            var ver320 = new Version("3.0.2.0");
                            if (devVer >= ver320)
                            {
                                Data.Info.DbVersion.IDDatabaseVersion = VerToString((uint)rspDat[curIndex++]);
                            }

                            // Data.lsVer rows follow the same order as the fields above, so row n
                            // shows field n. lsVer must hold at least 14 rows, and 15 or 16 when
                            // the optional databases are present, or the indexer throws.
                            curIndex = 0;
                            Data.lsVer[curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.DriveProProtocol;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.StandardServoParameter;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.ObjectDictionary;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.Eeprom;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.ProductTestDatabase;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.MonitorDatabase;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.IoDatabase;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.InnerIoDatabase;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.SystemInitStatus;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.SystemErrorCode;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.CustomServoParameter;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.TrialRunDatabase;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.SystemIdentifyDatabase;
                            Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.MotorIdentifyDatabase;

                            // The optional rows use the same thresholds as the parsing above,
                            // which keeps row numbers aligned with the slots actually filled.
                            if (devVer >= ver317)
                            {
                                Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.MechAnalysisDatabase;
                            }

                            if (devVer >= ver320)
                            {
                                Data.lsVer[++curIndex].DeviceDataBaseVerion = Data.Info.DbVersion.IDDatabaseVersion;
                            }
                        }
                        e.bResult = nRet;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.ID_RD:
                    {
                        var nRet1 = false;
                        var rspId = new List<object>();
                        var databaseVerion = Data?.Info?.DbVersion?.IDDatabaseVersion == null ? "0.0.0.0" : Data.Info.DbVersion.IDDatabaseVersion?.Substring(1);
                        var currentDbVer = new Version(databaseVerion);
                        // DriveProProtocol must already be set. If it is null, the Version
                        // constructor receives null and throws, so this branch relies on a
                        // successful VER_RD.
                        var devVer = new Version(Data.Info.DbVersion.DriveProProtocol?.Substring(1));
                        var ver320 = new Version("3.0.2.0");
                        var pid = new Version("0.0.0.0");
                        if (devVer >= ver320 && currentDbVer > pid)
                        {
                            // Adds one layout entry per lsID row, chosen by its DataType text.
                            // UINT32 adds one uint, UINT16 one ushort, and each [3] array type
                            // three values. Anything else adds a NUL string of DataLength * 2
                            // characters; for example, DataLength 8 gives a 16-character field.
                            // The row order in lsID therefore defines the reply layout.
                            for (int i = 0; i < Data.lsID.Count; i++)
                            {
                                if (Data.lsID[i].DataType == "UINT32")
                                {
                                    rspId.Add(((uint)0));
                                }
                                else if (Data.lsID[i].DataType == "UINT16")
                                {
                                    rspId.Add((ushort)0);
                                }
                                else if (Data.lsID[i].DataType == "UINT32[3]")
                                {
                                    rspId.Add((uint)0);
                                    rspId.Add((uint)0);
                                    rspId.Add((uint)0);
                                }
                                else if (Data.lsID[i].DataType == "UINT16[3]")
                                {
                                    rspId.Add((ushort)0);
                                    rspId.Add((ushort)0);
                                    rspId.Add((ushort)0);
                                }
                                else
                                {
                                    rspId.Add(new string('\0', Data.lsID[i].DataLength * 2));
                                }
                            }

                            // After parsing, the decoder is picked by substrings of dbName, tested
                            // in this order: S_P, then CDRD, CCR or CDLD, then CDRA, then 7S_E,
                            // else the default. A name matching several patterns takes the first
                            // match. A name matching 7S_E and none of the earlier patterns leaves
                            // the ID fields unassigned while bResult is true.
                            nRet1 = ConvertRespsonData(arg, ref rspId, -1);
                            if (nRet1)
                            {
                                if (dbName.Contains("S_P"))
                                {
                                    SetID_CDS7S_P(rspId);
                                }
                                else if (dbName.Contains("CDRD") || dbName.Contains("CCR") || dbName.Contains("CDLD"))
                                {
                                    SetID_CDRD_E(rspId);
                                }
                                else if (dbName.Contains("CDRA"))
                                {
                                    SetID_CDRA(rspId);
                                }
                                else if (dbName.Contains("7S_E"))
                                {

                                }
                                else
                                {
                                    SetID_Default(rspId);
                                }
                            }
                            else
                            {
                                // If the table-driven parse fails, the nineteen legacy fields are
                                // appended to rspId, which still holds the table-driven entries,
                                // and the whole list is parsed again. Values are then read from
                                // index 0 in legacy field order.
                                rspId.Add(new string(' ', 32));
                                rspId.Add(new string(' ', 16));
                                rspId.Add((uint)0);
                                rspId.Add(new string(' ', 32));
                                rspId.Add((uint)0);
                                rspId.Add((uint)0);
                                rspId.Add(new string(' ', 16));
                                rspId.Add(new string(' ', 16));
                                rspId.Add(new string(' ', 16));
                                rspId.Add(new string(' ', 32));
                                rspId.Add(new string(' ', 32));
                                rspId.Add((uint)0);
                                rspId.Add((uint)0);
                                rspId.Add((uint)0);
                                rspId.Add((uint)0);
                                rspId.Add(new string(' ', 16));
                                rspId.Add(new string(' ', 16));
                                rspId.Add(new string(' ', 16));
                                rspId.Add(new string(' ', 32));
                                nRet1 = ConvertRespsonData(arg, ref rspId, -1);
                                if (nRet1)
                                {
                                    var curIndex = 0;
                                    // Fields are read in layout order. Text fields lose trailing
                                    // spaces, and DeviceName also loses embedded NULs. ProductCode
                                    // is written in decimal, ProductionDate goes through
                                    // ValueToDate, the four packed versions go through
                                    // VerToString, and RemarkInfo goes through DecodingSMS.
                                    Data.Info.ID.DeviceType.Value = ((string)rspId[curIndex++]).TrimEnd();
                                    var devName = ((string)rspId[curIndex++]).TrimEnd();
                                    Data.Info.ID.DeviceName.Value = devName.Replace("\0", "");
                                    Data.Info.ID.ProductCode.Value = ((uint)rspId[curIndex++]).ToString();
                                    Data.Info.ID.SerialNumber.Value = ((string)rspId[curIndex++]).TrimEnd();
                                    Data.Info.ID.ProductionDate.Value = ValueToDate((uint)rspId[curIndex++]);
                                    // StationAddress is shown as 0x followed by at least four
                                    // uppercase hex digits, so 18 becomes 0x0012 and 70000 becomes
                                    // 0x11170.
                                    Data.Info.ID.StationAddress.Value = "0x" + ((uint)rspId[curIndex++]).ToString("X4");
                                    Data.Info.ID.HardwareVersion.Value = ((string)rspId[curIndex++]).TrimEnd();
                                    Data.Info.ID.SoftwareVersionFirst.Value = ((string)rspId[curIndex++]).TrimEnd();
                                    Data.Info.ID.SoftwareVersionSecond.Value = ((string)rspId[curIndex++]).TrimEnd();
                                    Data.Info.ID.FirmwareInfoFirst.Value = ((string)rspId[curIndex++]).TrimEnd();
                                    Data.Info.ID.FirmwareInfoSecond.Value = ((string)rspId[curIndex++]).TrimEnd();
                                    Data.Info.ID.CoCpuProtocolVersion.Value = VerToString((uint)rspId[curIndex++]);
                                    Data.Info.ID.CoCpuFirmwareVersion.Value = VerToString((uint)rspId[curIndex++]);
                                    Data.Info.ID.DeviceDescriptionFileVersion.Value = VerToString((uint)rspId[curIndex++]);
                                    Data.Info.ID.PcbVersion.Value = VerToString((uint)rspId[curIndex++]);
                                    Data.Info.ID.RemarkInfo.Value = DecodingSMS(((string)rspId[curIndex++]).TrimEnd());
                                    Data.Info.ID.FirstEncoderModel.Value = ((string)rspId[curIndex++]).TrimEnd();
                                    Data.Info.ID.SecondEncoderModel.Value = ((string)rspId[curIndex++]).TrimEnd();
                                    Data.Info.ID.MotorModel.Value = ((string)rspId[curIndex++]).TrimEnd();

                                    var firmState1 = (int)Data.MonSta.SysInter.CPU1 == 0 ? Properties.Resources._未加密 : Properties.Resources._加密;
                                    var firmState2 = (int)Data.MonSta.SysInter.CPU2 == 0 ? Properties.Resources._未加密 : Properties.Resources._加密;
                                    // The nineteen lsID rows, 0 to 18, mirror the Info.ID fields
                                    // in the same order, so lsID needs at least nineteen rows. The
                                    // first assignment uses row 0 directly and each later one
                                    // pre-increments curIndex.
                                    curIndex = 0;
                                    Data.lsID[curIndex].DeviceDataBaseVerion = Data.Info.ID.DeviceType.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.DeviceName.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.ProductCode.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.SerialNumber.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.ProductionDate.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.StationAddress.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.HardwareVersion.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionFirst.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionSecond.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoFirst.Value;
                                    // The row holding FirmwareInfoFirst also gets an icon: entry 0
                                    // of lsFirmwareSta when CPU1 in Data.MonSta.SysInter is 0,
                                    // otherwise entry 1. The next row does the same with CPU2 for
                                    // FirmwareInfoSecond.
                                    Data.lsID[curIndex].Icon = (int)Data.MonSta.SysInter.CPU1 == 0 ? global::DorveDor.Database.lsFirmwareSta[0] : global::DorveDor.Database.lsFirmwareSta[1];
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoSecond.Value;
                                    Data.lsID[curIndex].Icon = (int)Data.MonSta.SysInter.CPU2 == 0 ? global::DorveDor.Database.lsFirmwareSta[0] : global::DorveDor.Database.lsFirmwareSta[1];
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.CoCpuProtocolVersion.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.CoCpuFirmwareVersion.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.DeviceDescriptionFileVersion.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.PcbVersion.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.RemarkInfo.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.FirstEncoderModel.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.SecondEncoderModel.Value;
                                    Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.MotorModel.Value;
                                    // SN and DevName take the serial number and the NUL-free
                                    // device name just stored in Data.Info.ID.
                                    SN = Data.Info.ID.SerialNumber.Value;
                                    DevName = Data.Info.ID.DeviceName.Value;
                                }
                            }
                        }
                        else
                        {
                            #region 初版ID
                            // Legacy layout: nineteen fixed fields, with text fields as 32- or
                            // 16-character strings and numeric fields as uint, parsed from index
                            // 0. The mapping that follows matches the table-driven fallback path
                            // field for field.
                            rspId.Add(new string(' ', 32));
                            rspId.Add(new string(' ', 16));
                            rspId.Add((uint)0);
                            rspId.Add(new string(' ', 32));
                            rspId.Add((uint)0);
                            rspId.Add((uint)0);
                            rspId.Add(new string(' ', 16));
                            rspId.Add(new string(' ', 16));
                            rspId.Add(new string(' ', 16));
                            rspId.Add(new string(' ', 32));
                            rspId.Add(new string(' ', 32));
                            rspId.Add((uint)0);
                            rspId.Add((uint)0);
                            rspId.Add((uint)0);
                            rspId.Add((uint)0);
                            rspId.Add(new string(' ', 16));
                            rspId.Add(new string(' ', 16));
                            rspId.Add(new string(' ', 16));
                            rspId.Add(new string(' ', 32));
                            nRet1 = ConvertRespsonData(arg, ref rspId, -1);
                            if (nRet1)
                            {
                                var curIndex = 0;
                                Data.Info.ID.DeviceType.Value = ((string)rspId[curIndex++]).TrimEnd();
                                var devName = ((string)rspId[curIndex++]).TrimEnd();
                                Data.Info.ID.DeviceName.Value = devName.Replace("\0", "");
                                Data.Info.ID.ProductCode.Value = ((uint)rspId[curIndex++]).ToString();
                                Data.Info.ID.SerialNumber.Value = ((string)rspId[curIndex++]).TrimEnd();
                                Data.Info.ID.ProductionDate.Value = ValueToDate((uint)rspId[curIndex++]);
                                Data.Info.ID.StationAddress.Value = "0x" + ((uint)rspId[curIndex++]).ToString("X4");
                                Data.Info.ID.HardwareVersion.Value = ((string)rspId[curIndex++]).TrimEnd();
                                Data.Info.ID.SoftwareVersionFirst.Value = ((string)rspId[curIndex++]).TrimEnd();
                                Data.Info.ID.SoftwareVersionSecond.Value = ((string)rspId[curIndex++]).TrimEnd();
                                Data.Info.ID.FirmwareInfoFirst.Value = ((string)rspId[curIndex++]).TrimEnd();
                                Data.Info.ID.FirmwareInfoSecond.Value = ((string)rspId[curIndex++]).TrimEnd();
                                Data.Info.ID.CoCpuProtocolVersion.Value = VerToString((uint)rspId[curIndex++]);
                                Data.Info.ID.CoCpuFirmwareVersion.Value = VerToString((uint)rspId[curIndex++]);
                                Data.Info.ID.DeviceDescriptionFileVersion.Value = VerToString((uint)rspId[curIndex++]);
                                Data.Info.ID.PcbVersion.Value = VerToString((uint)rspId[curIndex++]);
                                Data.Info.ID.RemarkInfo.Value = DecodingSMS(((string)rspId[curIndex++]).TrimEnd());
                                Data.Info.ID.FirstEncoderModel.Value = ((string)rspId[curIndex++]).TrimEnd();
                                Data.Info.ID.SecondEncoderModel.Value = ((string)rspId[curIndex++]).TrimEnd();
                                Data.Info.ID.MotorModel.Value = ((string)rspId[curIndex++]).TrimEnd();

                                var firmState1 = (int)Data.MonSta.SysInter.CPU1 == 0 ? Properties.Resources._未加密 : Properties.Resources._加密;
                                var firmState2 = (int)Data.MonSta.SysInter.CPU2 == 0 ? Properties.Resources._未加密 : Properties.Resources._加密;
                                curIndex = 0;
                                Data.lsID[curIndex].DeviceDataBaseVerion = Data.Info.ID.DeviceType.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.DeviceName.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.ProductCode.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.SerialNumber.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.ProductionDate.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.StationAddress.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.HardwareVersion.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionFirst.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.SoftwareVersionSecond.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoFirst.Value;
                                Data.lsID[curIndex].Icon = (int)Data.MonSta.SysInter.CPU1 == 0 ? global::DorveDor.Database.lsFirmwareSta[0] : global::DorveDor.Database.lsFirmwareSta[1];
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.FirmwareInfoSecond.Value;
                                Data.lsID[curIndex].Icon = (int)Data.MonSta.SysInter.CPU2 == 0 ? global::DorveDor.Database.lsFirmwareSta[0] : global::DorveDor.Database.lsFirmwareSta[1];
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.CoCpuProtocolVersion.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.CoCpuFirmwareVersion.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.DeviceDescriptionFileVersion.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.PcbVersion.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.RemarkInfo.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.FirstEncoderModel.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.SecondEncoderModel.Value;
                                Data.lsID[++curIndex].DeviceDataBaseVerion = Data.Info.ID.MotorModel.Value;
                                SN = Data.Info.ID.SerialNumber.Value;
                                DevName = Data.Info.ID.DeviceName.Value;
                                // Writes the instance GUID and parsed device name to the debug
                                // output, on this legacy path only.
                                Debug.WriteLine($"GUID:{GUID} DeviceName:{Data.Info.ID.DeviceName.Value}");
                            }
                            #endregion
                        }
                        // bResult reports the last parse run in the chosen layout. When the
                        // table-driven parse fails and the legacy reparse also fails, the result
                        // is false.
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.SVPRM_RD:
                    {
                        var nRet1 = false;
                        var typeOffset = 0;
                        // obj is an object array of read type, parameter count and an array of
                        // indexes into Data.Svr, one per requested parameter.
                        object[] cmdPara = (object[])obj;
                        var rdType = (PRM_RD_CODE)cmdPara[0];
                        var svNum = (Int32)cmdPara[1];
                        var svIndex = (ushort[])cmdPara[2];
                        if ((cmdPara != null) && (3 == cmdPara.Length))
                        {
                            var rspPara = new List<object>();
                            // The status word is read directly from byte 12 before the layout is
                            // built, because the layout depends on it. BitConverter uses the
                            // machine's byte order.
                            rspPara.Add(BitConverter.ToUInt16(arg, 12));
                            // A nonzero status is logged with a readable meaning for codes 1 to 3.
                            // The layout stays at the single status word, so no parameter slots
                            // exist.
                            if ((ushort)rspPara[0] != 0)
                            {
                                var message = "";
                                message = (ushort)rspPara[0] == 1 ? "伺服参数读取正常" : (ushort)rspPara[0] == 2 ? "伺服参数读取个数错误" : (ushort)rspPara[0] == 3 ? "伺服参数读取失败" : "unknown";
                                Logger.Debug($"Axis:{Axis}#code:{rspPara[0]},{message}");
                            }
                            else
                            {
                                // For status 0, a second header word is added, then slots for each
                                // requested parameter. Read type 0 and EXT_CURRENT give one uint
                                // per parameter; every other type gives five uints and four
                                // ushorts. typeOffset records the slots per parameter; for
                                // example, svNum 3 with a detailed type gives 2 + 27 = 29 slots.
                                rspPara.Add((ushort)0);
                                for (var i = 0; i < svNum; i++)
                                {
                                    if (((int)rdType == 0) || (rdType == PRM_RD_CODE.EXT_CURRENT))
                                    {
                                        rspPara.Add((uint)0);
                                        typeOffset = 1;
                                    }
                                    else
                                    {
                                        rspPara.Add((uint)0);
                                        rspPara.Add((uint)0);
                                        rspPara.Add((uint)0);
                                        rspPara.Add((uint)0);
                                        rspPara.Add((uint)0);
                                        rspPara.Add((ushort)0);
                                        rspPara.Add((ushort)0);
                                        rspPara.Add((ushort)0);
                                        rspPara.Add((ushort)0);
                                        typeOffset = 9;
                                    }
                                }
                            }

                            // ListConvert.BytesToList fills the slots from byte offset 12, the
                            // same offset the status word came from.
                            ListConvert.BytesToList(arg, ref rspPara, 12);
                            // Slots 0 and 1 are header words, so parameter data exists only when
                            // the list is longer than two. indexOld walks the data in
                            // typeOffset-sized steps. For svNum 2 and typeOffset 9, parameter 0
                            // uses slots 2 to 10 and parameter 1 uses slots 11 to 19.
                            if (rspPara.Count > 2)
                            {
                                var lsTmp = new List<object>();
                                int indexOld = 2;
                                for (var j = 0; j < svNum; j++)
                                {
                                    lsTmp.Clear();
                                    // An index outside Data.Svr still advances indexOld by
                                    // typeOffset, which keeps every later parameter aligned with
                                    // its own slots.
                                    if (svIndex[j] < Data.Svr.Count)
                                    {
                                        for (var i = 0; i < typeOffset; i++)
                                        {
                                            lsTmp.Add(rspPara[indexOld++]);
                                        }

                                        // Update receives only this parameter's slots, together
                                        // with the current unit setting and the row's own user
                                        // priority.
                                        var priority = Data.Svr[svIndex[j]].Attribute.UserPriority;
                                        Data.Svr[svIndex[j]].Update(lsTmp, Data.SvrUnit, priority);
                                    }
                                    else
                                    {
                                        indexOld += typeOffset;
                                    }
                                }
                            }

                            //应答帧长度校验
                            nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                            // bResult reflects only the ConvertRespsonData pass just above. The
                            // Data.Svr updates have already been applied, whatever that pass
                            // returns.
                            e.bResult = nRet1;

                            e.AutoEvent.Set();
                            break;
                        }
                        // Reached when the parameter array does not have three entries; e is left
                        // unsignalled.
                        break;
                    }
                case CMD.MONITOR:
                    {
                        var nRet1 = false;
                        // obj is an object array of monitor code, number of values and the monitor
                        // ids to read. The layout is two header words plus one uint per id, so 4
                        // ids give 6 slots, with the values at indexes 2 to 5.
                        object[] cmdPara = (object[])obj;
                        var monCode = (MON_CODE)cmdPara[0];
                        var index = (int)cmdPara[1];
                        var mntIdList = (ushort[])cmdPara[2];

                        var rspPara = new List<object>();
                        rspPara.Add((ushort)0);
                        rspPara.Add((ushort)0);
                        for (var i = 0; i < index; i++)
                        {
                            rspPara.Add((uint)0);
                        }

                        nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                        if (nRet1)
                        {
                            // Only status 0 in slot 0 updates the monitor table. The value for
                            // request position i sits at slot 2 + i.
                            if ((ushort)rspPara[0] == 0)
                            {
                                for (int i = 0; i < index; i++)
                                {
                                    // ConvMonValue runs for each id before that id's OriginalValue
                                    // is replaced with the new raw value. Data.Mon is indexed by
                                    // the id itself, so it must have an entry at every requested
                                    // id.
                                    ConvMonValue(mntIdList[i]);
                                    var id = (uint)rspPara[2 + i];
                                    Data.Mon[mntIdList[i]].OriginalValue = id;
                                    // Some monitor ids are also copied into the status registers
                                    // in Data.MonSta. Ids with an empty case or no case only
                                    // update Data.Mon.
                                    switch (mntIdList[i])
                                    {
                                        case 9: break;
                                        case 12: Data.MonSta.SysInit.Value = id; break;
                                        case 13: Data.MonSta.StandDataDI.Value = id; break;
                                        case 14: Data.MonSta.StandDataDO.Value = id; break;
                                        case 16: Data.MonSta.SysInter.Value = id; break;
                                        case 18: Data.MonSta.InterIO.Value = id; break;
                                        case 19: Data.MonSta.CIA402.Sta = (global::DorveDor.Property.Monitor_CiA402Sta.STA)id; break;
                                        // Id 156 updates ALStaReg unless dbName contains CCR_C. A
                                        // null dbName counts as not containing it, so the register
                                        // is updated.
                                        case 156:
                                            if (dbName?.Contains("CCR_C") ?? false)
                                            {
                                                //通用盒西口故障码寄存器
                                            }
                                            else
                                            {
                                                //AL故障码寄存器
                                                Data.MonSta.ALStaReg.Value = id;
                                            }

                                            break;
                                        case 211: Data.MonSta.InterDataDI.Value = id; break;
                                        case 212: Data.MonSta.InterDataDO.Value = id; break;
                                        case 213: Data.MonSta.NormalDataDI.Value = id; break;
                                        case 214: Data.MonSta.NormalDataDO.Value = id; break;
                                        case 10: break;
                                        case 11:
                                            break;
                                        case 15: break;
                                        case 17: break;
                                        default: break;
                                    }
                                }

                                // A new collection is created after every successful poll.
                                // Anything bound to MonObser therefore receives a fresh instance
                                // rather than change notifications on the old one.
                                Data.MonObser = new ObservableCollection<MonitorData>(Data.Mon);
                            }
                            else
                            {
                                // A nonzero status is only logged, with port and axis. bResult
                                // stays true because the parse itself succeeded.
                                Logger.Info("Monitor:COM:" + PortNumber + ",Axis:" + Axis + ",监控指令失败：" + rspPara[0]);
                            }
                        }
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.TRIAL_RUN:
                    {
                        var nRet1 = false;
                        // obj holds read or write, the first TryRun index and the count. A read
                        // layout is a status uint followed by at most 60 ints. A request for 100
                        // values gives 61 slots, and only the first 60 values are stored.
                        object[] cmdPara = (object[])obj;
                        var rdWr = (TRIAL_RUN_RW)cmdPara[0];
                        var startIndex = (int)cmdPara[1];
                        var len = (int)cmdPara[2];
                        if ((cmdPara != null) && (3 == cmdPara.Length))
                        {
                            var rspPara = new List<object>();

                            rspPara.Add((uint)0);
                            if ((uint)rspPara[0] != 0)
                            {
                                break;
                            }

                            if (rdWr == TRIAL_RUN_RW.READ)
                            {
                                for (int i = 0; i < Math.Min(len, 60); i++)
                                {
                                    rspPara.Add((int)0);
                                }
                            }

                            nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                            // Values are stored in Data.TryRun from startIndex onward; positions
                            // past the end of the collection are skipped. TryRunObser is then
                            // rebuilt as a new collection.
                            if ((rdWr == TRIAL_RUN_RW.READ) && nRet1)
                            {
                                for (int i = 0; i < Math.Min(len, 60); i++)
                                {
                                    if ((startIndex + i) < Data.TryRun.Count)
                                    {
                                        Data.TryRun.ElementAt(startIndex + i).Value = (int)rspPara[1 + i];
                                    }
                                }

                                Data.TryRunObser = new ObservableCollection<TrialRunData>(Data.TryRun);
                            }

                            if (nRet1)
                            {
                                // Subscribers receive the request's start and uncapped length,
                                // together with the parsed slots. Slot 0 is the status and the
                                // values start at slot 1.
                                TryRunEvent?.Invoke(startIndex, len, rdWr, rspPara);
                            }

                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.MECH_ANALYSIS_PARA_WR:
                    {
                        var nRet1 = false;
                        // Two header words, slot 0 being the status. Status 0 with a good parse
                        // succeeds. Statuses 1, 2, 3, 5 and 6 force false and log a message. Any
                        // other status, such as 4, leaves the parse result as bResult.
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);
                        var nret = (ushort)rspParam[0];
                        if (nRet1 && nret == 0)
                        {
                            nRet1 = true;
                        }
                        else if (nret == 1)
                        {
                            nRet1 = false;
                            Logger.Debug("机械特性分析参数写入序号失败！");
                        }
                        else if (nret == 2)
                        {
                            nRet1 = false;
                            Logger.Debug("机械特性分析参数写入权限失败！");
                        }
                        else if (nret == 3)
                        {
                            nRet1 = false;
                            Logger.Debug("只读数据，写入失败!");
                        }
                        else if (nret == 5)
                        {
                            nRet1 = false;
                            Logger.Debug("参数范围超限!");
                        }
                        else if (nret == 6)
                        {
                            nRet1 = false;
                            Logger.Debug("参数写入失败!");
                        }

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.ALARM_CFG:
                    {
                        var nRet1 = false;
                        // obj holds read or write, the first Data.Error index, the reset state,
                        // the reset-history flag and a count. A write reply has one word after the
                        // status; a read reply has one word per requested alarm entry.
                        object[] cmdPara = (object[])obj;
                        var mesType = (ALARM_CFG_RW)cmdPara[0];
                        var index = (int)cmdPara[1];
                        var resetSta = (ALARM_CFG_RESETSTA)cmdPara[2];
                        var resetHistory = (ushort)cmdPara[3];
                        var num = (ushort)cmdPara[4];
                        if ((cmdPara != null) && (5 == cmdPara.Length))
                        {
                            var rspPara = new List<object>();
                            rspPara.Add((ushort)0);
                            if (mesType == ALARM_CFG_RW.WRITE)
                            {
                                rspPara.Add((ushort)0);
                            }
                            else
                            {
                                for (int i = 0; i < num; i++)
                                {
                                    rspPara.Add((ushort)0);
                                }
                            }

                            if ((ushort)rspPara[0] != 0)
                            {
                                break;
                            }

                            nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                            if (nRet1)
                            {
                                // Each word packs two settings: the low four bits are the group
                                // and bit 4 is the reset flag, so 0x0013 gives group 3 with
                                // ProReset 1. The start index must lie inside Data.Error, and
                                // entries index through index + num - 1 are written.
                                if (mesType == ALARM_CFG_RW.READ)
                                {
                                    if (index < Data.Error.Count)
                                    {
                                        for (int i = 0; i < num; i++)
                                        {
                                            var tmp = (ushort)rspPara[1 + i];
                                            Data.Error[index + i].Group = tmp & 0x0F;
                                            Data.Error[index + i].ProReset = (tmp >> 4) & 0x01;
                                        }
                                    }
                                }
                            }

                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.ALM_HIS_RD:
                    {
                        var nRet1 = false;
                        // obj is the HIS_CODE alone. The detailed history is 16 records of 16
                        // ushort codes plus 6 uints: 22 slots each, 352 in all. The other three
                        // reads are 16 ushort codes each. Parsing uses offset -1, so data starts
                        // at index 0.
                        var code = (HIS_CODE)obj;
                        var rspPara = new List<object>();
                        switch (code)
                        {
                            case HIS_CODE.READ_DET_HIS_FAULT:
                                for (int i = 0; i < 16; i++)
                                {
                                    for (int j = 0; j < 16; j++)
                                    {
                                        rspPara.Add((ushort)0);
                                    }

                                    rspPara.Add((uint)0);
                                    rspPara.Add((uint)0);
                                    rspPara.Add((uint)0);
                                    rspPara.Add((uint)0);
                                    rspPara.Add((uint)0);
                                    rspPara.Add((uint)0);
                                }

                                break;
                            case HIS_CODE.READ_HIS_FAULT:
                            case HIS_CODE.READ_CUR_FAULT:
                                for (int i = 0; i < 16; i++)
                                {
                                    rspPara.Add((ushort)0);
                                }

                                break;
                            case HIS_CODE.READ_HIS_ALARM:
                                for (int i = 0; i < 16; i++)
                                {
                                    rspPara.Add((ushort)0);
                                }

                                break;
                        }

                        nRet1 = ConvertRespsonData(arg, ref rspPara, -1);
                        if (nRet1)
                        {
                            switch (code)
                            {
                                case HIS_CODE.READ_DET_HIS_FAULT:
                                    for (int i = 0; i < 16; i++)
                                    {
                                        for (int j = 0; j < 16; j++)
                                        {
                                            // Record i starts at slot i * 22, so the code at
                                            // position j of record 2 sits at slot 44 + j. A code
                                            // from 1 to Data.Error.Count - 1 indexes Data.Error
                                            // directly for group, index and name, and is shown. A
                                            // code of 0 or out of range is listed as its bracketed
                                            // number and collapsed.
                                            var n = (ushort)rspPara[i * 22 + j];
                                            Data.AF.Details[i].NO[j] = n;
                                            if ((n > 0) && (n < Data.Error.Count))
                                            {
                                                Data.AF.Details[i].Desc[j] = string.Format(Properties.Resources._0_组_1_2_D3_0x_3_X4_4, j + 1, Data.Error[n].Group, n, Data.Error[n].Index, Data.Error[n].Name[0]);
                                                Data.AF.Details[i].IsVisible[j] = Visibility.Visible;
                                            }
                                            else
                                            {
                                                Data.AF.Details[i].Desc[j] = (j + 1) + ". " + "[" + n + "]";
                                                Data.AF.Details[i].IsVisible[j] = Visibility.Collapsed;
                                            }
                                        }

                                        // Slots 16 to 19 of each record hold four durations shown
                                        // in seconds, and slots 20 and 21 hold the raw time and
                                        // date values. Record 1's first duration is at slot 38.
                                        Data.AF.Details[i].A1 = Properties.Resources.无故障本次开机时间 + ":" + (uint)rspPara[i * 22 + 16] + "[sec]";
                                        Data.AF.Details[i].A2 = Properties.Resources.无故障本次运行时间 + ":" + (uint)rspPara[i * 22 + 17] + "[sec]";
                                        Data.AF.Details[i].A3 = Properties.Resources.无故障累计开机时间 + ":" + (uint)rspPara[i * 22 + 18] + "[sec]";
                                        Data.AF.Details[i].A4 = Properties.Resources.无故障累计运行时间 + ":" + (uint)rspPara[i * 22 + 19] + "[sec]";
                                        Data.AF.Details[i].Time = (uint)rspPara[i * 22 + 20];
                                        Data.AF.Details[i].Date = (uint)rspPara[i * 22 + 21];
                                    }

                                    break;
                                case HIS_CODE.READ_HIS_FAULT:
                                    for (int i = 0; i < 16; i++)
                                    {
                                        // History faults are looked up by code, not by index.
                                        // dicErrorCode maps the code to an entry whose Number
                                        // indexes Data.Error for the group. Unknown codes are
                                        // shown in hex, so code 26 at position 2 prints 3. 0x001A.
                                        // Code 0 is hidden.
                                        var n = (ushort)rspPara[i];
                                        Data.AF.hisFault.NO[i] = n;
                                        Data.AF.hisFault.IsVisible[i] = n == 0 ? Visibility.Collapsed : Visibility.Visible;
                                        if (Data.dicErrorCode.ContainsKey(n))
                                        {
                                            var grp = Data.Error[Data.dicErrorCode[n].Number].Group;
                                            Data.AF.hisFault.Desc[i] = String.Format(Properties.Resources._0_组_1_2_D3_0x_3_X4_40, i + 1, grp, Data.dicErrorCode[n].Number, n, Data.dicErrorCode[n].Name);
                                        }
                                        else
                                        {
                                            Data.AF.hisFault.Desc[i] = (i + 1) + ". " + "0x" + string.Format("{0:X4}", n);
                                        }
                                    }

                                    break;
                                case HIS_CODE.READ_HIS_ALARM:
                                    for (int i = 0; i < 16; i++)
                                    {
                                        // Alarms are looked up in dicAlarmCode. A known code
                                        // prints its position, the code as four hex digits and the
                                        // alarm text; an unknown code prints only the position and
                                        // hex code. Code 0 is hidden.
                                        var n = (ushort)rspPara[i];
                                        Data.AF.hisAlarm.NO[i] = n;
                                        Data.AF.hisAlarm.IsVisible[i] = n == 0 ? Visibility.Collapsed : Visibility.Visible;
                                        if (Data.dicAlarmCode.ContainsKey(n))
                                            Data.AF.hisAlarm.Desc[i] = (i + 1) + ": " + $"0x{string.Format("{0:X4}", n)} " + Data.dicAlarmCode[n];
                                        else
                                            Data.AF.hisAlarm.Desc[i] = (i + 1) + ". " + "0x" + string.Format("{0:X4}", n);
                                    }

                                    break;
                                case HIS_CODE.READ_CUR_FAULT:
                                    for (int i = 0; i < 16; i++)
                                    {
                                        // Current faults use the same direct Data.Error indexing
                                        // as the detailed records, but visibility depends only on
                                        // whether the code is nonzero.
                                        var n = (ushort)rspPara[i];
                                        Data.AF.curFault.NO[i] = n;
                                        Data.AF.curFault.IsVisible[i] = n == 0 ? Visibility.Collapsed : Visibility.Visible;
                                        if ((n > 0) && (n < Data.Error.Count))
                                        {
                                            Data.AF.curFault.Desc[i] = String.Format(Properties.Resources._0_组_1_2_D3_0x_3_X4_4, i + 1, Data.Error[n].Group, n, Data.Error[n].Index, Data.Error[n].Name[0]);
                                        }
                                        else
                                        {
                                            Data.AF.curFault.Desc[i] = (i + 1) + ". " + "[" + n + "]";
                                        }
                                    }

                                    break;
                            }
                        }

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.SERVO_CMD:
                    {
                        var nRet1 = false;
                        // Two header words. bResult is only whether the reply parsed; the status
                        // word is not inspected. ADCAL_WR, SVPRM_WR, TRACE_START, OBJECT_WR,
                        // TEST_WR, SVPRM_INIT, ID_WR, TRACE_CONFIGURE, DEBUG_WR, ALM_HIS_CLR and
                        // DO_CTRL below follow the same pattern.
                        var rspPara = new List<object>();
                        rspPara.Add((ushort)0);
                        rspPara.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.SOFTWARE_RESET:
                    {
                        var nRet1 = false;
                        var rspPara = new List<object>();
                        rspPara.Add((ushort)0);
                        rspPara.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                        // Unlike the other plain acknowledgements, a software reset counts as done
                        // only if the reply parsed and its status word is 0. Any other outcome is
                        // logged with port, axis and status.
                        if (!(nRet1 && ((ushort)rspPara[0] == 0)))
                        {
                            nRet1 = false;
                            Logger.Info("SoftwareReset:COM:" + PortNumber + ",Axis:" + Axis + ",软复位失败：" + rspPara[0]);
                        }

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.ADCAL_RD:
                    {
                        var nRet1 = false;
                        // obj is the device type text. The reply is a uint validity mask followed
                        // by 12 float calibration values, or 14 when the text contains
                        // CDLD_E_CN_P, parsed from index 0.
                        var whoType = (string)obj;
                        var rspPara = new List<object>();
                        rspPara.Add((uint)0);
                        for (int i = 0; i < 12; i++)
                        {
                            rspPara.Add((float)0);
                        }

                        if (whoType.Contains("CDLD_E_CN_P"))
                        {
                            rspPara.Add((float)0);
                            rspPara.Add((float)0);
                        }

                        nRet1 = ConvertRespsonData(arg, ref rspPara, -1);
                        if (nRet1)
                        {
                            // Float slot i goes to Data.Adc[i - 1], and bit i - 1 of the mask
                            // marks it valid. A mask of 0b101 marks entries 0 and 2 valid and
                            // entry 1 invalid. Values beyond Data.Adc.Count are dropped.
                            uint useMask = (uint)rspPara[0];
                            var j = 0;
                            var i = 1;
                            while (i < rspPara.Count)
                            {
                                if (j < Data.Adc.Count)
                                {
                                    Data.Adc[j].Value = (float)rspPara[i];
                                    Data.Adc[j].IsVaild = GetBit(useMask, j) == 1 ? true : false;
                                }

                                j++;
                                i++;
                            }
                        }

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.ADCAL_WR:
                    {
                        var nRet1 = false;
                        var rspPara = new List<object>();
                        rspPara.Add((ushort)0);
                        rspPara.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.SVPRM_WR:
                    {
                        var nRet1 = false;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.TRACE_START:
                    {
                        var nRet1 = false;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.OBJECT_RD:
                    {
                        var nRet1 = false;
                        // obj holds object index, sub-index, a data type and a length. The data
                        // type is replaced below by the size code from the reply.
                        var _object = (object[])obj;
                        var index = (int)_object[0];
                        var subIndex = (int)_object[1];
                        var dataType = (int)_object[2];
                        var len = (int)_object[3];
                        if ((_object != null) && (4 == _object.Length))
                        {
                            var rspPara = new List<object>();
                            rspPara.Add((ushort)0);
                            rspPara.Add((ushort)0);
                            // Byte 12 is the status and byte 14 the value's size code. Size 1 adds
                            // a ushort, size 2 a uint, and any other size n a string of 2n
                            // characters, so 4 gives an 8-character string. A nonzero status adds
                            // no value slot.
                            var Code = Convert.ToUInt16(arg[12]);
                            if (Code == 0)
                            {
                                dataType = Convert.ToUInt16(arg[14]);
                                if (dataType == 1)
                                {
                                    rspPara.Add((ushort)0);
                                }
                                else if (dataType == 2)
                                {
                                    rspPara.Add((uint)0);
                                }
                                else
                                {
                                    rspPara.Add(new string(' ', (dataType * 2)));
                                }
                            }

                            nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                            // A 16-bit value is widened to a boxed uint, because unboxing a boxed
                            // ushort as uint throws. After this, every numeric case below can use
                            // (uint). For example, 0xFFFF becomes 65535, which the INT16 case
                            // turns back into -1.
                            if (rspPara.Count > 2 && rspPara[2] is ushort word)
                            {
                                rspPara[2] = (uint)word;
                            }
                            if (nRet1)
                            {
                                // Every entry in Data.Obj with the same index and sub-index, RW
                                // equal to Y and a sub-index text of at least four characters gets
                                // the value. Several matches all receive it; no match changes
                                // nothing.
                                foreach (var obje in Data.Obj)
                                {
                                    if ((obje.Index == index)
                                        && (obje.subIndex == subIndex)
                                        && (obje.RW == "Y")
                                        && (obje.sSubIndex.Length >= 4))
                                    {
                                        // Decimal display converts the raw uint to the DataType by
                                        // truncating casts, so 0x80 as INT8 reads -128 and 0x1FF
                                        // as UINT8 reads 255. Strings lose trailing NULs. PDO
                                        // Mapping, - and unknown types show -.
                                        if (obje.MaskType == OBJ_MASKTYPE.DECIMAL)
                                        {
                                            switch (obje.DataType)
                                            {
                                                case "STRING": obje.sValue = ((string)rspPara[2]).TrimEnd('\0'); break;
                                                case "BOOL":
                                                    obje.sValue = (ushort)(uint)rspPara[2] == 1 ? "True" : "False"; break;
                                                case "INT16":
                                                    obje.sValue = ((Int16)(uint)rspPara[2]).ToString(); break;
                                                case "INT32":
                                                    obje.sValue = ((int)(uint)rspPara[2]).ToString(); break;
                                                case "INT8":
                                                    obje.sValue = ((sbyte)(uint)rspPara[2]).ToString(); break;
                                                case "UINT16":
                                                    obje.sValue = ((ushort)(uint)rspPara[2]).ToString(); break;
                                                case "PDO Mapping":
                                                case "-":
                                                    obje.sValue = "-"; break;
                                                case "UINT32":
                                                    obje.sValue = ((uint)rspPara[2]).ToString(); break;
                                                case "UINT8":
                                                    obje.sValue = ((byte)(uint)rspPara[2]).ToString(); break;
                                                case "FLOAT32":
                                                    // The uint's bits are reinterpreted as an IEEE
                                                    // single in low-byte-first order, so 0x3F800000
                                                    // prints 1.
                                                    var temp1 = new byte[4];
                                                    var temp2 = (uint)(rspPara[2]);
                                                    temp1[0] = (byte)(temp2 & 0x000000FF);
                                                    temp1[1] = (byte)((temp2 & 0x0000FF00) >> 8);
                                                    temp1[2] = (byte)((temp2 & 0x00FF0000) >> 16);
                                                    temp1[3] = (byte)((temp2 & 0xFF000000) >> 24);
                                                    obje.sValue = BitConverter.ToSingle(temp1, 0).ToString();
                                                    break;

                                                default: obje.sValue = "-"; break;
                                            }
                                        }
                                        else if (obje.MaskType == OBJ_MASKTYPE.BINARY
                                                 || (obje.MaskType == OBJ_MASKTYPE.HEXADECIMALBIT))
                                        {
                                            if (((obje.DataType == "INT16") || (obje.DataType == "UINT16")))
                                            {
                                                obje.sValue = "0x" + string.Format("{0:X4}", (uint)rspPara[2]);
                                            }
                                            else if (((obje.DataType == "INT8") || (obje.DataType == "UINT8")))
                                            {
                                                obje.sValue = "0x" + string.Format("{0:X2}", (uint)rspPara[2]);
                                            }
                                            else
                                            {
                                                obje.sValue = "0x" + string.Format("{0:X8}", (uint)rspPara[2]);
                                            }
                                        }
                                        else
                                        {
                                            // Other mask types follow the decimal rules, except
                                            // that strings keep their NUL padding and FLOAT32
                                            // falls through to the default -.
                                            switch (obje.DataType)
                                            {
                                                case "STRING": obje.sValue = (string)rspPara[2]; break;
                                                case "BOOL":
                                                    obje.sValue = (ushort)(uint)rspPara[2] == 1 ? "True" : "False"; break;
                                                case "INT16":
                                                    obje.sValue = ((Int16)(uint)rspPara[2]).ToString(); break;
                                                case "INT32":
                                                    obje.sValue = ((int)(uint)rspPara[2]).ToString(); break;
                                                case "INT8":
                                                    obje.sValue = ((sbyte)(uint)rspPara[2]).ToString(); break;
                                                case "UINT16":
                                                    obje.sValue = ((ushort)(uint)rspPara[2]).ToString(); break;
                                                case "PDO Mapping":
                                                    obje.sValue = "-"; break;
                                                case "UINT32":
                                                    obje.sValue = ((uint)rspPara[2]).ToString(); break;
                                                case "UINT8":
                                                    obje.sValue = ((byte)(uint)rspPara[2]).ToString(); break;
                                                default: obje.sValue = "-"; break;
                                            }
                                        }
                                    }
                                }
                            }

                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.OBJECT_WR:
                    {
                        var nRet1 = false;
                        var rspPara = new List<object>();
                        rspPara.Add((ushort)0);
                        rspPara.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspPara, 0);

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.PDO_OBJ_RD:
                    {
                        var nRet1 = false;
                        // obj is a uint array of at least 16 entries; it receives the mapping
                        // entries and is handed back through e.Tag. Each entry packs the object
                        // index in the high 16 bits, the sub-index in bits 8 to 15 and the length
                        // in the low byte. For example, 0x60400010 is index 0x6040, sub-index 0,
                        // length 16. The copy runs whether or not parsing succeeded, so the caller
                        // must check bResult.
                        var _pdoObj = (uint[])obj;
                        var rspPara = new List<object>();
                        for (int i = 0; i < 16; i++)
                        {
                            rspPara.Add((uint)0);
                        }

                        nRet1 = ConvertRespsonData(arg, ref rspPara, -1);
                        for (int i = 0; i < 16; i++)
                        {
                            var tmp = (uint)rspPara[i];
                            var index = (ushort)((tmp & 0xFFFF0000) >> 16);
                            var subIndex = (byte)((tmp & 0x0000FF00) >> 8);
                            var dataLen = (byte)((tmp & 0x000000FF) >> 0);
                            _pdoObj[i] = (uint)rspPara[i];
                        }

                        e.Tag = _pdoObj;
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.ALM_CNT_RD:
                    {
                        var nRet1 = false;
                        // obj is a ushort pair: the first Data.Error index and a count. The reply
                        // has two header words, then one count per entry. Start 10 and len 3 put
                        // the counts from slots 2 to 4 into Data.Error[10] to Data.Error[12] as
                        // text, and e.Tag returns the request pair.
                        var cmdPara = (ushort[])obj;
                        var start = cmdPara[0];
                        var len = cmdPara[1];
                        var rspPara = new List<object>();
                        for (int i = 0; i < (len + 2); i++)
                        {
                            rspPara.Add((ushort)0);
                        }

                        nRet1 = ConvertRespsonData(arg, ref rspPara, -1);
                        if (nRet1)
                        {
                            int offset = 2;
                            for (var index = start; index < (len + start); index++)
                            {
                                Data.Error[index].FaultStatisticsCount = ((ushort)rspPara[offset++]).ToString();
                            }
                        }

                        e.Tag = cmdPara;
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.MOTOR_PRM_ESTIMATE:
                    {
                        var nRet1 = false;
                        // Same shape as the trial-run read: a status uint, then at most 60 values
                        // for reads. Each value is unboxed as uint and reinterpreted as int, so
                        // 0xFFFFFFFF is stored as -1. Entries past Data.PIMotor are skipped.
                        var cmdPara = (object[])obj;
                        var ctrlCode = (ESTIMATE_CTRL_CODE_RW)cmdPara[0];
                        var index = (Int32)cmdPara[1];
                        var len = (ushort)cmdPara[2];
                        if ((cmdPara != null) && (3 == cmdPara.Length))
                        {
                            var rspPara = new List<object>();
                            rspPara.Add((uint)0);
                            if ((uint)rspPara[0] != 0)
                            {
                                break;
                            }

                            if (ctrlCode == ESTIMATE_CTRL_CODE_RW.READ)
                            {
                                for (int i = 0; i < Math.Min((int)len, 60); i++)
                                {
                                    rspPara.Add((uint)0);
                                }
                            }

                            nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                            if ((ctrlCode == ESTIMATE_CTRL_CODE_RW.READ) && nRet1)
                            {
                                for (int i = 0; i < Math.Min((int)len, 60); i++)
                                {
                                    if ((index + i) < Data.PIMotor.Count)
                                    {
                                        Data.PIMotor[index + i].Value = (int)(uint)rspPara[1 + i];
                                    }
                                }
                            }

                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.SYSTEM_PRM_IDENTIFY:
                    {
                        var nRet1 = false;
                        // A write reply is just the status uint. For reads the layout takes len
                        // values with no cap, but only the first min(len, 60) are copied into
                        // Data.PrmIdent, as signed ints.
                        var cmdPara = (object[])obj;
                        var rwCode = (SYSTEM_PRM_IDENTIFY_RW)cmdPara[0];
                        var index = (Int32)cmdPara[1];
                        var len = (int)cmdPara[2];
                        if ((cmdPara != null) && (3 == cmdPara.Length))
                        {
                            var rspPara = new List<object>();
                            rspPara.Add((uint)0);
                            if (rwCode == SYSTEM_PRM_IDENTIFY_RW.WRITE)
                            {
                            }
                            else
                            {
                                for (int i = 0; i < len; i++)
                                {
                                    rspPara.Add((uint)0);
                                }
                            }

                            if ((uint)rspPara[0] != 0)
                            {
                                Logger.Info("ParamIdentify:rspDat[0]:" + rspPara[0]);
                                break;
                            }

                            nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                            if ((rwCode == SYSTEM_PRM_IDENTIFY_RW.READ) && nRet1)
                            {
                                for (int i = 0; i < Math.Min(len, 60); i++)
                                {
                                    if ((index + i) < Data.PrmIdent.Count)
                                    {
                                        Data.PrmIdent[index + i].Value = (int)(uint)rspPara[1 + i];
                                    }
                                }
                            }

                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.TEST_RD:
                    {
                        var nRet1 = false;
                        // obj holds the first Data.Test index and the count. Reads are capped at
                        // 60 values after the status uint and stored as signed ints, skipping
                        // positions past Data.Test.
                        var cmdPara = (object[])obj;
                        var index = (Int32)cmdPara[0];
                        var len = (Int32)cmdPara[1];
                        if ((cmdPara != null) && (2 == cmdPara.Length))
                        {
                            var rspPara = new List<object>();
                            rspPara.Add((uint)0);
                            if ((uint)rspPara[0] != 0)
                            {
                                break;
                            }

                            for (int i = 0; i < Math.Min(len, 60); i++)
                            {
                                rspPara.Add((uint)0);
                            }

                            nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                            if (nRet1)
                            {
                                var j0 = index;
                                for (int i = 0; i < Math.Min(len, 60); i++)
                                {
                                    if ((j0 + i) < Data.Test.Count)
                                    {
                                        Data.Test[j0 + i].Value = (int)(uint)rspPara[1 + i];
                                    }
                                }
                            }

                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.TEST_WR:
                    {
                        var _ctrlData = (int)obj;
                        var nRet1 = false;
                        var rspPara = new List<object>();
                        rspPara.Add((ushort)0);
                        rspPara.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.SVPRM_INIT:
                    {
                        var nRet1 = false;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.ID_WR:
                    {
                        var nRet1 = false;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.FAULT_TRACE_CONFIGURE:
                    {
                        var nRet1 = false;
                        // obj holds read or write, a trace number and the settings array. The
                        // reply is two header words plus 14 settings. For a read, e.Tag becomes a
                        // new array of all 16 words including the headers, so the settings start
                        // at index 2; for a write, e.Tag is the caller's array unchanged.
                        var cmdPara = (object[])obj;
                        var rwCode = (CFG_RW)cmdPara[0];
                        var traceNumber = (ushort)cmdPara[1];
                        var setPara = (ushort[])cmdPara[2];
                        if ((cmdPara != null) && (3 == cmdPara.Length))
                        {
                            var rspPara = new List<object>();
                            rspPara.Add((ushort)0);
                            rspPara.Add((ushort)0);
                            for (int i = 0; i < 14; i++)
                            {
                                rspPara.Add((ushort)0);
                            }

                            nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                            if (rwCode == CFG_RW.READ)
                            {
                                setPara = new ushort[rspPara.Count];
                                for (int i = 0; i < rspPara.Count; i++)
                                {
                                    setPara[i] = (ushort)rspPara[i];
                                }
                            }

                            e.Tag = setPara;
                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.TRACE_CONFIGURE:
                    {
                        var nRet1 = false;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.MECH_ANALYSIS_PARA_RD:
                    {
                        var nRet1 = false;
                        // obj is the parameter list, with one uint slot per item after two header
                        // words. The same list comes back in e.Tag with EquipmentValue filled.
                        // Filling depends on the status slot alone.
                        var analysisParamList = (List<MechAnalysisParam>)obj;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        for (int i = 0; i < analysisParamList.Count; i++)
                        {
                            rspParam.Add((uint)0);
                        }

                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);
                        var ret = (ushort)rspParam[0];
                        if (ret == 0)
                        {
                            byte num = 2;
                            foreach (var item in analysisParamList)
                            {
                                // Each item takes the next slot in list order, and items with an
                                // unlisted DataType still advance num. INT16 keeps the low two
                                // bytes of the uint, so 0x0000FFFF becomes -1. UINT16 goes through
                                // Convert.ToUInt16, which throws OverflowException above 65535.
                                // UINT32 is used as is.
                                switch (item.DataType)
                                {
                                    case "INT16":
                                        var temp = BitConverter.GetBytes((uint)rspParam[num]);
                                        item.EquipmentValue = BitConverter.ToInt16(temp, 0);
                                        break;
                                    case "UINT16":
                                        item.EquipmentValue = Convert.ToUInt16(rspParam[num]);
                                        break;
                                    case "UINT32":
                                        item.EquipmentValue = (uint)rspParam[num];
                                        break;
                                }

                                num++;
                            }
                        }
                        else
                        {
                            // Statuses 1 and 2 throw from this method, so e.Tag, bResult and
                            // AutoEvent are not written on those paths. Other nonzero statuses
                            // complete e with the parse result.
                            if (ret == 1)
                            {
                                nRet1 = false;
                                throw new Exception("机械特性分析参数读取起始序号错误！");
                            }

                            if (ret == 2)
                            {
                                nRet1 = false;
                                throw new Exception("机械特性分析参数读取数量错误!");
                            }
                        }

                        e.Tag = analysisParamList;
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.ENCODER_CMD:
                    {
                        var nRet1 = false;
                        // obj holds the encoder command and which encoder. For a fault read, the
                        // uint in slot 2 is cast to ENCODER_ERR_CODE and stored for encoder 1 or
                        // 2. Other commands only report whether the reply parsed.
                        var cmdPara = (object[])obj;
                        var code = (ENCODER_CODE)(cmdPara[0]);
                        var encoderId = (ENCODER_ID)(cmdPara[1]);
                        if ((cmdPara != null) && (2 == cmdPara.Length))
                        {
                            var rspPara = new List<object>();
                            rspPara.Add((ushort)0);
                            rspPara.Add((ushort)0);
                            rspPara.Add((uint)0);
                            nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                            if (nRet1)
                            {
                                if (code == ENCODER_CODE.FAULT_READ)
                                {
                                    if (encoderId == ENCODER_ID.ENCODER1)
                                    {
                                        Data.EncErr1 = (ENCODER_ERR_CODE)(uint)rspPara[2];
                                    }

                                    if (encoderId == ENCODER_ID.ENCODER2)
                                    {
                                        Data.EncErr2 = (ENCODER_ERR_CODE)(uint)rspPara[2];
                                    }
                                }
                            }

                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }

                        break;
                    }
                case CMD.EEPROM_RW:
                    {
                        var nRet1 = false;
                        // obj is the EEPROM sub-command. The init, write, clear and reset codes
                        // expect only the two header words. Codes not listed in the switch report
                        // false without parsing.
                        var code = (EVM_CODE)obj;
                        var rspPara = new List<object>();
                        rspPara.Add((ushort)0);
                        rspPara.Add((ushort)0);
                        switch (code)
                        {
                            case EVM_CODE.INIT_EEPROM:
                            case EVM_CODE.WRITE_WORD:
                            case EVM_CODE.WRITE_DWORD:
                            case EVM_CODE.CLEAR_HIS_TIME:
                            case EVM_CODE.RESET_POS_VALUE:
                            case EVM_CODE.RESET_FAULT_CONFIG:
                                nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                                break;
                            case EVM_CODE.READ_PAGE:
                                // The loop runs 32 times, for i from 0 to 31, adding one word slot
                                // per pass after the two headers.
                                for (int i = 0; i <= 31; i++)
                                {
                                    rspPara.Add((ushort)0);
                                }

                                nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                                if (nRet1)
                                {
                                    //读到的一页(32字)按低字节在前存入Data.EEPROM，供EEPROM窗口显示
                                    Data.EEPROM.Clear();
                                    for (int i = 2; i < rspPara.Count; i++)
                                    {
                                        Data.EEPROM.AddRange(BitConverter.GetBytes((ushort)rspPara[i]));
                                    }
                                }
                                break;
                            // The encoder origin offset arrives as two words after the headers, in
                            // slots 2 and 3.
                            case EVM_CODE.Read_encoder_origin_offset:
                                rspPara.Add((ushort)0);
                                rspPara.Add((ushort)0);
                                nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                                if (nRet1)
                                {
                                    if (!Directory.Exists(@"C:\ProgramData\Encoder"))
                                    {
                                        DirectoryInfo directoryInfo = Directory.CreateDirectory(@"C:\ProgramData\Encoder");
                                    }

                                    // Slot 3 is printed before slot 2, giving eight hex digits:
                                    // 0x0001 and 0x1234 give 00011234. The result is serialized as
                                    // a JSON string, quotes included, and replaces any existing
                                    // file content.
                                    var str = JsonConvert.SerializeObject(Convert.ToUInt16(rspPara[3]).ToString("X4") + Convert.ToUInt16(rspPara[2]).ToString("X4"), Formatting.Indented);
                                    File.WriteAllText(@"C:\ProgramData\Encoder\Encoder.dat", str);
                                }

                                break;
                            case EVM_CODE.Write_encoder_origin_offset:
                                rspPara.Add((ushort)0);
                                rspPara.Add((ushort)0);
                                nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                                break;
                            default:
                                nRet1 = false;
                                break;
                        }

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.SEARCH:
                    {
                        var nRet1 = false;
                        // The search reply holds a 32-character and a 16-character text field and
                        // a uint, parsed from index 0. Nothing is stored; only whether the reply
                        // parsed is reported.
                        var rspPara = new List<object>();
                        rspPara.Add(new string(' ', 32));
                        rspPara.Add(new string(' ', 16));
                        rspPara.Add((uint)0);
                        nRet1 = ConvertRespsonData(arg, ref rspPara, -1);
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.MECH_ANALYSIS_DATA_RD:
                    {
                        var nRet1 = false;
                        // obj is the float array to fill, with one float slot per element after
                        // two header words, and it is returned through e.Tag. Status 0 with a good
                        // parse copies slot i + 2 into element i. Statuses 1 to 3 log an error and
                        // report false.
                        var analysis = (float[])obj;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        for (int i = 0; i < analysis.Length; i++)
                        {
                            rspParam.Add((float)0);
                        }

                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);
                        var ret = (ushort)rspParam[0];
                        if (nRet1 && ret == 0)
                        {
                            for (int i = 0; i < analysis.Length; i++)
                            {
                                analysis[i] = (float)rspParam[i + 2];
                            }

                            nRet1 = true;
                        }
                        else if (ret == 1)
                        {
                            nRet1 = false;
                            Logger.Error("机械特性分析数据读取,类型选择错误！");
                        }
                        else if (ret == 2)
                        {
                            nRet1 = false;
                            Logger.Error("机械特性分析数据读取,数据块选择错误!");
                        }
                        else if (ret == 3)
                        {
                            nRet1 = false;
                            Logger.Error("机械特性分析数据读取,当前时刻不允许读取!");
                        }

                        e.Tag = analysis;
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.FW_PROGRAM:
                    {
                        var nRet1 = false;
                        var code = (FW_PRG_CODE)obj;
                        var rspPara = new List<object>();
                        // For every code, including CLOSE_PORT, bResult ends up as the result of
                        // parsing the two header words, because the assignment below replaces the
                        // earlier true.
                        if (code == FW_PRG_CODE.CLOSE_PORT)
                        {
                            nRet1 = true;
                        }

                        rspPara.Add((ushort)0);
                        rspPara.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspPara, 0);
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.ERRTABLE_PARA_WR:
                    {
                        var nRet1 = false;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);

                        // Parse failure and statuses 1 and 2 throw, which leaves e unsignalled.
                        // Status 0 completes e with true, and so does any other status.
                        if (nRet1)
                        {
                            var ret = (ushort)rspParam[0];
                            if (ret == 0)
                            {
                                nRet1 = true;
                            }
                            else if (ret == 1)
                            {
                                nRet1 = false;
                                throw new Exception("禁止写入，请先解除写禁止！");
                            }
                            else if (ret == 2)
                            {
                                nRet1 = false;
                                throw new Exception("写入参数失败!");
                            }
                        }
                        else
                        {
                            throw new Exception("接收数据解析失败！");
                        }

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.ERRTABLE_PARA_RD:
                    {
                        var nRet1 = false;
                        var cmdPara = (object[])obj;
                        // obj holds the table parameter selector and a default value.
                        // START_POSITION and POINT_INTERVAL come back as a float, other selectors
                        // as a uint. e.Tag gets the parsed value on status 0 and keeps the default
                        // when the parse fails; a nonzero status throws.
                        var wrSel = (ERRTABLE_WR_SEL)cmdPara[0];
                        var rdValue = ((object)cmdPara[1]);
                        if ((cmdPara != null) && (2 == cmdPara.Length))
                        {
                            var rspParam = new List<object>();
                            rspParam.Add((ushort)0);
                            rspParam.Add((ushort)0);
                            if (wrSel == ERRTABLE_WR_SEL.START_POSITION || wrSel == ERRTABLE_WR_SEL.POINT_INTERVAL)
                            {
                                rspParam.Add((float)0);
                            }
                            else
                            {
                                rspParam.Add((uint)0);
                            }

                            nRet1 = ConvertRespsonData(arg, ref rspParam, 0);
                            if (nRet1)
                            {
                                var ret = (ushort)rspParam[0];
                                if (ret == 0)
                                {
                                    rdValue = rspParam[2];
                                }
                                else
                                {
                                    throw new Exception("指令执行失败！");
                                }
                            }

                            e.Tag = rdValue;
                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.ERRTABLE_DATA_WR:
                    {
                        var nRet1 = false;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);

                        // Same outcome rules as ERRTABLE_PARA_WR: an exception on parse failure or
                        // on status 1 or 2, and true otherwise.
                        if (nRet1)
                        {
                            var ret = (ushort)rspParam[0];
                            if (ret == 0)
                            {
                                nRet1 = true;
                            }
                            else if (ret == 1)
                            {
                                nRet1 = false;
                                throw new Exception("禁止写入，请先解除写禁止！");
                            }
                            else if (ret == 2)
                            {
                                nRet1 = false;
                                throw new Exception("写入参数失败!");
                            }
                        }
                        else
                        {
                            throw new Exception("接收数据解析失败！");
                        }

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.BLOCK_DATA_READ:
                    {
                        var nRet1 = false;
                        var cmdPara = (object[])obj;
                        // obj holds the block type and a sub-code. SpliteBlockData splits the
                        // frame into pieces, each with its own rxd bytes and a BlockValue array. A
                        // null result leaves bResult false.
                        var code = (BLOCK_CODE)(cmdPara[0]);
                        var subCode = (BLOCK_SUBCODE)(cmdPara[1]);
                        if ((cmdPara != null) && (2 == cmdPara.Length))
                        {
                            var rspPara = new List<object>();

                            var mulRxd = SpliteBlockData(arg);
                            if (mulRxd != null)
                            {
                                for (int i = 0; i < mulRxd.Count; i++)
                                {
                                    if (CheckReceiveData(arg, mulRxd[i].rxd) != 0)
                                    {
                                        continue;
                                    }
                                }
                            }

                            if (mulRxd != null)
                            {
                                switch (code)
                                {
                                    // Trace values from all pieces are appended, in piece order,
                                    // to the cleared Data.Trace.OriginalValue. ConvTraceData's
                                    // return value then becomes bResult.
                                    case BLOCK_CODE.TRACE:
                                        Data.Trace.OriginalValue.Clear();
                                        for (int i = 0; i < mulRxd.Count; i++)
                                        {
                                            for (int j = 0; j < mulRxd[i].BlockValue.Length; j++)
                                            {
                                                rspPara.Add((int)mulRxd[i].BlockValue[j]);
                                                Data.Trace.OriginalValue.Add((Int32)mulRxd[i].BlockValue[j]);
                                            }
                                        }

                                        nRet1 = ConvTraceData();
                                        break;
                                    // Fault traces take the same path into Data.FailureTrace, with
                                    // ConvFailtTraceData deciding bResult. Any other block code
                                    // leaves bResult false.
                                    case BLOCK_CODE.FAULT:
                                        Data.FailureTrace.OriginalValue.Clear();
                                        for (int i = 0; i < mulRxd.Count; i++)
                                        {
                                            for (int j = 0; j < mulRxd[i].BlockValue.Length; j++)
                                            {
                                                rspPara.Add((int)mulRxd[i].BlockValue[j]);
                                                Data.FailureTrace.OriginalValue.Add((Int32)mulRxd[i].BlockValue[j]);
                                            }
                                        }

                                        nRet1 = ConvFailtTraceData();
                                        break;
                                }
                            }

                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.DEBUG_WR:
                    {
                        var nRet1 = false;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);
                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.DEBUG_RD:
                    {
                        var nRet1 = false;
                        // obj holds addresses, per-value size codes and a clear flag. Sixteen
                        // ulong slots are parsed from index 0, and only the first min(number of
                        // size codes, 16) are kept.
                        var cmdPar = (object[])obj;
                        var code = (uint[])cmdPar[0];
                        var dataSize = (ushort[])cmdPar[1];
                        var isClear = (bool)cmdPar[2];
                        if ((cmdPar != null) && (3 == cmdPar.Length))
                        {
                            var rspPara = new List<object>();
                            for (int i = 0; i < 16; i++)
                            {
                                rspPara.Add((ulong)0);
                            }

                            nRet1 = ConvertRespsonData(arg, ref rspPara, -1);

                            // Without the clear flag, new values are appended to lsDebugReadValue,
                            // so several reads accumulate in one list. The append runs whether or
                            // not the parse succeeded.
                            if (isClear)
                            {
                                lsDebugReadValue.Clear();
                            }

                            for (int i = 0; i < Math.Min(dataSize.Length, rspPara.Count); i++)
                            {
                                // The low nibble of each size code picks the mask: 0 keeps one
                                // byte, 1 two bytes, 2 four bytes, and 3 or above all eight. A
                                // size code of 0x21 applied to 0x12345678 keeps 0x5678.
                                switch (dataSize[i] & 0x0F)
                                {
                                    case 0: lsDebugReadValue.Add((ulong)rspPara[i] & 0x00000000000000FF); break;
                                    case 1: lsDebugReadValue.Add((ulong)rspPara[i] & 0x000000000000FFFF); break;
                                    case 2: lsDebugReadValue.Add((ulong)rspPara[i] & 0x00000000FFFFFFFF); break;
                                    case 3: lsDebugReadValue.Add((ulong)rspPara[i]); break;
                                    default: lsDebugReadValue.Add((ulong)rspPara[i]); break;
                                }
                            }

                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.ERRTABLE_DATA_RD:
                    {
                        var nRet1 = false;
                        var cmdPara = (object[])obj;
                        // obj holds the table indexes and the float array to fill. One float slot
                        // per index follows the two header words, and table must be at least as
                        // long as index. A nonzero status throws; otherwise e.Tag returns the
                        // filled table.
                        var index = (ushort[])cmdPara[0];
                        var table = (float[])cmdPara[1];

                        if ((cmdPara != null) && (2 == cmdPara.Length))
                        {
                            var rspParam = new List<object>();
                            rspParam.Add((ushort)0);
                            rspParam.Add((ushort)0);
                            foreach (var i in index)
                            {
                                rspParam.Add((float)0);
                            }

                            nRet1 = ConvertRespsonData(arg, ref rspParam, 0);

                            if (nRet1)
                            {
                                var ret = (ushort)rspParam[0];
                                if (ret != 0)
                                {
                                    nRet1 = false;
                                    throw new Exception("读取误差补偿表数据失败！");
                                }

                                for (int i = 0; i < index.Count(); i++)
                                {
                                    table[i] = (float)rspParam[i + 2];
                                }
                            }

                            e.Tag = table;
                            e.bResult = nRet1;
                            e.AutoEvent.Set();
                            break;
                        }
                        break;
                    }
                case CMD.ALM_HIS_CLR:
                    {
                        var nRet1 = false;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
                case CMD.DO_CTRL:
                    {
                        var nRet1 = false;
                        var rspParam = new List<object>();
                        rspParam.Add((ushort)0);
                        rspParam.Add((ushort)0);
                        nRet1 = ConvertRespsonData(arg, ref rspParam, 0);

                        e.bResult = nRet1;
                        e.AutoEvent.Set();
                        break;
                    }
            }
        }
    }
}
