/*
 * Handles clicks on the trial-run panel's buttons. Position clear and fault reset are matched by
 * Tag on any tab; every other action branches on the selected tab's Group and then on the button's
 * Tag or label. Most device changes write an entry of the trial-run table through _cdx.TrialRun
 * and read it back, counting the step as done only when the read value equals the one written.
 * After each step, labels and IsEnabled flags in SelectedTabItem.ButtonCollection are switched, so
 * the next click takes the opposite branch. Homing and error-compensation runs poll the device in
 * loops that stop when 取消 clears IsLoopDeviationCompensate.
 */
using DorveDor;
using static DorveDor.Enums;
using static DorveDor.Property;
using DriveMaster.Properties.Res;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DriveMaster
{
	public partial class WinTryRun : Window
	{
		/// <summary>
		/// Returns false when sender is not a Button or when a branch returns early after a failed
		/// check or readback, and true after the closing table refresh. The tag-based position
		/// clear and fault reset return true straight away and skip that refresh. Exceptions from
		/// int.Parse and from the throws in the 误差补偿测量模式 write branch are not caught here and leave
		/// the method.
		/// </summary>
		private async Task<bool> TrialRun_Click(object sender)
		{
			// Shared by every step of a branch. A write/readback pair raises it to true only when
			// the device accepted the write and the read-back value matches, and later steps in
			// the same branch see the value left by earlier ones.
			bool result = false;
			// Holds the integer sent in the current write so the readback can be compared with it;
			// it is reused across loop items.
			int value_tmp;
				if (sender is Button)
				{
					Button temp_Button = sender as Button;
					// The button's DataContext supplies Tag and Content: Tag picks the action, and
					// Content, the current label, picks the direction of the toggle actions.
					ButtonCommand bc = temp_Button.DataContext as ButtonCommand;
					// Position clear is handled ahead of the Group switch, so it behaves the same
					// on every tab.
					if (bc.Tag.Equals("positionclear"))
					{
						// Refused while the motor state is 出力中. The same check and write appear
						// again under 寻原点模式 and 误差补偿测量模式, where the button is matched by its
						// label.
						if (_cdx.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中)
						{
							MessageBox.Show(Helper.伺服使能中位置实际值清零失败);
							return false;
						}
						// The text of monitor entry 26 is parsed and written back as temporary
						// servo parameter 0x07, and a non-integer text makes int.Parse throw out
						// of this method. The uint cast keeps the bit pattern, so -5 is sent as
						// 4294967291.
						int temp_value = int.Parse(_cdx.Data.Mon[26].ValueText);
						bool rst = await _cdx.ServoParamaterWrite(PRM_WR_CODE.TEMP, 0x07, (uint)temp_value);
						if (!rst)
						{
							MessageBox.Show(Helper.位置实际值清零失败);
						}
						// Returns true even after a failed write once the message is shown; the
						// final table refresh is skipped.
						return true;
					}
					// Fault reset is also tag-based and does not depend on the selected tab's
					// Group.
					if (bc.Tag.Equals("faltreset"))
					{
						// Sent at High priority with an empty argument string.
						bool bResult = await _cdx.ServoCommand
						(
							SERVO_CODE.FAULT_RESET,
							SERVO_SUBCODE.CLEAR_FLAG,
							"",
							CommunicationProtocol.CommandPriorityLevel.High
						);
						// A failed reset only shows a message; the write button stays as it was.
						if (!bResult)
						{
							MessageBox.Show
							(
								messageBoxText: Properties.Resources.故障清除失败0,
								caption: Properties.Resources.操作提示,
								button: MessageBoxButton.OKCancel
							);
						}
						else
						{
							// The write button is re-enabled only when the monitor no longer
							// reports the 故障 state after a successful reset.
							if (_cdx.Data.MonSta.CIA402.Sta != Monitor_CiA402Sta.STA.故障)
							{
								SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = true;
							}
						}
						return true;
					}
					// A null SelectedTabItem gives a null group, which skips the switch; the table
					// refresh below still runs.
					TRIAL_RUN_GROUP? group = SelectedTabItem?.Group;
					if (group != null)
					{
						switch (group)
						{
							// These five groups share one action set chosen by the button's Tag.
							// start or servo toggles entry 0x1f, forward and reverse toggle entry
							// 0x01, and write sends the tab's parameters.
							case TRIAL_RUN_GROUP.编程转矩模式:
							case TRIAL_RUN_GROUP.正弦波转矩模式:
							case TRIAL_RUN_GROUP.编程速度模式:
							case TRIAL_RUN_GROUP.正弦波速度模式:
							case TRIAL_RUN_GROUP.点到点位置模式:
								string tag = bc?.Tag as string;
								switch (tag)
								{
									case "start":
									case "servo":
										// Set before any write and left set whether or not the
										// toggle succeeds.
										isBtn_ServoEnableClick = true;
										// The label decides the direction: 伺服使能 or 启动 enables by
										// writing 1 to entry 0x1f. 伺服禁止 or 停止, checked below on
										// the Button's own Content, disables by writing 0.
										if (bc.Content.Equals(Properties.Res.Helper.伺服使能) || bc.Content.Equals(Properties.Res.Helper.启动))
										{
											// Writes 1, then reads the entry back. result becomes
											// true only when both transfers report bResult and the
											// read value is 1; a null response counts as failure
											// through the ?? false.
											CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x1f, 0x01, 0x01);
											Logger.Info($"TrialRunWrite: {0x1f}. {_cdx.Data.TryRun.ElementAt(0x1f).Name[0]}, Value:{1}, Sta:{data?.bResult}");
											if (data?.bResult ?? false)
											{
												data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x1f, 0x01);
												Logger.Info($"TrialRunRead: {0x1f}. {_cdx.Data.TryRun.ElementAt(0x1f).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x1f).Value}, Sta:{data?.bResult}");
												if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x1f).Value == 1)
												{
													result = true;
												}
											}
											// On success the label flips to its stop form, write
											// is locked and the direction buttons are unlocked, so
											// the write action is unavailable until the drive is
											// disabled again.
											if (result)
											{
												if (bc.Content.Equals(Properties.Res.Helper.启动))
												{
													bc.Content = Properties.Res.Helper.停止;
												}
												if (bc.Content.Equals(Properties.Res.Helper.伺服使能))
												{
													bc.Content = Properties.Res.Helper.伺服禁止;
												}
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = true;
											}
											else
											{
												// A failed enable leaves every label and button
												// state unchanged.
												MessageBox.Show(Properties.Resources.试运行控制启动失败, Properties.Resources.操作提示, MessageBoxButton.OKCancel);
											}
										}
										else if (temp_Button.Content.Equals(Properties.Res.Helper.伺服禁止) || temp_Button.Content.Equals(Properties.Res.Helper.停止))
										{
											// Disabling mirrors the enable path: write 0, read
											// back, and require the value 0.
											CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x1f, 0x01, 0x00);
											Logger.Info($"TrialRunWrite: {0x1f}. {_cdx.Data.TryRun.ElementAt(0x1f).Name[0]}, Value:{0}, Sta:{data?.bResult}");
											if (data?.bResult ?? false)
											{
												data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x1f, 0x01);
												Logger.Info($"TrialRunRead: {0x1f}. {_cdx.Data.TryRun.ElementAt(0x1f).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x1f).Value}, Sta:{data?.bResult}");
												if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x1f).Value == 0)
												{
													result = true;
												}
											}
											if (result)
											{
												if (bc.Content.Equals(Properties.Res.Helper.伺服禁止))
												{
													bc.Content = Properties.Res.Helper.伺服使能;
													// If either direction button does not show its idle
													// label, a jog is still marked as running. Entry
													// 0x01 is then written 0 and read back, and both
													// labels are reset to 正转 and 反转 when result is true.
													if (SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().Content != Properties.Res.Helper.正转
														|| SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().Content != Properties.Res.Helper.反转)
													{
														data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x01, 0x01, 0x00);
														Logger.Info($"TrialRunWrite: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{0}, Sta:{data?.bResult}");
														if (data?.bResult ?? false)
														{
															data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x01, 0x01);
															Logger.Info($"TrialRunRead: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x01).Value}, Sta:{data?.bResult}");
															if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x01).Value == 0)
															{
																result = true;
															}
														}
														if (result)
														{
															SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().Content = Properties.Res.Helper.正转;
															SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().Content = Properties.Res.Helper.反转;
														}
													}
												}
												// The 停止 label returns to 启动 for the start-button
												// form of the same toggle.
												if (bc.Content.Equals(Properties.Res.Helper.停止))
												{
													bc.Content = Properties.Res.Helper.启动;
												}
												// After disabling, write is available again and both
												// direction buttons stay locked until the next
												// enable.
												bc.IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = false;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = false;
												// In point-to-point mode the selector text in entry
												// 39 decides which pair is editable. Text containing
												// "0:" unlocks entries 25 and 26 and locks 37 and
												// 38, text containing "1:" does the reverse, and any
												// other text leaves all four unchanged.
												if (SelectedTabItem?.Group == TRIAL_RUN_GROUP.点到点位置模式)
												{
													if (_cdx.Data.TryRun.ElementAt(39).sValueSet.Contains("0:"))
													{
														_cdx.Data.TryRun.ElementAt(25).IsEnabled = true;
														_cdx.Data.TryRun.ElementAt(26).IsEnabled = true;
														_cdx.Data.TryRun.ElementAt(37).IsEnabled = false;
														_cdx.Data.TryRun.ElementAt(38).IsEnabled = false;
													}
													else if (_cdx.Data.TryRun.ElementAt(39).sValueSet.Contains("1:"))
													{
														_cdx.Data.TryRun.ElementAt(25).IsEnabled = false;
														_cdx.Data.TryRun.ElementAt(26).IsEnabled = false;
														_cdx.Data.TryRun.ElementAt(37).IsEnabled = true;
														_cdx.Data.TryRun.ElementAt(38).IsEnabled = true;
													}
												}
											}
											else
											{
												// A failed disable keeps the current label, so the
												// next click on this button tries the disable again.
												MessageBox.Show(Properties.Resources.试运行控制停止失败, Properties.Resources.操作提示, MessageBoxButton.OKCancel);
											}
										}
										break;

									case "forward":
										#region MyRegion
										// Forward jogs by writing 1 to entry 0x01, and the same
										// button then stops the jog by writing 0. The reverse
										// button is locked while a forward jog runs, so only one
										// direction can be started from the panel at a time.
										if (bc.Content.Equals(Properties.Res.Helper.正转))
										{
											CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x01, 0x01, 0x01);
											Logger.Info($"TrialRun: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{1}, Sta:{data?.bResult}");

											if (data?.bResult ?? false)
											{
												data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x01, 0x01);
												Logger.Info($"TrialRunRead: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x01).Value}, Sta:{data?.bResult}");
												// The readback must equal 1 for the jog to count as
												// started.
												if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x01).Value == 1)
												{
													result = true;
												}
											}
											// On success the label becomes 停止, so the next click
											// on this button takes the stop branch below.
											if (result)
											{
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = false;
												bc.Content = Properties.Res.Helper.停止;
											}
											else
											{
												MessageBox.Show(Properties.Resources.试运行正转设置失败, Properties.Resources.操作提示, MessageBoxButton.OKCancel);
											}
										}
										else if (bc.Content.Equals(Properties.Res.Helper.停止))
										{
											// TrialRun手动停止命令1->0
											CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x01, 0x01, 0x00);
											Logger.Info($"TrialRunWrite: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{0}, Sta:{data?.bResult}");
											if (data?.bResult ?? false)
											{
												data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x01, 0x01);
												Logger.Info($"TrialRunRead: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x01).Value}, Sta:{data?.bResult}");
												if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x01).Value == 0)
												{
													result = true;
												}
											}
											if (result)
											{
												// Stopping re-enables reverse and restores the 正转
												// label; write stays locked, as it was during the
												// jog.
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = true;
												bc.Content = Properties.Res.Helper.正转;
											}
											else
											{
												MessageBox.Show(Properties.Resources.试运行停止设置失败, Properties.Resources.操作提示, MessageBoxButton.OKCancel);
											}
										}
										#endregion
										break;
									case "reverse":
										// Reverse uses the same entry 0x01 as forward, with the
										// value -1. The entry therefore takes 1 from the forward
										// button, -1 from this one and 0 to stop.
										if (bc.Content.Equals(Properties.Res.Helper.反转))
										{
											CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x01, 0x01, -1);
											Logger.Info($"TrialRunWrite: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{-1}, Sta:{data?.bResult}");
											if (data?.bResult ?? false)
											{
												data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x01, 0x01);
												Logger.Info($"TrialRunRead: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x01).Value}, Sta:{data?.bResult}");
												// The jog counts as started only when the readback
												// is -1.
												if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x01).Value == -1)
												{
													result = true;
												}
											}
											if (result)
											{
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
												// Forward is locked while the reverse jog runs,
												// mirroring the lock on reverse in the forward
												// branch.
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = false;
												bc.IsEnabled = true;
												bc.Content = Properties.Res.Helper.停止;
											}
											else
											{
												MessageBox.Show(Properties.Resources.试运行反转设置失败, Properties.Resources.操作提示, MessageBoxButton.OKCancel);
											}
										}
										else if (bc.Content.Equals(Properties.Res.Helper.停止))
										{
											// TrialRun手动停止命令1->0
											CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x01, 0x01, 0x00);
											Logger.Info($"TrialRunWrite: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{0}, Sta:{data?.bResult}");
											if (data?.bResult ?? false)
											{
												data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x01, 0x01);
												Logger.Info($"TrialRunRead: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x01).Value}, Sta:{data?.bResult}");
												if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x01).Value == 0)
												{
													result = true;
												}
											}
											if (result)
											{
												// Stopping reverse unlocks both direction buttons,
												// which undoes the forward lock set when the reverse
												// jog started.
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
												bc.Content = Properties.Res.Helper.反转;
											}
											else
											{
												MessageBox.Show(Properties.Resources.试运行停止设置失败, Properties.Resources.操作提示, MessageBoxButton.OKCancel);
											}
										}
										break;
									// Sends each qualifying row of the tab's LsTRD to the
									// trial-run table, and for the torque groups one servo
									// parameter as well. Afterwards servo and start are unlocked
									// and the direction buttons are locked.
									case "write":
										foreach (var item in SelectedTabItem?.LsTRD)
										{
											if (!item.RW)
												continue;
											// Disabled rows are skipped, except row 37, which is
											// sent even while its IsEnabled is false.
											if (!item.IsEnabled && item.Index != 37)
												continue;

											// Rows 9, 21, 39, 37 and 1 hold text of the form
											// "number:label", and only the number before the first
											// colon is sent. For example, "2:x" splits into "2"
											// and "x", so value_tmp is 2; a non-numeric first part
											// makes Convert.ToInt32 throw.
											if (item.Index == 9
												|| item.Index == 21
												|| item.Index == 39
												|| item.Index == 37
												|| item.Index == 1)
											{
												String[] strArray = item.sValueSet.Split(':');
												value_tmp = Convert.ToInt32(strArray[0]);
												strArray = null;
											}
											else
											{
												// All other rows are converted by GetStringValue(10)
												// and cast to int before sending.
												value_tmp = (int)item.sValueSet.GetStringValue(10);
											}
											// The row's Index is both the write address and the
											// position in _cdx.Data.TryRun used to check the
											// readback.
											CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, item.Index, 0x01, value_tmp);
											Logger.Info($"TrialRunWrite: {item.Index}. {item.Name[0]}, Value:{item.sValueSet}, Sta:{data?.bResult}");
											if (data?.bResult ?? false)
											{
												data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, item.Index, 0x01);
												Logger.Info($"TrialRunRead: {item.Index}. {item.Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(item.Index).Value}, Sta:{data?.bResult}");
												if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(item.Index).Value == value_tmp)
												{
													result = true;
												}
											}
											// If result is still false after a row, the row's
											// first name plus 设置失败 is shown, and neither the
											// remaining rows nor the servo parameter are sent.
											if (!result)
											{
												MessageBox.Show($"{item.Name[0]}{Properties.Resources.设置失败}", Properties.Resources.操作提示, MessageBoxButton.OKCancel);
												return false;
											}
										}
										// Torque groups also carry a servo parameter in
										// ServoParamCollection[0]. It is written as a temporary
										// value and read back with STD_CURRENT from its own
										// address. For example, text "150" gives value_tmp 150,
										// sent as uint 150, and a readback of 150 copies "150"
										// into both StrTmp3 and StrTmp4.
										if (SelectedTabItem?.Group == TRIAL_RUN_GROUP.编程转矩模式 || SelectedTabItem?.Group == TRIAL_RUN_GROUP.正弦波转矩模式)
										{
											value_tmp = (int)SelectedTabItem.ServoParamCollection[0].ValueText.GetStringValue(10);
											ServoParameter sp = SelectedTabItem.ServoParamCollection[0];
											bool rst = await _cdx.ServoParamaterWrite
											(
												PRM_WR_CODE.TEMP,
												sp.Address,
												(uint)value_tmp
											);
											Logger.Info($"ServoParamaterWrite: {sp.Address}. {sp.Name[0]}, Value:{value_tmp}, Sta:{rst}");
											if (rst)
											{
												ushort[] temp_array = new ushort[] { (ushort)sp.Address };
												rst = await _cdx.ServoParamaterRead
												(
													PRM_RD_CODE.STD_CURRENT,
													0x01,
													temp_array
												);
												Logger.Info($"ServoParamaterRead: {sp.Address}. {sp.Name[0]}, Value:{sp.Value}, Sta:{rst}");
												if (rst && sp.Value == value_tmp)
												{
													result = true;
													StrTmp3 = StrTmp4 = string.Format("{0}", value_tmp);
												}
												// IsWriteOk is set to true and straight back to
												// null, so it ends at null. This runs whenever the
												// write was accepted, whether or not the readback
												// matched.
												SelectedTabItem.ServoParamCollection[0].IsWriteOk = true;
												SelectedTabItem.ServoParamCollection[0].IsWriteOk = null;
												temp_array = null;
											}
											if (!result)
											{
												MessageBox.Show($"{sp.Name[0]}{Properties.Resources.设置失败}", Properties.Resources.操作提示, MessageBoxButton.OKCancel);
												return false;
											}
											sp = null;
										}
										// Reached once every row was sent: both enable buttons are
										// unlocked, and the jog buttons stay locked until the
										// drive is enabled.
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = false;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = false;
										break;
								}
								break;
							// Simple speed mode matches on the button label rather than the Tag:
							// 写入 sends rows, while 伺服使能 and 伺服禁止 toggle entry 0x1f.
							case TRIAL_RUN_GROUP.简易速度模式:
								if (bc.Content.Equals(Properties.Resources.写入))
								{
									// Only rows with RW set are sent. IsEnabled is not checked
									// here, and every value goes through GetStringValue(10), with
									// no "number:label" rows.
									foreach (var item in SelectedTabItem?.LsTRD)
									{
										if (!item.RW)
											continue;

										value_tmp = (int)item.sValueSet.GetStringValue(10);
										CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, item.Index, 0x01, value_tmp);
										Logger.Info($"TrialRunWrite: {item.Index}. {item.Name[0]}, Value:{item.sValueSet}, Sta:{data?.bResult}");
										if (data?.bResult ?? false)
										{
											data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, item.Index, 0x01);
											Logger.Info($"TrialRunRead: {item.Index}. {item.Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(item.Index).Value}, Sta:{data?.bResult}");
											// Here result is assigned from the readback
											// comparison, not only raised to true.
											result = (data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(item.Index).Value == value_tmp;
										}
										if (!result)
										{
											MessageBox.Show($"{item.Name[0]}{Properties.Resources.设置失败}", Properties.Resources.操作提示, MessageBoxButton.OKCancel);
											return false;
										}
									}
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = false;
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = false;
								}
								else if (bc.Content.Equals(Properties.Res.Helper.伺服使能))
								{
									bool done = false;
									CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x1f, 0x01, 0x01);
									Logger.Info($"TrialRun: {0x1f}. {_cdx.Data.TryRun.ElementAt(0x1f).Name[0]}, Value:{1}, Sta:{data?.bResult}");
									if (data?.bResult ?? false)
									{
										data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x1f, 0x01);
										Logger.Info($"TrialRunRead: {0x1f}. {_cdx.Data.TryRun.ElementAt(0x1f).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x1f).Value}, Sta:{data?.bResult}");
										result = (data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x1f).Value == 1;
									}
									// On a confirmed enable, continuerun and write are locked, the
									// jog buttons are unlocked, and the label becomes 伺服禁止.
									if (result)
									{
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("continuerun")).FirstOrDefault().IsEnabled = false;
										bc.Content = Properties.Res.Helper.伺服禁止;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = true;
									}
									else
									{
										string str_msg = string.Empty;
										if (!done)
										{
											str_msg = Properties.Resources.试运行控制启动失败 + "\r\n";
										}
										MessageBox.Show(str_msg, Properties.Resources.操作提示, MessageBoxButton.OKCancel);
										str_msg = null;
									}
								}
								else if (bc.Content.Equals(Properties.Res.Helper.伺服禁止))
								{
									// Disabling writes 0 to entry 0x1f and requires a readback of
									// 0, as in the shared modes.
									CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x1f, 0x01, 0x00);
									Logger.Info($"TrialRun: {0x1f}. {_cdx.Data.TryRun.ElementAt(0x1f).Name[0]}, Value:{0}, Sta:{data?.bResult}");
									if (data?.bResult ?? false)
									{
										data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x1f, 0x01);
										Logger.Info($"TrialRunRead: {0x1f}. {_cdx.Data.TryRun.ElementAt(0x1f).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x1f).Value}, Sta:{data?.bResult}");
										if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x1f).Value == 0)
										{
											result = true;
										}
									}
									if (result)
									{
										// After a confirmed disable, continuerun is unlocked
										// again, and _isBtnSetValuable is cleared if continuerun
										// is checked.
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("continuerun")).FirstOrDefault().IsEnabled = true;
										if (SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("continuerun")).FirstOrDefault().IsChecked)
										{
											_isBtnSetValuable = false;
										}
										bc.Content = Properties.Res.Helper.伺服使能;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("servo")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().IsEnabled = false;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().IsEnabled = false;
										// A direction button not showing its idle label means a
										// jog was left marked as running. Entry 0x01 is therefore
										// zeroed and read back before the labels are restored, as
										// in the shared-mode disable.
										if (!SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().Content.Equals(Properties.Res.Helper.正转)
											|| !SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().Content.Equals(Properties.Res.Helper.反转))
										{
											data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x01, 0x01, 0x00);
											Logger.Info($"TrialRunWrite: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{0}, Sta:{data?.bResult}");
											if (data?.bResult ?? false)
											{
												data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x01, 0x01);
												Logger.Info($"TrialRunRead: {0X01}. {_cdx.Data.TryRun.ElementAt(0x01).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x01).Value}, Sta:{data?.bResult}");
												if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x01).Value == 0)
												{
													result = true;
												}
											}
											if (result)
											{
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("forward")).FirstOrDefault().Content = Properties.Res.Helper.正转;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reverse")).FirstOrDefault().Content = Properties.Res.Helper.反转;
											}
										}
									}
									else
									{
										MessageBox.Show(Properties.Resources.试运行控制伺服禁止失败, Properties.Resources.操作提示, MessageBoxButton.OKCancel);
									}
									// Both buttons are reset to LightGray whether or not the
									// disable succeeded; each one is null-checked first.
									if (btnAdd != null)
									{
										btnAdd.Background = Brushes.LightGray;
									}
									if (btnSub != null)
									{
										btnSub.Background = Brushes.LightGray;
									}
								}
								break;
							case TRIAL_RUN_GROUP.寻原点模式:
								// 寻原点模式 writes four servo parameters, then starts the run through
								// entry 0x1f and polls the monitor until it reports completion, a
								// fault state or a cancel.
								if (bc.Content.Equals(Properties.Resources.写入))
								{
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = false;
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = true;
									// The default addresses 9 to 12 are replaced by the addresses
									// of the tab's ServoParamCollection entries, and each value
									// passes through InputParamVerify. Any exception there shows
									// its stack trace and aborts before anything is written.
									int[] param_address = new int[] { 9, 10, 11, 12 };
									int[] param_value = new int[4];
									try
									{
										for (int i = 0; i < SelectedTabItem.ServoParamCollection.Count; i++)
										{
											param_address[i] = SelectedTabItem.ServoParamCollection[i].Address;
											param_value[i] = InputParamVerify(param_address[i], SelectedTabItem.ServoParamCollection[i].ValueText, "");
										}
										SelectedTabItem.ServoParamCollection.ToList().ForEach(s =>
										{
											s.IsWriteOk = true;
											s.IsWriteOk = null;
										});
									}
									catch (Exception e)
									{
										MessageBox.Show(e.StackTrace, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
										return false;
									}
									// Set here and again at 开始; only the 取消 branch clears it.
									IsLoopDeviationCompensate = true;
									try
									{
										// The four parameters are written as CURRENT values in
										// order. The first refusal throws, skips the rest, and in
										// the catch start is unlocked and cancel locked.
										for (int i = 0; i < 4; i++)
										{
											bool rst = await _cdx.ServoParamaterWrite(PRM_WR_CODE.CURRENT, param_address[i], (uint)param_value[i]);
											if (!rst)
											{
												throw new Exception("写入伺服参数失败！");
											}
										}
										// start is unlocked whether the writes succeed or fail.
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
									}
									catch (Exception e)
									{
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = false;
										MessageBox.Show(e.StackTrace, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
									}
									param_address = null;
									param_value = null;
								}
								else if (bc.Content.Equals(Properties.Resources.开始))
								{
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = false;
									// All other tabs are disabled while homing runs. They are
									// re-enabled on completion, in the catch below, or by 取消.
									List<TabItemTemplate> temp_tab_list = lsTabItems.Where(t => t != SelectedTabItem).ToList();
									temp_tab_list.ForEach(t =>
									{
										t.IsEnabled = false;
									});
									// The Loading element is collapsed rather than shown during
									// the wait.
									Loading.Visibility = System.Windows.Visibility.Collapsed;
									IsLoopDeviationCompensate = true;
									try
									{
										CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x1f, 0x01, 0x01);
										// data?.bResult != true treats a null response the same as
										// a refused write.
										if (data?.bResult != true)
										{
											throw new Exception("试运行开始失败！");
										}
										// With an empty monitor list, both the polling loop and
										// the closing write of 0 are skipped.
										if (_cdx.Data.Mon.Count > 0)
										{
											while (true)
											{
												// Each pass waits 250 ms and awaits, so other clicks
												// are handled in between. A 取消 click clears
												// IsLoopDeviationCompensate, and the loop ends at
												// its next check.
												await Task.Delay(250);

												// Completion requires monitor entry 22 to equal 6
												// and the bit returned by GetBit(12) on monitor
												// entry 20 to be 1. Both are read from
												// _cdx.Data.Mon, and no request is issued inside
												// this loop.
												uint sta = _cdx.Data.Mon[22].OriginalValue;
												uint fa = _cdx.Data.Mon[20].OriginalValue.GetBit(12);
												// Only this exit restores cancel, start and the
												// other tabs inside the loop.
												if (sta == 6 && fa == 1)
												{
													SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = false;
													SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
													List<TabItemTemplate> temp_List = lsTabItems.Where(t => t != SelectedTabItem).ToList();
													temp_List.ForEach(t => t.IsEnabled = true);
													break;
												}
												else if (_cdx.Data.MonSta.CIA402.Sta == Monitor_CiA402Sta.STA.故障 || !IsLoopDeviationCompensate)
												{
													break;
												}
											}
											// After any loop exit, entry 0x1f is written back to
											// 0; a refusal throws into the catch below.
											data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x1f, 0x01, 0x00);
											if (data?.bResult != true)
											{
												throw new Exception("试运行开始失败！");
											}
										}
									}
									catch (Exception e)
									{
										// The catch re-enables the other tabs, write and start,
										// locks cancel, and shows the stack trace.
										List<TabItemTemplate> temp_List = lsTabItems.Where(t => t != SelectedTabItem).ToList();
										temp_List.ForEach(t => t.IsEnabled = true);
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = false;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
										MessageBox.Show(e.StackTrace, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
									}
								}
								else if (bc.Content.Equals(Properties.Resources.取消))
								{
									try
									{
										// Buttons and tabs are restored first. The loop flag is
										// then cleared before anything is awaited, so a running
										// poll loop stops at its next check even if the writes
										// below fail.
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = true;
										List<TabItemTemplate> temp_List = lsTabItems.Where(t => t != SelectedTabItem).ToList();
										temp_List.ForEach(t => t.IsEnabled = true);

										IsLoopDeviationCompensate = false;
										// Entry 0x1f and then entry 0x2e are written 0 without
										// readback; the first refusal throws and skips the second.
										CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x1f, 0x01, 0x00);
										if (data?.bResult != true)
										{
											throw new Exception("试运行停止失败！");
										}
										data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x2e, 0x01, 0x00);
										if (data?.bResult != true)
										{
											throw new Exception("停止失败！");
										}
									}
									catch (Exception e)
									{
										MessageBox.Show(e.StackTrace, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
									}
								}
								else if (bc.Content.Equals(Properties.Res.Helper.位置实际值清零))
								{
									// Label-matched copy of the tag-based position clear; unlike
									// that one, it falls through to the table refresh afterwards.
									if (_cdx.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中)
									{
										MessageBox.Show(Helper.伺服使能中位置实际值清零失败);
										return false;
									}
									int temp_value = int.Parse(_cdx.Data.Mon[26].ValueText);
									bool rst = await _cdx.ServoParamaterWrite(PRM_WR_CODE.TEMP, 0x07, (uint)temp_value);
									if (!rst)
									{
										MessageBox.Show(Helper.位置实际值清零失败);
									}
								}

								break;
							case TRIAL_RUN_GROUP.误差补偿测量模式:
								// 误差补偿测量模式 has several label-matched actions: 写入 prepares
								// parameters, 回起始位置 moves to the start position, and 开始 and 取消
								// start and stop the run.
								if (bc.Content.Equals(Properties.Resources.写入))
								{
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = false;
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = true;
									// Before the new parameters are built, entries 0x1f and 0x2e
									// are written 0. A refusal throws an exception that this
									// method does not catch.
									CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x1f, 0x01, 0x00);
									if (data?.bResult != true)
									{
										throw new Exception("试运行停止失败！");
									}
									data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x2e, 0x01, 0x00);
									if (data?.bResult != true)
									{
										throw new Exception("误差补偿开始运行命令停止失败！");
									}
									// param_value has 13 slots matched by position to the
									// paramAddr field, and any slot not filled stays 0.
									int[] param_value = new int[13];
									try
									{
										// Slot 0 takes the number before the colon of a
										// "number:label" text and falls back to the row's Value
										// when there is no colon. A non-numeric prefix makes
										// TryParse yield 0. A paramAddr with no matching row makes
										// First throw into the catch below.
										TrialRunData trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[0]).First();
										List<string> str_list = trd?.sValueSet?.Split(':').ToList();
										int int_value = trd.Value;
										if (str_list?.Count > 1)
										{
											int.TryParse(str_list[0], out int_value);
										}
										param_value[0] = int_value;
										// A slot 0 value of 0 is refused with a message, start is
										// unlocked, and nothing is written.
										if (int_value == 0)
										{
											MessageBox.Show("起始方向需要选择正向或反向！");
											SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
											return false;
										}
										trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[2]).First();
										param_value[2] = InputParamVerify(paramAddr[2], trd?.sValueSet, "");
										// Slot 2 is also kept in _waitingTime, which 回起始位置 later
										// waits as milliseconds after the move, so that branch
										// uses the value left by the last write.
										_waitingTime = param_value[2];
										trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[3]).First();
										param_value[3] = InputParamVerify(paramAddr[3], trd?.sValueSet, "");
										trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[4]).First();
										param_value[4] = InputParamVerify(paramAddr[4], trd?.sValueSet, "");
										trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[5]).First();
										param_value[5] = InputParamVerify(paramAddr[5], trd?.sValueSet, trd?.TitleName);
										trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[7]).First();
										param_value[7] = InputParamVerify(paramAddr[7], trd?.sValueSet, "");
										trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[8]).First();
										param_value[8] = InputParamVerify(paramAddr[8], trd?.sValueSet, "");
										// Slot 9 is fixed at 1.
										param_value[9] = 1;
										// Slot 10 is read the same way as slot 0, but 0 is
										// accepted here.
										trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[10]).First();
										str_list = trd?.sValueSet?.Split(':').ToList();
										int_value = trd.Value;
										if (str_list?.Count > 1)
										{
											int.TryParse(str_list[0], out int_value);
										}
										param_value[10] = int_value;
										trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[11]).First();
										param_value[11] = InputParamVerify(paramAddr[11], trd?.sValueSet, "");
										// The start, end and step slots (1, 12 and 6) depend on
										// byte 0 of servo entry 51. With 3 the texts are verified
										// as entered, with 12 they are scaled first, and with any
										// other value the three slots stay 0.
										if (_cdx.Data.Svr[51].ByteSet[0] == 3)
										{
											trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[1]).First();
											param_value[1] = InputParamVerify(paramAddr[1], trd?.sValueSet, "");
											trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[12]).First();
											param_value[12] = InputParamVerify(paramAddr[12], trd?.sValueSet, "");
											trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[6]).First();
											param_value[6] = InputParamVerify(paramAddr[6], trd?.sValueSet, trd?.TitleName);
										}
										else if (_cdx.Data.Svr[51].ByteSet[0] == 12)
										{
											// In the scaled case each text is parsed, with
											// non-numeric text giving 0, and converted as value *
											// 1000000 / Svr[20].Value. For example, 5 with a
											// divisor of 10000 gives 500. The L suffix makes the
											// product a long, so 5000 * 1000000 = 5,000,000,000
											// does not overflow int. A divisor of 0 throws into
											// the catch below.
											trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[1]).First();
											int_value = trd.Value;
											int.TryParse(trd.sValueSet, out int_value);
											long start_value = int_value * 1000000L / _cdx.Data.Svr[20].Value;
											trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[12]).First();
											int_value = trd.Value;
											int.TryParse(trd.sValueSet, out int_value);
											long end_value = int_value * 1000000L / _cdx.Data.Svr[20].Value;
											trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[6]).First();
											int_value = trd.Value;
											int.TryParse(trd.sValueSet, out int_value);
											long step_value = int_value * 1000000L / _cdx.Data.Svr[20].Value;
											// A step of 0 or less is refused, including one that
											// truncates to 0: for example, 1 * 1000000 / 2000000 =
											// 0.
											if (!(step_value > 0L))
											{
												MessageBox.Show("步长距离的值不在范围之内！");
												return false;
											}
											// The scaled numbers are turned back into text so they
											// pass the same InputParamVerify checks as in the
											// unscaled case.
											param_value[1] = InputParamVerify(paramAddr[1], start_value.ToString(), "");
											param_value[12] = InputParamVerify(paramAddr[12], end_value.ToString(), "");
											trd = SelectedTabItem.LsTRD.Where(x => x.Index == paramAddr[6]).First();
											param_value[6] = InputParamVerify(paramAddr[6], step_value.ToString(), trd.TitleName);
										}
										// Status slot 2 shows 规划未执行 in Khaki until a later branch
										// changes it.
										SelectedTabItem.DeviationCompensateParamCollection[2].Text = "规划未执行";
										SelectedTabItem.DeviationCompensateParamCollection[2].Background = new SolidColorBrush(Colors.Khaki);
										trd = null;
										str_list = null;
									}
									catch (Exception e)
									{
										// Any exception while the values are built shows the stack
										// trace and returns before anything is written.
										MessageBox.Show(e.StackTrace, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
										return false;
									}
									IsLoopDeviationCompensate = true;
									try
									{
										// WriteTrialRunCmd receives paramAddr and param_value
										// together. On true, every row's IsWriteOk passes through
										// true back to null, and reback and start are unlocked; a
										// false return changes nothing here.
										if (await WriteTrialRunCmd(paramAddr, param_value))
										{
											SelectedTabItem.LsTRD.ToList().ForEach(s =>
											{
												s.IsWriteOk = true;
												s.IsWriteOk = null;
											});
											SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reback")).FirstOrDefault().IsEnabled = true;
											SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
										}
									}
									catch (Exception e)
									{
										// On an exception, reback and start are locked and cancel
										// is unlocked, and only the message text, not the stack
										// trace, is shown.
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reback")).FirstOrDefault().IsEnabled = false;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = false;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = true;
										MessageBox.Show(e.Message, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
									}
									param_value = null;
								}
								else if (bc.Content.Equals(Properties.Res.Helper.回起始位置))
								{
									// Moving to the start position requires monitor number 291 to
									// exist with Value 23130; otherwise a message is shown and
									// nothing is sent.
									MonitorData origin_flag = _cdx.Data.Mon.Find(x => x.Number == 291);
									if (origin_flag == null || origin_flag.Value != 23130)
									{
										MessageBox.Show("机械原点未标定，请先进行寻原点操作", Properties.Resources.操作提示, MessageBoxButton.OK);
										return false;
									}
									// The other tabs are disabled for the move, and the finally
									// block below re-enables them once the move's try block is
									// entered.
									List<TabItemTemplate> temp_tab_list = lsTabItems.Where(t => t != SelectedTabItem).ToList();
									temp_tab_list.ForEach(t =>
									{
										t.IsEnabled = false;
									});
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reback")).FirstOrDefault().IsEnabled = false;
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = true;
									SelectedTabItem.DeviationCompensateParamCollection[2].Text = "回起始位置...";
									SelectedTabItem.DeviationCompensateParamCollection[2].Background = new SolidColorBrush(Colors.OrangeRed);
									// Entry 0x2e is written 0 before the move; a refusal shows a
									// message and returns false.
									CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x2e, 0x01, 0x00);
									if (data?.bResult != true)
									{
										MessageBox.Show("误差补偿开始运行命令停止失败！", Properties.Resources.操作提示, MessageBoxButton.OK);
										return false;
									}
									// The Loading element is collapsed and the loop flag set
									// before the move starts; 取消 clears the flag to end the wait.
									Loading.Visibility = System.Windows.Visibility.Collapsed;
									IsLoopDeviationCompensate = true;
									try
									{
										try
										{
											// Entry 0x1f is set to 1, then a fixed 3000 ms wait
											// runs before the first poll.
											await WriteTrialRunCmd(new int[] { 0x1f }, new int[] { 1 });
											await Task.Delay(3000);
											if (_cdx.Data.Mon.Count > 0)
											{
												do
												{
													// Every second, entries 36 and 42 are copied into
													// status slots 0 and 1 as text. The loop stops when
													// monitor number 18 has bit 17 set by GetBit and
													// both entries read 0. It also stops when
													// SelectedTabItem is null, when any of the three
													// items is missing, when the flag is cleared, or
													// when the drive reports 故障.
													TrialRunData trd_36 = _cdx.Data.TryRun.ToList().Find(x => x.Index == 36);
													TrialRunData trd_42 = _cdx.Data.TryRun.ToList().Find(x => x.Index == 42);
													if (SelectedTabItem == null)
													{
														break;
													}
													if (trd_36 != null)
													{
														SelectedTabItem.DeviationCompensateParamCollection[0].Text = trd_36.sValue;
													}
													if (trd_42 != null)
													{
														SelectedTabItem.DeviationCompensateParamCollection[1].Text = trd_42.sValue;
													}
													MonitorData mon_18 = _cdx.Data.Mon.Find(x => x.Number == 18);
													if (mon_18 != null && trd_36 != null && trd_42 != null)
													{
														uint arrived = mon_18.OriginalValue.GetBit(17);
														if (arrived == 1 && trd_36.Value == 0 && trd_42.Value == 0)
														{
															break;
														}
													}
													else
													{
														break;
													}
													await Task.Delay(1000);
													trd_36 = null;
													trd_42 = null;
													mon_18 = null;
												}
												while (IsLoopDeviationCompensate && _cdx.Data.MonSta.CIA402.Sta != Monitor_CiA402Sta.STA.故障);
												// After the loop, _waitingTime milliseconds pass,
												// then entries 0x1f and 0x01 are both written 0,
												// since new int[2] holds two zeros.
												await Task.Delay(_waitingTime);
												await WriteTrialRunCmd(new int[] { 0x1f, 0x01 }, new int[2]);
											}
											// Completion is shown in Lime only if the loop was
											// neither cancelled nor ended in the 故障 state.
											if (IsLoopDeviationCompensate && _cdx.Data.MonSta.CIA402.Sta != Monitor_CiA402Sta.STA.故障)
											{
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reback")).FirstOrDefault().IsEnabled = false;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
												SelectedTabItem.DeviationCompensateParamCollection[2].Text = "规划执行完成";
												SelectedTabItem.DeviationCompensateParamCollection[2].Background = new SolidColorBrush(Colors.Lime);
											}
										}
										catch (Exception e)
										{
											// On an exception, write and cancel are unlocked,
											// reback is locked, and the status shows 规划执行错误 in
											// Khaki.
											SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = true;
											SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reback")).FirstOrDefault().IsEnabled = false;
											SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = true;
											SelectedTabItem.DeviationCompensateParamCollection[2].Text = "规划执行错误";
											SelectedTabItem.DeviationCompensateParamCollection[2].Background = new SolidColorBrush(Colors.Khaki);
											MessageBox.Show(e.Message, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
										}
									}
									finally
									{
										// Runs after success, failure or exception, so the other
										// tabs are re-enabled however the move ends.
										List<TabItemTemplate> temp_List = lsTabItems.Where(t => t != SelectedTabItem).ToList();
										temp_List.ForEach(t => t.IsEnabled = true);
									}
									origin_flag = null;
									data = null;
								}
								else if (bc.Content.Equals(Properties.Resources.开始))
								{
									// Start locks start and write and shows 规划执行中... in OrangeRed
									// before the checks.
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = false;
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = false;
									SelectedTabItem.DeviationCompensateParamCollection[2].Text = "规划执行中...";
									SelectedTabItem.DeviationCompensateParamCollection[2].Background = new SolidColorBrush(Colors.OrangeRed);
									// ElementAt(0x2e) needs index 46, so the table must hold at
									// least 47 entries. A shorter table is reported with 数据库版本不正确
									// and nothing is written.
									if (_cdx.Data.TryRun.Count < 47)
									{
										MessageBox.Show(Helper.数据库版本不正确, Properties.Resources.操作提示, MessageBoxButton.OKCancel);
										return false;
									}
									// Entry 0x2e is written 1 and read back. result is reset to
									// false first, so no earlier value can count as success.
									CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x2e, 0x01, 0x01);
									Logger.Info($"TrialRunWrite: {0X2E}. {_cdx.Data.TryRun.ElementAt(0x2E).Name[0]}, Value:{1}, Sta:{data?.bResult}");
									result = false;
									if (data?.bResult ?? false)
									{
										data = await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0x2e, 0x01);
										Logger.Info($"TrialRunRead: {0X2e}. {_cdx.Data.TryRun.ElementAt(0x2e).Name[0]}, Value:{_cdx.Data.TryRun.ElementAt(0x2e).Value}, Sta:{data?.bResult}");
										if ((data?.bResult ?? false) && _cdx.Data.TryRun.ElementAt(0x2e).Value == 1)
										{
											result = true;
										}
									}
									if (!result)
									{
										MessageBox.Show($"{_cdx.Data.TryRun.ElementAt(0x2e).Name[0]}{Properties.Resources.设置失败}", Properties.Resources.操作提示, MessageBoxButton.OKCancel);
										return false;
									}
									// On success only cancel is unlocked; start and write stay
									// locked until 取消.
									SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = true;
								}
								else if (bc.Content.Equals(Properties.Resources.取消))
								{
									try
									{
										// Cancel restores tabs and buttons, shows 规划执行取消, and
										// clears the loop flag so a running 回起始位置 wait ends. It
										// then writes 0 to entries 0x1f and 0x2e without readback.
										List<TabItemTemplate> temp_List = lsTabItems.Where(t => t != SelectedTabItem).ToList();
										temp_List.ForEach(t => t.IsEnabled = true);
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("write")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("reback")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("start")).FirstOrDefault().IsEnabled = true;
										SelectedTabItem.ButtonCollection.Where(b => b.Tag.Equals("cancel")).FirstOrDefault().IsEnabled = false;
										SelectedTabItem.DeviationCompensateParamCollection[2].Text = "规划执行取消";
										SelectedTabItem.DeviationCompensateParamCollection[2].Background = new SolidColorBrush(Colors.Khaki);
										IsLoopDeviationCompensate = false;
										CommandSerialPort data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x1f, 0x01, 0x00);
										if (data?.bResult != true)
										{
											throw new Exception("试运行停止失败！");
										}
										data = await _cdx.TrialRun(TRIAL_RUN_RW.WRITE, 0x2e, 0x01, 0x00);
										if (data?.bResult != true)
										{
											throw new Exception("误差补偿开始运行命令停止失败！");
										}
									}
									catch (Exception e)
									{
										MessageBox.Show(e.Message, "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
									}
								}
								else if (bc.Content.Equals(Properties.Res.Helper.位置实际值清零))
								{
									// Same label-matched position clear as under 寻原点模式; it falls
									// through to the table refresh.
									if (_cdx.Data.CiA402Sta.Motor == DevCiA402Sta.MOTOR.出力中)
									{
										MessageBox.Show(Helper.伺服使能中位置实际值清零失败);
										return false;
									}
									int temp_value = int.Parse(_cdx.Data.Mon[26].ValueText);
									bool rst = await _cdx.ServoParamaterWrite(PRM_WR_CODE.TEMP, 0x07, (uint)temp_value);
									if (!rst)
									{
										MessageBox.Show(Helper.位置实际值清零失败);
									}
								}
								break;
							default:
								break;
						}
					}

					// Every handled click that did not return early ends here. The whole trial-run
					// table is read from index 0 to refresh _cdx.Data.TryRun, the last receive
					// status is logged, and result is set to true whatever that read returned.
					await _cdx.TrialRun(TRIAL_RUN_RW.READ, 0, _cdx.Data.TryRun.Count);
					Logger.Info(_cdx.LastRxStatus);
					result = true;
				}
			// False only when sender was not a Button; every other path that reaches this line set
			// result to true just above.
			return result;
		}
	}
}
