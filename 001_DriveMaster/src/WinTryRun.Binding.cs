/*
 * BindingData fills _lsTabItems with the trial-run tabs of the drive _cdx. Six fixed modes each
 * get a TabItemTemplate over Data.TryRun, a picture, three monitor rows and ButtonCommand entries
 * whose Tag names the action and whose Visibility decides whether it shows. When the device type's
 * first field is CDS7L, the two torque tabs are renamed. If the trial-run database is new enough
 * for the device's communication letter, _ExtendedMode and paramAddr are set and a
 * compensation-measurement tab and a homing tab are appended. The drive's Svr, Mon, TryRun and
 * Info data must be loaded before this runs.
 */
namespace DriveMaster
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using global::DorveDor;
    using static global::DorveDor.Enums;
    using static global::DorveDor.Property;

    #endregion

    /// <summary>
    /// WinTryRun.xaml 的交互逻辑
    /// </summary>
    public partial class WinTryRun : Window
    {
        /// <summary>
        /// 绑定数据到视图
        /// </summary>
        private void BindingData()
        {
            var arr = Enum.GetValues(typeof(TRIAL_RUN_GROUP));
            // The order here fixes each tab's index n (0 to 5), which is passed to TabItemTemplate
            // and used to pick the tab's picture from imageCfg. The two tabs added later use
            // indexes 6 and 7.
            TRIAL_RUN_GROUP[] rglist = {
                                     TRIAL_RUN_GROUP.简易速度模式 , TRIAL_RUN_GROUP.编程速度模式, TRIAL_RUN_GROUP.正弦波速度模式, TRIAL_RUN_GROUP.编程转矩模式, TRIAL_RUN_GROUP.正弦波转矩模式, TRIAL_RUN_GROUP.点到点位置模式
            };
            string[] headerCfg = {"Simple Velocity Mode", "Programming Velocity Mode", "Sine Wave Velocity Mode",
                                     "Programming torque Mode", "Sine wave torque Mode", "Point-to-point position Mode"};

            // Entry n is the picture of rglist[n]. The loop below reads only the first six
            // entries.
            string[] imageCfg = { "/Src/Img/SimpleSpeed.png", "/Src/Img/ProgramSpeed.png", "/Src/Img/SinSpeed.png",
                        "/Src/Img/ProgramTorque.png","/Src/Img/SinTorque.png","/Src/Img/Point2Point.png" ,"",""};
            // True when dbName contains "7L" anywhere. It is passed to every tab and makes the
            // position-clear buttons visible. The later tests for "CDS7L" are stricter: a Contains
            // check on dbName for the torque parameter, and an exact match on the device type for
            // the extended tabs.
            var is7L = false;
            if (_cdx.dbName.Contains("7L"))
            {
                is7L = true;
            }
            // Set when the first byte of servo parameter 51's ByteSet is 3. The same byte is
            // tested again to reorder the simple speed tab, to choose the torque parameter and to
            // choose paramAddr. The millimetre conversion further down tests it for 12 instead.
            var pos0Direct = false;
            if (_cdx.Data.Svr[51].ByteSet[0] == 3)
            {
                pos0Direct = true;
            }
            for (var n = 0; n < rglist.Length; n++)
            {
                // Every tab gets the whole Data.TryRun list together with its own index, its group
                // and the two flags above.
                var tabitem = new TabItemTemplate(n, rglist[n], _cdx.Data.TryRun, is7L, pos0Direct);
                tabitem.ImagePath = imageCfg[n];
                if (rglist[n] == TRIAL_RUN_GROUP.简易速度模式)
                {
                    // With that byte at 3, the fourth parameter row moves to the top: rows a, b,
                    // c, d, e become d, a, b, c, e. LsTRD must hold at least four rows at this
                    // point.
                    if (_cdx.Data.Svr[51].ByteSet[0] == 3)
                    {
                        // paramData is the same object that is removed and then reinserted, not a
                        // copy, so its bindings stay intact.
                        var paramData = tabitem.LsTRD[3];
                        tabitem.LsTRD.Remove(paramData);
                        tabitem.LsTRD.Insert(0, paramData);
                    }
                    // Mon[26] is the drive's own monitor object, so this row is that same
                    // instance. The next two rows are new objects identified only by Number, title
                    // and unit; they are not entries of Data.Mon. All six fixed tabs add these
                    // same three rows.
                    tabitem.MonitorDataCollection.Add(_cdx.Data.Mon[26]);
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 58, Title = Properties.Res.Helper.速度反馈值, Unit = "r/min" });
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 71, Title = Properties.Res.Helper.转矩实际值, Unit = "‰" });
                    // In the three speed tabs, each button Name is the group's enum text plus "_"
                    // and the action, for example 简易速度模式_write. Tag holds the action alone.
                    var btnWrite = new ButtonCommand()
                    {
                        Name = string.Format("{0}_write", rglist[n]),
                        Content = Properties.Resources.写入,
                        Tag = "write"
                    };
                    tabitem.ButtonCollection.Add(btnWrite);

                    // In this tab and in both programming tabs, start is hidden while servo
                    // enable, forward and reverse show. The sine tabs and point-to-point do the
                    // reverse: start shows and servo enable is hidden.
                    var btnStart = new ButtonCommand()
                    {
                        Name = string.Format("{0}_start", rglist[n]),
                        Content = Properties.Resources.启动,
                        Tag = "start",
                        Visibility = Visibility.Collapsed
                    };
                    tabitem.ButtonCollection.Add(btnStart);

                    ButtonCommand bc = new ButtonCommand()
                    {
                        Name = string.Format("{0}_servo", rglist[n]),
                        Content = Properties.Resources.伺服使能,
                        Tag = "servo"
                    };
                    // Servo enable is visible in this tab, as the start-hidden rule above
                    // requires.
                    tabitem.ButtonCollection.Add(bc);

                    ButtonCommand bc2 = new ButtonCommand()
                    {
                        Name = string.Format("{0}_forward", rglist[n]),
                        Content = Properties.Resources.正转,
                        Tag = "forward"
                    };
                    tabitem.ButtonCollection.Add(bc2);

                    ButtonCommand bc3 = new ButtonCommand()
                    {
                        Name = string.Format("{0}_reverse", rglist[n]),
                        Content = Properties.Resources.反转,
                        Tag = "reverse"
                    };
                    tabitem.ButtonCollection.Add(bc3);

                    ButtonCommand bcpositionClear = new ButtonCommand()
                    {
                        Name = string.Format("{0}_positionclear", rglist[n]),
                        Content = Properties.Res.Helper.位置实际值清零,
                        Tag = "positionclear"
                    };
                    // Position clear is shown only when dbName contains "7L". Every tab built in
                    // this method repeats this rule.
                    bcpositionClear.Visibility = is7L ? Visibility.Visible : Visibility.Collapsed;

                    tabitem.ButtonCollection.Add(bcpositionClear);

                    //连续运行图标
                    ButtonCommand bc4 = new ButtonCommand()
                    {
                        Name = string.Format("{0}_continuerun", rglist[n]),
                        Content = Properties.Resources.连续运行,
                        Tag = "continuerun",
                        TypeControl = "checkbox"
                    };
                    // Only the simple speed tab gets this continuous-run entry. Through
                    // TypeControl it is shown as a checkbox, not a button.
                    tabitem.ButtonCollection.Add(bc4);

                    ButtonCommand bc5 = new ButtonCommand()
                    {
                        Name = string.Format("{0}_faltreset", rglist[n]),
                        Content = Properties.Resources.故障清除,
                        Tag = "faltreset",
                        Visibility = Visibility.Collapsed,
                    };
                    // Fault clear starts hidden in every tab, and nothing in this method makes it
                    // visible.
                    tabitem.ButtonCollection.Add(bc5);
                }
                else if (rglist[n] == TRIAL_RUN_GROUP.编程速度模式)
                {
                    // The programming speed tab is the simple one without the row reordering and
                    // without continuous run.
                    tabitem.MonitorDataCollection.Add(_cdx.Data.Mon[26]);
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 58, Title = Properties.Res.Helper.速度反馈值, Unit = "r/min" });
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 71, Title = Properties.Res.Helper.转矩实际值, Unit = "‰" });
                    var btnWrite = new ButtonCommand()
                    {
                        Name = string.Format("{0}_write", rglist[n]),
                        Content = Properties.Resources.写入,
                        Tag = "write"
                    };
                    tabitem.ButtonCollection.Add(btnWrite);

                    var btnStart = new ButtonCommand()
                    {
                        Name = string.Format("{0}_start", rglist[n]),
                        Content = Properties.Resources.启动,
                        Tag = "start",
                        Visibility = Visibility.Collapsed,
                    };
                    tabitem.ButtonCollection.Add(btnStart);

                    ButtonCommand bc = new ButtonCommand()
                    {
                        Name = string.Format("{0}_servo", rglist[n]),
                        Content = Properties.Resources.伺服使能,
                        Tag = "servo"
                    };
                    tabitem.ButtonCollection.Add(bc);

                    ButtonCommand bc2 = new ButtonCommand()
                    {
                        Name = string.Format("{0}_forward", rglist[n]),
                        Content = Properties.Resources.正转,
                        Tag = "forward"
                    };
                    tabitem.ButtonCollection.Add(bc2);

                    ButtonCommand bc3 = new ButtonCommand()
                    {
                        Name = string.Format("{0}_reverse", rglist[n]),
                        Content = Properties.Resources.反转,
                        Tag = "reverse"
                    };
                    tabitem.ButtonCollection.Add(bc3);

                    ButtonCommand bcpositionClear = new ButtonCommand()
                    {
                        Name = string.Format("{0}_positionclear", rglist[n]),
                        Content = Properties.Res.Helper.位置实际值清零,
                        Tag = "positionclear"
                    };
                    bcpositionClear.Visibility = is7L ? Visibility.Visible : Visibility.Collapsed;
                    tabitem.ButtonCollection.Add(bcpositionClear);

                    ButtonCommand bc5 = new ButtonCommand()
                    {
                        Name = string.Format("{0}_faltreset", rglist[n]),
                        Content = Properties.Resources.故障清除,
                        Tag = "faltreset",
                        Visibility = Visibility.Collapsed,
                    };
                    tabitem.ButtonCollection.Add(bc5);
                }
                else if (rglist[n] == TRIAL_RUN_GROUP.正弦波速度模式)
                {
                    // The sine speed tab differs from the programming speed tab only in which of
                    // start and servo enable is visible.
                    tabitem.MonitorDataCollection.Add(_cdx.Data.Mon[26]);
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 58, Title = Properties.Res.Helper.速度反馈值, Unit = "r/min" });
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 71, Title = Properties.Res.Helper.转矩实际值, Unit = "‰" });
                    var btnWrite = new ButtonCommand()
                    {
                        Name = string.Format("{0}_write", rglist[n]),
                        Content = Properties.Resources.写入,
                        Tag = "write"
                    };
                    tabitem.ButtonCollection.Add(btnWrite);

                    var btnStart = new ButtonCommand()
                    {
                        Name = string.Format("{0}_start", rglist[n]),
                        Content = Properties.Resources.启动,
                        Tag = "start",
                    };
                    tabitem.ButtonCollection.Add(btnStart);

                    ButtonCommand bc = new ButtonCommand()
                    {
                        Name = string.Format("{0}_servo", rglist[n]),
                        Content = Properties.Resources.伺服使能,
                        Tag = "servo",
                        Visibility = Visibility.Collapsed,
                    };
                    tabitem.ButtonCollection.Add(bc);

                    ButtonCommand bc2 = new ButtonCommand()
                    {
                        Name = string.Format("{0}_forward", rglist[n]),
                        Content = Properties.Resources.正转,
                        Tag = "forward"
                    };
                    tabitem.ButtonCollection.Add(bc2);

                    ButtonCommand bc3 = new ButtonCommand()
                    {
                        Name = string.Format("{0}_reverse", rglist[n]),
                        Content = Properties.Resources.反转,
                        Tag = "reverse"
                    };
                    tabitem.ButtonCollection.Add(bc3);

                    ButtonCommand bcpositionClear = new ButtonCommand()
                    {
                        Name = string.Format("{0}_positionclear", rglist[n]),
                        Content = Properties.Res.Helper.位置实际值清零,
                        Tag = "positionclear"
                    };
                    bcpositionClear.Visibility = is7L ? Visibility.Visible : Visibility.Collapsed;
                    tabitem.ButtonCollection.Add(bcpositionClear);

                    ButtonCommand bc5 = new ButtonCommand()
                    {
                        Name = string.Format("{0}_faltreset", rglist[n]),
                        Content = Properties.Resources.故障清除,
                        Tag = "faltreset",
                        Visibility = Visibility.Collapsed,
                    };
                    tabitem.ButtonCollection.Add(bc5);
                }
                else if (rglist[n] == TRIAL_RUN_GROUP.编程转矩模式)
                {
                    // The torque tabs list one servo parameter. It is Svr[324] when dbName
                    // contains "CDS7L" and the byte tested for pos0Direct is 3; otherwise it is
                    // Svr[147].
                    if (_cdx.dbName.Contains("CDS7L") && _cdx.Data.Svr[51].ByteSet[0] == 3)
                    {
                        tabitem.ServoParamCollection.Add(_cdx.Data.Svr[324]);
                    }
                    else
                    {
                        tabitem.ServoParamCollection.Add(_cdx.Data.Svr[147]);
                    }

                    tabitem.MonitorDataCollection.Add(_cdx.Data.Mon[26]);
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 58, Title = Properties.Res.Helper.速度反馈值, Unit = "r/min" });
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 71, Title = Properties.Res.Helper.转矩实际值, Unit = "‰" });
                    // IsEnableCheck is set on ServoParamCollection[0]. That is the parameter added
                    // above, provided the template added none of its own.
                    tabitem.ServoParamCollection[0].IsEnableCheck = true;

                    // From the programming torque tab on, buttons carry the bare group text as
                    // Name, so within one tab they share a Name and only Tag tells them apart.
                    // Position clear keeps the "<group>_positionclear" form.
                    var btnWrite = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.编程转矩模式.ToString(),
                        Content = Properties.Resources.写入,
                        Tag = "write"
                    };
                    tabitem.ButtonCollection.Add(btnWrite);

                    var btnStart = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.编程转矩模式.ToString(),
                        Content = Properties.Resources.启动,
                        Tag = "start",
                        Visibility = Visibility.Collapsed
                    };
                    tabitem.ButtonCollection.Add(btnStart);

                    ButtonCommand bc = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.编程转矩模式.ToString(),
                        Content = Properties.Resources.伺服使能,
                        Tag = "servo"
                    };
                    tabitem.ButtonCollection.Add(bc);

                    ButtonCommand bc2 = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.编程转矩模式.ToString(),
                        Content = Properties.Resources.正转,
                        Tag = "forward"
                    };
                    tabitem.ButtonCollection.Add(bc2);

                    ButtonCommand bc3 = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.编程转矩模式.ToString(),
                        Content = Properties.Resources.反转,
                        Tag = "reverse"
                    };
                    tabitem.ButtonCollection.Add(bc3);

                    ButtonCommand bcpositionClear = new ButtonCommand()
                    {
                        Name = string.Format("{0}_positionclear", rglist[n]),
                        Content = Properties.Res.Helper.位置实际值清零,
                        Tag = "positionclear"
                    };
                    bcpositionClear.Visibility = is7L ? Visibility.Visible : Visibility.Collapsed;
                    tabitem.ButtonCollection.Add(bcpositionClear);

                    ButtonCommand bc5 = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.编程转矩模式.ToString(),
                        Content = Properties.Resources.故障清除,
                        Tag = "faltreset",
                        Visibility = Visibility.Collapsed,
                    };
                    tabitem.ButtonCollection.Add(bc5);
                }
                else if (rglist[n] == TRIAL_RUN_GROUP.正弦波转矩模式)
                {
                    // Same parameter choice as the programming torque tab: Svr[324] or Svr[147].
                    if (_cdx.dbName.Contains("CDS7L") && _cdx.Data.Svr[51].ByteSet[0] == 3)
                    {
                        tabitem.ServoParamCollection.Add(_cdx.Data.Svr[324]);
                    }
                    else
                    {
                        tabitem.ServoParamCollection.Add(_cdx.Data.Svr[147]);
                    }
                    tabitem.MonitorDataCollection.Add(_cdx.Data.Mon[26]);
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 58, Title = Properties.Res.Helper.速度反馈值, Unit = "r/min" });
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 71, Title = Properties.Res.Helper.转矩实际值, Unit = "‰" });
                    tabitem.ServoParamCollection[0].IsEnableCheck = true;

                    var btnWrite = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.正弦波转矩模式.ToString(),
                        Content = Properties.Resources.写入,
                        Tag = "write"
                    };
                    tabitem.ButtonCollection.Add(btnWrite);

                    var btnStart = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.正弦波转矩模式.ToString(),
                        Content = Properties.Resources.启动,
                        Tag = "start",
                    };
                    tabitem.ButtonCollection.Add(btnStart);

                    ButtonCommand bc = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.正弦波速度模式.ToString(),
                        Content = Properties.Resources.伺服使能,
                        Tag = "servo",
                        Visibility = Visibility.Collapsed,
                    };
                    tabitem.ButtonCollection.Add(bc);

                    ButtonCommand bc2 = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.正弦波转矩模式.ToString(),
                        Content = Properties.Resources.正转,
                        Tag = "forward"
                    };
                    tabitem.ButtonCollection.Add(bc2);

                    ButtonCommand bc3 = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.正弦波转矩模式.ToString(),
                        Content = Properties.Resources.反转,
                        Tag = "reverse"
                    };
                    tabitem.ButtonCollection.Add(bc3);

                    ButtonCommand bcpositionClear = new ButtonCommand()
                    {
                        Name = string.Format("{0}_positionclear", rglist[n]),
                        Content = Properties.Res.Helper.位置实际值清零,
                        Tag = "positionclear"
                    };
                    bcpositionClear.Visibility = is7L ? Visibility.Visible : Visibility.Collapsed;
                    tabitem.ButtonCollection.Add(bcpositionClear);

                    ButtonCommand bc5 = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.正弦波转矩模式.ToString(),
                        Content = Properties.Resources.故障清除,
                        Tag = "faltreset",
                        Visibility = Visibility.Collapsed,
                    };
                    tabitem.ButtonCollection.Add(bc5);
                }
                else if (rglist[n] == TRIAL_RUN_GROUP.点到点位置模式)
                {
                    // Point-to-point position adds no servo parameter here. Its start button is
                    // visible and servo enable is hidden, as in the sine tabs.
                    tabitem.MonitorDataCollection.Add(_cdx.Data.Mon[26]);
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 58, Title = Properties.Res.Helper.速度反馈值, Unit = "r/min" });
                    tabitem.MonitorDataCollection.Add(new MonitorData { Number = 71, Title = Properties.Res.Helper.转矩实际值, Unit = "‰" });
                    var btnWrite = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.点到点位置模式.ToString(),
                        Content = Properties.Resources.写入,
                        Tag = "write"
                    };
                    tabitem.ButtonCollection.Add(btnWrite);

                    var btnStart = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.点到点位置模式.ToString(),
                        Content = Properties.Resources.启动,
                        Tag = "start"
                    };
                    tabitem.ButtonCollection.Add(btnStart);

                    ButtonCommand bc = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.点到点位置模式.ToString(),
                        Content = Properties.Resources.伺服使能,
                        Tag = "servo",
                        Visibility = Visibility.Collapsed,
                    };
                    tabitem.ButtonCollection.Add(bc);

                    ButtonCommand bc2 = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.点到点位置模式.ToString(),
                        Content = Properties.Resources.正转,
                        Tag = "forward"
                    };
                    tabitem.ButtonCollection.Add(bc2);

                    ButtonCommand bc3 = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.点到点位置模式.ToString(),
                        Content = Properties.Resources.反转,
                        Tag = "reverse"
                    };
                    tabitem.ButtonCollection.Add(bc3);

                    ButtonCommand bcpositionClear = new ButtonCommand()
                    {
                        Name = string.Format("{0}_positionclear", rglist[n]),
                        Content = Properties.Res.Helper.位置实际值清零,
                        Tag = "positionclear"
                    };
                    bcpositionClear.Visibility = is7L ? Visibility.Visible : Visibility.Collapsed;
                    tabitem.ButtonCollection.Add(bcpositionClear);

                    ButtonCommand bc5 = new ButtonCommand()
                    {
                        Name = TRIAL_RUN_GROUP.点到点位置模式.ToString(),
                        Content = Properties.Resources.故障清除,
                        Tag = "faltreset",
                        Visibility = Visibility.Collapsed,
                    };
                    tabitem.ButtonCollection.Add(bc5);
                }

                // Each tab is added only after its rows and buttons are set, and the tabs go in
                // rglist order.
                _lsTabItems.Add(tabitem);
            }

            // Without a device type, only the six fixed tabs exist.
            var deviceType = _cdx.Data.Info.ID.DeviceType.Value;
            if (deviceType != null)
            {
                // The type is read as dash-separated fields. Field 0 is the family compared with
                // "CDS7L", and the first character of field 3 picks the version threshold.
                // "CDS7L-A-B-E2" gives cmd "CDS7L" and com 'E'. A type with fewer than four
                // fields, or with an empty fourth field, throws here.
                var list = deviceType.Split('-');
                var cmd = list[0];
                char com = list[3][0];
                // An exact match, unlike the Contains tests on dbName above.
                if (cmd == "CDS7L")
                {
                    // Both tabs were added by the loop, so FirstOrDefault finds them. Only their
                    // Header text changes.
                    _lsTabItems.Where(t => t.Group == TRIAL_RUN_GROUP.编程转矩模式).FirstOrDefault().Header = Properties.Res.Helper.编程电流模式;
                    _lsTabItems.Where(t => t.Group == TRIAL_RUN_GROUP.正弦波转矩模式).FirstOrDefault().Header = Properties.Res.Helper.正弦波电流模式;
                    var dat = _cdx.Data.Info.DbVersion.TrialRunDatabase.Replace("V", "");
                    Version ddc = new Version(dat);
                    Version des = null;
                    if (com == 'E')
                    {
                        des = new Version("1.0.0.4");
                    }
                    else if (com == 'U')
                    {
                        des = new Version("1.0.0.1");
                    }
                    if (ddc >= des)
                    {
                        // _ExtendedMode is set before the TryRun check, so it is true even when
                        // TryRun is empty and only the homing tab gets added.
                        _ExtendedMode = true;
                        // Index 6 follows the six fixed tabs. Visible is set to true explicitly.
                        var m15TabItem = new TabItemTemplate(6, TRIAL_RUN_GROUP.误差补偿测量模式, _cdx.Data.TryRun, is7L, pos0Direct);
                        m15TabItem.Visible = true;
                        if (_cdx.Data.TryRun.Count > 0)
                        {
                            // paramAddr lists positions in TryRun. The two arrays differ only in
                            // element 4 (51 or 34), chosen by the same byte as pos0Direct.
                            // Elements 5 and 6 (35 and 38) are used further down as values of the
                            // Index property, not as positions.
                            if (_cdx.Data.Svr[51].ByteSet[0] == 3)
                            {
                                paramAddr = new int[] { 1, 25, 32, 33, 51, 35, 38, 40, 41, 43, 44, 45, 47 };
                            }
                            else
                            {
                                paramAddr = new int[] { 1, 25, 32, 33, 34, 35, 38, 40, 41, 43, 44, 45, 47 };
                            }
                            // Each row is a DeepClone, so renaming, rescaling or presetting it
                            // below leaves the shared Data.TryRun entry of the other tabs
                            // untouched. ElementAt counts positions and throws past the end of the
                            // list. Rows go in this order: positions 51 or 34, then 33, 32, 40,
                            // 41, 47, 44 and 25, then Index 1, 45, 35 and 38.
                            var direction = _cdx.Data.TryRun.ElementAt(paramAddr[4]).DeepClone();
                            if (direction != null)
                            {
                                m15TabItem.LsTRD.Add(direction);
                            }
                            else
                            {

                            }
                            var direction2 = _cdx.Data.TryRun.ElementAt(paramAddr[3]).DeepClone();
                            if (direction2 != null)
                            {
                                m15TabItem.LsTRD.Add(direction2);
                            }
                            else
                            {

                            }
                            var direction3 = _cdx.Data.TryRun.ElementAt(paramAddr[2]).DeepClone();
                            if (direction3 != null)
                            {
                                m15TabItem.LsTRD.Add(direction3);
                            }
                            else
                            {

                            }

                            var CompensationEnable = _cdx.Data.TryRun.ElementAt(paramAddr[7]).DeepClone();
                            if (CompensationEnable != null)
                            {
                                m15TabItem.LsTRD.Add(CompensationEnable);
                            }
                            else
                            {

                            }

                            var ratio = _cdx.Data.TryRun.ElementAt(paramAddr[8]).DeepClone();
                            if (ratio != null)
                            {
                                m15TabItem.LsTRD.Add(ratio);
                            }
                            else
                            {

                            }

                            // This is the clone at position 47. The millimetre conversion below
                            // also rescales its text fields when present.
                            var CompensationTimes = _cdx.Data.TryRun.ElementAt(paramAddr[12]).DeepClone();
                            if (CompensationTimes != null)
                            {
                                m15TabItem.LsTRD.Add(CompensationTimes);
                            }
                            else
                            {

                            }
                            var ctrlMode = _cdx.Data.TryRun.ElementAt(paramAddr[10]).DeepClone();
                            if (ctrlMode != null)
                            {
                                // The description list is rebuilt from Desc, one entry per line:
                                // "a\nb" gives two entries. A null Desc leaves the list empty.
                                ctrlMode.LsDesc.Clear();
                                ctrlMode.Desc?.Split('\n').ToList().ForEach(d =>
                                {
                                    ctrlMode.LsDesc.Add(d);
                                });
                                // The control mode row is added before the start position row,
                                // whose visibility depends on it.
                                m15TabItem.LsTRD.Add(ctrlMode);
                            }
                            else
                            {

                            }

                            var startposition = _cdx.Data.TryRun.ElementAt(paramAddr[1]).DeepClone();//起始位置
                            if (startposition != null)
                            {
                                // Name[0] is replaced on the clone only, with fixed text rather
                                // than a resource string.
                                startposition.Name[0] = "规划起始绝对位置";
                                m15TabItem.LsTRD.Add(startposition);
                                // The start position row shows only when the control mode's Value
                                // is 1. This is decided once here, from the value at build time.
                                if (ctrlMode != null && ctrlMode.Value == 1)
                                {
                                    startposition.IsVisibile = Visibility.Visible;
                                }
                                else
                                {
                                    startposition.IsVisibile = Visibility.Collapsed;
                                }
                                
                            }
                            // Looked up by the Index property, not by position like the rows
                            // above. The clone is renamed and its description list rebuilt the
                            // same way as the control mode's.
                            var sMode = _cdx.Data.TryRun.ToList().Find(x => x.Index == 1).DeepClone();
                            if (sMode != null)
                            {
                                sMode.Name[0] = "起始方向";
                                sMode.LsDesc.Clear();
                                sMode.Desc?.Split('\n').ToList().ForEach(d =>
                                {
                                    sMode.LsDesc.Add(d);
                                });
                                m15TabItem.LsTRD.Add(sMode);
                            }
                            // Also found by the Index property (45) and added unchanged.
                            var per0 = _cdx.Data.TryRun.ToList().Find(x => x.Index == 45).DeepClone();
                            if (per0 != null)
                            {
                                m15TabItem.LsTRD.Add(per0);
                            }
                            else
                            {
                            }
                            // paramAddr[5] is 35 in both arrays. This clone is renamed and its
                            // Value preset to 10; its sValueSet is left as cloned.
                            var circlepoint = _cdx.Data.TryRun.ToList().Find(x => x.Index == paramAddr[5]).DeepClone();//单次循环步长数
                            if (circlepoint != null)
                            {
                                circlepoint.Name[0] = "单次循环步长数";
                                circlepoint.Value = 10;
                                m15TabItem.LsTRD.Add(circlepoint);
                            }

                            // paramAddr[6] is 38 in both arrays.
                            var circledistance = _cdx.Data.TryRun.ToList().Find(x => x.Index == paramAddr[6]).DeepClone();//步长距离
                            if (circledistance != null)
                            {
                                circledistance.Name[0] = "步长距离";
                                // The step distance is preset to 1000 in Value, and the edit text
                                // sValueSet becomes "1000".
                                circledistance.Value = 1000;
                                circledistance.sValueSet = string.Format("{0}", circledistance.Value);
                                m15TabItem.LsTRD.Add(circledistance);
                            }
                            // With the byte at 12, start position, step distance and the
                            // compensation row are shown in mm: their text values are multiplied
                            // by Svr[20].Value and divided by 1,000,000. For example, sVmax
                            // "3000000" with Svr[20].Value 2000 becomes 6000. The step distance
                            // text becomes Svr[20].Value / 1000, which is the preset 1000 put
                            // through the same factor (2000 gives 2). Its Value stays 1000.
                            if (_cdx.Data.Svr[51].ByteSet[0] == 12)
                            {
                                // min and max are computed from the original limits before those
                                // are overwritten further down. Every parsed field must hold a
                                // whole number for long.Parse.
                                var min = (long.Parse(startposition.sVmin) * _cdx.Data.Svr[20].Value / 1000000L).ToString();
                                var max = (long.Parse(startposition.sVmax) * _cdx.Data.Svr[20].Value / 1000000L).ToString();
                                startposition.Unit = "mm";
                                circledistance.Unit = "mm";
                                if (CompensationTimes != null)
                                {
                                    CompensationTimes.Unit = "mm";
                                }
                                // sValue is converted first and then copied into sValueSet, so the
                                // edit field starts from the converted value.
                                startposition.sValue = (long.Parse(startposition.sValue) * _cdx.Data.Svr[20].Value / 1000000L).ToString();
                                startposition.sValueSet = startposition.sValue;
                                circledistance.sValue = (_cdx.Data.Svr[20].Value / 1000L).ToString();
                                circledistance.sValueSet = circledistance.sValue;
                                startposition.sVmin = min;
                                startposition.sVmax = max;
                                if (CompensationTimes != null)
                                {
                                    // The compensation row's limits and value get the same factor
                                    // as the start position.
                                    var perMin = (long.Parse(CompensationTimes.sVmin) * _cdx.Data.Svr[20].Value / 1000000L).ToString();
                                    var perMax = (long.Parse(CompensationTimes.sVmax) * _cdx.Data.Svr[20].Value / 1000000L).ToString();
                                    CompensationTimes.sValue = (long.Parse(CompensationTimes.sValue) * _cdx.Data.Svr[20].Value / 1000000L).ToString();
                                    CompensationTimes.sValueSet = CompensationTimes.sValue;
                                    CompensationTimes.sVmin = perMin;
                                    CompensationTimes.sVmax = perMax;
                                }
                            }
                            // Three status rows for the measurement: steps left in the current
                            // cycle, cycles left, and the current state.
                            m15TabItem.DeviationCompensateParamCollection.Add(new DeviationCompensateStatus { Title = "当前循环剩余步长:" });
                            m15TabItem.DeviationCompensateParamCollection.Add(new DeviationCompensateStatus { Title = "剩余循环次数:" });
                            m15TabItem.DeviationCompensateParamCollection.Add(new DeviationCompensateStatus { Title = "当前状态" });

                            // This tab's buttons are write, return to start (reback), start,
                            // cancel, position clear and a hidden fault clear. All are named with
                            // the bare group text.
                            var btnWrite = new ButtonCommand()
                            {
                                Name = TRIAL_RUN_GROUP.误差补偿测量模式.ToString(),
                                Content = Properties.Resources.写入,
                                Tag = "write"
                            };
                            m15TabItem.ButtonCollection.Add(btnWrite);

                            var btnreback = new ButtonCommand()
                            {
                                Name = TRIAL_RUN_GROUP.误差补偿测量模式.ToString(),
                                Content = Properties.Res.Helper.回起始位置,
                                Tag = "reback"
                            };
                            m15TabItem.ButtonCollection.Add(btnreback);

                            var btnStart = new ButtonCommand()
                            {
                                Name = TRIAL_RUN_GROUP.误差补偿测量模式.ToString(),
                                Content = Properties.Resources.开始,
                                Tag = "start"
                            };
                            m15TabItem.ButtonCollection.Add(btnStart);
                            ButtonCommand bc4 = new ButtonCommand()
                            {
                                Name = TRIAL_RUN_GROUP.误差补偿测量模式.ToString(),
                                Content = Properties.Resources.取消,
                                Tag = "cancel"
                            };
                            m15TabItem.ButtonCollection.Add(bc4);

                            ButtonCommand bcpositionClear = new ButtonCommand()
                            {
                                Name = TRIAL_RUN_GROUP.误差补偿测量模式.ToString(),
                                Content = Properties.Res.Helper.位置实际值清零,
                                Tag = "positionclear"
                            };
                            bcpositionClear.Visibility = is7L ? Visibility.Visible : Visibility.Collapsed;
                            m15TabItem.ButtonCollection.Add(bcpositionClear);

                            ButtonCommand bc5 = new ButtonCommand()
                            {
                                Name = TRIAL_RUN_GROUP.误差补偿测量模式.ToString(),
                                Content = Properties.Resources.故障清除,
                                Tag = "faltreset",
                                Visibility = Visibility.Collapsed,
                            };
                            m15TabItem.ButtonCollection.Add(bc5);
                            // The compensation tab is added only when TryRun has entries. The
                            // homing tab below is added either way.
                            _lsTabItems.Add(m15TabItem);
                        }
                        // Homing tab, index 7. It shows Mon[0] and servo parameters 9 to 12.
                        var m16TabItem = new TabItemTemplate(7, TRIAL_RUN_GROUP.寻原点模式, _cdx.Data.TryRun, is7L, pos0Direct);
                        if (_cdx.Data.Mon.Count > 0)
                        {
                            // Mon[0] is added only when the monitor list has entries.
                            m16TabItem.MonitorDataCollection.Add(_cdx.Data.Mon[0]);
                        }
                        // This check only rules out an empty list. Indexes 9 to 12 need at least
                        // 13 entries.
                        if (_cdx.Data.Svr.Count > 0)
                        {
                            // This edits the drive's shared Svr[9], not a clone. Its choices are
                            // cleared and refilled with "1" to "37", so building again does not
                            // pile up duplicates, and every view bound to Svr[9] sees the new
                            // list.
                            _cdx.Data.Svr[9].Items?.Clear();
                            for (int n = 0; n < 37; n++)
                            {
                                _cdx.Data.Svr[9].Items?.Add(string.Format("{0}", n + 1));
                            }
                            m16TabItem.ServoParamCollection.Add(_cdx.Data.Svr[9]);
                            // The tooltip is the Remark in brackets: a Remark of "abc" gives
                            // "[abc]". An empty Remark gives an empty tooltip. The same rule
                            // applies to parameters 11 and 12.
                            _cdx.Data.Svr[10].ToolTip = _cdx.Data.Svr[10].Remark.Length > 0 ? "[" + _cdx.Data.Svr[10].Remark + "]" : "";
                            m16TabItem.ServoParamCollection.Add(_cdx.Data.Svr[10]);
                            _cdx.Data.Svr[11].ToolTip = _cdx.Data.Svr[11].Remark.Length > 0 ? "[" + _cdx.Data.Svr[11].Remark + "]" : "";
                            m16TabItem.ServoParamCollection.Add(_cdx.Data.Svr[11]);

                            _cdx.Data.Svr[12].ToolTip = _cdx.Data.Svr[12].Remark.Length > 0 ? "[" + _cdx.Data.Svr[12].Remark + "]" : "";
                            m16TabItem.ServoParamCollection.Add(_cdx.Data.Svr[12]);
                        }

                        // Homing buttons are write, start, cancel, position clear (shown when
                        // dbName contains "7L") and a hidden fault clear.
                        var btnWrite2 = new ButtonCommand()
                        {
                            Name = TRIAL_RUN_GROUP.寻原点模式.ToString(),
                            Content = Properties.Resources.写入,
                            Tag = "write"
                        };
                        m16TabItem.ButtonCollection.Add(btnWrite2);

                        var btnStart2 = new ButtonCommand()
                        {
                            Name = TRIAL_RUN_GROUP.寻原点模式.ToString(),
                            Content = Properties.Resources.开始,
                            Tag = "start"
                        };
                        m16TabItem.ButtonCollection.Add(btnStart2);
                        ButtonCommand bcCancel2 = new ButtonCommand()
                        {
                            Name = TRIAL_RUN_GROUP.寻原点模式.ToString(),
                            Content = Properties.Resources.取消,
                            Tag = "cancel"
                        };
                        m16TabItem.ButtonCollection.Add(bcCancel2);

                        ButtonCommand bcpositionClear2 = new ButtonCommand()
                        {
                            Name = TRIAL_RUN_GROUP.寻原点模式.ToString(),
                            Content = Properties.Res.Helper.位置实际值清零,
                            Tag = "positionclear"
                        };
                        bcpositionClear2.Visibility = is7L ? Visibility.Visible : Visibility.Collapsed;
                        m16TabItem.ButtonCollection.Add(bcpositionClear2);

                        ButtonCommand bcReset2 = new ButtonCommand()
                        {
                            Name = TRIAL_RUN_GROUP.寻原点模式.ToString(),
                            Content = Properties.Resources.故障清除,
                            Tag = "faltreset",
                            Visibility = Visibility.Collapsed,
                        };
                        m16TabItem.ButtonCollection.Add(bcReset2);

                        // Added after the compensation tab, whenever that one was built.
                        _lsTabItems.Add(m16TabItem);
                    }
                }
                else
                {

                }
            }
        }
    }
}
