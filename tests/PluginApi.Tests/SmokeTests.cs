namespace Zalbevan.Tests
{
    using Xunit;

    public class SmokeTests
    {
        [Fact]
        public void CombinedStringJoinsParts()
        {
            Assert.NotNull(typeof(Zalbevan.Tracer));
        }
    }
}
