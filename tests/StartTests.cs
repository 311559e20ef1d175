using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartLoadsTheSplashScreenAndRunsItsFrames()
        {
            string output = Start.Run("--frames", "60", "--save", Start.SaveFolder());
            Assert.Contains("== frame 60: level SplashScreen", output);
            Assert.Contains("[host] 60 frames, 0 exceptions", output);
        }
    }
}
