using System.Windows.Threading;
using DriveMaster.Src.Base;
using DriveMaster.Src.GetPDOData;
using DriveMaster.Src.DorveDor;
using DriveMaster.Src.UI;

namespace DriveMaster.Src.DorveDor
{
    public delegate void ErrorCompensatValueUpdate(object sender);
}
