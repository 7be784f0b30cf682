using System.Collections.Generic;
using Xunit;
using static DorveDor.Property;

namespace DriveMaster.Tests
{
    public class DeviceInfoAllTests
    {
        [Fact]
        public void VersionSetters_RaiseTheNamesTheGridBindsTo()
        {
            var dia = new DeviceInfoAll(new List<int> { 1 }, null, 0, new IDInformation { Name = "固件版本" }, false);
            var names = new List<string>();
            dia.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            dia.DeviceDataBaseVerion2 = "V1.2.0.0";
            dia.LocalDataBaseVerion = "V1.0.0.0";

            Assert.Equal(new[] { "DeviceDataBaseVerion2", "LocalDataBaseVerion" }, names);
        }
    }
}
