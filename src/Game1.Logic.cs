/*
 * Runs the per-frame game logic for a space game. GameUpdateLogic advances a shared clock, spins
 * and orbits scenery, handles a one-shot game-over flag, hands the frame to a handler chosen by
 * GameState, runs collision tests, and then eases the camera toward its target. The menu, play,
 * wave-complete, game-over and tutorial handlers read buttons, change GameState and record text
 * lines through GamePrintString into fixed arrays. Saving has two steps: GameUpdateSaveGame copies
 * live state into LoadGameData in memory, and GameUpdateStoreGame writes that object as XML to the
 * chosen storage device. GameUpdateLoadGame reads it back and GameUpdateLogicMenuContinue applies
 * it, but neither storage method does anything until GameUpdateStorageGetDevice has found a
 * device.
 */
#region Using Statements
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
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
    public partial class Game1 : Game
    {
        //Update/Logic
        protected void GameUpdateLogic(float delta)
        {
            // The accumulated clock drives every time-based effect below: glow pulses, planet
            // orbits, text colour cycling and the tutorial camera circle.
            GameEngineTotalSeconds += delta;
            // Each of the four planets spins about its vertical axis, and the rate grows with the
            // index: index 0 turns by 0.2*delta and index 3 by 0.8*delta.
            for (int i = 0; i < 4; i++)
            {
                GameObjectRotationAdd(PlanetObjectId[i], new Vector3(0, -(delta * 0.2f * (i + 1)), 0));
                if (PlanetObjectId[i] == VenusObjectId)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if (j != i)
                        {
                            // The other three planets orbit only while the loop is on the index
                            // holding Venus. The angle is in degrees, so at 10000 s the planets
                            // at index 0 and 1 sit at 1 degree and the one at index 2 at 0.5
                            // degrees. Index 0 is never divided, which avoids a division by zero.
                            float angle = GameEngineTotalSeconds * 0.0001f;
                            if (j != 0)
                                angle /= j;
                            Matrix transform =
                            Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(-angle), 0, 0);
                            // The position is rebuilt from the stored start position every frame
                            // rather than added to, so orbit error never builds up.
                            // TransformNormal ignores translation, so the orbit centre is the
                            // world origin.
                            GameObjects[PlanetObjectId[j]].p =
                                Vector3.TransformNormal(PlanetStartPos[j], transform);
                        }
                    }
                }
            }
            // Only visible pickups are animated. A hidden pickup keeps its last rotation and glow
            // size.
            for (int i = 0; i < 2; i++)
            {
                if (GameObjectVisible(PickupObjectId[i]))
                {
                    GameObjectRotationAdd(PickupObjectId[i], Vector3.Up * 45 * delta);
                    GameBillboardSpriteRotationAdd(PickupGlowId[i], Vector3.Forward * 45 * delta);
                    // The glow size swings between 96 and 160, because |sin(2t)| runs from 0 to 1.
                    // It repeats every pi/2 seconds, about 1.57 s.
                    GameBillboardSpriteSizeSet(PickupGlowId[i], 96 + (float)(Math.Abs(Math.Sin(GameEngineTotalSeconds * 2) * 64)));
                }
            }
            // The sun flare turns in every game state, menus included, because it sits outside the
            // state switch.
            GameBillboardSpriteRotationAdd(SunFlareSpriteId, Vector3.Forward * 10 * delta);
            // bGameOver is set elsewhere and is consumed here once. High scores and a save marked
            // as over are written before the state becomes Over, and the flag is cleared so the
            // next frame does not repeat them. The over mark keeps Continue from being offered
            // later.
            if (bGameOver)
            {
                GameUpdateHighScores();
                GameUpdateSaveGame(true);
                GameAudioPlay("GameOverRobot");
                GameState = GState.Over;
                bGameOver = false;
            }
            // Dispatch runs after the game-over check, so the Over handler already draws on the
            // frame the game ends.
            switch (GameState)
            {
                case GState.Menu:
                    GameUpdateLogicMenu(delta);                    
                    break;
                case GState.Next:
                    GameUpdateLogicNext(delta);
                    break;
                case GState.Over:
                    GameUpdateLogicOver(delta);
                    break;
                case GState.Play:
                    GameUpdateLogicPlay(delta);
                    break;
                case GState.Tuto:
                    GameUpdateLogicTutorial(delta);
                    break;
            }
            // The collision pass returns at once unless the game is in Play or Next and not
            // paused.
            GameUpdateCollision(delta);
            // While bCameraControl is set, this method leaves GameViewMatrix alone.
            if (!bCameraControl)
            {
                if (bCameraOverhead)
                {
                    // The overhead camera sits 5000 units above the followed object. Each frame it
                    // covers delta*10 of the remaining gap, which is about 17% at 60 frames per
                    // second.
                    Vector3 campos = new Vector3(0, 5000, 0);
                    campos += GameObjectPositionGet(CameraObjectId);
                    GameViewPos += (campos - GameViewPos) * delta * 10;
                    // Forward is used as the up vector because the camera looks nearly straight
                    // down, where Up would be almost parallel to the view direction.
                    GameViewMatrix = Matrix.CreateLookAt(GameViewPos, GameObjectPositionGet(CameraObjectId), Vector3.Forward);
                }
                else
                {
                    Matrix camtransform;
                    // The chase offset is 100 up and 500 along Z in the followed object's own
                    // frame, so the camera turns with that object.
                    Vector3 campos = new Vector3(0, 100, 500);
                    if (GameState == GState.Tuto)
                    {
                        // In the tutorial the offset is halved to (0, 50, 250) and turned by half
                        // the elapsed seconds in radians, so the camera circles the object once
                        // every 4*pi seconds, about 12.6 s.
                        camtransform = Matrix.CreateRotationY((GameEngineTotalSeconds) / 2);
                        campos /= 2;
                    }
                    else
                    {
                        camtransform = Matrix.CreateFromQuaternion(GameObjectQuaternionGet(CameraObjectId));
                        // When the camera follows something other than the player, the Z offset is
                        // mirrored and the camera sits on the opposite side of that object.
                        if (CameraObjectId != PlayerObjectId)
                        {
                            campos.Z = -campos.Z;
                        }
                    }
                    Vector3 transcampos = Vector3.TransformNormal(campos, camtransform);
                    transcampos += GameObjectPositionGet(CameraObjectId);
                    // Chase easing uses delta*2, which is slower than overhead easing. At 60
                    // frames per second it closes about 3.3% of the gap each frame.
                    GameViewPos += (transcampos - GameViewPos) * delta * 2;
                    GameViewMatrix = Matrix.CreateLookAt(GameViewPos, GameObjectPositionGet(CameraObjectId), Vector3.Up);
                }
            }
            // The HUD updates last, so it sees this frame's state and camera.
            GameUpdateHUD(delta);
        }
        /// <summary>
        /// Handles two menu states. State 0 fades the title in and, after three seconds, slides it
        /// up from the centre. State 1 waits for a player, gets a storage device, loads the save,
        /// and then shows the help screen, the high scores or the main list.
        /// </summary>
        protected void GameUpdateLogicMenu(float delta)
        {
            // bcont is true when a loaded save can be resumed: it is not over and it is past wave
            // 1. It decides whether the Continue entry is drawn and whether selection can land on
            // it.
            bool bcont=false;
            Viewport viewport = graphics.GraphicsDevice.Viewport;
            float cx = viewport.Width / 2f, cy = viewport.Height / 2f;
            // StickReadDelay throttles thumbstick repeats; a stick move only counts once 0.25 s
            // have passed since the last move. D-pad presses go through GameInputGetButton and
            // skip this delay.
            StickReadDelay += delta;
            if (!bDebugMode)
            {
                // Outside debug mode, the post-process blend fades to zero at one unit per second
                // and is clamped there.
                if (PostProcessBlendScale > 0)
                {
                    PostProcessBlendScale -= delta;
                    if (PostProcessBlendScale < 0)
                        PostProcessBlendScale = 0;
                }
            }
            Vector2 bpos = GameScreenSpritePositionGet(TitleSpriteId[0]);
            Vector2 br = GameScreenSpriteImageSize(TitleSpriteId[0]);
            Vector2 bs = GameScreenSpriteScaleGet(TitleSpriteId[0]);
            // Layout is scaled to a 720-pixel reference height. At 1080 pixels the factor is 1.5,
            // so a 32-pixel gap becomes 48.
            float relativeScaleY = (viewport.Height/ 720f);
            switch (LogicMenuState)
            {
                case 0:
                    // The timer only grows at the end of this method, so it reads zero only on the
                    // first frame after something else reset it.
                    if (LogicMenuTimer == 0)
                    {
                        GameAudioPlay("Appear");
                        bHelpScreen = bHighScores = false;
                    }
                    // The title holds at the centre for three seconds and then slides up.
                    if (LogicMenuTimer > 3)
                    {
                        // t is the time past the three-second hold. scale ramps from 0 to 1 over
                        // two seconds, and speed is the total offset from the centre, not a
                        // per-frame step. At timer 4, t is 1, scale 0.5 and the offset 250; at
                        // timer 5 the offset is 1000.
                        float t = LogicMenuTimer - 3;
                        float scale = Math.Min(t / 2, 1);
                        float speed = scale * t * 500f;
                        float tby = 64 * relativeScaleY + (br.Y * bs.Y) / 2;
                        // tby puts the title's top edge 64 scaled pixels below the screen top.
                        // Once the clamp reaches it, the menu beeps and moves to state 1 with
                        // selection on the first entry.
                        cy = Math.Max(cy - speed, tby);
                        if (cy == tby)
                        {
                            GameAudioPlay("MenuClickBeep");
                            LogicMenuSelection = 0;
                            LogicMenuState = 1;
                        }
                    }
                    // The title fades in over the first half second.
                    float talpha = Math.Min(LogicMenuTimer * 2, 1);
                    GameUpdateLogicMenuTitleAlpha(talpha);
                    GameUpdateLogicMenuTitlePos(new Vector2(cx, cy));
                    GameUpdateSetPresence();
                    break;
                case 1:
                    // Until bActivePlayer is set elsewhere, only a blinking prompt appears.
                    if (!bActivePlayer)
                    {
                        // The prompt shows while |sin t| exceeds 0.3, so it is hidden for about a
                        // fifth of each pi-second cycle.
                        if (Math.Abs(Math.Sin(GameEngineTotalSeconds)) > 0.3f)
                            GamePrintString(-1, graphics.GraphicsDevice.Viewport.Height / 2 + 128, Color.White, "- PRESS START -");
                    }
                    else if (!bSaveGameDevice && !bNoStorageDevice)
                    {
                        // Device selection is polled every frame until it yields a device or sets
                        // bNoStorageDevice. Either result ends this branch.
                        GameUpdateStorageGetDevice();
                    }
                    else
                    {
                        // The load runs once per request. If the loaded save can be resumed,
                        // selection starts on Continue; otherwise it starts on the first entry.
                        if (bLoadGameDataRequested)
                        {
                            GameUpdateLoadGame();
                            bLoadGameDataRequested = false;
                            if(bLoadGameData && !LoadGameData.bGameOver && LoadGameData.GameWave > 1)
                            {
                                LogicMenuSelection = 1;
                            }
                            else
                            {
                                LogicMenuSelection = 0;
                            }
                        }
                        // The play handler sets the title alpha to zero, so on return the title
                        // fades back in at one unit per second.
                        float bleft = GameScreenSpriteAlphaGet(TitleSpriteId[0]);
                        if (bleft < 1)
                        {
                            bleft = Math.Min(bleft + delta, 1);
                            GameUpdateLogicMenuTitleAlpha(bleft);
                        }
                        // Setting the title position again each frame also refreshes the flicker
                        // alpha of the other title sprites.
                        GameUpdateLogicMenuTitlePos(bpos);
                        if (bHelpScreen)
                        {
                            float ccy = cy;
                            // Below 720 pixels the title is hidden and the help image stays at the
                            // screen centre. Otherwise the help image is placed so its top edge
                            // meets the title's bottom edge.
                            if (graphics.GraphicsDevice.Viewport.Height < 720)
                            {
                                GameScreenSpriteShow(TitleSpriteId[0], false);
                                GameScreenSpriteShow(TitleSpriteId[1], false);
                            }
                            else
                            {
                                Vector2 br2 = GameScreenSpriteImageSize(HelpSpriteId);
                                Vector2 bs2 = GameScreenSpriteScaleGet(HelpSpriteId);
                                ccy = bpos.Y + (br.Y * bs.Y) / 2 + (br2.Y * bs2.Y) / 2;
                            }
                            GameScreenSpritePositionSet(HelpSpriteId, new Vector2(cx, ccy));
                            GameScreenSpriteShow(HelpSpriteId, true);
                            Vector2 br1 = GameScreenSpriteImageSize(BButtonSpriteId);
                            // The B prompt is placed by its centre, 32 pixels in from the left and
                            // bottom edges of the screen.
                            float bx1 = (32 + br1.X / 2), by1 = (graphics.GraphicsDevice.Viewport.Height - (32 + br1.Y / 2));
                            GameScreenSpritePositionSet(BButtonSpriteId, new Vector2(bx1, by1));
                            GameScreenSpriteShow(BButtonSpriteId, true);
                            // Either B or Back closes the help page and hides its sprites.
                            // Selection is kept.
                            if (GameInputGetButton(Buttons.B) || GameInputGetButton(Buttons.Back))
                            {
                                GameAudioPlay("MenuClickBeep");
                                GameScreenSpriteShow(HelpSpriteId, false);
                                GameScreenSpriteShow(BButtonSpriteId, false);
                                bHelpScreen = false;
                            }
                        }
                        else if (bHighScores)
                        {
                            // On screens below 720 pixels the title gives way to a text heading.
                            // Otherwise the list starts 32 pixels below the title.
                            if (viewport.Height < 720)
                            {
                                GameScreenSpriteShow(TitleSpriteId[0], false);
                                GameScreenSpriteShow(TitleSpriteId[1], false);
                                cy = 32;
                                GamePrintString(-1, (int)cy, Color.White, "H I G H    S C O R E S");
                                cy += 40;
                            }
                            else cy = (bpos.Y + (br.Y * bs.Y) / 2) + 32;
                            // Four entries are shown, although GameUpdateHighScores keeps six.
                            // Each entry takes 75 pixels: the score, then the name in the tiny
                            // font.
                            for (int i = 0; i < 4; i++)
                            {
                                // Red follows |sin| and blue follows |cos| of the clock, so each
                                // line shifts between red and blue. Each line is offset by 1/6
                                // second, which makes the colour ripple down the list.
                                Byte r = (Byte)(Math.Abs(Math.Sin(GameEngineTotalSeconds + (i / 6f))) * 255);
                                Byte b = (Byte)(Math.Abs(Math.Cos(GameEngineTotalSeconds + (i / 6f))) * 255);
                                Color scolor = new Color(r, 0, b);
                                GamePrintString(-1, (int)cy, scolor, "{0}", LoadGameData.Scores[i]);
                                cy += 35;
                                GamePrintString(TinyFontId, -1, (int)cy, scolor, "{0}", LoadGameData.Names[i]);
                                cy += 40;
                            }
                            Vector2 b1 = GameScreenSpriteImageSize(BButtonSpriteId);
                            float bx = (32 + b1.X / 2), by = (graphics.GraphicsDevice.Viewport.Height - (32 + b1.Y / 2));
                            GameScreenSpritePositionSet(BButtonSpriteId, new Vector2(bx, by));
                            GameScreenSpriteShow(BButtonSpriteId, true);
                            if (GameInputGetButton(Buttons.B) || GameInputGetButton(Buttons.Back))
                            {
                                GameAudioPlay("MenuClickBeep");
                                GameScreenSpriteShow(BButtonSpriteId, false);
                                bHighScores = false;
                            }
                        }
                        else
                        {
                            GameScreenSpriteShow(TitleSpriteId[0], true);
                            GameScreenSpriteShow(TitleSpriteId[1], true);
                            // This is the same test used when the save was loaded.
                            if (bLoadGameData && !LoadGameData.bGameOver && LoadGameData.GameWave > 1)
                                bcont = true;
                            // The rules text starts 32 pixels below the title. Its colours ripple
                            // the same way, with the phase spread evenly over the rule lines.
                            cy = (bpos.Y + (br.Y * bs.Y) / 2) + 32;
                            for (int i = 0; i < GameRules.Length; i++)
                            {
                                Byte r = (Byte)(Math.Abs(Math.Sin(GameEngineTotalSeconds + (((float)i / GameRules.Length)))) * 255);
                                Byte b = (Byte)(Math.Abs(Math.Cos(GameEngineTotalSeconds + (((float)i / GameRules.Length)))) * 255);
                                Color scolor = new Color(r, 0, b);
                                GamePrintString(-1, (int)cy, scolor, "{0}", GameRules[i]);
                                cy += 32 * relativeScaleY;
                            }
                            cy += 10 * relativeScaleY;
                            // At most five entries are drawn, from selection minus 2 through
                            // lmenu+4. With selection 4 that is entries 2 to 6; near the top the
                            // window starts at 0.
                            int lmenu = 0, lmenu_end = 0;
                            if (LogicMenuSelection >= 2)
                                lmenu = LogicMenuSelection - 2;
                            lmenu_end = (lmenu + 4);
                            for (int i = 0; i < LogicMenu.Length; i++)
                            {
                                // Continue (entry 1) takes no line at all when it cannot be
                                // resumed, so the following entries move up.
                                if (i >= lmenu && i <= lmenu_end)
                                {
                                    if(i != 1 || bcont == true)
                                    {
                                        // Each step away from the selection lowers the alpha by
                                        // 80, down to a floor of 64. For example, 255, 175, 95.
                                        Byte a = (Byte)(Math.Max(255 - (Math.Abs(LogicMenuSelection - i) * 80), 64));
                                        Color scolor;
                                        if (LogicMenuSelection == i)
                                        {
                                            // The selected entry pulses between green and white as
                                            // its red and blue rise and fall together.
                                            Byte r = (Byte)(Math.Abs(Math.Sin(LogicMenuTimer * 2)) * 255);
                                            scolor = new Color(r, 255, r, a);
                                        }
                                        else scolor = new Color(128, 128, 128, a);
                                        // The Continue entry also shows the wave stored in the
                                        // save.
                                        if(i == 1)
                                            GamePrintString(-1, (int)cy, scolor, "{0} [Wave: {1}]", LogicMenu[i], LoadGameData.GameWave);
                                        else
                                        GamePrintString(-1, (int)cy, scolor, "{0}", LogicMenu[i]);
                                        cy += 40 * relativeScaleY;
                                    }
                                }
                            }
                            // A acts on the current selection. After any choice, presence is
                            // updated and the click sound plays.
                            if (GameInputGetButton(Buttons.A))
                            {
                                switch (LogicMenuSelection)
                                {
                                    // A new game starts at wave 1, and the snapshot is updated at
                                    // once so a stored save no longer holds the old run.
                                    case 0:
                                        GameWave = 1;
                                        GameUpdateSaveGame(false);
                                        GameState = GState.Play;
                                        break;
                                    // Continue copies the saved wave, score, ammunition, crates
                                    // and pickups back into the live game.
                                    case 1:
                                        GameUpdateLogicMenuContinue();
                                        GameState = GState.Play;
                                        break;
                                    case 2: 
                                        bHelpScreen = true;
                                        break;
                                    // Selection is reset before entering the tutorial, so the menu
                                    // returns on Continue when it is available and on New
                                    // otherwise.
                                    case 3: 
                                        LogicMenuSelection = (bcont) ? 1 : 0; 
                                        GameState = GState.Tuto; 
                                        break;
                                    case 4: 
                                        bHighScores = true; 
                                        break;
                                    // The snapshot is written to the storage device before the
                                    // game exits.
                                    case 5: 
                                        GameUpdateStoreGame();
                                        Exit();
                                        break;
                                }
                                GameUpdateSetPresence();
                                GameAudioPlay("MenuClickBeep");
                                bMenuButton = true;
                            }
                            else if (GameInputGetButton(Buttons.DPadDown) ||
                                (StickReadDelay > 0.25f && GamePad.GetState(ActivePlayer).ThumbSticks.Left.Y < -0.2f))
                            {
                                // Moving down skips Continue when it is not offered: from 0 the
                                // selection lands on 2. Any down input resets the stick delay,
                                // even at the last entry.
                                if (LogicMenuSelection < LogicMenu.Length - 1)
                                {
                                    LogicMenuSelection = Math.Min(LogicMenuSelection + 1, LogicMenu.Length - 1);
                                    // This is the same skip used for moving up.
                                    if (LogicMenuSelection == 1 && !bcont)
                                    {
                                        LogicMenuSelection = Math.Min(LogicMenuSelection + 1, LogicMenu.Length - 1);
                                    }
                                    GameAudioPlay("MenuClickBeep");
                                }
                                // Resetting here means a held stick repeats every 0.25 s.
                                StickReadDelay = 0;
                            }
                            else if (GameInputGetButton(Buttons.DPadUp) ||
                                (StickReadDelay > 0.25f && GamePad.GetState(ActivePlayer).ThumbSticks.Left.Y > 0.2f))
                            {
                                // Moving up also skips Continue: from 2 without a save, the
                                // selection goes to 0.
                                if (LogicMenuSelection > 0)
                                {
                                    LogicMenuSelection = Math.Max(LogicMenuSelection - 1, 0);
                                    if (LogicMenuSelection == 1 && !bcont)
                                    {
                                        LogicMenuSelection = Math.Max(LogicMenuSelection - 1, 0);
                                    }
                                    GameAudioPlay("MenuClickBeep");
                                }
                                StickReadDelay = 0;
                            }
                        }
                    }
                    break;
            }
            // The timer advances after the state logic, so state 0 sees exactly zero on its first
            // frame.
            LogicMenuTimer += delta;
        }
        /// <summary>
        /// Runs the in-play input: pause, resume, return to menu, camera view toggle and debug
        /// toggle. The game itself moves on through respawn, collision and the camera code.
        /// </summary>
        protected void GameUpdateLogicPlay(float delta)
        {
            Viewport viewport = graphics.GraphicsDevice.Viewport;
            // The menu fades the title back in.
            GameUpdateLogicMenuTitleAlpha(0);
            if (bPaused)
            {
                // Start resumes; Back returns to the menu and keeps the game for Continue.
                if (GameInputGetButton(Buttons.Start))
                {
                    GameScreenSpriteShow(PauseSpriteId, false);
                    bPaused = false;
                }
                else if (GameInputGetButton(Buttons.Back))
                {
                    GameAudioPlay("MenuClickBeep");
                    GameScreenSpriteShow(PauseSpriteId, false);
                    bPaused = false;
                    // The save comes before GameInitializeLevel, so the snapshot holds the game as
                    // it was left, not the reset level.
                    GameUpdateSaveGame(false);
                    GameInitializeLevel(true);
                    GameState = GState.Menu;
                    LogicMenuState = 1;
                    LogicMenuSelection = 0;
                    GameUpdateSetPresence();
                }
                return;
            }
            // Respawn timers only count while the game is running, since a paused frame returns
            // above.
            GameUpdateRespawn(delta);
            // Pausing takes effect from the next frame. The rest of this frame still reads Y and
            // the left stick.
            if (GameInputGetButton(Buttons.Start))
            {
                GameAudioPlay("MenuClickBeep");
                GameScreenSpritePositionSet(PauseSpriteId, new Vector2(viewport.Width / 2f, viewport.Height / 2f));
                GameScreenSpriteShow(PauseSpriteId, true);
                bPaused = true;
            }
            // Y switches between the chase camera and the overhead view used in GameUpdateLogic.
            if (GameInputGetButton(Buttons.Y))
                bCameraOverhead = !bCameraOverhead;
            // Debug mode also stops the menu's post-process fade.
            if (GameInputGetButton(Buttons.LeftStick))
                bDebugMode = !bDebugMode;
        }
        /// <summary>
        /// Shows the wave-complete screen every frame until A is pressed. Collision still runs in
        /// this state.
        /// </summary>
        protected void GameUpdateLogicNext(float delta)
        {
            Viewport viewport = graphics.GraphicsDevice.Viewport;
            // Text is laid out from 64 pixels above the centre, with x set to -1 so
            // GamePrintString centres each line.
            int cy = viewport.Height / 2 - 64;
            GamePrintString(LargeFontId, -1, cy, Color.White, "WAVE {0} COMPLETE", GameWave);
            GamePrintString(-1, cy + 64, Color.White, "SCORE {0}", PlayerScore);
            GameScreenSpritePositionSet(AButtonSpriteId, new Vector2(viewport.Width / 2f, cy + 160));
            GameScreenSpriteShow(AButtonSpriteId, true);
            // A starts the next wave, scored at the wave's multiplier, and keeps it for Continue.
            if (GameInputGetButton(Buttons.A))
            {
                GameAudioPlay("MenuClickBeep");
                GameScreenSpriteShow(AButtonSpriteId, false);
                // The wave number rises before the level is set up and saved, so the save holds
                // the new wave. The multiplier equals the wave number, so at wave 3 a score pickup
                // is worth 3000 per unit.
                GameWave++;
                GameScoreMultiplier = GameWave;
                GameInitializeLevel(false);
                GameUpdateSaveGame(false);
                GameState = GState.Play;
                GameUpdateSetPresence();
                bMenuButton = true;
            }
        }
        /// <summary>
        /// Shows final statistics until A is pressed, then resets the level and goes straight to
        /// the menu list, skipping the title slide.
        /// </summary>
        protected void GameUpdateLogicOver(float delta)
        {
            Viewport viewport = graphics.GraphicsDevice.Viewport;
            int cy = viewport.Height / 2 - 96;
            GamePrintString(LargeFontId, -1, cy, Color.Red, "GAME OVER");
            GamePrintString(-1, cy + 64, Color.White, "SCORE {0}", PlayerScore);
            GamePrintString(-1, cy + 104, Color.White, "KILLS {0}   SHOTS {1}", TotalKills, TotalShots);
            // This is integer percent: 7 kills from 20 shots shows 35. With no shots it shows 0
            // rather than dividing by zero.
            GamePrintString(-1, cy + 144, Color.White, "HIT RATE {0}%", (TotalShots > 0) ? (TotalKills * 100) / TotalShots : 0);
            GameScreenSpritePositionSet(AButtonSpriteId, new Vector2(viewport.Width / 2f, cy + 224));
            GameScreenSpriteShow(AButtonSpriteId, true);
            if (GameInputGetButton(Buttons.A))
            {
                GameAudioPlay("MenuClickBeep");
                GameScreenSpriteShow(AButtonSpriteId, false);
                // The game-over save was already written when bGameOver was handled, so this reset
                // does not change the snapshot.
                GameInitializeLevel(true);
                GameState = GState.Menu;
                LogicMenuState = 1;
                LogicMenuSelection = 0;
                GameUpdateSetPresence();
            }
        }
        /// <summary>
        /// One page for each thing the player meets. The page's object is shown, where a hidden one
        /// is placed in open space, and the camera circles it; leaving the page puts it back.
        /// </summary>
        protected void GameUpdateLogicTutorial(float delta)
        {
            Viewport viewport = graphics.GraphicsDevice.Viewport;
            // The page index is used directly in this six-entry array, so TutorialText must not
            // have more than six pages.
            int[] page_object_id = { PlayerObjectId, EnemyObjectId[0], EnemyObjectId[7], EnemyObjectId[10], CrateObjectId[0], PickupObjectId[0] };
            bool bback = GameInputGetButton(Buttons.B) || GameInputGetButton(Buttons.Back);
            // A negative page means the tutorial was just entered. That first frame moves to page
            // 0 without a beep and without restoring an object.
            if (TutorialPage < 0 || bback || GameInputGetButton(Buttons.A))
            {
                // The object shown on the page being left is put back at its saved position and
                // visibility before the next page takes over the camera.
                if (TutorialPage >= 0)
                {
                    GameAudioPlay("MenuClickBeep");
                    GameObjectPositionSet(CameraObjectId, TutorialObjectPos);
                    GameObjectShow(CameraObjectId, bTutorialObjectVisible);
                }
                TutorialPage++;
                // Back or B leaves at once. A on the last page also leaves. Either way the camera
                // returns to the player and the page resets to -1 for the next visit.
                if (bback || TutorialPage == TutorialText.Length)
                {
                    GameScreenSpriteShow(AButtonSpriteId, false);
                    TutorialPage = -1;
                    CameraObjectId = PlayerObjectId;
                    GameState = GState.Menu;
                    GameUpdateSetPresence();
                    return;
                }
                // The new page's object becomes the camera target. Its position and visibility are
                // saved so leaving the page can restore them.
                CameraObjectId = page_object_id[TutorialPage];
                TutorialObjectPos = GameObjectPositionGet(CameraObjectId);
                bTutorialObjectVisible = GameObjectVisible(CameraObjectId);
                // A hidden object is moved to (0, 0, 1500) so the camera has something visible to
                // circle.
                if (!bTutorialObjectVisible)
                    GameObjectPositionSet(CameraObjectId, new Vector3(0, 0, 1500));
                GameObjectShow(CameraObjectId, true);
            }
            int cy = viewport.Height - 224;
            GamePrintString(LargeFontId, -1, cy, Color.White, "{0}", TutorialText[TutorialPage][0]);
            for (int i = 1; i < TutorialText[TutorialPage].Length; i++)
            {
                cy += 40;
                GamePrintString(-1, cy, Color.White, "{0}", TutorialText[TutorialPage][i]);
            }
            // The A prompt is centred 32 pixels in from the bottom-right corner.
            Vector2 abutton = GameScreenSpriteImageSize(AButtonSpriteId);
            GameScreenSpritePositionSet(AButtonSpriteId, new Vector2(viewport.Width - (32 + abutton.X / 2), viewport.Height - (32 + abutton.Y / 2)));
            GameScreenSpriteShow(AButtonSpriteId, true);
        }
        /// <summary>
        /// Two visible objects touch when their centres are closer than the sum of their radii.
        /// </summary>
        protected bool GameObjectCollide(int object_id, int other_id)
        {
            // Hidden objects never collide, so destroyed or unspawned objects drop out of every
            // test.
            if (!GameObjectVisible(object_id) || !GameObjectVisible(other_id))
                return false;
            float rad = GameObjectRadiusGet(object_id) + GameObjectRadiusGet(other_id);
            // Squared lengths avoid a square root. With radii 30 and 20 the limit is 2500: centres
            // 49 apart give 2401 and touch, while 50 apart give exactly 2500 and do not, because
            // the test is strict.
            return (GameObjectPositionGet(other_id) - GameObjectPositionGet(object_id)).LengthSquared() < rad * rad;
        }
        /// <summary>
        /// Runs all hit tests for one frame: player against pickups, rockets against their targets,
        /// player against enemies, and tugs against crates.
        /// </summary>
        protected void GameUpdateCollision(float delta)
        {
            // Collisions stay live on the wave-complete screen, but not while paused or in menus.
            if (bPaused || (GameState != GState.Play && GameState != GState.Next))
                return;
            // Pickups: tag 0 rockets, 1 nukes, 2 rails, 3 and 4 score.
            for (int i = 0; i < 2; i++)
            {
                int pickup_id = PickupObjectId[i];
                // A collected pickup is hidden, and its tag and a two-second timer are stored in
                // PickupContents and PickupContentsTimer.
                if (GameObjectCollide(PlayerObjectId, pickup_id))
                {
                    Vector3 pickup_pos = GameObjectPositionGet(pickup_id);
                    // The quantity is read before the pickup is hidden.
                    int quantity = GamePickupQuantityGetId(pickup_id);
                    GamePickupShowId(pickup_id, false);
                    PickupContents = GameObjectTagGet(pickup_id);
                    PickupContentsTimer = 2.0f;
                    switch (PickupContents)
                    {
                        case 0: RocketCount += quantity;
                            break;
                        case 1: NukeCount += quantity;
                            break;
                        case 2: RailCount += quantity;
                            break;
                        // Any tag above 2 counts as score: a quantity of 2 at multiplier 3 adds
                        // 2*1000*3 = 6000.
                        default: PlayerScore += quantity * 1000 * GameScoreMultiplier;
                            break;
                    }
                    // 64 white particles burst from the pickup. Each velocity component lies
                    // between -200 and 200.
                    for (int p = 0; p < 64; p++)
                    {
                        Vector3 burst = new Vector3((float)(random.NextDouble() - 0.5), (float)(random.NextDouble() - 0.5), (float)(random.NextDouble() - 0.5));
                        GameParticleSystemParticleAdd(PickupParticleId, pickup_pos, burst * 400.0f, Color.White, 1.0f, 0);
                    }
                    GameAudioPlay("PickupRelease");
                }
            }
            // A rocket's tag holds its target.
            for (int i = 0; i < 5; i++)
            {
                int rocket_id = RocketObjectId[i];
                int target_id = GameObjectTagGet(rocket_id);
                // A tag of -1 means the rocket has no target. A hit credits the kill to the
                // player, and the rocket's explosion hides it.
                if (target_id != -1 && GameObjectCollide(rocket_id, target_id))
                {
                    // The enemy index is looked up by object id, because this loop runs over
                    // rockets, not enemies.
                    GameUpdateEnemyKill(target_id, GameUpdateEnemyGet(target_id), PlayerObjectId);
                    GameExplosionAdd(rocket_id, -1);
                }
            }
            for (int i = 0; i < EnemyObjectMax; i++)
            {
                int enemy_id = EnemyObjectId[i];
                // Hitting an enemy destroys both the player and that enemy.
                if (GameObjectCollide(PlayerObjectId, enemy_id))
                {
                    GameExplosionAdd(PlayerObjectId, -1);
                    GameUpdateEnemyKill(enemy_id, i, PlayerObjectId);
                }
                else if (GameObjects[enemy_id].model_id == EnemyTugModelId)
                {
                    // A tug that is not touching the player tries all ten crates. It calls the pod
                    // routine once for each crate it overlaps.
                    for (int c = 0; c < 10; c++)
                    {
                        if (GameObjectCollide(enemy_id, CrateObjectId[c]))
                            GameUpdateEnemyAcquirePod(enemy_id, CrateObjectId[c]);
                    }
                }
            }
        }
        /// <summary>
        /// The table is ordered highest first. The player's score goes into the first slot it
        /// equals or beats, lower entries move down one, and the sixth is dropped.
        /// </summary>
        protected void GameUpdateHighScores()
        {
            for (int i = 0; i < 6; i++)
            {
                // Ties place the new score above the old one. With 500, 400, 300, a score of 400
                // takes slot 1 and the old 400 moves to slot 2.
                if (PlayerScore >= LoadGameData.Scores[i])
                {
                    // Shifting runs from the bottom up, so no entry is overwritten before it is
                    // copied.
                    for (int j = 5; j > i; j--)
                    {
                        LoadGameData.Scores[j] = LoadGameData.Scores[j - 1];
                        LoadGameData.Names[j] = LoadGameData.Names[j - 1];
                    }
                    LoadGameData.Scores[i] = PlayerScore;
                    LoadGameData.Names[i] = PlayerName;
                    break;
                }
            }
        }
        /// <summary>
        /// Restores a saved run from LoadGameData into the live game state and objects.
        /// </summary>
        protected void GameUpdateLogicMenuContinue()
        {
            // Lost crates are counted again from the saved visibility: three hidden crates give a
            // count of 3.
            CrateLostCount = 0;
            GameWave = LoadGameData.GameWave;
            GameScoreMultiplier = GameWave;
            PlayerScore = LoadGameData.PlayerScore;
            RocketCount = LoadGameData.RocketCount;
            NukeCount = LoadGameData.NukeCount;
            RailCount = LoadGameData.RailCount;
            PickupSpawnCount = 0;
            for (int i = 0; i < 10; i++)
            {
                GameObjectShow(CrateObjectId[i], LoadGameData.bCrateVis[i]);
                GameObjectPositionSet(CrateObjectId[i], LoadGameData.CratePos[i]);
                GameObjectRotationSet(CrateObjectId[i], LoadGameData.CrateRot[i]);
                // Position and rotation are restored even for hidden crates.
                if (!LoadGameData.bCrateVis[i])
                    CrateLostCount++;
            }
            for (int i = 0; i < 2; i++)
            {
                GamePickupShow(i, LoadGameData.bPickupVis[i]);
                GamePickupPositionSet(i, LoadGameData.PickupPos[i]);
            }
            // The level is set up last, after the saved state is in place.
            GameInitializeLevel(false);
        }
        /// <summary>
        /// Places every title sprite at pos. Sprites after the first also get a flicker alpha.
        /// </summary>
        protected void GameUpdateLogicMenuTitlePos(Vector2 pos)
        {
            for (int i = 0; i < TitleSpriteId.Length; i++)
            {
                // Sprite i has alpha 1-|sin(t*i)|, so sprite 1 fades out and back every pi
                // seconds, and higher indices flicker faster.
                if (i > 0)
                {
                    float alpha1 = (float)(Math.Abs(Math.Sin(GameEngineTotalSeconds * i)));
                    GameScreenSpriteAlphaSet(TitleSpriteId[i], 1 - alpha1);
                }
                GameScreenSpritePositionSet(TitleSpriteId[i], pos);
            }
        }
        /// <summary>
        /// Sets one alpha for all title sprites. Zero hides them fully, and anything above zero
        /// shows them.
        /// </summary>
        protected void GameUpdateLogicMenuTitleAlpha(float alpha)
        {
            for (int i = 0; i < TitleSpriteId.Length; i++)
            {
                GameScreenSpriteAlphaSet(TitleSpriteId[i], alpha);
                // Hiding at zero keeps invisible title sprites from being drawn at all.
                if (alpha > 0)
                    GameScreenSpriteShow(TitleSpriteId[i],true);
                else
                    GameScreenSpriteShow(TitleSpriteId[i], false);
            }
        }
        /// <summary>
        /// Breaks an object into particles, one for each vertex of its model. It then hides the
        /// object, sets its respawn time, resets enemy AI state and plays an explosion sound.
        /// </summary>
        protected void GameExplosionAdd(int object_id, int tag)
        {
            Vector3 particleposvel = Vector3.Zero;
            Vector3 objectvelphysics = GamePhysicsVelocityGet(object_id);
            int model_id = GameObjects[object_id].model_id;
            Model model = GameModels[model_id].m;
            Matrix world = GameObjectWorldGet(object_id);
            // The absolute bone transforms place each mesh in the model before the object's world
            // matrix is applied.
            Matrix[] bonetransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(bonetransforms);
            foreach (ModelMesh mesh in GameModels[model_id].m.Meshes)
            {
                Matrix meshworld = bonetransforms[mesh.ParentBone.Index] * world;
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    Vector3[] particlepos = new Vector3[part.NumVertices];
                    // GetData steps through the buffer by the vertex stride and reads the first
                    // three floats of each vertex into a Vector3.
                    mesh.VertexBuffer.GetData(part.StreamOffset + part.BaseVertex * part.VertexStride, particlepos, 0, part.NumVertices, part.VertexStride);
                    for (int i = 0; i < part.NumVertices; i++)
                    {
                        // Each local coordinate is scaled by a random factor from 0 to 2, so
                        // particles fly outward from the model origin and outer vertices fly
                        // faster.
                        particleposvel.X = (float)(random.NextDouble() * 2) * particlepos[i].X;
                        particleposvel.Y = (float)(random.NextDouble() * 2) * particlepos[i].Y;
                        particleposvel.Z = (float)(random.NextDouble() * 2) * particlepos[i].Z;
                        particleposvel = Vector3.TransformNormal(particleposvel, meshworld);
                        // The object's physics velocity is multiplied by 25 and added, so the
                        // debris keeps moving with the wreck. The tag is passed through unchanged.
                        GameParticleSystemParticleAdd(
                            ExplosionParticleId,
                            Vector3.Transform(particlepos[i], meshworld),
                            particleposvel + objectvelphysics * 25,
                            Color.White,
                            1f + (float)random.NextDouble() * 2f,
                            tag);
                    }
                }
            }
            // Rockets and pickups get no respawn time and no sound from this method.
            GameObjectShow(object_id, false);
            if (model_id == RocketModelId || model_id == PickupModelId)
            {
                return;
            }
            else if (model_id == EnemyGunstarModelId)
            {
                // Gunstars get a respawn time of 60; every other model, the player included, gets
                // 5.
                ObjectRespawnTime[object_id] = 60;
            }
            else
            {
                ObjectRespawnTime[object_id] = 5;
            }
            
            if (object_id == PlayerObjectId)
            {
                // Next(10) returns 0 to 9, so values 6 to 9 pick the massive sound four times in
                // ten.
                if (random.Next(10) > 5)
                    GameAudioPlay("ExplosionMassive");
                else GameAudioPlay("ExplosionLong");
            }
            else
            {
                // The enemy slot that owns this object has its thrust loop paused and its
                // formation, target and AI state cleared.
                for (int i = 0; i < EnemyObjectMax; i++)
                {
                    if (EnemyObjectId[i] == object_id)
                    {
                        EnemyThrustLoop[i].Pause();
                        bEnemyFormation[i] = false;
                        EnemyTargetId[i] = -1;
                        EnemyTargetPos[i] = Vector3.Zero;
                        EnemyState[i] = AIState.None;
                        break;
                    }
                }
                // The sounds rotate in a cycle of five. Index 1 to 4 play their own sound; any
                // other value plays the delayed sound and resets to 0, and the increment then
                // makes it 1.
                switch (ExplosionSoundIndex)
                {
                    case 1: GameAudioPlay3D("ExplosionSmall", object_id); 
                        break;
                    case 2: GameAudioPlay3D("ExplosionChorus", object_id); 
                        break;
                    case 3: GameAudioPlay3D("ExplosionDerez", object_id);
                        break;
                    case 4: GameAudioPlay3D("ExplosionShip", object_id);
                        break;
                    default: GameAudioPlay3D("ExplosionDelayed", object_id);
                        ExplosionSoundIndex = 0;
                        break;
                }
                ExplosionSoundIndex++;
            }
        }
        /// <summary>
        /// Loads a sprite font and returns its index in GameFont. Ids are given in load order from
        /// 0.
        /// </summary>
        protected int GameFontSystemAdd(string font_name)
        {
            SpriteFont sprite_font = Content.Load<SpriteFont>(font_name);
            // The count before Add is the new font's index.
            int font_id = GameFont.Count;
            GameFont.Add(sprite_font);
            return font_id;
        }
        /// <summary>
        /// Records one formatted line into the fixed text arrays. When TextLineMax lines are
        /// already recorded, the line is dropped.
        /// </summary>
        protected void GamePrintString(int font_id, int x, int y, Color color, string fmt, params object[] args)
        {
            if (TextLineCount < TextLineMax)
            {
                Viewport viewport = graphics.GraphicsDevice.Viewport;
                // On viewports narrower than 1280 pixels every line uses TinyFontId, whatever font
                // was asked for.
                if (viewport.Width < 1280)
                {
                    font_id = TinyFontId;
                }
                TextLinePos[TextLineCount].X = x;
                TextLinePos[TextLineCount].Y = y;
                TextLineColor[TextLineCount] = color;
                TextLineFontId[TextLineCount] = font_id;
                TextLine[TextLineCount] = string.Format(fmt, args);
                // A coordinate of -1 means centre on that axis. The string is measured with the
                // font actually used.
                if(x == -1 || y == -1)
                {
                    Vector2 strMeasure = GameFont[font_id].MeasureString(TextLine[TextLineCount]);
                    if(x == -1)
                    {
                        // For example, a 200-pixel-wide string on a 1280-wide viewport starts at x
                        // = 540.
                        TextLinePos[TextLineCount].X = ((graphics.GraphicsDevice.Viewport.Width) / 2) - (strMeasure.X / 2);
                    }
                    if (y == -1)
                    {
                        TextLinePos[TextLineCount].Y = ((graphics.GraphicsDevice.Viewport.Height) / 2) - (strMeasure.Y / 2);
                    }
                }
                TextLineCount++;
            }
        }
        /// <summary>
        /// This overload uses font 0, the first font added.
        /// </summary>
        protected void GamePrintString(int x, int y, Color color, string fmt, params object[] args)
        {
            GamePrintString(0, x, y, color, fmt, args);
        }
        /// <summary>
        /// Polls the storage device selector across frames until it returns a result.
        /// </summary>
        protected void GameUpdateStorageGetDevice()
        {
            // Call ShowStorageDeviceSelector if we're ready to do so
            if (!bSaveGameDevice)
            {
                // Call ShowStorageDeviceSelector if we're ready to do so
                if (!bSaveGameRequested &&
                    !Guide.IsVisible)
                {
                    bSaveGameRequested = true;
                    SaveGameResult = Guide.BeginShowStorageDeviceSelector(ActivePlayer, null, null);
                }
                // The result is only collected once the asynchronous call reports completion,
                // possibly several frames later.
                if (bSaveGameRequested && SaveGameResult.IsCompleted)
                {
                    // Get the selected storage device and close the selector UI.
                    SaveGameDevice = Guide.EndShowStorageDeviceSelector(SaveGameResult);
                    // Indicate whether or not we got a storage device.
                    if (SaveGameDevice != null && SaveGameDevice.IsConnected)
                    {
                        bSaveGameDevice = true;
                    }
                    else
                    {
                        // A missing or disconnected device sets bNoStorageDevice, which stops the
                        // menu from asking again.
                        bNoStorageDevice = true;
                        bSaveGameDevice = false;
                    }
                    bSaveGameRequested = false;
                }
            }
        }
        /// <summary>
        /// The signed-in gamer's presence follows the game state: at the menu, in the tutorial, or
        /// playing with the wave as its value.
        /// </summary>
        protected void GameUpdateSetPresence()
        {
            if (bActivePlayer && Gamer.SignedInGamers[ActivePlayer] != null)
            {
                GamerPresence presence = Gamer.SignedInGamers[ActivePlayer].Presence;
                // Any state other than Menu or Tuto is reported as Level with the wave number,
                // including Next and Over.
                switch (GameState)
                {
                    case GState.Menu:
                        presence.PresenceMode = GamerPresenceMode.AtMenu;
                        break;
                    case GState.Tuto:
                        presence.PresenceMode = GamerPresenceMode.TutorialMode;
                        break;
                    // The presence value is only set for the Level mode.
                    default:
                        presence.PresenceMode = GamerPresenceMode.Level;
                        presence.PresenceValue = GameWave;
                        break;
                }
            }
        }
        /// <summary>
        /// Writes the in-memory snapshot to fuelgame.sav in the FuelDepot container, only when a
        /// connected device exists.
        /// </summary>
        protected void GameUpdateStoreGame()
        {
            if (bSaveGameDevice && SaveGameDevice.IsConnected)
            {
                // The write only happens when LoadGameData holds data, either loaded or taken by
                // GameUpdateSaveGame.
                if (bLoadGameData)
                {
                    StorageContainer container = SaveGameDevice.OpenContainer("FuelDepot");
                    string fn = Path.Combine(container.Path, "fuelgame.sav");
                    // A save that can't be written is dropped; the program is leaving.
                    try
                    {
                        // FileMode.Create replaces any existing save file.
                        using (FileStream fs1 = File.Open(fn, FileMode.Create))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                            serializer.Serialize(fs1, LoadGameData);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    container.Dispose();
                }
            }
        }
        /// <summary>
        /// Copies the live score, ammunition, wave, crates and pickups into LoadGameData. Nothing
        /// is written to storage here.
        /// </summary>
        protected void GameUpdateSaveGame(bool game_over)
        {
            LoadGameData.PlayerScore = PlayerScore;
            LoadGameData.RocketCount = RocketCount;
            LoadGameData.NukeCount = NukeCount;
            LoadGameData.RailCount = RailCount;
            LoadGameData.GameWave = GameWave;
            LoadGameData.bGameOver = game_over;
            for (int i = 0; i < 10; i++)
            {
                LoadGameData.bCrateVis[i] = GameObjectVisible(CrateObjectId[i]);
                LoadGameData.CratePos[i] = GameObjectPositionGet(CrateObjectId[i]);
                LoadGameData.CrateRot[i] = GameObjectRotationGet(CrateObjectId[i]);
            }
            for (int i = 0; i < 2; i++)
            {
                LoadGameData.bPickupVis[i] = GameObjectVisible(PickupObjectId[i]);
                LoadGameData.PickupPos[i] = GameObjectPositionGet(PickupObjectId[i]);
            }
            // Marking the data as present lets GameUpdateStoreGame write it and lets the menu
            // offer Continue when the run is not over and past wave 1.
            bLoadGameData = true;
        }
        /// <summary>
        /// Reads fuelgame.sav from the chosen device into LoadGameData. It does nothing when no
        /// device has been chosen.
        /// </summary>
        protected void GameUpdateLoadGame()
        {
            if (bSaveGameDevice)
            {
                // The flag starts false, so a missing file, a failed parse or a save marked as
                // over leaves Continue unavailable.
                bLoadGameData = false;
                StorageContainer container = SaveGameDevice.OpenContainer("FuelDepot");
                string fn = Path.Combine(container.Path, "fuelgame.sav");
                try
                {
                    using (FileStream fs = File.Open(fn, FileMode.Open))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                        LoadGameData = (SaveGameData)serializer.Deserialize(fs);
                    }
                    // If the save has no score table, a fresh table is built, and the flag stays
                    // false.
                    if (LoadGameData.Names == null || LoadGameData.Scores == null)
                    {
                        GameInitializeScores();
                    }
                    else if(!LoadGameData.bGameOver)
                    {
                        // Only a run that is not over counts as loaded. A save that is over still
                        // supplies its score table for display.
                        bLoadGameData = true;
                    }
                }
                catch (Exception)
                {
                    // If reading fails, LoadGameData keeps the object it held before the read.
                    bLoadGameData = false;
                }
                container.Dispose();
            }
        }
    }
}
