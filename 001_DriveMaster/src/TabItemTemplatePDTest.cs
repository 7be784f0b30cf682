/*
 * Filters shared test entries down to one tab's group, excluding CONTROL and STATUS edit modes,
 * and keeps them with the tab index.
 */
using static DorveDor.Enums;
using static DorveDor.Property;
using System.Collections.Generic;
using System.Linq;

namespace DriveMaster
{
    public class TabItemTemplatePDTest : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling member's name when no argument is passed.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public List<ProdTestData> lsPTD { get; set; }
        public PROD_TEST_GROUP Group { get; set; }
        public int TabIndex { get; set; }

        public TabItemTemplatePDTest(int index, PROD_TEST_GROUP grp, List<ProdTestData> Test)
        {
            // Group is matched as text against the enum member's name; the query runs only at
            // ToList, which builds a new list.
            var sub = Test.Where(item => item.Group == grp.ToString())
                            .Where(item => item.EditMode != "CONTROL")
                            .Where(item => item.EditMode != "STATUS");

            TabIndex = index;
            Group = grp;
            lsPTD = sub.ToList();
        }
    }
}
