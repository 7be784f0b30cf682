using System;
using System.Linq;
using MotorDatabaseLib.SharedMotor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MotorDatabaseLib.Tests
{
    /// <summary>
    /// MotorDialogViewModel names Window in its constructor, which Json.NET inspects, so its file
    /// cannot be written here; these tests follow the item list (RawObj) that the file holds.
    /// </summary>
    public class MotorFileTests
    {
        [Fact]
        public void MotorItemsReadBackWithTypeChildrenAndSelection()
        {
            var speed = new TextMeta { Address = 0x101, RawValue = 1500, AliasName = "额定转速" };
            var encoder = new ByteMeta { Address = 0x102, Index = 1, AliasName = "编码器类型" };
            encoder.Items.Add(Tuple.Create(1, "1: 多摩川", "NONE"));
            encoder.Items.Add(Tuple.Create(2, "2: 尼康", "CHECKED"));
            encoder.CurrentSelected = encoder.Items[1];
            var child = new TextMeta { Address = 0x103, RawValue = 23, ChildHeaderName = "尼康" };
            encoder.Child.Add(child);
            // what SerializeObject does before writing
            encoder.DisplayValue = $"{encoder.CurrentSelected.Item1}";
            encoder.RawChild.Add(child);
            // DriveMaster links each item with its copy both ways
            speed.Ghost = encoder;
            encoder.Ghost = speed;

            var raw = JArray.Parse(JsonConvert.SerializeObject(new Meta[] { speed, encoder })).ToList();

            // read back the way DeserializeObject does: the type first, then the typed item
            Assert.Equal(typeof(TextMeta), JsonConvert.DeserializeObject<Meta>($"{raw[0]}").ThisType);
            Assert.Equal(typeof(ByteMeta), JsonConvert.DeserializeObject<Meta>($"{raw[1]}").ThisType);
            var text = JsonConvert.DeserializeObject<TextMeta>($"{raw[0]}");
            Assert.Equal(1500, text.RawValue);
            Assert.Equal(0x101, text.Address);
            Assert.Equal("额定转速", text.AliasName);
            var bytes = JsonConvert.DeserializeObject<ByteMeta>($"{raw[1]}");
            Assert.Equal("2", bytes.DisplayValue);
            Assert.Equal(1, bytes.Index);
            var back = JsonConvert.DeserializeObject<TextMeta>($"{Assert.Single(bytes.RawChild)}");
            Assert.Equal(23, back.RawValue);
            Assert.Equal("尼康", back.ChildHeaderName);
        }

        [Fact]
        public void GhostChildAndChoicesAreNotWritten()
        {
            var encoder = new ByteMeta { Address = 0x102 };
            encoder.Items.Add(Tuple.Create(1, "1: 多摩川", "NONE"));
            encoder.CurrentSelected = encoder.Items[0];
            encoder.Child.Add(new TextMeta());
            var copy = (ByteMeta)encoder.Clone();
            encoder.Ghost = copy;
            copy.Ghost = encoder;

            var json = JObject.Parse(JsonConvert.SerializeObject(encoder));

            Assert.Null(json["Ghost"]);
            Assert.Null(json["Child"]);
            Assert.Null(json["Items"]);
            Assert.Null(json["CurrentSelected"]);
            Assert.NotNull(json["ThisType"]);
        }
    }
}
