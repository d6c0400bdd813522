namespace CODINGRAPH.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Filter() => Assert.True(SupportExtentions.Valid(".cs"));
    }
}
