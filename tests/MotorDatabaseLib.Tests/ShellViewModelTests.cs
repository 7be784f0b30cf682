using System;
using MotorDatabaseLib.SharedMotor;
using MotorDatabaseLib.ViewModels;
using Xunit;

namespace MotorDatabaseLib.Tests
{
    public class ShellViewModelTests
    {
        [Fact]
        public void MotorConfigIsACopyOfTheDriveLinkedThroughGhost()
        {
            var vm = new ShellViewModel();
            var speed = new TextMeta { Address = 0x101, RawValue = 1500 };
            var brake = new ByteMeta { Address = 0x102, Index = 2 };
            brake.Items.Add(Tuple.Create(0, "0: 无", "NONE"));
            brake.CurrentSelected = brake.Items[0];
            vm.ItemsDriver.Add(speed);
            vm.ItemsDriver.Add(brake);
            vm.ItemsCfg.Add(new TextMeta());

            vm.LoadMotorConfig(null);

            Assert.Equal(2, vm.ItemsCfg.Count);
            var cfg = Assert.IsType<TextMeta>(vm.ItemsCfg[0]);
            Assert.NotSame(speed, cfg);
            Assert.Same(speed, cfg.Ghost);
            Assert.Same(cfg, speed.Ghost);
            Assert.Same(vm.ItemsCfg[1], brake.Ghost);
            Assert.Equal(brake.CurrentSelected, vm.ItemsCfg[1].CurrentSelected);

            cfg.RawValue = 3000;
            Assert.Equal(1500, speed.RawValue);
        }
    }
}
