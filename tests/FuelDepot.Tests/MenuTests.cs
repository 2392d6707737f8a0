/*
 * Drives the game through its title and menu by scripting input, then checks the game's fields and
 * the log that Play returns, in which each drawn sprite or string shows as a "sprite ..." or "text
 * ..." line and frames are marked with "frame". Hold and Press feed input, and Then runs its
 * action at that point of the script, so checks placed after Play see the final state. Menu
 * entries are indexed New Game 0, Continue 1, Controls 2, Tutorial 3, High Scores 4 and Exit 5,
 * and a single A press on one of them opens it.
 */
using System.IO;
using Xunit;

namespace FuelDepot.Tests
{
    // The title, the menu, its pages and Exit.
    public class MenuTests : DrivenGame
    {
        [Fact]
        public void TitleFadesInSlidesUpThenPressStartBlinks()
        {
            Hold("", 400);
            Then(() => Assert.Equal(1, LogicMenuState));
            string log = Play();

            int title = log.IndexOf("sprite FuelDepot/Textures/FuelDepotTitle");
            int prompt = log.IndexOf("text - PRESS START -");
            // The title sprite must be drawn before the first PRESS START prompt.
            Assert.True(title >= 0 && prompt > title);
            // it blinks: shown, hidden, shown again
            Assert.Contains("FuelDepotTitle\nframe", log.Substring(prompt));
            // Searching from one character past the first prompt skips that match, so this finds
            // the prompt drawn again after a frame that ended on the title alone.
            Assert.Contains("text - PRESS START -", log.Substring(prompt + 1));
            Assert.False(bActivePlayer);
        }

        [Fact]
        public void StartShowsTheMenuAndDPadMovesTheSelectionPastHiddenContinue()
        {
            ToMenu();
            Then(() => Assert.Equal(0, LogicMenuSelection));
            Press("DPadDown");
            // One press down from New Game lands on 2, not 1, because Continue stays hidden when
            // there is no game to continue.
            Then(() => Assert.Equal(2, LogicMenuSelection));
            Press("DPadDown");
            Press("DPadDown");
            Press("DPadDown");
            Press("DPadDown");
            // The four presses go 3, 4, 5 and then hold at 5, so the selection stops at Exit
            // instead of wrapping.
            Then(() => Assert.Equal(5, LogicMenuSelection));
            Press("DPadUp");
            Press("DPadUp");
            Press("DPadUp");
            Then(() => Assert.Equal(2, LogicMenuSelection));
            Press("DPadUp");
            // Going up also steps over the hidden Continue, from 2 straight to 0.
            Then(() => Assert.Equal(0, LogicMenuSelection));
            string log = Play();

            Assert.True(bActivePlayer && bSaveGameDevice);
            Assert.Equal(System.Environment.UserName, PlayerName);
            foreach (string line in GameRules)
                Assert.Contains("text " + line + "\n", log);
            foreach (string item in new[] { "New Game", "Controls", "Tutorial", "High Scores", "Exit" })
                Assert.Contains("text " + item + "\n", log);
            Assert.DoesNotContain("Continue", log);
        }

        [Fact]
        public void ControlsPageShowsItsSpriteAndBReturns()
        {
            ToMenu();
            Press("DPadDown");
            Press("A");
            Then(() => Assert.True(bHelpScreen));
            Press("B");
            Then(() => Assert.False(bHelpScreen));
            string log = Play();

            Assert.Contains("sprite FuelDepot/Textures/BButton\nsprite FuelDepot/Textures/controls", log);
            // After B the menu is drawn again, and the log ends on its High Scores entry.
            Assert.EndsWith("text High Scores\n", log);
        }

        [Fact]
        public void HighScoresShowsTheTopFourAndBackReturns()
        {
            ToMenu();
            Press("DPadDown");
            Press("DPadDown");
            Press("DPadDown");
            Press("A");
            Then(() => Assert.True(bHighScores));
            Press("Back");
            Then(() => Assert.False(bHighScores));
            string log = Play();

            // Scores and names alternate, highest first, and only four rows are drawn, so no 1000
            // row appears.
            Assert.Contains("text 5000\ntext Ace\ntext 4000\ntext Pilot\ntext 3000\ntext Cadet\ntext 2000\ntext Rookie\n", log);
            Assert.DoesNotContain("text 1000", log);
        }

        [Fact]
        public void ExitAfterAGameWritesTheSaveAndEndsTheProgram()
        {
            NewGame();
            Hold("", 60);
            Then(() => PlayerScore = 750);
            Press("Start");
            Press("Back");
            for (int i = 0; i < 4; i++)
                Press("DPadDown");
            Press("A");
            Hold("", 100);
            Play();

            // The script's frames add up to 437, so finishing below that shows Exit stopped the
            // program before the last 100-frame hold ran out.
            Assert.True(FramesRun < 261 + 2 + 60 + 4 + 8 + 2 + 100);
            string save = File.ReadAllText(SavePath);
            // The save is XML, so the score set just before pausing shows as an element, with the
            // game still on wave one and not over.
            Assert.Contains("<PlayerScore>750</PlayerScore>", save);
            Assert.Contains("<GameWave>1</GameWave>", save);
            Assert.Contains("<bGameOver>false</bGameOver>", save);
        }

        [Fact]
        public void ExitWithoutAGameWritesNoSave()
        {
            ToMenu();
            for (int i = 0; i < 4; i++)
                Press("DPadDown");
            Press("A");
            Hold("", 10);
            Play();

            // Here the script adds up to 271 frames, and Exit must end the run before that.
            Assert.True(FramesRun < 261 + 10);
            // Exit with no game played leaves no save file behind.
            Assert.False(File.Exists(SavePath));
        }

        [Fact]
        public void UnreadableSaveOffersNoContinue()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
            // A cut-off XML document that cannot be read back as a save.
            File.WriteAllText(SavePath, "<SaveGameData><GameWave>4");
            ToMenu();
            string log = Play();

            Assert.False(bLoadGameData);
            Assert.Equal(0, LogicMenuSelection);
            Assert.DoesNotContain("Continue", log);
            // The high score table keeps its default top score even though the file failed to
            // load.
            Assert.Equal(5000, LoadGameData.Scores[0]);
        }
    }
}
