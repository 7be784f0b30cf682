/*
 * When the window loads, it asks the drive for the RxPDO mapping and then the TxPDO mapping. It
 * decodes the non-empty slots and keeps those whose index and subindex match an entry of Data.Obj.
 * The grid shows that list, and OK or a double-click copies the selected row into the Sel
 * properties.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using static DorveDor.Enums;

namespace DriveMaster
{
    /// <summary>
    /// Picks one of the objects the drive has mapped into its RxPDO or TxPDO (read from the drive, named
    /// from Data.Obj) for a trace channel. ShowDialog returns true with the choice in SelPdoName,
    /// SelPdoNum (the mapping slot), SelPdoType (0 RxPDO, 1 TxPDO), SelPdoIndex and SelDataType.
    /// </summary>
    public partial class WinPdoObjSelection : Window
    {
        /// <summary>
        /// One mapped object.
        /// </summary>
        public class PdoItem
        {
            /// <summary>
            /// Display text, "RxPDO" or "TxPDO".
            /// </summary>
            public string Kind { get; set; }
            /// <summary>
            /// 0 for RxPDO, 1 for TxPDO. It becomes SelPdoType.
            /// </summary>
            public byte Type { get; set; }
            /// <summary>
            /// Slot position 0 to 15 within the mapping.
            /// </summary>
            public ushort Number { get; set; }
            /// <summary>
            /// Object index from the slot's upper 16 bits. The subindex is used for matching but
            /// not kept.
            /// </summary>
            public ushort Index { get; set; }
            public string Name { get; set; }
            public string DataType { get; set; }
        }

        private readonly DorveDor _cdx;

        public string SelPdoName { get; private set; }
        public ushort SelPdoNum { get; private set; }
        public byte SelPdoType { get; private set; }
        public ushort SelPdoIndex { get; private set; }
        public string SelDataType { get; private set; }

        public WinPdoObjSelection(Window owner, DorveDor cdx)
        {
            InitializeComponent();
            Owner = owner;
            _cdx = cdx;
            Title = Properties.Resources.PDO_监控;
        }

        /// <summary>
        /// The grid stays empty until both mappings have been read.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var items = new List<PdoItem>();
            // RxPDO is read first, so its rows come before the TxPDO rows.
            foreach (OBJ_READ kind in new[] { OBJ_READ.RXPDO, OBJ_READ.TXPDO })
            {
                // Only the first 16 entries of this buffer are decoded below.
                var objData = new uint[18];
                // A failed read skips only that mapping; the other one is still tried.
                if (!await _cdx.PDO_ObjectRead(15, kind, OBJ_TYPE.READ_PDO_INDEX, objData, "", CommunicationProtocol.CommandPriorityLevel.Low))
                    continue;
                // Each slot: 16-bit index, 8-bit subindex, 8-bit length; 0 = empty
                for (ushort i = 0; i < 16; i++)
                {
                    // Example: 0x20010308 gives index 0x2001 and subindex 0x03. The low length
                    // byte 0x08 is ignored.
                    if (objData[i] == 0) continue;
                    var index = (ushort)(objData[i] >> 16);
                    var subIndex = (byte)(objData[i] >> 8);
                    // Only the first matching object is used. Slots with no match in Data.Obj are
                    // dropped.
                    var obj = _cdx.Data.Obj.Find(x => x.Index == index && x.subIndex == subIndex);
                    if (obj == null) continue;
                    items.Add(new PdoItem
                    {
                        Kind = kind == OBJ_READ.RXPDO ? "RxPDO" : "TxPDO",
                        Type = (byte)(kind == OBJ_READ.RXPDO ? 0 : 1),
                        Number = i,
                        Index = index,
                        Name = obj.Name[0],
                        DataType = obj.DataType
                    });
                }
            }
            dgPdo.ItemsSource = items;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, the dialog stays open and nothing is set.
            if (dgPdo.SelectedItem is not PdoItem pdo) return;

            SelPdoName = pdo.Name;
            SelPdoNum = pdo.Number;
            SelPdoType = pdo.Type;
            SelPdoIndex = pdo.Index;
            SelDataType = pdo.DataType;
            // Setting DialogResult closes the window. This requires it to have been opened with
            // ShowDialog.
            DialogResult = true;
        }

        private void dgPdo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click anywhere in the grid takes the same path, so without a selected row
            // nothing happens.
            btnOK_Click(sender, e);
        }
    }
}
