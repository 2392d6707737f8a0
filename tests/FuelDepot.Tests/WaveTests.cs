/*
 * Plays through the end of a wave, game over, the tutorial and presence, checking state partway
 * through each script and the drawn text at the end. A wave is ended by setting EnemyKillCount one
 * below EnemyKillTotal and then shooting one more enemy, and the game is ended by losing a tenth
 * pod. The pages that follow, the tutorial pages from TutorialText and the high score rows are all
 * read back from the log in the order they were drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace FuelDepot.Tests
{
    // Wave end, game over, the tutorial and presence.
    public class WaveTests : DrivenGame
    {
        [Fact]
        public void FinishedWaveShowsTheNextPageAndAStartsWaveTwoSaved()
        {
            NewGame();
            Hold("", 60);
            Then(() =>
            {
                // One kill short of the wave's total, so the next shot ends the wave.
                EnemyKillCount = EnemyKillTotal - 1;
                Place(0, new Vector3(0, 0, -300));
            });
            Hold("RightTrigger", 20);
            Then(() =>
            {
                Assert.True(bNextLevel);
                // the rest, once the wave's total is reached, come back no more
                for (int i = 0; i < EnemyObjectMax; i++)
                {
                    if (GameObjectVisible(EnemyObjectId[i]))
                        GameUpdateEnemyKill(EnemyObjectId[i], i, PlayerObjectId);
                }
            });
            Hold("", 400);
            Then(() => Assert.DoesNotContain(EnemyObjectId, id => GameObjectVisible(id)));
            Press("A");
            Then(() =>
            {
                // A starts wave 2, raises the score multiplier to 2 and saves the new wave at
                // once.
                Assert.Equal(2, GameWave);
                Assert.Equal(2, GameScoreMultiplier);
                Assert.Equal(2, LoadGameData.GameWave);
                Assert.False(bNextLevel);
            });
            // Wave two's enemies arrive within 600 frames.
            Hold("", 600);
            Then(() => Assert.Contains(EnemyObjectId, id => GameObjectVisible(id)));
            Press("Start");
            Press("Back");
            string log = Play();

            Assert.Contains("text WAVE 1 COMPLETE\n", log);
            Assert.Contains("sprite FuelDepot/Textures/AButton\n", log);
            // Leaving through pause and Back after the new wave offers Continue at wave 2.
            Assert.Contains("text Continue [Wave: 2]\n", log);
        }

        [Fact]
        public void TenthPodLostEndsTheGameWithTheScoreInTheTable()
        {
            NewGame();
            Then(() =>
            {
                // Nine pods are already lost, so one more ends the game, and 4500 falls between
                // the table's 5000 and 4000.
                CrateLostCount = 9;
                PlayerScore = 4500;
                Place(10, new Vector3(0, 0, 3000));
            });
            Hold("", 2);
            // The same two-step placement as the tug setup in the play tests puts tug 10 beside
            // pod 0.
            Then(() => GameObjectPositionSet(EnemyObjectId[10], new Vector3(0, 0, 580)));
            Hold("", 400);
            Then(() =>
            {
                Vector3 away = EnemyTargetPos[10];
                away.Normalize();
                // 9990 units out is only 10 short of the limit, so 60 frames of towing lose the
                // pod.
                GameObjectPositionSet(EnemyObjectId[10], away * 9990);
            });
            Hold("", 60);
            Then(() =>
            {
                Assert.True(LoadGameData.bGameOver);
                // The save is marked over, and the score ranks second, so it goes into Scores[1].
                Assert.Equal(4500, LoadGameData.Scores[1]);
            });
            Press("A");
            // A on the game-over page clears the score.
            Then(() => Assert.Equal(0, PlayerScore));
            // Continue is hidden after game over, so three presses go 2, 3, 4 and A opens High
            // Scores.
            for (int i = 0; i < 3; i++)
                Press("DPadDown");
            Press("A");
            string log = Play();

            Assert.Contains("text GAME OVER\ntext SCORE 4500\n", log);
            // With no shots fired the hit rate reads 0%.
            Assert.Contains("text KILLS 0   SHOTS 0\ntext HIT RATE 0%\n", log);
            // The new row sits between 5000 and 4000 under the user name.
            Assert.Contains("text 5000\ntext Ace\ntext 4500\ntext " + System.Environment.UserName + "\ntext 4000\ntext Pilot\n", log);
            Assert.DoesNotContain("Continue", log);
        }

        [Fact]
        public void TutorialShowsEachPageInTurnThenReturnsToTheMenu()
        {
            ToMenu();
            Press("DPadDown");
            Press("DPadDown");
            Press("A");
            // Starting the tutorial puts the camera on the player and sets presence to tutorial
            // mode.
            Hold("", 30);
            Then(() =>
            {
                Assert.Equal(PlayerObjectId, CameraObjectId);
                Assert.Equal(GamerPresenceMode.TutorialMode, Gamer.SignedInGamers[PlayerIndex.One].Presence.PresenceMode);
            });
            // The first A moves to a page that shows enemy 0 and follows it with the camera.
            Press("A");
            Then(() =>
            {
                Assert.Equal(EnemyObjectId[0], CameraObjectId);
                Assert.True(GameObjectVisible(EnemyObjectId[0]));
            });
            // Five more presses, 30 frames apart, step through the remaining pages and back to the
            // menu.
            for (int i = 0; i < 5; i++)
            {
                Hold("", 30);
                Press("A");
            }
            Hold("", 5);
            string log = Play();

            int at = 0;
            foreach (string[] page in TutorialText)
            {
                foreach (string line in page)
                {
                    // Each search starts where the last line was found, so the lines must appear
                    // in page order.
                    at = log.IndexOf("text " + line + "\n", at);
                    Assert.True(at >= 0, line);
                }
            }
            // The menu is drawn again after the last page.
            Assert.Contains("text New Game", log.Substring(at));
            Assert.Equal(PlayerObjectId, CameraObjectId);
            Assert.DoesNotContain(EnemyObjectId, id => GameObjectVisible(id));
            // Enemy 0 is hidden again and sent back to the origin.
            Assert.Equal(Vector3.Zero, GameObjectPositionGet(EnemyObjectId[0]));
        }

        [Fact]
        public void PresenceFollowsTheMenuThenPlayAndItsWave()
        {
            ToMenu();
            Then(() => Assert.Equal(GamerPresenceMode.AtMenu, Gamer.SignedInGamers[PlayerIndex.One].Presence.PresenceMode));
            Press("A");
            Play();

            GamerPresence presence = Gamer.SignedInGamers[PlayerIndex.One].Presence;
            // New Game sets presence to level mode with the wave number, 1, as its value.
            Assert.Equal(GamerPresenceMode.Level, presence.PresenceMode);
            Assert.Equal(1, presence.PresenceValue);
        }
    }
}
