/*
 * Runs an XNA space game at a requested 1280x720. Initialize builds the audio engine, banks and
 * save-data arrays, then base.Initialize leads into LoadContent, which calls GameLoadContent to
 * fill the engine tables, resets for a new game with GameInitializeLevel(true) and scatters the
 * static star fields. Models, objects, billboard sprites, screen sprites, particle systems and
 * fonts live in fixed-size arrays or lists, and the Add helpers shown here hand back the slot
 * index that later calls use as the id; the billboard and screen sprite adders return -1 when
 * full. Each Update picks the active pad, runs the input, logic, enemy, projectile, physics and
 * particle steps (all but logic skipped while paused), moves the audio listener to the camera, and
 * last stores the pad state that GameInputGetButton compares against next frame. Draw layers
 * models, particles, billboards, a second particle pass, screen sprites and text in that order,
 * and the angle helpers work in degrees.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace FuelDepot
{
	public partial class Game1 : Microsoft.Xna.Framework.Game
	{
    #region ==FIELDS==

    // sizes and speeds (distances in world units, speeds in units per frame unless noted)
    protected const float PlayerRadius = 32.0f;
    protected const float PlayerSpeed = 25.0f;
    protected const float CrateRadius = 40.0f;
    protected const float CrateLostRange = 12000.0f;
    protected const float NukeRadius = 64.0f;
    protected const int RailParticles = 200;
    protected const float RocketSpeed = 30.0f;
    protected const float EnemyAttackFireRange = 3000.0f;
    // enemy shots fly in units per second, like the player's
    protected const float EnemyAttackFireSpeed = 2000.0f;
    protected const float EnemyTugThrustSize = 24.0f;
    protected const float EnemyGunstarThrustSize = 48.0f;
    /// <summary>
    /// Sizes every per-enemy array below. GameInitializeLevel fills slots under 7 with attackers,
    /// under 10 with rams and all the rest with tugs, so raising this count adds tugs.
    /// </summary>
    protected const int EnemyObjectMax = 15;
    /// <summary>
    /// Caps ScreenSprites; GameScreenSpriteAdd returns -1 once this many exist. GameLoadContent
    /// alone adds 47 of them.
    /// </summary>
    protected const int ScreenSpriteMax = 64;
    /// <summary>
    /// Bounds the four parallel text arrays, which share one index up to TextLineCount.
    /// </summary>
    protected const int TextLineMax = 50;
    /// <summary>
    /// Used as the LevelFill sprite's alpha; 0.75 becomes byte 191 in GameScreenSpriteAlphaSet.
    /// </summary>
    protected const float DefaultBlendScale = 0.75f;
    protected const float SpecularRatio = 0.5f;
    protected const float SpecularStyle = 0.5f;
    protected const float SpecularPower = 16.0f;

    // xna
    protected GraphicsDeviceManager graphics;
    /// <summary>
    /// Created in LoadContent from the graphics device, so it is null until then.
    /// </summary>
    protected SpriteBatch spriteBatch;
    protected AudioEngine audioEngine;
    protected WaveBank waveBank;
    protected SoundBank soundBank;
    /// <summary>
    /// One emitter is shared by all the 3D audio helpers; each call overwrites its position, facing
    /// and velocity before applying it.
    /// </summary>
    protected AudioEmitter emitter;
    protected AudioListener listener;
    /// <summary>
    /// Holds only the most recent cue started by GameAudioPlay3D; earlier cues keep playing but are
    /// no longer referenced here.
    /// </summary>
    protected Cue emitterCue;
    protected Random random;

    // engine tables
    protected GameEngineModel[] GameModels = new GameEngineModel[32];
    protected int GameEngineModelCount;
    /// <summary>
    /// Indexed by object id; ObjectRespawnTime below is parallel to it and uses the same ids.
    /// </summary>
    protected GameEngineObject[] GameObjects = new GameEngineObject[128];
    protected int GameEngineObjectCount;
    /// <summary>
    /// GameInitializeLevel writes each enemy's delay here by object id, not by enemy slot.
    /// </summary>
    protected float[] ObjectRespawnTime = new float[128];
    /// <summary>
    /// The literal 128 in GameBillboardSpriteAdd matches this length; ids past it come back as -1.
    /// </summary>
    protected BillboardSprite[] BillboardSprites = new BillboardSprite[128];
    protected int BillboardSpriteCount;
    /// <summary>
    /// One shared unit quad; every billboard is drawn from these four vertices scaled by its own
    /// Scale.
    /// </summary>
    protected VertexPositionColorTexture[] BillboardSpriteVertices;
    protected VertexDeclaration BillboardSpriteVertexDecl;
    protected VertexBuffer BillboardSpriteVertexBuffer;
    protected BasicEffect BillboardSpriteEffect;
    /// <summary>
    /// Entries are structs, so the setters below write straight into the array element.
    /// </summary>
    protected ScreenSprite[] ScreenSprites = new ScreenSprite[ScreenSpriteMax];
    protected int ScreenSpriteCount;
    /// <summary>
    /// Particle system ids are indices into this list, as LoadContent's ParticleSystem[star_id]
    /// lookups show.
    /// </summary>
    protected List<GameEngineParticleSystem> ParticleSystem = new List<GameEngineParticleSystem>();
    /// <summary>
    /// Font ids from GameFontSystemAdd select the font for each text line through TextLineFontId.
    /// </summary>
    protected List<SpriteFont> GameFont = new List<SpriteFont>();
    protected Effect PointSpritesEffect;
    protected VertexDeclaration PointSpritesDecl;
    protected Effect BumpDirectionalLightEffect;
    protected Effect SkySphereEffect;
    protected TextureCube SkyCubeTexture;
    protected float GameEngineTotalSeconds;

    // text lines, printed each frame
    protected string[] TextLine = new string[TextLineMax];
    /// <summary>
    /// Screen position, colour and font for the string at the same index in TextLine.
    /// </summary>
    protected Vector2[] TextLinePos = new Vector2[TextLineMax];
    protected Color[] TextLineColor = new Color[TextLineMax];
    protected int[] TextLineFontId = new int[TextLineMax];
    protected int TextLineCount;

    // camera
    protected Matrix GameProjMatrix;
    /// <summary>
    /// Identity after GameLoadContent; GameMathWorldToScreen projects with whatever this holds at
    /// the time of the call.
    /// </summary>
    protected Matrix GameViewMatrix;
    /// <summary>
    /// Copied to the audio listener each Update, so 3D sounds are heard from the camera position.
    /// </summary>
    protected Vector3 GameViewPos;
    protected Vector3 GameViewRot;
    /// <summary>
    /// Set to the player's object in GameLoadContent.
    /// </summary>
    protected int CameraObjectId;
    protected bool bCameraControl;
    protected bool bCameraOverhead;
    protected bool bDebugMode;
    protected float PostProcessBlendScale;

    // model ids; no gunstar model is loaded, so no object counts as one
    protected int CrateModelId, RocketModelId, PlayerModelId, PickupModelId;
    protected int EnemyAttackModelId, EnemyRamModelId, EnemyTugModelId;
    /// <summary>
    /// Kept at -1, which no GameModelAdd id can equal, so a model_id comparison against it never
    /// matches.
    /// </summary>
    protected int EnemyGunstarModelId = -1;
    protected int LavaModelId, MoonModelId, PlutoModelId, VenusModelId, SkyModelId;

    // object, billboard and screen sprite ids
    protected int PlayerObjectId, VenusObjectId;
    /// <summary>
    /// The ten fuel pods; new games place them on a radius-500 ring in the XZ plane.
    /// </summary>
    protected int[] CrateObjectId = new int[10];
    protected int[] PickupObjectId = new int[2];
    protected int[] RocketObjectId = new int[5];
    protected int[] PlanetObjectId = new int[4];
    /// <summary>
    /// Filled in GameLoadContent right after each planet is positioned, so it holds the starting
    /// positions.
    /// </summary>
    protected Vector3[] PlanetStartPos = new Vector3[4];
    /// <summary>
    /// Three flares of sizes 24, 20 and 16 that start hidden.
    /// </summary>
    protected int[] PlayerShipThrustId = new int[3];
    protected int[] PickupGlowId = new int[2];
    /// <summary>
    /// Five plane sprites; NukeLife has one entry per sprite at the same index.
    /// </summary>
    protected int[] NukeObjectId = new int[5];
    protected float[] NukeLife = new float[5];
    protected int SunSpriteId, SunFlareSpriteId;
    protected int EnemyAttackSpriteId, EnemyRamSpriteId, EnemyTugSpriteId;
    protected int CrateIconId, CrateWarningIconId, RocketIconId, NukeIconId, RailIconId;
    protected int AButtonSpriteId, AMenuSpriteId, BButtonSpriteId, HelpSpriteId, PauseSpriteId;
    protected int LevelFillSpriteId, LevelBoxSpriteId;
    protected int[] CrateSpriteId = new int[10];
    protected int[] TitleSpriteId = new int[2];
    protected int[] ReticuleSpriteId = new int[5];
    protected int[] Reticule2SpriteId = new int[5];
    protected int[] Reticule3SpriteId = new int[5];
    protected int[] Reticule4SpriteId = new int[5];

    // particle system and font ids
    protected int ExplosionParticleId, PickupParticleId, ProjectileParticleId, ProjectileTrailParticleId;
    protected int RailParticleId, ShipTrailParticleId, VortexParticleId;
    protected int StarParticleId, StarParticleId2, StarParticleId3;
    protected int SmallFontId, LargeFontId, TinyFontId;

    // enemies: attackers in slots 0 to 6, rams in 7 to 9, tugs in 10 to 14
    protected int[] EnemyObjectId = new int[EnemyObjectMax];
    /// <summary>
    /// Two thrust billboards per enemy slot, at column 0 and 1.
    /// </summary>
    protected int[,] EnemyThrustId = new int[EnemyObjectMax, 2];
    /// <summary>
    /// A cue per enemy slot. A non-null entry also tells GameInitializeLevel the slot's object and
    /// sprites already exist, so later calls reuse them instead of adding more.
    /// </summary>
    protected Cue[] EnemyThrustLoop = new Cue[EnemyObjectMax];
    AIState[] EnemyState = new AIState[EnemyObjectMax];
    protected int[] EnemyTargetId = new int[EnemyObjectMax];
    protected Vector3[] EnemyTargetPos = new Vector3[EnemyObjectMax];
    /// <summary>
    /// Offset from a formation leader; set only for slots whose index is not a multiple of three
    /// (-150 on X for index%3 == 1, +150 for index%3 == 2, -150 on Z for both), so slots 0, 3, 6, 9
    /// and 12 stay at zero.
    /// </summary>
    protected Vector3[] EnemyFormationPos = new Vector3[EnemyObjectMax];
    protected bool[] bEnemyFormation = new bool[EnemyObjectMax];
    protected float[] EnemyStateChangeDelay = new float[EnemyObjectMax];
    protected float[] EnemyAttackFireDelay = new float[EnemyObjectMax];
    protected float[] EnemyTargetSpeed = new float[EnemyObjectMax];
    /// <summary>
    /// Base speed by model plus GameLevel: tugs 8, rams 18, others 14.
    /// </summary>
    protected float[] EnemyMaxSpeed = new float[EnemyObjectMax];
    protected float[] EnemyMoveSpeed = new float[EnemyObjectMax];
    protected int EnemyAttackCount, EnemyRamCount, EnemyTugCount, EnemyGunstarCount;
    /// <summary>
    /// EnemyKillTotal grows by five per wave; GameLevel is the wave capped at 10.
    /// </summary>
    protected int EnemyKillCount, EnemyKillTotal, GameLevel;
    protected bool bNextLevel;

    // player
    protected int PlayerScore, GameScoreMultiplier, GameWave;
    protected int RocketCount, NukeCount, RailCount;
    protected int TotalKills, TotalShots, PlayerProjectileCount;
    protected int HudRocketId = -1;
    protected float PlayerFireDelay, PlayerRailDelay;
    protected bool bPlayerRocketFired;
    protected bool bGameOver;
    protected string PlayerName = "Player";
    protected int ExplosionSoundIndex;

    // pods and pickups
    protected int CrateLostCount, CrateAttachCount;
    protected int[] PickupQuantity = new int[2];
    protected int PickupSpawnCount, PickupContents;
    protected float PickupContentsTimer;

    // game state, menu and tutorial
    GState GameState = GState.Menu;
    protected bool bPaused;
    protected int LogicMenuState, LogicMenuSelection;
    protected float LogicMenuTimer, StickReadDelay;
    protected bool bHelpScreen, bHighScores, bMenuButton;
    protected string[] GameRules = { "Guard the ten fuel pods from the tugs", "Destroy the wave's attackers, then the rest", "Lose all ten pods and the game is over" };
    /// <summary>
    /// Six entries; LogicMenuSelection is meant to index this array.
    /// </summary>
    protected string[] LogicMenu = { "New Game", "Continue", "Controls", "Tutorial", "High Scores", "Exit" };
    /// <summary>
    /// Jagged array: each page's first string is its heading and the rest are body lines, so pages
    /// vary in length.
    /// </summary>
    protected string[][] TutorialText =
    {
        new string[] { "YOUR FIGHTER", "Left stick turns, A or the stick thrusts", "Right trigger pulse shots, left trigger a rocket at the marked target", "Left shoulder the nuke, right shoulder the rail beam" },
        new string[] { "ATTACKER", "Hunts you in formation and shoots", "Destroy the wave's total of attackers to end the wave" },
        new string[] { "RAM", "Escorts the tugs and rams your fighter" },
        new string[] { "TUG", "Tows the fuel pods away", "Shoot a towing tug to free its pod" },
        new string[] { "FUEL POD", "A pod towed past 10000 units is lost", "Lose all ten and the game is over" },
        new string[] { "PICKUP", "Dropped by destroyed attackers", "Fly into it for rockets, nukes, rails or points" },
    };
    protected int TutorialPage = -1;
    protected Vector3 TutorialObjectPos;
    protected bool bTutorialObjectVisible;

    // active player and storage
    protected bool bActivePlayer;
    /// <summary>
    /// Stays PlayerIndex.One until a Start press picks another pad; input and the saved pad state
    /// always read this index.
    /// </summary>
    protected PlayerIndex ActivePlayer = PlayerIndex.One;
    /// <summary>
    /// A single element holding the previous frame's state of the active pad only.
    /// </summary>
    protected GamePadState[] LastGamePadState = new GamePadState[1];
    protected bool bSaveGameDevice, bNoStorageDevice, bSaveGameRequested;
    protected bool bLoadGameData, bLoadGameDataRequested;
    protected IAsyncResult SaveGameResult;
    protected StorageDevice SaveGameDevice;
    /// <summary>
    /// Its arrays are allocated in Initialize and its score table in GameInitializeScores.
    /// </summary>
    protected SaveGameData LoadGameData;

    #endregion

    /// <summary>
    /// The XNA framework constructs this once; graphics and content settings must be in place
    /// before Initialize runs.
    /// </summary>
    public Game1()
    {
        // Must be created in the constructor so the graphics device exists by the time LoadContent
        // runs.
        graphics = new GraphicsDeviceManager(this);
        // the HUD is laid out for 1280x720
        graphics.PreferredBackBufferWidth = 1280;
        // Preferred sizes are requests; GameLoadContent divides the real viewport by 1280 and 720
        // when scaling sprites, so the HUD still fits if the device gives another size.
        graphics.PreferredBackBufferHeight = 720;
        // Every Content.Load path in this file is relative to this folder.
        Content.RootDirectory = "Content";
        // Needed for Gamer.SignedInGamers, which Update reads to take the player's gamertag.
        Components.Add(new GamerServicesComponent(this));
    }

    /// <summary>
    /// Runs before LoadContent, so random and the sound bank already exist when GameInitializeLevel
    /// asks for cues.
    /// </summary>
    protected override void Initialize()
    {
        random = new Random();

        // Loaded from files rather than the content manager; the wave and sound banks both need
        // the engine, so it comes first.
        audioEngine = new AudioEngine("Content/FuelDepot/Audio/FuelDepot.xgs");
        waveBank = new WaveBank(audioEngine, "Content/FuelDepot/Audio/FuelDepot.xwb");
        soundBank = new SoundBank(audioEngine, "Content/FuelDepot/Audio/FuelDepot.xsb");
        emitter = new AudioEmitter();
        listener = new AudioListener();

        // Sized to match the ten pods and two pickups.
        LoadGameData.CratePos = new Vector3[10];
        LoadGameData.CrateRot = new Vector3[10];
        LoadGameData.bCrateVis = new bool[10];
        LoadGameData.PickupPos = new Vector3[2];
        LoadGameData.bPickupVis = new bool[2];
        // Starts with the default table of six scores.
        GameInitializeScores();

        // base.Initialize leads into LoadContent.
        base.Initialize();
    }

    protected override void LoadContent()
    {
        spriteBatch = new SpriteBatch(graphics.GraphicsDevice);

        // Creates every model, object, sprite, particle system and font; the star systems used
        // below must exist first.
        GameLoadContent();
        // Run after GameLoadContent because resetting the pods needs the crate objects, which are
        // only added there after GameInitializeLevel(false).
        GameInitializeLevel(true);

        // The star fields are static: filled once with points far out, then written to their
        // buffers.
        foreach (int star_id in new int[] { StarParticleId, StarParticleId2, StarParticleId3 })
        {
            // Fills each star system to its capacity once; nothing in this method removes them.
            for (int index = 0; index < ParticleSystem[star_id].ParticleMax; ++index)
            {
                // Each axis is in -0.5 to 0.5 before normalizing, which gives a random unit
                // direction.
                Vector3 star_pos = new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f);
                star_pos.Normalize();
                // The distance is 20000 plus up to 60000, so a random value of 0.5 puts a star at
                // 50000; all fall inside the projection's far plane of 100000.
                GameParticleSystemParticleAdd(star_id, star_pos * (20000.0f + (float)random.NextDouble() * 60000.0f), Vector3.Zero, Color.White, 1.0f, 0);
            }
            ParticleSystem[star_id].Update();
        }
    }

    /// <summary>
    /// Runs once per frame; delta is the frame time in seconds.
    /// </summary>
    protected override void Update(GameTime gameTime)
    {
        // The elapsed frame time in seconds, passed to every update step.
        float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

        // The first pad to press Start becomes the active player.
        for (PlayerIndex index = PlayerIndex.One; !bActivePlayer && index <= PlayerIndex.Four; ++index)
        {
            // The loop stops as soon as a pad is chosen, so if several press Start in the same
            // frame the lowest index wins; once set, no other pad is chosen.
            if (GamePad.GetState(index).IsButtonDown(Buttons.Start))
            {
                // From here on, input and the saved pad state come only from this pad.
                ActivePlayer = index;
                bActivePlayer = true;
                bLoadGameDataRequested = true;
                // The list entry is null for a pad with no signed-in profile, and then the name
                // stays "Player".
                if (Gamer.SignedInGamers[index] != null)
                {
                    PlayerName = Gamer.SignedInGamers[index].Gamertag;
                }
            }
        }

        // While paused the world stands still; only the logic (the pause itself, camera and HUD)
        // runs.
        if (!bPaused)
        {
            GameUpdateInput(delta);
        }
        // Called every frame, paused or not.
        GameUpdateLogic(delta);
        if (!bPaused)
        {
            // Enemies, projectiles, physics and particles advance in this order and only while
            // unpaused.
            GameUpdateEnemy(delta);
            GameUpdateProjectile(delta);
            GameUpdatePhysics(delta);
            GameParticleSystemUpdate(delta);
        }

        // Only the listener's position follows the camera; its facing keeps its default.
        listener.Position = GameViewPos;
        audioEngine.Update();

        // Taken after every update step, so GameInputGetButton this frame compared against the
        // previous frame; storing it earlier would make every press look held.
        LastGamePadState[0] = GamePad.GetState(ActivePlayer);

        base.Update(gameTime);
    }

    /// <summary>
    /// The draw order is the layering: each step draws over the one before.
    /// </summary>
    protected override void Draw(GameTime gameTime)
    {
        // Clears to black; the sky, stars and planets are drawn over it.
        graphics.GraphicsDevice.Clear(Color.Black);

        // 3D models first, then particles, billboards, the second particle pass, and finally
        // screen sprites and text on top.
        GameDrawModels();
        GameParticleSystemDraw(false);
        GameDrawBillboardSprites();
        GameParticleSystemDraw(true);
        GameDrawScreenSprites();
        GameDrawPrintStrings();

        base.Draw(gameTime);
    }

    /// <summary>
    /// Replaces both arrays, so calling it again wipes any loaded table back to the defaults.
    /// </summary>
    protected void GameInitializeScores()
    {
        // six entries, highest first
        LoadGameData.Scores = new int[6] { 5000, 4000, 3000, 2000, 1000, 500 };
        // Names[i] belongs to Scores[i].
        LoadGameData.Names = new string[6] { "Ace", "Pilot", "Cadet", "Rookie", "Recruit", "Trainee" };
    }

    /// <summary>
    /// Sets up the wave that GameWave names. The first call creates the enemies; each enemy is
    /// hidden with its AI cleared and comes in through GameUpdateRespawn once play runs. A new
    /// game also resets the score, the ammo and the pods.
    /// </summary>
    protected void GameInitializeLevel(bool new_game)
    {
        // Shared by the pod loop and the enemy loop below.
        int index;

        // Only a new game resets score, ammo, counters and pod positions; a next wave keeps them.
        if (new_game)
        {
            PlayerScore = 0;
            GameScoreMultiplier = 1;
            GameWave = 1;
            RocketCount = 5;
            NukeCount = 2;
            RailCount = 3;
            TotalKills = 0;
            TotalShots = 0;
            CrateLostCount = 0;
            CrateAttachCount = 0;

            // the pods go back on their ring
            for (index = 0; index < 10; ++index)
            {
                // Every 36 degrees round the ring; pod 3 at 108 degrees lands near (475.5, 0,
                // -154.5).
                float angle = index * 36.0f;
                GameObjectPositionSet(CrateObjectId[index], new Vector3((float)Math.Sin(MathHelper.ToRadians(angle)) * 500.0f, 0.0f, (float)Math.Cos(MathHelper.ToRadians(angle)) * 500.0f));
                // The yaw matches the pod's angle on the ring, as in GameLoadContent.
                GameObjectRotationSet(CrateObjectId[index], new Vector3(0.0f, angle, 0.0f));
                GamePhysicsVelocitySet(CrateObjectId[index], Vector3.Zero);
                // Shows pods again, since pods can be hidden during play.
                GameObjectShow(CrateObjectId[index], true);
            }
        }

        EnemyKillCount = 0;
        // Wave 1 needs 10 kills, wave 3 needs 20.
        EnemyKillTotal = 5 + GameWave * 5;
        // With the cap, speeds stop rising after wave 10: tugs 18, rams 28, attackers 24.
        GameLevel = Math.Min(GameWave, 10);
        bNextLevel = false;

        // Every slot is reset each wave; only the first pass also creates objects.
        for (index = 0; index < EnemyObjectMax; ++index)
        {
            // A null cue means this slot has never been built.
            if (EnemyThrustLoop[index] == null)
            {
                if (index < 7)
                {
                    // Collision radii are 40 for attackers, 32 for rams and 48 for tugs.
                    EnemyObjectId[index] = GameObjectAdd(EnemyAttackModelId, 40.0f);
                }
                else if (index < 10)
                {
                    EnemyObjectId[index] = GameObjectAdd(EnemyRamModelId, 32.0f);
                }
                else
                {
                    EnemyObjectId[index] = GameObjectAdd(EnemyTugModelId, 48.0f);
                }
                // Two additive thrust flares per enemy, placed at the origin until positioned.
                EnemyThrustId[index, 0] = GameBillboardSpriteAdd("FuelDepot/Effects/dotblue", Vector3.Zero, 32.0f, Blend.One);
                EnemyThrustId[index, 1] = GameBillboardSpriteAdd("FuelDepot/Effects/dotblue", Vector3.Zero, 32.0f, Blend.One);
                // GetCue gives a fresh cue for this slot, which is kept and paused or resumed
                // rather than replayed.
                EnemyThrustLoop[index] = soundBank.GetCue("thrust");

                // Followers of the leaders in slots 0, 3 and 6 fly behind them, one to each side.
                if (index % 3 != 0)
                {
                    // Followers sit 150 units back, 150 to the left or right.
                    EnemyFormationPos[index] = new Vector3((index % 3 == 1) ? -150.0f : 150.0f, 0.0f, -150.0f);
                }
            }

            // The type is read back from the object's model, so the speed follows the model rather
            // than the slot number.
            int model_id = GameObjects[EnemyObjectId[index]].model_id;
            if (model_id == EnemyTugModelId)
            {
                // At level 1: tugs 9, rams 19, attackers 15.
                EnemyMaxSpeed[index] = 8.0f + GameLevel;
            }
            else if (model_id == EnemyRamModelId)
            {
                EnemyMaxSpeed[index] = 18.0f + GameLevel;
            }
            else
            {
                EnemyMaxSpeed[index] = 14.0f + GameLevel;
            }

            // Every enemy starts hidden with no target or speed and is brought back by the respawn
            // timer.
            GameObjectShow(EnemyObjectId[index], false);
            // The thrust sound stays silent until GameAudioPlayCue3D resumes or plays it.
            EnemyThrustLoop[index].Pause();
            EnemyState[index] = AIState.None;
            EnemyTargetId[index] = -1;
            EnemyTargetPos[index] = Vector3.Zero;
            bEnemyFormation[index] = false;
            EnemyTargetSpeed[index] = 0.0f;
            EnemyMoveSpeed[index] = 0.0f;
            EnemyAttackFireDelay[index] = 0.0f;
            // staggered, so the wave arrives over eight seconds
            ObjectRespawnTime[EnemyObjectId[index]] = 1.0f + index * 0.5f;
        }
    }

	/// <summary>
	/// Builds all the content and the fixed ids the rest of the game uses; it runs once from
	/// LoadContent.
	/// </summary>
	protected void GameLoadContent()
    {
        // The aspect ratio comes from the back buffer that the scene is drawn to.
        float aspectRatio = graphics.GraphicsDevice.Viewport.AspectRatio;
        // A 45 degree view with near plane 10 and far plane 100000; the sun at about 40300 units
        // and stars out to 80000 are inside it.
        GameProjMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 10.0f, 100000.0f );
        // Identity until camera code sets a real view.
        GameViewMatrix = Matrix.Identity;

        // The point sprite effect and its position-and-colour vertex layout.
        PointSpritesEffect = Content.Load<Effect>("FuelDepot/Fx/PointSprites");
        // Pairs with VertexPositionColor data.
        PointSpritesDecl = new VertexDeclaration(graphics.GraphicsDevice, VertexPositionColor.VertexElements);

        // The cube texture for the sky.
        SkyCubeTexture = Content.Load<TextureCube>("FuelDepot/Planets/SkySphereCubeMap");

        int index;
        float pos_x;
        float pos_z;
        float angle;

        #region ==INITIALIZE BILLBOARD SPRITE==

        // A unit square centred on the origin, listed in zigzag order as two triangles of a strip.
        BillboardSpriteVertices = new VertexPositionColorTexture[4];

        // U runs from 1 on the quad's left edge to 0 on its right, so the texture is mirrored on
        // local X; V is 0 along the top edge.
        BillboardSpriteVertices[0].Position = new Vector3( -0.5f , -0.5f , 0.0f );
        BillboardSpriteVertices[0].Color = Color.White;
        BillboardSpriteVertices[0].TextureCoordinate = new Vector2( 1.0f , 1.0f );

        BillboardSpriteVertices[1].Position = new Vector3( -0.5f , 0.5f , 0.0f );
        BillboardSpriteVertices[1].Color = Color.White;
        BillboardSpriteVertices[1].TextureCoordinate = new Vector2( 1.0f , 0.0f );

        BillboardSpriteVertices[2].Position = new Vector3( 0.5f , -0.5f , 0.0f );
        BillboardSpriteVertices[2].Color = Color.White;
        BillboardSpriteVertices[2].TextureCoordinate = new Vector2( 0.0f , 1.0f );

        BillboardSpriteVertices[3].Position = new Vector3( 0.5f , 0.5f , 0.0f);
        BillboardSpriteVertices[3].Color = Color.White;
        BillboardSpriteVertices[3].TextureCoordinate = new Vector2( 0.0f , 0.0f );

        // The layout matches VertexPositionColorTexture.
        BillboardSpriteVertexDecl = new VertexDeclaration( graphics.GraphicsDevice , VertexPositionColorTexture.VertexElements );

        // Sized for exactly four vertices and filled once.
        BillboardSpriteVertexBuffer = new VertexBuffer( graphics.GraphicsDevice , VertexPositionColorTexture.SizeInBytes * BillboardSpriteVertices.Length, BufferUsage.None );
        BillboardSpriteVertexBuffer.SetData<VertexPositionColorTexture>( BillboardSpriteVertices );

        BillboardSpriteCount = 0;
        // Lighting off and texturing on, so sprites show their texture tinted only by vertex and
        // sprite colour.
        BillboardSpriteEffect = new BasicEffect( graphics.GraphicsDevice , null );
        BillboardSpriteEffect.LightingEnabled = false;
        BillboardSpriteEffect.TextureEnabled = true;

        #endregion

        #region ==INITIALIZE MODELS==

        #region CRATE

        // Model ids are handed out in load order from 0.
        CrateModelId = GameModelAdd("FuelDepot/Models/Terrain/block_crate");

        GameModelAddEffect(CrateModelId, "FuelDepot/Models/Terrain/container13n", 1.0f, true);

        #endregion

        #region ROCKET

        RocketModelId = GameModelAdd("FuelDepot/Models/Rocket/Rocket");

        #endregion

        #region PLAYER

        PlayerModelId = GameModelAdd("FuelDepot/Models/Fighter/Fighter_01");

        GameModelAddEffect(PlayerModelId, "", 1.0f, true);

        #endregion

        #region ENEMY ATTACK

        EnemyAttackModelId = GameModelAdd("FuelDepot/Models/Attack/Attack_01");

        GameModelAddEffect(EnemyAttackModelId, "FuelDepot/Models/Attack/attack_nrm", 1.0f, true);
        
        EnemyAttackSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/Attack_01", Vector2.Zero, 1.0f);
        // At 1280x720 the scale is (1, 1); at 1920x1080 it becomes (1.5, 1.5).
        GameScreenSpriteScaleSet(EnemyAttackSpriteId, new Vector2(graphics.GraphicsDevice.Viewport.Width/1280.0f, graphics.GraphicsDevice.Viewport.Height/720.0f));

        #endregion

        #region ENEMY RAM

        EnemyRamModelId = GameModelAdd("FuelDepot/Models/Quad Attack/Quad Attack_01");

        EnemyRamSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/Quad Attack_01", Vector2.Zero, 1.0f);
        GameScreenSpriteScaleSet(EnemyRamSpriteId, new Vector2(graphics.GraphicsDevice.Viewport.Width/1280.0f, graphics.GraphicsDevice.Viewport.Height/720.0f));

        #endregion

        #region ENEMY TUG

        EnemyTugModelId = GameModelAdd("FuelDepot/Models/Flying Saucer/Flying Saucer_01");

        GameModelAddEffect(EnemyTugModelId, "FuelDepot/Models/Flying Saucer/saucer_nrm", 1.0f, true);
        
        EnemyTugSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/Flying Saucer_01", Vector2.Zero, 1.0f);
        GameScreenSpriteScaleSet(EnemyTugSpriteId, new Vector2(graphics.GraphicsDevice.Viewport.Width/1280.0f, graphics.GraphicsDevice.Viewport.Height/720.0f));

        #endregion

        #region PICKUP

        PickupModelId = GameModelAdd("FuelDepot/Models/Pickups/pickup");
        GameModelAddEffect(PickupModelId, "FuelDepot/Models/Pickups/floor_1_nrm", 1.0f, true);

        #endregion

        #region PLANETS

        LavaModelId = GameModelAdd("FuelDepot/Planets/lava");

        MoonModelId = GameModelAdd("FuelDepot/Planets/moon");
        GameModelAddEffect(MoonModelId, "FuelDepot/Planets/moon_nrm", 1.0f, 0.2f, false);

        PlutoModelId = GameModelAdd("FuelDepot/Planets/pluto");
        GameModelAddEffect(PlutoModelId, "FuelDepot/Planets/pluto_nrm", 1.0f, 0.2f, false);

        VenusModelId = GameModelAdd("FuelDepot/Planets/venus");
        GameModelAddEffect(VenusModelId, "FuelDepot/Planets/venus_nrm", 1.0f, 0.2f, false);

        // sky is on top of other planets to hide when not visible due to only
        // being customized to one position (lazy code)
        SkyModelId = GameModelAddSky("FuelDepot/Planets/SkySphereCubeMap");

        #endregion

        #endregion

        #region ==INITIALIZE GAME OBJECTS==

        #region PLAYER

        // The player starts at the world origin, in the middle of the pod ring.
        PlayerObjectId = GameObjectAdd(PlayerModelId, PlayerRadius);
        GameObjectPositionSet(PlayerObjectId, new Vector3(0.0f, 0.0f, 0.0f));
        GameObjectRadiusSet(PlayerObjectId, PlayerRadius );

        // Three shrinking flares, sizes 24, 20 and 16, all hidden at first.
        PlayerShipThrustId[0] = GameBillboardSpriteAdd("FuelDepot/Effects/dotblue" , Vector3.Zero , 24.0f );
        GameBillboardSpriteShow(PlayerShipThrustId[0], false );
        PlayerShipThrustId[1] = GameBillboardSpriteAdd("FuelDepot/Effects/dotblue" , Vector3.Zero , 20.0f );
        GameBillboardSpriteShow(PlayerShipThrustId[ 1 ] , false );
        PlayerShipThrustId[2] = GameBillboardSpriteAdd("FuelDepot/Effects/dotblue" , Vector3.Zero , 16.0f );
        GameBillboardSpriteShow( PlayerShipThrustId[ 2 ] , false );

        // The camera follows the player's object.
        CameraObjectId = PlayerObjectId;

        #endregion

        #region CRATE

        // Creates the 15 enemies once the enemy models and sound bank exist. It has to be false
        // here: the crate objects are not added yet and CrateObjectId still holds zeros, which a
        // new-game reset would move.
        GameInitializeLevel(false);

        // add the crate
        for(index = 0; index < 10; ++index)
        {
            // Pods get collision radius 40.
            CrateObjectId[index] = GameObjectAdd(CrateModelId, CrateRadius);

            // distribute the crates in a circle

            angle = ( index / 10.0f ) * 360.0f;
            // Angles are 0, 36, ..., 324 degrees, the same ring GameInitializeLevel uses.
            pos_x = (float)Math.Sin(MathHelper.ToRadians(angle)) * 500.0f;
            pos_z = (float)Math.Cos(MathHelper.ToRadians(angle)) * 500.0f;

            GameObjectPositionSet( CrateObjectId[ index ] , new Vector3( pos_x , 0.0f , pos_z ) );

            Vector3 rot = new Vector3( 0.0f , angle , 0.0f );

            GameObjectRotationSet( CrateObjectId[ index ] , rot );
            // Sets the orientation quaternion as well as the Euler rotation.
            GameObjectQuaternionSetPitchYawRoll( CrateObjectId[ index ] , rot );

            // One screen sprite per pod, hidden as every new screen sprite is.
            CrateSpriteId[ index ] = GameScreenSpriteAdd("FuelDepot/Textures/block_crate", Vector2.Zero , 1.0f );
        }

        // Normal and warning pod icons, both hidden.
        CrateIconId = GameScreenSpriteAdd("FuelDepot/Textures/pod_icon", Vector2.Zero, 1.0f);
        GameScreenSpriteShow(CrateIconId, false);

        CrateWarningIconId = GameScreenSpriteAdd("FuelDepot/Textures/pod_icon_warning", Vector2.Zero, 1.0f);
        GameScreenSpriteShow(CrateWarningIconId, false);

        #endregion

        #region PICKUP

        // Two pickups, each with an additive glow billboard of size 96.
        for ( index = 0 ; index < 2 ; ++index )
        {
            PickupObjectId[index] = GameObjectAdd(PickupModelId, 20.0f );

            // The glow is added with the pickup, so each pickup's index pairs with the same index
            // in PickupGlowId.
            PickupGlowId[index] = GameBillboardSpriteAdd( "FuelDepot/Effects/bluea" , Vector3.Zero , 96.0f , Blend.One );
            GamePickupShow( index , false );
        }

        // Only pickup 0 starts visible, 1000 units down -Z with quantity 5 and tag 1.
        GamePickupPositionSet( 0 , new Vector3( 0.0f , 0.0f , -1000.0f ) );
        GamePickupQuantitySet( 0 , 5 );
        GamePickupTagSet( 0 , 1 );
        GamePickupShow( 0 , true );

        #endregion

        #region ROCKET

        for ( index = 0 ; index < 5 ; ++index )
        {
            RocketObjectId[ index ] = GameObjectAdd( RocketModelId , 20.0f );
            // Each rocket starts hidden with tag -1.
            GameObjectTagSet( RocketObjectId[ index ] , -1 );
            GameObjectShow( RocketObjectId[ index ] , false );
        }

        RocketIconId = GameScreenSpriteAdd("FuelDepot/Effects/icona_rocket", Vector2.Zero, 1.0f);
        GameScreenSpriteShow(RocketIconId, false);

        #endregion
        #region NUCLEAR BOMB

        for ( index = 0 ; index < 5 ; ++index )
        {
            // Nukes use plane sprites, which have bPlane set, rather than camera-facing
            // billboards.
            NukeObjectId[ index ] = GamePlaneSpriteAdd( "FuelDepot/Effects/flare4a" , Vector3.Zero , NukeRadius , Blend.One );
            // Rotated 90 on X and hidden until used.
            GameBillboardSpriteRotationSet( NukeObjectId[ index ] , new Vector3( 90.0f , 0.0f , 0.0f ) );
            GameBillboardSpriteShow( NukeObjectId[ index ] , false );
        }

        NukeIconId = GameScreenSpriteAdd("FuelDepot/Effects/icona_bfg", Vector2.Zero, 1.0f);
        GameScreenSpriteShow(NukeIconId, false);

        RailIconId = GameScreenSpriteAdd("FuelDepot/Effects/icona_plasma" , Vector2.Zero , 1.0f );
        GameScreenSpriteShow( RailIconId , false );

        #endregion
        #region PLANETS

        for ( index = 0 ; index < 4 ; ++index )
        {
            // Index 0 gets radius 45, index 1 gets 50, and so on. Case 3 overrides this with 25.
            // The value is used as a uniform scale, not a collision radius; the planets are added
            // with radius 0.
            float radius = ( index + 1 ) * 5.0f + 40.0f;
            // All planets sit 1000 units below the play plane at y = 0.
            float planet_depth = -1000.0f;

            switch ( index )
            {
                case 0:
                    PlanetObjectId[ index ] = GameObjectAdd( MoonModelId , 0.0f );
                    GameObjectPositionSet( PlanetObjectId[ index ] , new Vector3( -10000.0f , planet_depth , -10000.0f ) );
                    break;

                case 1:
                    PlanetObjectId[ index ] = GameObjectAdd( PlutoModelId , 0.0f );
                    GameObjectPositionSet( PlanetObjectId[ index ] , new Vector3( 5000.0f , planet_depth , 5000.0f ) );
                    break;
                    
                case 2:
                    PlanetObjectId[ index ] = GameObjectAdd( VenusModelId , 0.0f );
                    GameObjectPositionSet( PlanetObjectId[ index ] , new Vector3( 0.0f , planet_depth , 0.0f ) );
                    // Venus keeps its own id besides its PlanetObjectId entry.
                    VenusObjectId = PlanetObjectId[ index ];
                    break;
                    
                case 3:
                    PlanetObjectId[ index ] = GameObjectAdd( LavaModelId , 0.0f );
                    GameObjectPositionSet( PlanetObjectId[ index ] , new Vector3( -15000.0f , planet_depth , 10000.0f ) );
                    radius = 25.0f;
                    break;
            }

            // The same value on all three axes keeps the planet round.
            GameObjectScaleSet( PlanetObjectId[ index ] , new Vector3( radius , radius , radius ) );

            // Read back after placing, so it holds the position just set.
            PlanetStartPos[ index ] = GameObjectPositionGet( PlanetObjectId[ index ] );
        }

        #endregion

        #endregion

        #region ==INITIALIZE PARTICLE SYSTEMS==

        // Each system gets a capacity, a size, a texture, a flag and a blend mode; only the three
        // star systems pass true for the flag.
        ExplosionParticleId = GameParticleSystemAdd( 8192 , 16.0f , "FuelDepot/Effects/candle" , false , Blend.One );
        PickupParticleId = GameParticleSystemAdd( 256 , 32.0f , "FuelDepot/Effects/greena" , false , Blend.InverseSourceAlpha );
        ProjectileParticleId = GameParticleSystemAdd( 256 , 32.0f , "FuelDepot/Effects/candle" , false , Blend.One );
        ProjectileTrailParticleId = GameParticleSystemAdd( 4096 , 32.0f , "FuelDepot/Effects/candle" , false , Blend.One );
        RailParticleId = GameParticleSystemAdd( 1024 , 24.0f , "FuelDepot/Effects/dotblue" , false , Blend.One );
        ShipTrailParticleId = GameParticleSystemAdd( 1024 , 6.0f , "FuelDepot/Effects/dotblue" , false , Blend.InverseSourceAlpha );
        // These three are filled once in LoadContent.
        StarParticleId = GameParticleSystemAdd( 1024 , 25.0f , "FuelDepot/Effects/candle" , true , Blend.InverseSourceAlpha );
        StarParticleId2 = GameParticleSystemAdd( 1024 , 25.0f , "FuelDepot/Effects/bluea" , true , Blend.InverseSourceAlpha );
        StarParticleId3 = GameParticleSystemAdd( 1024 , 8.0f , "FuelDepot/Effects/flare8" , true , Blend.InverseSourceAlpha );
        VortexParticleId = GameParticleSystemAdd( 2048 , 64.0f , "FuelDepot/Effects/greena" , false , Blend.One );

        #endregion

        #region ==INITIALIZE SCREEN SPRITES==

        AButtonSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/AButton", Vector2.Zero, 1.0f);
        AMenuSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/AMenu", Vector2.Zero, 1.0f);
        BButtonSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/BButton", Vector2.Zero, 1.0f);
        HelpSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/controls", Vector2.Zero, 1.0f);
        LevelFillSpriteId = GameScreenSpriteAdd("FuelDepot/Effects/LevelFill", Vector2.Zero, 1.0f);

        // The fill bar is drawn at 0.75 alpha.
        GameScreenSpriteAlphaSet(LevelFillSpriteId, DefaultBlendScale);

        LevelBoxSpriteId = GameScreenSpriteAdd("FuelDepot/Effects/LevelBox", Vector2.Zero, 1.0f);

        PauseSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/pause", Vector2.Zero, 1.0f);

        //menu sprites
        for (index = 0; index < TitleSpriteId.Length; ++index)
        {
            if (index == 0)
            {
                // Both title sprites use the same texture; the second is drawn additively over the
                // first.
                TitleSpriteId[index] = GameScreenSpriteAdd("FuelDepot/Textures/FuelDepotTitle", Vector2.Zero, 1.0f);
            }
            else
            {
                TitleSpriteId[index] = GameScreenSpriteAdd("FuelDepot/Textures/FuelDepotTitle", Vector2.Zero, 1.0f);
                // Set straight on the struct, since no setter exists for it.
                ScreenSprites[TitleSpriteId[index]].bAdditive = true;
            }

            // The texture's own size, before any scaling.
            Vector2 img_size = GameScreenSpriteImageSize(TitleSpriteId[index]);

            // Width becomes the viewport minus 64 pixels, e.g. 1216 / 1024 = 1.1875 for a
            // 1024-wide image on a 1280 screen; height scales only with the viewport, so the
            // aspect can change.
            Vector2 scale = new Vector2((graphics.GraphicsDevice.Viewport.Width - 64) / img_size.X, graphics.GraphicsDevice.Viewport.Height / 720.0f);

            GameScreenSpriteScaleSet(TitleSpriteId[index], scale);

            // Both start hidden and fully transparent.
            GameScreenSpriteAlphaSet(TitleSpriteId[index], 0.0f);
            GameScreenSpriteShow(TitleSpriteId[index], false);
        }

        #endregion

        #region ==INITIALIZE RETICULE SCREEN SPRITES==

        // Four sets of five reticules, one texture per set.
        for ( index = 0 ; index < 5 ; ++index )
        {
            ReticuleSpriteId[ index ] = GameScreenSpriteAdd( "FuelDepot/Effects/target" , Vector2.Zero , 1.0f );
            Reticule2SpriteId[ index ] = GameScreenSpriteAdd( "FuelDepot/Effects/targety" , Vector2.Zero , 1.0f );
            Reticule3SpriteId[ index ] = GameScreenSpriteAdd( "FuelDepot/Effects/targetg" , Vector2.Zero , 1.0f );
            Reticule4SpriteId[ index ] = GameScreenSpriteAdd( "FuelDepot/Effects/targetb" , Vector2.Zero , 1.0f );
        }

        #endregion

        #region ==INITIALIZE BILLBOARD SPRITES==

        // The sun sits far along +Z, 5000 up, and its size-12000 flare is placed on it.
        SunSpriteId = GameBillboardSpriteAdd( "FuelDepot/Effects/sun2" , new Vector3( 0.0f , 5000.0f , 40000.0f ) , 1024.0f );
        SunFlareSpriteId = GameBillboardSpriteAdd( "FuelDepot/Effects/candle" , GameBillboardSpritePositionGet( SunSpriteId ) , 12000.0f );

        #endregion

        #region ==INITIALIZE SYSTEM FONTS==

        // Ids come back in order: small, large, tiny.
        SmallFontId = GameFontSystemAdd( "FuelDepot/Fonts/Computerfont" );
        LargeFontId = GameFontSystemAdd( "FuelDepot/Fonts/ComputerfontLarge");
        TinyFontId = GameFontSystemAdd( "FuelDepot/Fonts/ComputerfontTiny");

        #endregion

        // Runs the enemy update once with zero elapsed time before the first frame.
        GameUpdateEnemy( 0.0f );
    }


    #region ==GLOBAL FUNCTIONS==

    /// <summary>
    /// Plays a cue once without position or a handle to stop it.
    /// </summary>
    protected void GameAudioPlay(string sound_name)
    {
        soundBank.PlayCue(sound_name);
    }

    /// <summary>
    /// Sets the shared emitter from the object's position, facing and physics velocity, then starts
    /// a new cue from there.
    /// </summary>
    protected void GameAudioPlay3D(string sound_name , int object_id )
    {
        // Forward is read from the object's world matrix, so the object must have one.
        emitter.Position = GameObjectPositionGet( object_id );
        emitter.Forward = GameObjectWorldGet( object_id ).Forward;
        emitter.Up = Vector3.Up;
        emitter.Velocity = GamePhysicsVelocityGet( object_id );

        emitterCue = soundBank.GetCue(sound_name);
        // Apply3D comes before Play, as XNA needs for a positioned cue.
        emitterCue.Apply3D(listener, emitter);

        emitterCue.Play();
    }

    /// <summary>
    /// Resumes a paused cue, starts one that isn't playing, and otherwise only updates its
    /// position; it suits looping cues such as the enemy thrust.
    /// </summary>
    protected void GameAudioPlayCue3D(Cue cue , int object_id )
    {
        emitter.Position = GameObjectPositionGet( object_id );
        emitter.Forward = GameObjectWorldGet( object_id ).Forward;
        emitter.Up = Vector3.Up;
        emitter.Velocity = GamePhysicsVelocityGet( object_id );

        cue.Apply3D(listener, emitter);
        // A paused cue is resumed rather than restarted.
        if ( cue.IsPaused )
        {
            cue.Resume();
        }
        else if ( !cue.IsPlaying )
        {
            cue.Play();
        }
    }

    /// <summary>
    /// Moves an already-playing cue to follow its object without changing its play state.
    /// </summary>
    protected void GameAudioUpdateCue3D( Cue cue , int object_id )
    {
        emitter.Position = GameObjectPositionGet( object_id );
        emitter.Forward = GameObjectWorldGet( object_id ).Forward;
        emitter.Up = Vector3.Up;
        emitter.Velocity = GamePhysicsVelocityGet( object_id );

        // Repeats the emitter setup from the methods above but never starts or resumes the cue.
        cue.Apply3D(listener, emitter);
    }

    //billboard and screen sprite functions
    protected int GameBillboardSpriteAdd(string texture, Vector3 pos, float size)
    {
        // The table holds 128 entries; a full table returns -1 and nothing is loaded.
        if( BillboardSpriteCount >= 128 )
        {
            return -1;
        }

        int id;
        Texture2D tex;

        // Ids are handed out in order and never reused.
        id = BillboardSpriteCount++;

        // The content manager caches by asset name, so the many sprites using the same texture
        // share one load.
        tex = Content.Load<Texture2D>(texture);

        // New billboards face the camera, are visible, white and unrotated, with uniform scale
        // equal to size.
        BillboardSprites[id].bPlane = false;
        BillboardSprites[id].bVisible = true;
        BillboardSprites[id].Texture = tex;

        BillboardSprites[id].Position = pos;
        BillboardSprites[id].Rotation = Vector3.Zero;
        BillboardSprites[id].Scale = Vector3.One * size;

        BillboardSprites[id].Color = Color.White;
        // The default blend; the overloads below replace it only when the add succeeded.
        BillboardSprites[id].BlendMode = Blend.InverseSourceAlpha;

        return id;
    }

    /// <summary>
    /// Passes any -1 through unchanged.
    /// </summary>
    protected int GameBillboardSpriteAdd( string texture , Vector3 pos , float size , Blend blend_mode )
    {
        int id = GameBillboardSpriteAdd( texture , pos , size );

        // Skipped on -1 so a full table never writes out of range.
        if ( id != -1 )
        {
            BillboardSprites[ id ].BlendMode = blend_mode;
        }

        return id;
    }

    /// <summary>
    /// Like GameBillboardSpriteAdd but sets bPlane.
    /// </summary>
    protected int GamePlaneSpriteAdd(string texture, Vector3 pos, float size)
    {
        int id = GameBillboardSpriteAdd( texture , pos , size );

        if ( id != -1 )
        {
            // add the plane flag
            BillboardSprites[ id ].bPlane = true;
        }

        return id;
    }

    protected int GamePlaneSpriteAdd( string texture , Vector3 pos , float size , Blend blend_mode )
    {
        // Builds the plane sprite first, then swaps the blend mode if it was added.
        int id = GamePlaneSpriteAdd( texture , pos , size );

        if ( id != -1 )
        {
            BillboardSprites[ id ].BlendMode = blend_mode;
        }

        return id;
    }

    /// <summary>
    /// Returns 0 to 1; a stored alpha of 191 reads back as about 0.749.
    /// </summary>
    protected float GameBillboardSpriteAlphaGet(int sprite_id)
    {
        return BillboardSprites[sprite_id].Color.A / 255.0f;
    }

    protected void GameBillboardSpriteAlphaSet(int sprite_id, float alpha)
    {
        // Resets RGB to white, so any tint from GameBillboardSpriteColorSet is lost; alpha should
        // be 0 to 1, e.g. 0.5 stores 127.
        BillboardSprites[sprite_id].Color = new Color(255, 255, 255, (byte)(alpha * 255.0f));
    }

    protected Color GameBillboardSpriteColorGet( int sprite_id )
    {
        return BillboardSprites[ sprite_id ].Color;
    }

    protected void GameBillboardSpriteColorSet( int sprite_id , Color color )
    {
        BillboardSprites[ sprite_id ].Color = color;
    }

    protected Vector3 GameBillboardSpritePositionGet(int sprite_id)
    {
        return BillboardSprites[sprite_id].Position;
    }

    protected void GameBillboardSpritePositionSet(int sprite_id, Vector3 pos)
    {
        BillboardSprites[sprite_id].Position = pos;
    }

    protected void GameBillboardSpriteRotationSet(int sprite_id, Vector3 rot)
    {
        BillboardSprites[sprite_id].Rotation = rot;
    }

    /// <summary>
    /// Adds to the rotation with no wrapping, so angles can grow past 360.
    /// </summary>
    protected void GameBillboardSpriteRotationAdd(int sprite_id, Vector3 rot)
    {
        BillboardSprites[sprite_id].Rotation += rot;
    }

	protected Vector3 GameBillboardSpriteScaleGet( int sprite_id )
	{
		return BillboardSprites[ sprite_id ].Scale;
	}

	protected void GameBillboardSpriteScaleSet( int sprite_id , Vector3 scale )
	{
		BillboardSprites[ sprite_id ].Scale = scale;
	}

    protected void GameBillboardSpriteShow(int sprite_id, bool vis)
    {
        BillboardSprites[sprite_id].bVisible = vis;
    }

    /// <summary>
    /// Grows all three axes by the same amount.
    /// </summary>
    protected void GameBillboardSpriteSizeAdd( int sprite_id , float size )
    {
        BillboardSprites[ sprite_id ].Scale += Vector3.One * size;
    }

    /// <summary>
    /// Returns only X, which matches the size when the scale is uniform.
    /// </summary>
    protected float GameBillboardSpriteSizeGet(int sprite_id)
    {
        return BillboardSprites[sprite_id].Scale.X;
    }

    protected void GameBillboardSpriteSizeSet(int sprite_id, float size)
    {
        BillboardSprites[sprite_id].Scale = Vector3.One * size;
    }

    /// <summary>
    /// Returns the flag set by GameBillboardSpriteShow or at creation.
    /// </summary>
    protected bool GameBillboardSpriteVisible( int sprite_id )
    {
        return BillboardSprites[sprite_id].bVisible;
    }

    /// <summary>
    /// Works like GameBillboardSpriteAdd over ScreenSprites, but new screen sprites start hidden.
    /// </summary>
    protected int GameScreenSpriteAdd(string texture, Vector2 pos, float size)
    {
        // Returns -1 when all ScreenSpriteMax slots are used.
        if( ScreenSpriteCount >= ScreenSpriteMax )
        {
            return -1;
        }

        int id;
        Texture2D tex;

        id = ScreenSpriteCount++;

        tex = Content.Load<Texture2D>(texture);

        ScreenSprites[id].bAdditive = false;
        // Hidden by default; callers must show a sprite before it draws.
        ScreenSprites[id].bVisible = false;
        ScreenSprites[id].Texture = tex;

        ScreenSprites[id].Position = pos;
        ScreenSprites[id].Rotation = 0.0f;
        // The source rectangle covers the whole texture until GameScreenSpriteRectangleSet crops
        // it.
        ScreenSprites[id].Rect = new Rectangle(0, 0, tex.Width, tex.Height);
        ScreenSprites[id].Scale = new Vector2(size, size);

        ScreenSprites[id].Color = Color.White;

        return id;
    }

    /// <summary>
    /// Alpha as 0 to 1 from the colour's byte.
    /// </summary>
    protected float GameScreenSpriteAlphaGet(int sprite_id)
    {
        return ScreenSprites[sprite_id].Color.A / 255.0f;
    }

    protected void GameScreenSpriteAlphaSet(int sprite_id, float alpha)
    {
        // Also resets RGB to white, like the billboard version.
        ScreenSprites[sprite_id].Color = new Color(255, 255, 255, (byte)(alpha * 255.0f));
    }

    /// <summary>
    /// The texture's pixel size, ignoring Scale and the source rectangle.
    /// </summary>
    protected Vector2 GameScreenSpriteImageSize(int sprite_id)
    {
        return new Vector2(ScreenSprites[sprite_id].Texture.Width, ScreenSprites[sprite_id].Texture.Height);
    }

    protected Vector2 GameScreenSpritePositionGet(int sprite_id)
    {
        return ScreenSprites[sprite_id].Position;
    }

    protected void GameScreenSpritePositionSet(int sprite_id, Vector2 pos)
    {
        ScreenSprites[sprite_id].Position = pos;
    }

    /// <summary>
    /// Crops the source rectangle in texels, e.g. to show part of a bar.
    /// </summary>
    protected void GameScreenSpriteRectangleSet(int sprite_id, int x, int y, int w, int h)
    {
        ScreenSprites[sprite_id].Rect.X = x;
        ScreenSprites[sprite_id].Rect.Y = y;
        ScreenSprites[sprite_id].Rect.Width = w;
        ScreenSprites[sprite_id].Rect.Height = h;
    }

    protected Vector2 GameScreenSpriteScaleGet( int sprite_id )
    {
        return ScreenSprites[sprite_id].Scale;
    }

    protected void GameScreenSpriteScaleSet(int sprite_id, Vector2 scale)
    {
        ScreenSprites[sprite_id].Scale = scale;
    }

    protected void GameScreenSpriteShow( int sprite_id , bool vis )
    {
        ScreenSprites[sprite_id].bVisible = vis;
    }

    /// <summary>
    /// True only in the frame the button goes from up to down on the active pad; holding it gives
    /// true once. Always false before any pad pressed Start.
    /// </summary>
    protected bool GameInputGetButton(Buttons button)
    {
        // Without an active player there is no pad to read.
        if( bActivePlayer == true )
        {
            // check the current state
            if( GamePad.GetState(ActivePlayer).IsButtonDown(button) == true )
            {
                // if the button's the same as last time...
                if( LastGamePadState[0].IsButtonDown(button) == true )
                {
                    // Down in both frames means held, not newly pressed.
                    return false;
                }
                else
                {
                    // its a new button
                    return true;
                }
            }	
        }

        return false;
    }

    /// <summary>
    /// Returns the signed shortest turn in degrees from src to dst. For 350 to 10: 340 &gt; 180, so
    /// 10 + 360 - 350 = 20. For 10 to 350: -340 &lt; -180, so 350 - 370 = -20. For 90 to 45: -45.
    /// </summary>
    protected float GameMathRotateFloatTo( float src_value , float dst_value )
    {
        float delta;

        // A gap over 180 is shorter going the other way round.
        if (src_value - dst_value > 180.0f )
        {
            delta = dst_value + 360.0f - src_value;
        }
        else if (src_value - dst_value < -180.0f )
        {
            // The mirror case, shifting src up by a full turn.
            delta = dst_value - ( src_value + 360.0f );
        }
        else
        {
            delta = dst_value - src_value;
        }

        return delta;
    }

    /// <summary>
    /// Turns a direction into a yaw in degrees, with +Z at 0 and +X at 90; (1, 0, 0) gives (0, 90,
    /// 0).
    /// </summary>
    protected Vector3 GameMathRotateVectorGet( Vector3 dir )
    {
        // dir is a copy, so the caller's vector is unchanged.
        dir.Normalize();

        // calculate angle
        float angle = (float)Math.Atan2( dir.X , dir.Z );
        // Atan2 gives -180 to 180 once converted to degrees.
        angle = MathHelper.ToDegrees( angle );

        return new Vector3( 0.0f , angle , 0.0f );
    }

    /// <summary>
    /// Moves each axis a fraction of its shortest turn: delta 1 reaches the target, 0.5 goes
    /// halfway. With Y at 350, a target of 10 and delta 0.5, Y becomes 360; results are not
    /// wrapped.
    /// </summary>
    protected Vector3 GameMathRotateVectorTo( Vector3 src_rot , Vector3 dst_rot , float delta )
    {
        // Each axis is handled on its own.
        src_rot.X += GameMathRotateFloatTo(src_rot.X, dst_rot.X) * delta;
        src_rot.Y += GameMathRotateFloatTo(src_rot.Y, dst_rot.Y) * delta;
        src_rot.Z += GameMathRotateFloatTo(src_rot.Z, dst_rot.Z) * delta;

        return src_rot;
    }

    /// <summary>
    /// Projects a world point to viewport pixels on X and Y, with depth on Z, using the current
    /// view and projection.
    /// </summary>
    protected Vector3 GameMathWorldToScreen(Vector3 world_pos)
    {
        // An identity world matrix, so world_pos is taken as already in world space.
        return graphics.GraphicsDevice.Viewport.Project( world_pos , GameProjMatrix , GameViewMatrix , Matrix.Identity);
    }

    /// <summary>
    /// Loads a model into the next slot and returns its index as the id.
    /// </summary>
    protected int GameModelAdd( string model_path )
    {
        // The count doubles as the next free slot, so ids match load order.
        int id = GameEngineModelCount ++;

        GameModels[ id ].m = Content.Load<Model>( model_path );
        // Starts with zero specular.
        GameModels[ id ].specular_ratio = 0.0f;

        return id;
    }
    #endregion
}
}
