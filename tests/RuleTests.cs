using System.IO;
using UnityEngine;
using VeldeFen.Highwater.BattleSystem.AutoPlay;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VeldeFen.Highwater.Tests
{
    public class RuleTests
    {
        public RuleTests()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        }

        [Fact]
        public void TempPlayNeedsAStepPastTheHeaderAndStepsFollowTheSecondStarLine()
        {
            Assert.False(PlayFile.HasTempPlay());
            PlayFile.OpenNewTempFile("battle", "Flooded Mill", "1");
            Assert.False(PlayFile.HasTempPlay());
            PlayFile.WriteLineTemp("1:Ada:SKIP");
            Assert.True(PlayFile.HasTempPlay());

            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "old.hw"), new[] { "note", "***", "Scene: x", "***", "1:Ada:DO:Slash:N5", "FINISHED:W" });
            Assert.Equal(new[] { "1:Ada:DO:Slash:N5", "FINISHED:W" }, PlayFile.ReadAllSteps("old.hw"));
        }
    }
}
