/*
 * Runs full games from New Game and checks combat, ammo, pickups, the pods that tugs tow away,
 * death and respawn, pause, Continue and both camera modes. Place puts an enemy, by its index, at
 * a given position, and EnemyObjectId maps that index to its game object. Kills and collected
 * pickups are checked through object visibility, and HUD numbers are read off the text lines at
 * the end of the log. TugTakesPodZero is a shared setup that leaves tug 10 holding pod 0 for the
 * two pod tests.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

namespace FuelDepot.Tests
{
    // Play, weapons, pickups, pods, death, pause, Continue and the cameras. The player starts at
    // the origin facing -Z.
    public class PlayTests : DrivenGame
    {
        [Fact]
        public void NewGameBringsInWaveOneAndShowsTheHud()
        {
            NewGame();
            // No enemy is visible on the first frame of a new game; they come in over the next 600
            // frames.
            Then(() => Assert.DoesNotContain(EnemyObjectId, id => GameObjectVisible(id)));
            Hold("", 600);
            string log = Play();

            Assert.All(EnemyObjectId, id => Assert.True(GameObjectVisible(id)));
            // Each enemy arrives more than 2000 units from the origin, where the player starts.
            Assert.All(EnemyObjectId, id => Assert.True(GameObjectPositionGet(id).Length() > 2000));
            // score, wave, rockets, nukes, rails, pods
            Assert.EndsWith("sprite FuelDepot/Effects/LevelBox\nsprite FuelDepot/Effects/target\ntext 0\ntext 1\ntext 5\ntext 2\ntext 3\ntext 10\n", log);
        }

        [Fact]
        public void PulseShotsKillAnAttackerForTwoHundredFiftyAndRaiseTheKillBar()
        {
            NewGame();
            // Enemy 0 sits 300 units straight ahead on -Z, in the line of fire.
            Then(() => Place(0, new Vector3(0, 0, -300)));
            Hold("RightTrigger", 20);
            string log = Play();

            Assert.False(GameObjectVisible(EnemyObjectId[0]));
            Assert.Equal(250, PlayerScore);
            Assert.Equal(1, EnemyKillCount);
            // 64 / 10 is integer division, so after this one kill the bar is 6 wide.
            Assert.Equal(64 / 10, ScreenSprites[LevelFillSpriteId].Rect.Width);
            Assert.Contains("text 250\n", log);
        }

        [Fact]
        public void RocketFliesToTheMarkedTargetAndKillsIt()
        {
            NewGame();
            Then(() =>
            {
                // A target that holds still: a rocket can circle a moving one.
                Place(0, new Vector3(0, 0, -3000));
                EnemyMaxSpeed[0] = 0;
            });
            Hold("", 120);
            // Within 120 frames the HUD marks enemy 0 as the rocket target.
            Then(() => Assert.Equal(EnemyObjectId[0], HudRocketId));
            Hold("LeftTrigger", 2);
            // Two frames of trigger spend only one rocket, 5 down to 4.
            Then(() => Assert.Equal(4, RocketCount));
            Hold("", 200);
            Play();

            Assert.False(GameObjectVisible(EnemyObjectId[0]));
            // The rocket is hidden once it strikes, along with its target.
            Assert.False(GameObjectVisible(RocketObjectId[0]));
            Assert.Equal(250, PlayerScore);
        }

        [Fact]
        public void NukeAndRailKillEnemiesAndAnEmptyRailDoesNothing()
        {
            NewGame();
            // Enemy 0 is 800 units to the side, out of the forward line, so the nuke kills it
            // without aiming.
            Then(() => Place(0, new Vector3(800, 0, 0)));
            Press("LeftShoulder");
            Hold("", 60);
            Then(() =>
            {
                Assert.False(GameObjectVisible(EnemyObjectId[0]));
                // Nukes drop from the starting 2 to 1.
                Assert.Equal(1, NukeCount);
                Place(7, new Vector3(0, 0, -5000));
            });
            Press("RightShoulder");
            Then(() =>
            {
                // The rail kill at 5000 units is already done when checked straight after the
                // press.
                Assert.False(GameObjectVisible(EnemyObjectId[7]));
                Assert.Equal(2, RailCount);
                // With no rails left, the next press must fire nothing.
                RailCount = 0;
                Place(8, new Vector3(0, 0, -5000));
            });
            Hold("", 70);
            Press("RightShoulder");
            Play();

            Assert.True(GameObjectVisible(EnemyObjectId[8]));
            Assert.Equal(0, RailCount);
            // The nuke and the first rail shot each killed one enemy, adding 250 and 100, and
            // enemy 8 survives.
            Assert.Equal(250 + 100, PlayerScore);
        }

        [Fact]
        public void FlyingIntoPickupsCollectsAmmoAndScore()
        {
            NewGame();
            // pickup 0 starts at (0, 0, -1000) holding five nukes
            Then(() => GameObjectPositionSet(PlayerObjectId, new Vector3(0, 0, -980)));
            // Twenty units from the pickup, one frame is enough to collect it.
            Hold("");
            Then(() =>
            {
                Assert.False(GameObjectVisible(PickupObjectId[0]));
                // The five nukes from pickup 0 add to the two a game starts with.
                Assert.Equal(2 + 5, NukeCount);
                GamePickupPositionSet(1, new Vector3(0, 0, -1500));
                // Pickup 1 is reset to tag 3 with a quantity of one, then shown 10 units ahead of
                // the ship.
                GamePickupTagSet(1, 3);
                GamePickupQuantitySet(1, 1);
                GamePickupShow(1, true);
                GameObjectPositionSet(PlayerObjectId, new Vector3(0, 0, -1490));
            });
            Hold("");
            Play();

            Assert.False(GameObjectVisible(PickupObjectId[1]));
            Assert.Equal(1000, PlayerScore);
            // PickupContents now equals the tag given to pickup 1.
            Assert.Equal(3, PickupContents);
        }

        // A tug put beside pod 0, once it explores, claims the pod and hooks it on.
        void TugTakesPodZero()
        {
            NewGame();
            // Tug 10 is first put 3000 units behind the player, then two frames later moved to 580
            // on +Z, beside pod 0.
            Then(() => Place(10, new Vector3(0, 0, 3000)));
            Hold("", 2);
            Then(() => GameObjectPositionSet(EnemyObjectId[10], new Vector3(0, 0, 580)));
            Hold("", 400);
            Then(() =>
            {
                // After 400 frames the tug targets pod 0 and exactly one pod is attached.
                Assert.Equal(CrateObjectId[0], EnemyTargetId[10]);
                Assert.Equal(1, CrateAttachCount);
            });
        }

        [Fact]
        public void PodTowedPastTenThousandUnitsIsLost()
        {
            TugTakesPodZero();
            Then(() =>
            {
                // Normalizing EnemyTargetPos[10] gives a unit direction, and scaling it by 9900
                // puts the tug 100 units inside the 10000-unit limit, which the following 600
                // frames of towing carry it past.
                Vector3 away = EnemyTargetPos[10];
                away.Normalize();
                GameObjectPositionSet(EnemyObjectId[10], away * 9900);
            });
            Hold("", 600);
            string log = Play();

            Assert.False(GameObjectVisible(CrateObjectId[0]));
            Assert.Equal(1, CrateLostCount);
            Assert.Equal(0, CrateAttachCount);
            // The pod count on the HUD falls from 10 to 9.
            Assert.EndsWith("text 9\n", log);
        }

        [Fact]
        public void ShootingATowingTugFreesItsPod()
        {
            TugTakesPodZero();
            // The tug is moved 3000 units ahead on -Z, so a rail shot from the origin hits it.
            Then(() => GameObjectPositionSet(EnemyObjectId[10], new Vector3(0, 0, -3000)));
            Hold("");
            Press("RightShoulder");
            Hold("", 60);
            Play();

            Assert.False(GameObjectVisible(EnemyObjectId[10]));
            Assert.True(GameObjectVisible(CrateObjectId[0]));
            Assert.Equal(-1, EnemyTargetId[10]);
            Assert.Equal(0, CrateAttachCount);
            // The freed pod stays within 200 units of where the tug was destroyed.
            Assert.InRange(GameObjectPositionGet(CrateObjectId[0]).Z, -3200, -2800);
        }

        [Fact]
        public void RammedOrShotThePlayerComesBackAtTheOriginAfterFiveSeconds()
        {
            NewGame();
            // Enemy 7 starts 50 units ahead, near enough to ram the ship on the next frame, and
            // both end up hidden.
            Then(() => Place(7, new Vector3(0, 0, -50)));
            Hold("");
            Then(() =>
            {
                Assert.False(GameObjectVisible(PlayerObjectId));
                Assert.False(GameObjectVisible(EnemyObjectId[7]));
            });
            // Still hidden 290 frames on and back 15 frames later, the ship returns close to 300
            // frames after the crash.
            Hold("", 290);
            Then(() => Assert.False(GameObjectVisible(PlayerObjectId)));
            Hold("", 15);
            Then(() =>
            {
                Assert.True(GameObjectVisible(PlayerObjectId));
                Assert.Equal(Vector3.Zero, GameObjectPositionGet(PlayerObjectId));
                Place(0, new Vector3(0, 400, 0));
                // Enemy 0 is given a shot placed 300 units above the respawned ship, so this death
                // comes from a projectile rather than a ram.
                GameProjectileFire(EnemyObjectId[0], new Vector3(0, 300, 0), Vector3.Zero, EnemyAttackFireSpeed);
            });
            Hold("", 20);
            Play();

            Assert.False(GameObjectVisible(PlayerObjectId));
            // The respawn timer reads above 4 only 20 frames later, so this death started it
            // again.
            Assert.True(ObjectRespawnTime[PlayerObjectId] > 4);
        }

        [Fact]
        public void StartPausesTheWorldAndResumesIt()
        {
            Vector3 paused_at = Vector3.Zero;
            NewGame();
            // Holding A for 30 frames gets the ship moving before the pause.
            Hold("A", 30);
            Press("Start");
            Then(() => paused_at = GameObjectPositionGet(PlayerObjectId));
            Hold("A", 30);
            Then(() =>
            {
                Assert.True(bPaused);
                // While paused, holding A again leaves the ship exactly where it stopped.
                Assert.Equal(paused_at, GameObjectPositionGet(PlayerObjectId));
            });
            Press("Start");
            Hold("A", 30);
            string log = Play();

            Assert.False(bPaused);
            Assert.NotEqual(paused_at, GameObjectPositionGet(PlayerObjectId));
            Assert.Contains("sprite FuelDepot/Textures/pause\n", log);
            Assert.DoesNotContain("pause", log.Substring(log.LastIndexOf("frame")));
        }

        [Fact]
        public void BackWhilePausedKeepsTheGameForContinue()
        {
            Vector3 pickup_at = new Vector3(300, 0, -2000);
            NewGame();
            Then(() =>
            {
                GameWave = 3;
                // These values are set on the running game so that Continue has them to bring
                // back.
                GameScoreMultiplier = 3;
                PlayerScore = 1234;
                RocketCount = 1;
                // Hiding crate 4 shows up after Continue as one lost pod.
                GameObjectShow(CrateObjectId[4], false);
                GamePickupPositionSet(0, pickup_at);
            });
            Press("Start");
            Press("Back");
            Then(() =>
            {
                // Back resets the live score and wave straight away.
                Assert.Equal(0, PlayerScore);
                Assert.Equal(1, GameWave);
                // The pickup has moved on since, as in a game played after.
                GamePickupPositionSet(0, new Vector3(5000, 0, 0));
            });
            Press("DPadDown");
            // With a game kept, Continue is shown, so one press down now lands on 1.
            Then(() => Assert.Equal(1, LogicMenuSelection));
            Press("A");
            string log = Play();

            Assert.Contains("text Continue [Wave: 3]\n", log);
            Assert.Equal(3, GameWave);
            Assert.Equal(3, GameScoreMultiplier);
            Assert.Equal(1234, PlayerScore);
            Assert.Equal(1, RocketCount);
            Assert.Equal(1, CrateLostCount);
            Assert.False(GameObjectVisible(CrateObjectId[4]));
            // Continue puts pickup 0 back where it was when the game was left, and its glow
            // billboard with it.
            Assert.Equal(pickup_at, GameObjectPositionGet(PickupObjectId[0]));
            Assert.Equal(pickup_at, GameBillboardSpritePositionGet(PickupGlowId[0]));
            // Continuing at wave 3 restores a kill total of 20.
            Assert.Equal(20, EnemyKillTotal);
        }

        [Fact]
        public void YTogglesTheOverheadCameraAndTheLeftStickTheFreeCamera()
        {
            NewGame();
            Press("Y");
            Hold("", 120);
            Then(() =>
            {
                Assert.True(bCameraOverhead);
                // After 120 frames the overhead view sits between 4900 and 5000 units up.
                Assert.InRange(GameViewPos.Y, 4900, 5000);
            });
            Press("Y");
            Then(() => Assert.False(bCameraOverhead));
            // Pressing the left stick turns on debug mode and the free camera.
            Press("LeftStick");
            Hold("LeftThumbstickUp", 10);
            Play();

            Assert.True(bDebugMode && bCameraControl);
            // the free camera moves, the ship does not
            Assert.Equal(Vector3.Zero, GameObjectPositionGet(PlayerObjectId));
        }
    }
}
