using System.Linq;
using MotorDatabaseLib.SharedMotor;
using Newtonsoft.Json;
using Xunit;

namespace MotorDatabaseLib.Tests
{
    public class MapTableTests
    {
        private const string Json = @"{
  ""CurrentDriveType"": ""直驱型"",
  ""RotatingMotorParam"": [
    {
      ""ThisTypeName"": ""ByteMeta"",
      ""GroupName"": ""编码器参数"",
      ""ParamName"": ""编码器类型"",
      ""Alias"": ""编码器类型"",
      ""CDD5"": ""2049"",
      ""CDRA"": ""1537.byte1"",
      ""ItemCDRA"": { ""多摩川"": 1, ""尼康"": 2 },
      ""Itemkv"": { ""多摩川"": 1 },
      ""ProType"": ""CDRA"",
      ""RawChild"": [ { ""ThisTypeName"": ""TextMeta"", ""CDRA"": ""1538"" } ]
    }
  ]
}";

        [Fact]
        public void MapTableGivesDriveParameterOfMotorParameterForSeries()
        {
            var table = JsonConvert.DeserializeObject<MapTableMate>(Json);

            var m = Assert.Single(table.RotatingMotorParam);
            Assert.Equal("直驱型", table.CurrentDriveType);
            Assert.Equal("ByteMeta", m.ThisTypeName);
            Assert.Equal("编码器类型", m.Alias);
            // the column named by the series holds "address[.byteN]"
            var cdra = (string)m.GetType().GetProperty("CDRA").GetValue(m);
            Assert.Equal(new[] { "1537", "byte1" }, cdra.Split('.'));
            Assert.Equal("2049", m.CDD5);
            Assert.Null(m.CDMD);
            Assert.Equal(2, m.ItemCDRA["尼康"]);
            var child = JsonConvert.DeserializeObject<MotorMeta>($"{Assert.Single(m.RawChild)}");
            Assert.Equal("1538", child.CDRA);
        }

        [Fact]
        public void RunTimeMembersAreNotReadFromTheTable()
        {
            var m = JsonConvert.DeserializeObject<MapTableMate>(Json).RotatingMotorParam.Single();

            // filled from ItemCDxx and the connected drive at run time
            Assert.Null(m.Itemkv);
            Assert.Null(m.ProType);
        }
    }
}
