using MotorDatabaseLib.MotorDatabaseManager;
using Xunit;

namespace MotorDatabaseLib.Tests
{
    public class GlobalClassTests
    {
        [Fact]
        public void DeletingAMotorNotInTheLibraryFails()
        {
            var kept = new MotorMeta { Name = "M1" };
            var other = new MotorMeta { Name = "M2" };
            GlobalClass.g.Motors.Add(kept);
            string err = "";

            Assert.False(GlobalClass.g.DeleteSelectedMotor(other, ref err));
            Assert.Contains("M2", err);
            Assert.True(GlobalClass.g.DeleteSelectedMotor(kept, ref err));
            Assert.DoesNotContain(kept, GlobalClass.g.Motors);
        }
    }
}
