/*
 * Builds the UI parameter items from motor database entries and turns a parameter's
 * byte-description text into selectable options. AddParameterMeta initializes the source MotorMeta
 * against the current drive and copies it into a TextMeta or ByteMeta. It applies English labels
 * when lang is en-US, adds the item to vm.ItemsDriver and a clone to vm.ItemsCfg, and links the
 * pair through Ghost. The static helpers split description lines at a dash, parse the head as hex
 * and compare it with the byte at the item's Index in ByteSet.
 */
using static DorveDor.Property;
using MotorDatabaseLib.SharedMotor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DriveMaster
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Runs as async void, so callers cannot await it; only devicetype[0] is used.
		/// </summary>
		private async void AddParameterMeta(MotorMeta m, IList<string> devicetype)
		{
			// Uses CDX when no axis is selected, otherwise the drive at the selected axis index;
			// it is evaluated again at each call.
			DorveDor CurrentDrive() => vm.CurrentAxisInfo == null ? CDX : lsCDX[vm.CurrentAxisInfo.Index];

			if (m.ThisTypeName == typeof(TextMeta).Name)
			{
				m.Init2 = InitMotorMeta;
				m?.Init2.Invoke(CurrentDrive(), m, devicetype[0]);
				await m.RawDataUpdate(null);
				var text = new TextMeta
				{
					IsOnLine = vm.IsOnLine,
					Address = m.Address,
					Index = m.Index,
					Tips = m.Tips,
					IsReadOnly = m.IsReadOnly,
					VarName = m.VarName,
					Alias = m.Alias,
					GroupLayoutName = m.GroupName,
					DisplayName = m?.ParamName,
					DisplayUnit = m?.Unit,
					RawValueMin = m.RawValueMin,
					RawValueMax = m.RawValueMax,
					RawValue = m.RawValue,
					RawValueType = m.RawValueType,
					ValueType = m.ValueType,
					RawRestorDefault = m.RawRestorDefault,
					DisplayValue = m.DisplayValue,
				};
				await text.RawDataUpdate(null);
				var svr = CurrentDrive().Data.Svr.Where(p => string.Format("{0}", p?.Address) == string.Format("{0}", m.Address)).FirstOrDefault();
				text.Lang = lang;
				// English sessions label items with VarName and AliasGroupName and drop Tips;
				// other languages keep DisplayName, GroupName and the tips.
				text.AliasName = lang == "en-US" ? text?.VarName : text.DisplayName;
				text.GroupLayoutName = lang == "en-US" ? m?.AliasGroupName ?? "" : m?.GroupName;
				text.Tips = lang == "en-US" ? null : text.Tips;
				vm.ItemsDriver?.Add(text);
				vm.ItemsCfg?.Add(text.Clone() as TextMeta);
				// The pair just added sits at the end of both collections, and each item points at
				// the other through Ghost; this needs both collections to be non-null.
				vm.ItemsDriver[vm.ItemsDriver.Count - 1].Ghost = vm.ItemsCfg[vm.ItemsCfg.Count - 1];
				vm.ItemsCfg[vm.ItemsCfg.Count - 1].Ghost = vm.ItemsDriver[vm.ItemsDriver.Count - 1];
			}
			else if (m?.ThisTypeName == typeof(ByteMeta).Name)
			{
				m.Init2 = InitMotorMeta;
				m?.Init2.Invoke(CurrentDrive(), m, devicetype[0]);
				await m.RawDataUpdate(null);
				var bytes = new ByteMeta
				{
					IsOnLine = vm.IsOnLine,
					Address = m.Address,
					Index = m.Index,
					Tips = m.Tips,
					Child = m.Child,
					Filters = m.Filters,
					IsReadOnly = m.IsReadOnly,
					VarName = m.VarName,
					Alias = m.Alias,
					GroupLayoutName = m.GroupName,
					DisplayName = m?.ParamName,
					DisplayUnit = m?.Unit,
				};
				// Addresses are compared by their formatted text, so values of different numeric
				// types still match; for example, 512 held as ushort and as int both format as
				// "512". svr stays null when no entry matches.
				var svr = CurrentDrive().Data.Svr.Where(p => string.Format("{0}", p?.Address) == string.Format("{0}", m.Address)).FirstOrDefault();
				// The init delegate captures m.Itemkv, so InitByteMeta receives the source meta's
				// key-value options along with the item, parameter and index.
				bytes.Init = (s, parameter, index) => InitByteMeta(s, parameter, index, m.Itemkv);
				bytes?.Init.Invoke(bytes, svr, m.Index);
				await bytes.RawDataUpdate(null);
				bytes.UpdateStatus();
				bytes.Lang = lang;
				bytes.AliasName = lang == "en-US" ? m?.VarName : bytes.DisplayName;
				bytes.GroupLayoutName = lang == "en-US" ? m?.AliasGroupName ?? "" : m?.GroupName;
				// Only an item that has children and whose alias equals the encoder-type label
				// gets its brand and unit labels translated.
				if (bytes?.Child?.Count > 0 && bytes.Alias == "编码器类型")
				{
					if (lang == "en-US")
					{
						var brands = new Dictionary<string, string>() { { "多摩川", "Tamagawa" }, { "尼康", "Nikon" }, { "松下", "PNG" }, { "摩力", "PelbeTro" }, { "三协", "Sankyo" }, { "禾川", "HCFA" }, { "虚拟编码器", "Virtual encoders" } };
						var units = new Dictionary<string, string>() { { "位", "bit" } };
						for (int i = 0; i < bytes?.Items?.Count; i++)
						{
							if (brands.ContainsKey(bytes.Items[i].Item2))
							{
								// Tuples are immutable, so a translated entry replaces the old one
								// and keeps the same value and third field.
								bytes.Items[i] = Tuple.Create(bytes.Items[i].Item1, brands[bytes.Items[i].Item2], bytes.Items[i].Item3);
							}
						}
						for (int i = 0; i < bytes?.Child.Count; i++)
						{
							bytes.Child[i].Lang = lang;
							if (brands.ContainsKey(bytes.Child[i].ChildHeaderName))
							{
								bytes.Child[i].ChildHeaderName = brands[bytes.Child[i].ChildHeaderName];
							}
							if (brands.ContainsKey(bytes.Child[i].GroupLayoutName))
							{
								bytes.Child[i].GroupLayoutName = brands[bytes.Child[i].GroupLayoutName];
							}
							if (units.ContainsKey(bytes.Child[i].DisplayUnit))
							{
								bytes.Child[i].DisplayUnit = units[bytes.Child[i].DisplayUnit];
							}
						}
						if (bytes?.CurrentSelected?.Item2 != null && brands.ContainsKey(bytes.CurrentSelected.Item2))
						{
							bytes.CurrentSelected = Tuple.Create(bytes.CurrentSelected.Item1, brands[bytes.CurrentSelected.Item2], bytes.CurrentSelected.Item3);
						}
						bytes.UpdateStatus();
					}
				}
				vm.ItemsDriver?.Add(bytes);
				vm.ItemsCfg?.Add(bytes.Clone() as ByteMeta);
				vm.ItemsDriver[vm.ItemsDriver.Count - 1].Ghost = vm.ItemsCfg[vm.ItemsCfg.Count - 1];
				vm.ItemsCfg[vm.ItemsCfg.Count - 1].Ghost = vm.ItemsDriver[vm.ItemsDriver.Count - 1];
				// Children are paired by position, so this only runs when the clone kept the same
				// number of children.
				if (bytes?.Child?.Count > 0 && bytes?.Child?.Count == vm.ItemsCfg[vm.ItemsCfg.Count - 1]?.Child?.Count)
				{
					for (int i = 0; i < bytes?.Child.Count; i++)
					{
						vm.ItemsCfg[vm.ItemsCfg.Count - 1].Child[i].Lang = lang;
						bytes.Child[i].Ghost = vm.ItemsCfg[vm.ItemsCfg.Count - 1].Child[i];
						vm.ItemsCfg[vm.ItemsCfg.Count - 1].Child[i].Ghost = bytes.Child[i];
					}
				}
			}
		}
		private static bool HasSameAddress(ServoParameter x, Meta m)
		{
			return x.Address == m.Address;
		}
		private static bool IsSelectedChild(Meta c, Meta m)
		{
			return c.ChildHeaderName == m.CurrentSelected.Item2;
		}
		private static void SelectItemFromLine(Meta m, ServoParameter svr, string line, Action<Meta> childAction)
		{
			string[] parts = line.Split('-');
			if (parts.Length == 2)
			{
				// Convert.ToInt32 with base 16 accepts an optional 0x prefix, so "0x1A - Label"
				// gives 26, and a non-hex head throws FormatException. Lines with more than one
				// dash are skipped here.
				int hex = Convert.ToInt32(parts[0].Trim(), 16);
				if (hex == svr.ByteSet[m.Index])
				{
					var bm = m as ByteMeta;
					if (bm != null)
					{
						// Every item with that value is applied in turn, so the last match ends up
						// selected; children whose header equals its label receive childAction.
						bm.Items?.Where(c => c != null ? c.Item1 == hex : false).ToList().ForEach(c =>
						{
							bm.CurrentSelected = c;
							if (bm.Child?.Count > 0)
							{
								bm.Child.Where(cd => cd.ChildHeaderName == bm.CurrentSelected.Item2).ToList().ForEach(childAction);
							}
						});
					}
				}
			}
		}
		private static void SelectItemByValue(ByteMeta m, int val)
		{
			m.Items?.Where(b => b != null ? b.Item1 == val : false).ToList().ForEach(b => m.CurrentSelected = b);
		}
		private static void AddItemsForKey(ByteMeta m, ServoParameter svr, KeyValuePair<string, int?> kv)
		{
			svr.ByteDescription[m.Index].Split('\n').ToList().ForEach(line => AddItemForKey(m, kv, line));
		}
		private static void AddItemForKey(ByteMeta m, KeyValuePair<string, int?> kv, string line)
		{
			string[] parts = line.Split('-');
			if (parts.Length == 2)
			{
				int value = Convert.ToInt32(parts[0].Trim(), 16);
				if (kv.Value == value)
				{
					m.Items?.Add(Tuple.Create(kv.Value ?? -1, kv.Key, kv.Key));
				}
			}
		}
		private static void AddItemFromLine(ByteMeta m, ServoParameter svr, string line)
		{
			string[] parts = line.Split('-');
			string head = parts[0];
			// prefix is set only when the trimmed head is longer than two characters, and
			// lower-casing accepts both 0x and 0X.
			string prefix = head?.ToLower()?.Trim()?.Length > 2 ? parts[0]?.ToLower()?.Trim()?.Substring(0, 2) : null;
			if (parts != null && parts.Length >= 2 && prefix == "0x")
			{
				int value = Convert.ToInt32(parts[0].Trim(), 16);
				// The label is everything after the first dash, so "0x03-A-B" yields value 3 and
				// label "A-B"; the same text fills the second and third tuple fields.
				m.Items?.Add(Tuple.Create(value, line?.Substring(parts[0].Length + 1), line?.Substring(parts[0].Length + 1)));
				// The option whose value equals the item's current byte becomes the selection.
				if (value == svr.ByteSet[m.Index])
				{
					m.CurrentSelected = Tuple.Create(value, line?.Substring(parts[0].Length + 1), line?.Substring(parts[0].Length + 1));
				}
			}
		}
	}
}
