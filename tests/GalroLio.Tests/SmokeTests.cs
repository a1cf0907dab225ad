using Xunit;
namespace GalroLio.Tests {
    public class SmokeTests {
        [Fact]
        public void Runs() => Assert.True(true);
    }
}
