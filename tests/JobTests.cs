using System.IO;
using System.Linq;
using VeldeFen.Highwater.BattleSystem.AutoPlay;
using Xunit;

namespace VeldeFen.Highwater.Tests
{
    public class JobTests : GameTest
    {
        private static readonly string[] winningSteps = { "1:Ada:MOVE:Walk:N3", "2:Ada:USE:Potion", "3:Ada:DO:Slash:N5", "4:Bo:ACTIVATE:Open:N4", "ENEMY_TURN", "5:Bo:ATTACK:Slash:N6" };

        [Fact]
        public void RecordSwitchStartsARecordingOnlyBeforeTheFirstActionAndStopsIt()
        {
            Run("options", "record", "battle");
            Assert.Contains("Record play-through: OFF", game.Screen());
            Assert.False(File.Exists(PathOf("temp.hw")));

            Run("record");
            Assert.Contains("Record play-through: ON", game.Screen());
            Assert.Equal("Battle name: Flooded Mill", File.ReadLines(PathOf("temp.hw")).ElementAt(4));

            Run("record", "move N3", "record", "attack N5");
            Assert.Equal(8, File.ReadAllLines(PathOf("temp.hw")).Length);
        }

        [Fact]
        public void OpenCloseButtonShowsAndHidesThePanel()
        {
            Run("options");
            Assert.Equal("[X]\nRecord play-through: ON\n", game.Screen());
            Run("options");
            Assert.Equal("[A]\n", game.Screen());
        }

        [Fact]
        public void BattleIsRecordedLineByLine()
        {
            Run("battle", "unit Ada", "movetype Walk", "move N3", "use Potion", "action Slash", "attack N5", "skip", "wait 2", "prop N4 Open", "wait 2");
            Assert.Equal(new[] { "1:Ada:MOVE:Walk:N3", "2:Ada:USE:Potion", "3:Ada:ATTACK:Slash:N5", "4:Bo:SKIP", "ENEMY_TURN", "5:Bo:ACTIVATE:Open:N4", "ENEMY_TURN", "FINISHED:L" },
                File.ReadLines(PathOf("temp.hw")).Skip(8));
        }

        [Fact]
        public void SavingAtTheBattleEndCopiesTheRecordingAndStartsAFreshOne()
        {
            Run("battle", "attack N5", "attack N6");
            Assert.Matches(@"dialog: Would you like to save this battle play-through\? \[Save\] \[Delete\] input: battle-\d{6}\.\d{6}\n", game.Screen());

            Run("a won");
            Assert.Equal("FINISHED:W", File.ReadLines(PathOf("won.hw")).Last());
            Assert.Equal(8, File.ReadAllLines(PathOf("temp.hw")).Length);
            Assert.Equal("[A]\n", game.Screen());

            Run("battle");
            Assert.Equal("[A]\n", game.Screen());
        }

        [Fact]
        public void UnsavedPlayThroughIsOfferedAtTheNextBattleStart()
        {
            Run("battle", "skip", "battle");
            Assert.Contains("dialog: You have unsaved play-through, do you want to save it? [Save] [Delete]", game.Screen());

            Run("b", "skip");
            Assert.Empty(PlayFile.GetAllSaves());
            Assert.Equal("1:Ada:SKIP", File.ReadLines(PathOf("temp.hw")).Last());
            Assert.Equal(9, File.ReadAllLines(PathOf("temp.hw")).Length);

            PlayFile.CleanTempFile();
            Assert.False(PlayFile.HasTempPlay());
        }

        [Fact]
        public void SaveListShowsEverySaveButTheRecordingWithPlayAndDeleteBeforeTheFirstAction()
        {
            Write("a.hw");
            Write("notes.txt");
            Run("battle", "options");
            Assert.Equal("[X]\nRecord play-through: ON\n  a.hw (Play Share Delete)\n", game.Screen());

            Run("options", "skip", "options");
            Assert.EndsWith("  a.hw (Share)\n", game.Screen());
        }

        [Fact]
        public void DeleteAsksFirstAndRefreshesTheList()
        {
            Write("a.hw");
            Run("battle", "options", "delete a.hw");
            Assert.Contains("dialog: Are you sure you want to delete a.hw [Yes] [No]\n", game.Screen());

            Run("b");
            Assert.True(File.Exists(PathOf("a.hw")));

            Run("delete a.hw", "a");
            Assert.False(File.Exists(PathOf("a.hw")));
            Assert.Equal("[X]\nRecord play-through: ON\n", game.Screen());
        }

        [Fact]
        public void ShareLogsTheSaveName()
        {
            Write("a.hw");
            Run("options", "share a.hw");
            Assert.Contains("Share a.hw\n", output.ToString());
        }

        [Theory]
        [InlineData("W", "Result OK")]
        [InlineData("L", "Result not OK, expected L got W")]
        public void ReplayDrivesTheBattleAndChecksTheResult(string expected, string message)
        {
            Write("win.hw", winningSteps.Prepend("***").Prepend("***").Append("FINISHED:" + expected).ToArray());
            Run("battle", "options", "play win.hw", "options");
            Assert.Equal("[X]\nReplaying battle: win.hw\n", game.Screen());

            Run("wait 12");
            Assert.Contains("Bo does Open at N4\nEnemy turn\n", output.ToString());
            Assert.Contains($"dialog: {message} [Close] [Close]\n", game.Screen());
        }

        [Fact]
        public void PlayAfterTheFirstActionIsRefused()
        {
            Write("win.hw", winningSteps.Prepend("***").Prepend("***").ToArray());
            Run("battle", "options", "skip", "play win.hw", "wait 12");
            Assert.Null(AutoPlayController.replayFile);
            Assert.DoesNotContain("moves", output.ToString());
        }

        [Fact]
        public void ActedUnitIsNotSelectedAgainAndTheEnemyTurnTakesGameTime()
        {
            Run("battle", "skip", "unit Ada", "skip");
            Assert.EndsWith("Bo skips\nEnemy turn\n[A]\n", output.ToString());

            Run("wait 2");
            Assert.Contains("Battle lost\n", output.ToString());
        }
    }
}
