/*
 * Runs the player's per-frame movement and thrust effects, builds the heads-up display, counts
 * down respawn timers and draws the billboard and screen sprites for the partial Game1 class.
 * Player movement eases speed toward a thrust target, places three thrust billboards behind the
 * ship and feeds the ship-trail particle system. The HUD pass sorts enemies, evaders, pickups and
 * crates by horizontal distance from screen centre into five-slot lists and puts reticule sprites
 * on them, then prints score, wave, kill progress, ammo counts and enemy-type banners. The two
 * draw methods render the position, visibility, alpha and crop values that the update methods
 * store, so a change shows only once an update has set it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FuelDepot
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Sets the player's velocity along the ship's forward axis, w being the ship's world
        /// matrix. Speed moves toward thrust * PlayerSpeed by the fraction delta each call, so a
        /// negative thrust drives the ship backward.
        /// </summary>
        protected void GameUpdateInputPlayerMove( float delta, Matrix w, float thrust )
        {
            // TransformNormal applies only the rotation of w, giving the world-space direction the
            // ship faces.
            Vector3 VNormal = Vector3.TransformNormal( Vector3.Forward, w );

            float new_fScale = ( thrust * PlayerSpeed );
            // The current speed is the length of the stored velocity, so it is never negative and
            // the old direction is dropped; the new velocity is always aimed along the ship's
            // facing.
            float fScale = ( GamePhysicsVelocityGet( PlayerObjectId ).Length() );

            // Example: speed 100, target 300, delta 0.1 gives 100 + 200 * 0.1 = 120. A delta of 1
            // lands exactly on the target, and a larger delta overshoots it.
            fScale += ( new_fScale - fScale ) * delta;
            VNormal *= fScale;

            GamePhysicsVelocitySet( PlayerObjectId, VNormal );

            // Update player thrust
            float alpha = Math.Max( thrust, 0f );
            // The three thrust sprites sit 6 units below and 55, 65 and 75 units along local +Z,
            // rotated by w and added to the ship's position. Their alpha falls off as thrust,
            // thrust / 1.5 and thrust / 2; thrust 0.6 gives 0.6, 0.4 and 0.3. A negative thrust is
            // clamped to alpha 0, yet the sprites are still shown.
            Vector3 pos = Vector3.TransformNormal( new Vector3( 0, -6, 55 ), w );
            GameBillboardSpritePositionSet( PlayerShipThrustId[0], GameObjectPositionGet( PlayerObjectId ) + pos );
            GameBillboardSpriteShow( PlayerShipThrustId[0], true );
            GameBillboardSpriteAlphaSet( PlayerShipThrustId[0], alpha );
            pos = Vector3.TransformNormal( new Vector3( 0, -6, 65 ), w );
            GameBillboardSpritePositionSet( PlayerShipThrustId[1], GameObjectPositionGet( PlayerObjectId ) + pos );
            GameBillboardSpriteShow( PlayerShipThrustId[1], true );
            GameBillboardSpriteAlphaSet( PlayerShipThrustId[1], alpha / 1.5f );
            pos = Vector3.TransformNormal( new Vector3( 0, -6, 75 ), w );
            GameBillboardSpritePositionSet( PlayerShipThrustId[2], GameObjectPositionGet( PlayerObjectId ) + pos );
            GameBillboardSpriteShow( PlayerShipThrustId[2], true );
            GameBillboardSpriteAlphaSet( PlayerShipThrustId[2], alpha / 2 );

            // Trail particles are added only while thrust is nonzero. The value passed is the
            // eased speed relative to PlayerSpeed, for example 120 / 300 = 0.4, not the raw thrust
            // input.
            if ( thrust != 0f )
            {
                GameUpdateShipTrailAddParticle( PlayerObjectId, fScale / PlayerSpeed );
            }
        }
        /// <summary>
        /// Adds one trail particle at a random point around the object, and none while the overhead
        /// camera is active.
        /// </summary>
        protected void GameUpdateShipTrailAddParticle( int object_id, float thrust )
        {
            if ( bCameraOverhead )
                return;

            float radius = GameObjectRadiusGet( object_id );
            // X and Y are random in [-0.5, 0.5) and Z is fixed at -0.5. After Normalize the
            // direction has length 1 and always lies in the object's local -Z half-space.
            Vector3 offset = new Vector3( ( float )( random.NextDouble() - 0.5 ), ( float )( random.NextDouble() - 0.5 ), -0.5f );
            offset.Normalize();
            // The jitter is scaled to the ship's radius times 40, then moved into world space by
            // the ship's matrix.
            offset *= ( radius * 40.0f );
            Matrix world = GameObjectWorldGet( object_id );

            // Vector3.Transform applies the full world matrix, translation included, so the point
            // ends up in world space at the ship's position. The particle starts with zero
            // velocity and white color.
            GameParticleSystemParticleAdd( ShipTrailParticleId, Vector3.Transform( offset, world ), Vector3.Zero, Color.White, thrust, 0 );
        }

        /// <summary>
        /// Places four sets of five reticules (attacking enemies, evading enemies, pickups, landed
        /// crates), picks HudRocketId, and during Play or Next draws the score, wave, kill bar,
        /// ammo row and enemy banner. The same scratch arrays are reused for every set and cleared
        /// by each show loop.
        /// </summary>
        protected void GameUpdateHUD( float delta )
        {
            int
                n,
                i;

            // The three five-entry arrays form one list kept in ascending order of horizontal
            // distance from screen centre. An ObjectIds value of -1 or a zero ScreenPos2 marks an
            // empty slot, and the show loops test the zero vector.
            int[]
                ObjectIds = new int[5] { -1, -1, -1, -1, -1 };
            float
                x;
            float[]
                fMinDist = new float[5] { Single.MaxValue, Single.MaxValue, Single.MaxValue, Single.MaxValue, Single.MaxValue };

            Vector2
                Position = Vector2.Zero,
                Size = Vector2.Zero;
            Vector3
                NodePosition,
                RelativePosition,
                ScreenPos;
            Vector3[]
                ScreenPos2 = new Vector3[5] { Vector3.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero };
            // MinDist is a squared distance: 200 * 200 * 100 = 4,000,000, so only targets more
            // than 2000 units from the player get a reticule.
            float
                MinDist = 200 * 200 * 100;

            Vector3
                PlayerPosition;

            PlayerPosition = GameObjectPositionGet( PlayerObjectId );

            // Attacking enemies position on window
            for ( i = 0; i < EnemyObjectMax; i++ )
            {
                // n holds the model id here and is reused below as the slot index.
                n = GameObjects[EnemyObjectId[i]].model_id;
                // Tugs, gunstars, evading enemies and hidden enemies are left out of this first
                // list; evaders are collected in the second pass.
                if ( n != EnemyTugModelId &&
                     n != EnemyGunstarModelId &&
                     EnemyState[i] != AIState.Evade &&
                     GameObjectVisible( EnemyObjectId[i] ) )
                {

                    NodePosition = GameObjectPositionGet( EnemyObjectId[i] );

                    RelativePosition = PlayerPosition - NodePosition;

                    if ( RelativePosition.LengthSquared() > MinDist )
                    {
                        ScreenPos = GameMathWorldToScreen( NodePosition );
                        // Projected points with depth 1 or more are discarded, so they get no
                        // reticule.
                        if ( ScreenPos.Z < 1 )
                        {
                            // The ranking key is horizontal offset from the centre alone, with
                            // screen Y ignored. At width 1280 and screen X 700 the key is 60.
                            x = Math.Abs( graphics.GraphicsDevice.Viewport.Width / 2f - ScreenPos.X );

                            // Insertion into the sorted list: the first slot whose key is larger
                            // receives the entry, later entries move down one and the one in slot
                            // 4 falls off. Example: keys 10, 40, 90, max, max and x = 50 give 10,
                            // 40, 50, 90, max. An equal key goes after the existing one, and a key
                            // no smaller than all five is dropped.
                            for ( n = 0; n < 5; n++ )
                            {
                                if ( x < fMinDist[n] )
                                {
                                    for ( int j = 4; j > n; j-- )
                                    {
                                        fMinDist[j] = fMinDist[j - 1];
                                        ScreenPos2[j] = ScreenPos2[j - 1];
                                        ObjectIds[j] = ObjectIds[j - 1];
                                    }

                                    fMinDist[n] = x;
                                    ScreenPos2[n] = ScreenPos;
                                    ObjectIds[n] = EnemyObjectId[i];
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Show reticules
            HudRocketId = -1;
            // Reticule n follows slot n only in GState.Play; otherwise it is hidden. Each slot is
            // then cleared so the next pass starts empty. An entry that really projects to exactly
            // (0, 0, 0) is treated as empty.
            for ( n = 0; n < 5; n++ )
            {
                if ( ScreenPos2[n] != Vector3.Zero && GameState == GState.Play )
                {
                    Position.X = ScreenPos2[n].X;
                    Position.Y = ScreenPos2[n].Y;

                    GameScreenSpritePositionSet( ReticuleSpriteId[n], Position );
                    GameScreenSpriteShow( ReticuleSpriteId[n], true );

                    // find out which enemy will fire which rocket
                    if ( HudRocketId == -1 )
                    {
                        // HudRocketId becomes the first reticuled enemy, in centre order, that no
                        // visible rocket is tagged with. count rises once for each of the five
                        // rockets and falls back for each visible rocket whose tag matches, so 5
                        // means no match. Example: rocket 2 tagged with this enemy leaves count at
                        // 4, and the next slot is tried. If every reticuled enemy already has a
                        // rocket, or the state is not Play, HudRocketId stays -1.
                        int count = 0;
                        for ( int r = 0; r < 5; r++ )
                        {
                            count++;
                            if ( GameObjectVisible( RocketObjectId[r] ) )
                            {
                                int tag = GameObjectTagGet( RocketObjectId[r] );
                                if ( tag == ObjectIds[n] )
                                {
                                    count--;
                                }
                            }
                        }
                        if ( count == 5 )
                        {
                            HudRocketId = ObjectIds[n]; 
                        }
                    }
                }
                else
                {
                    GameScreenSpriteShow( ReticuleSpriteId[n], false );
                }

                fMinDist[n] = Single.MaxValue;
                ScreenPos2[n] = Vector3.Zero;
                ObjectIds[n] = -1;
            }

            // The evade pass uses 200 * 100 * 50 = 1,000,000, a range of 1000 units, and fills
            // Reticule2SpriteId.
            MinDist = 200 * 100 * 50;
            // Evade ships position on window
            for ( i = 0; i < EnemyObjectMax; i++ )
            {
                if ( EnemyState[i] == AIState.Evade )
                {
                    NodePosition = GameObjectPositionGet( EnemyObjectId[i] );

                    RelativePosition = PlayerPosition - NodePosition;

                    if ( RelativePosition.LengthSquared() > MinDist )
                    {
                        ScreenPos = GameMathWorldToScreen( NodePosition );
                        if ( ScreenPos.Z < 1 )
                        {
                            x = Math.Abs( graphics.GraphicsDevice.Viewport.Width / 2f - ScreenPos.X );

                            for ( n = 0; n < 5; n++ )
                            {
                                if ( x < fMinDist[n] )
                                {
                                    for ( int j = 4; j > n; j-- )
                                    {
                                        fMinDist[j] = fMinDist[j - 1];
                                        ScreenPos2[j] = ScreenPos2[j - 1];
                                        ObjectIds[j] = ObjectIds[j - 1];
                                    }

                                    fMinDist[n] = x;
                                    ScreenPos2[n] = ScreenPos;
                                    ObjectIds[n] = EnemyObjectId[i];
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Show reticules
            for ( n = 0; n < 5; n++ )
            {
                if ( ScreenPos2[n] != Vector3.Zero && GameState == GState.Play )
                {
                    Position.X = ScreenPos2[n].X;
                    Position.Y = ScreenPos2[n].Y;

                    GameScreenSpritePositionSet( Reticule2SpriteId[n], Position );
                    GameScreenSpriteShow( Reticule2SpriteId[n], true );
                }
                else
                {
                    GameScreenSpriteShow( Reticule2SpriteId[n], false );
                }

                // Clearing all three arrays here lets the pickup pass start from an empty list.
                fMinDist[n] = Single.MaxValue;
                ScreenPos2[n] = Vector3.Zero;
                ObjectIds[n] = -1;
            }

            // Pickups position on window
            MinDist = 200 * 200 * 100;
            // Only two pickup objects are scanned, so at most slots 0 and 1 of Reticule3SpriteId
            // can be shown.
            for ( i = 0; i < 2; i++ )
            {
                if ( GameObjectVisible( PickupObjectId[i] ) )
                {
                    NodePosition = GameObjectPositionGet( PickupObjectId[i] );

                    RelativePosition = PlayerPosition - NodePosition;

                    if ( RelativePosition.LengthSquared() > MinDist )
                    {
                        ScreenPos = GameMathWorldToScreen( NodePosition );
                        if ( ScreenPos.Z < 1 )
                        {
                            x = Math.Abs( graphics.GraphicsDevice.Viewport.Width / 2f - ScreenPos.X );

                            for ( n = 0; n < 5; n++ )
                            {
                                if ( x < fMinDist[n] )
                                {
                                    for ( int j = 4; j > n; j-- )
                                    {
                                        fMinDist[j] = fMinDist[j - 1];
                                        ScreenPos2[j] = ScreenPos2[j - 1];
                                        ObjectIds[j] = ObjectIds[j - 1];
                                    }

                                    fMinDist[n] = x;
                                    ScreenPos2[n] = ScreenPos;
                                    ObjectIds[n] = PickupObjectId[i];
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Show reticules
            for ( n = 0; n < 5; n++ )
            {
                if ( ScreenPos2[n] != Vector3.Zero && GameState == GState.Play )
                {
                    Position.X = ScreenPos2[n].X;
                    Position.Y = ScreenPos2[n].Y;

                    GameScreenSpritePositionSet( Reticule3SpriteId[n], Position );
                    GameScreenSpriteShow( Reticule3SpriteId[n], true );
                }
                else
                {
                    GameScreenSpriteShow( Reticule3SpriteId[n], false );
                }

                fMinDist[n] = Single.MaxValue;
                ScreenPos2[n] = Vector3.Zero;
            }

            // need to lose contact with crates to find them
            if ( CrateLostCount >= 5 )
            {
                // Landed crates position on window
                MinDist = 250 * 250 * 100;
                // Crates are searched only once CrateLostCount reaches 5. Ten crates are scanned
                // beyond 250 * 250 * 100 = 6,250,000, which is 2500 units.
                for ( i = 0; i < 10; i++ )
                {
                    if ( GameObjectVisible( CrateObjectId[i] ) )
                    {
                        NodePosition = GameObjectPositionGet( CrateObjectId[i] );

                        RelativePosition = PlayerPosition - NodePosition;

                        if ( RelativePosition.LengthSquared() > MinDist )
                        {
                            ScreenPos = GameMathWorldToScreen( NodePosition );
                            if ( ScreenPos.Z < 1 )
                            {
                                x = Math.Abs( graphics.GraphicsDevice.Viewport.Width / 2f - ScreenPos.X );

                                for ( n = 0; n < 5; n++ )
                                {
                                    if ( x < fMinDist[n] )
                                    {
                                        for ( int j = 4; j > n; j-- )
                                        {
                                            fMinDist[j] = fMinDist[j - 1];
                                            ScreenPos2[j] = ScreenPos2[j - 1];
                                            ObjectIds[j] = ObjectIds[j - 1];
                                        }

                                        fMinDist[n] = x;
                                        ScreenPos2[n] = ScreenPos;
                                        ObjectIds[n] = CrateObjectId[i];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Show reticules
            for ( n = 0; n < 5; n++ )
            {
                // This loop runs even when the crate search is skipped; the cleared slots then
                // hide every Reticule4 sprite.
                if ( ScreenPos2[n] != Vector3.Zero && GameState == GState.Play )
                {
                    Position.X = ScreenPos2[n].X;
                    Position.Y = ScreenPos2[n].Y;

                    GameScreenSpritePositionSet( Reticule4SpriteId[n], Position );
                    GameScreenSpriteShow( Reticule4SpriteId[n], true );
                }
                else
                {
                    GameScreenSpriteShow( Reticule4SpriteId[n], false );
                }

                fMinDist[n] = Single.MaxValue;
                ScreenPos2[n] = Vector3.Zero;
            }

            // Text at top of screen
            if ( GameState == GState.Play || GameState == GState.Next )
            {
                // The top text block is drawn only in Play or Next; px starts 64 pixels in from
                // the right edge and py at 32.
                Color
                    color = Color.Green;
                int
                    px,
                    py;
                int
                    icon = 0;

                px = graphics.GraphicsDevice.Viewport.Width - 64;
                py = 32;

                // Pickup type 3 blinks the score. It is drawn only on frames where the scaled
                // timer modulo 50 is below 25.
                if ( PickupContents == 3 && PickupContentsTimer > 0 )
                {
                    // The score blinks on a 0.5-second cycle: PickupContentsTimer * 100 modulo 50
                    // below 25 draws it. Timer 1.12 gives 112 % 50 = 12, shown; 1.37 gives 37,
                    // hidden. PickupContentsTimer is only decremented further down, so this test
                    // reads the value left from the previous frame.
                    if ( ( int )( PickupContentsTimer * 100 ) % 50 < 25 )
                    {
                        GamePrintString( LargeFontId, 32, py, color, "{0}", PlayerScore );
                    }
                }
                else
                {
                    GamePrintString( LargeFontId, 32, py, color, "{0}", PlayerScore );
                }
                py += 8;
                // After py += 8 the wave number is printed at y 40 in the small font.
                GamePrintString( SmallFontId, -1, py, color, "{0}", GameWave );


                // The kill bar box and fill share one centre at half the viewport width and py +
                // 48 = 88. The fill is cropped to EnemyKillCount / EnemyKillTotal of its image
                // width in float division: 3 of 12 kills on a 64-pixel image gives a 16-pixel
                // crop.
                Position.X = graphics.GraphicsDevice.Viewport.Width / 2;
                Position.Y = py + 48;
                GameScreenSpritePositionSet( LevelBoxSpriteId, Position );
                GameScreenSpriteShow( LevelBoxSpriteId, true );
                GameScreenSpritePositionSet( LevelFillSpriteId, Position );
                Size = GameScreenSpriteImageSize( LevelFillSpriteId );
                x = Size.X * ( ( float )EnemyKillCount / EnemyKillTotal );
                GameScreenSpriteRectangleSet( LevelFillSpriteId, 0, 0, ( int )x, ( int )Size.Y );
                GameScreenSpriteShow( LevelFillSpriteId, true );

                int count = 0;
                // Narrow viewports (under 1280) stack the four counters in a column at width - 48,
                // with py rising 40 per item: 80, 120, 160 after the first at 40. Wider ones lay
                // them in a row from width - 352, 96 pixels apart; at 1280 that is 928, 1024, 1120
                // and 1216.
                if ( graphics.GraphicsDevice.Viewport.Width < 1280 )
                {
                    px += 16;
                }
                else
                {
                    px -= 288;
                }
                for ( i = 0; i < 4; i++ )
                {
                    switch ( i )
                    {
                        case 0: count = RocketCount; icon = RocketIconId; break;
                        case 1: count = NukeCount; icon = NukeIconId; break;
                        case 2: count = RailCount; icon = RailIconId; break;
                        // The crate counter shows 10 - CrateLostCount and uses the warning icon
                        // while any crate is attached.
                        case 3: count = 10 - CrateLostCount;
                            if ( CrateAttachCount > 0 )
                            {
                                icon = CrateWarningIconId;
                            }
                            else
                            {
                                icon = CrateIconId;
                            }
                            break;
                        default: break;
                    }

                    if ( graphics.GraphicsDevice.Viewport.Width < 1280 )
                    {
                        GamePrintString( SmallFontId, px, py + 6, color, "{0}", count );
                    }
                    else
                    { 
                        GamePrintString( SmallFontId, px, py, color, "{0}", count );
                    }

                    // Each icon sits 32 pixels left of its counter and 20 pixels lower; the show
                    // calls after this loop may hide it again in the same frame.
                    GameScreenSpritePositionSet( icon, new Vector2( px - 32, py + 20 ) );
                    GameScreenSpriteShow( icon, true );

                    if ( graphics.GraphicsDevice.Viewport.Width < 1280 )
                    {
                        py += 40;
                    }
                    else 
                    {
                        px += 96;
                    }
                }

                // With crates attached, the normal and warning crate icons alternate. |sin(4t)|
                // has a period of about 0.785 s and is above 0.8 about 41% of the time, which
                // shows the normal icon. This runs after the loop, so it overrides the single icon
                // the loop showed.
                if ( CrateAttachCount > 0 )
                {
                    if ( Math.Abs( Math.Sin( ( GameEngineTotalSeconds * 4 ) ) ) > 0.8 )
                    {
                        GameScreenSpriteShow( CrateWarningIconId, false );
                        GameScreenSpriteShow( CrateIconId, true );
                    }
                    else
                    {
                        GameScreenSpriteShow( CrateWarningIconId, true );
                        GameScreenSpriteShow( CrateIconId, false );
                    }
                }
                else
                {
                    GameScreenSpriteShow( CrateWarningIconId, false );
                    GameScreenSpriteShow( CrateIconId, true );
                }

                // The timer is clamped at 0. On frames it is still positive and PickupContents is
                // 0, 1 or 2, the matching ammo icon is hidden in the same 0.25-second off windows
                // as the score blink, overriding the show from the counter loop. On the frame it
                // drops below zero it is clamped and nothing is hidden.
                if ( PickupContentsTimer > 0 )
                {
                    PickupContentsTimer -= delta;
                    if ( PickupContentsTimer < 0 )
                    {
                        PickupContentsTimer = 0f;
                    }
                    else if ( ( PickupContents < 3 ) )
                    {
                        if ( ( int )( PickupContentsTimer * 100 ) % 50 < 25 )
                        {
                            if ( PickupContents == 0 )
                            {
                                GameScreenSpriteShow( RocketIconId, false );
                            }
                            else if ( PickupContents == 1 )
                            {
                                GameScreenSpriteShow( NukeIconId, false );
                            }
                            else if ( PickupContents == 2 )
                            {
                                GameScreenSpriteShow( RailIconId, false );
                            }
                        }
                    }
                }

                // Only one enemy banner is shown, chosen in the order attack, ram, tug. All three
                // share one position: half width, minus a third of the attack sprite's width, plus
                // 32, at y 135. If all three counts are zero, the banners keep their visibility
                // from the last frame.
                if ( GameState == GState.Play && bNextLevel )
                {
                    Vector2 overall;
                    overall = GameScreenSpriteImageSize( EnemyAttackSpriteId );

                    Position.X = ( ( graphics.GraphicsDevice.Viewport.Width / 2 ) - ( overall.X / 3 ) ) + 32;
                    Position.Y = 135;

                    if ( EnemyAttackCount > 0 )
                    {
                        GameScreenSpriteShow( EnemyAttackSpriteId, true );
                        GameScreenSpriteShow( EnemyRamSpriteId, false );
                        GameScreenSpriteShow( EnemyTugSpriteId, false );
                        GameScreenSpritePositionSet( EnemyAttackSpriteId, Position );
                    }
                    else if ( EnemyRamCount > 0 )
                    {
                        GameScreenSpriteShow( EnemyAttackSpriteId, false );
                        GameScreenSpriteShow( EnemyRamSpriteId, true );
                        GameScreenSpriteShow( EnemyTugSpriteId, false );
                        GameScreenSpritePositionSet( EnemyRamSpriteId, Position );
                    }
                    else if ( EnemyTugCount > 0 )
                    {
                        GameScreenSpriteShow( EnemyAttackSpriteId, false );
                        GameScreenSpriteShow( EnemyRamSpriteId, false );
                        GameScreenSpriteShow( EnemyTugSpriteId, true );
                        GameScreenSpritePositionSet( EnemyTugSpriteId, Position );
                    }

                    // The remaining count is printed in red at half width + 32 and y 119 while
                    // |sin(4t)| < 0.75, about 54% of the time, so the number flashes.
                    float tick = ( float )Math.Abs( Math.Sin( ( GameEngineTotalSeconds * 4 ) ) );

                    if ( tick < 0.75f )
                    {
                        if ( EnemyAttackCount > 0 )
                        {
                            GamePrintString( graphics.GraphicsDevice.Viewport.Width / 2 + 32, ( int )Position.Y - 16, Color.Red, "{0}", EnemyAttackCount );
                        }
                        else if ( EnemyRamCount > 0 )
                        {
                            GamePrintString( graphics.GraphicsDevice.Viewport.Width / 2 + 32, ( int )Position.Y - 16, Color.Red, "{0}", EnemyRamCount );
                        }
                        else if ( EnemyTugCount > 0 )
                        {
                            GamePrintString( graphics.GraphicsDevice.Viewport.Width / 2 + 32, ( int )Position.Y - 16, Color.Red, "{0}", EnemyTugCount );
                        }
                    }
                }
                else
                {
                    GameScreenSpriteShow( EnemyAttackSpriteId, false );
                    GameScreenSpriteShow( EnemyRamSpriteId, false );
                    GameScreenSpriteShow( EnemyTugSpriteId, false );
                }
            }

            // On game over and back at the menu, every HUD sprite this method turns on is hidden,
            // except the reticules, which are already hidden outside Play.
            if ( GameState == GState.Over || GameState == GState.Menu )
            {
                GameScreenSpriteShow( EnemyAttackSpriteId, false );
                GameScreenSpriteShow( EnemyRamSpriteId, false );
                GameScreenSpriteShow( EnemyTugSpriteId, false );
                GameScreenSpriteShow( LevelBoxSpriteId, false );
                GameScreenSpriteShow( LevelFillSpriteId, false );
                GameScreenSpriteShow( RocketIconId, false );
                GameScreenSpriteShow( RailIconId, false );
                GameScreenSpriteShow( NukeIconId, false );
                GameScreenSpriteShow( CrateIconId, false );
                GameScreenSpriteShow( CrateWarningIconId, false );
            }
        }

        /// <summary>
        /// Counts down all 128 respawn timers. On expiry the player reappears at the origin with
        /// the "Appear" sound. Any other object is placed at a random heading on the horizontal
        /// plane only when bNextLevel is false. The timer is set to 0 in both cases, so an object
        /// that expires during bNextLevel is not revived later by this method.
        /// </summary>
        protected void GameUpdateRespawn( float delta )
        {
            Vector3 Position = new Vector3( 0, 0, 0 );

            for ( int i = 0; i < 128; i++ )
            {
                if ( ObjectRespawnTime[i] > 0 )
                {
                    ObjectRespawnTime[i] -= delta;
                    if ( ObjectRespawnTime[i] <= 0 )
                    {
                        if ( GameObjects[i].model_id == PlayerModelId )
                        {
                            GameAudioPlay( "Appear" );
                            GameObjectPositionSet( i, Vector3.Zero );
                            GameObjectShow( i, true );
                        }
                        else
                        {
                            if ( !bNextLevel )
                            {
                                // X and Z are random in [-0.5, 0.5) and Y stays 0, so after
                                // Normalize the result is a unit direction in the XZ plane.
                                Position.X = ( float )random.NextDouble() - 0.5f;
                                Position.Z = ( float )random.NextDouble() - 0.5f;
                                Position.Normalize();
                                if ( GameObjects[i].model_id == EnemyAttackModelId )
                                {
                                    // Attackers spawn at radius 12000: direction (0.6, 0, 0.8)
                                    // gives (7200, 0, 9600). Objects that are neither attackers
                                    // nor tugs use 10000.
                                    GameObjectPositionSet( i, Position * 12000.0f );
                                }
                                else if ( GameObjects[i].model_id == EnemyTugModelId )
                                {
                                    // Tugs start 2000 units further out than attackers.
                                    GameObjectPositionSet( i, Position * 14000.0f );
                                }
                                else
                                {
                                    GameObjectPositionSet( i, Position * 10000.0f );
                                }
                                // The 3D thrust loop cue is picked by the enemy index
                                // GameUpdateEnemyGet returns for object i and attached to that
                                // object.
                                GameAudioPlayCue3D( EnemyThrustLoop[GameUpdateEnemyGet( i )], i );
                                GameObjectShow( i, true );
                            }
                        }
                        ObjectRespawnTime[i] = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Draws every visible billboard as the same two-triangle strip from the shared vertex
        /// buffer, each placed by its own world matrix. Culling is off so both faces show, and
        /// depth writes are off so the translucent quads do not block one another in the depth
        /// buffer. The render states are set back at the end for whatever draws next.
        /// </summary>
        protected void GameDrawBillboardSprites()
        {
            int x;

            // Setup States
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
            graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

            // Setup vertices
            graphics.GraphicsDevice.VertexDeclaration = BillboardSpriteVertexDecl;
            graphics.GraphicsDevice.Vertices[0].SetSource( BillboardSpriteVertexBuffer, 0, VertexPositionColorTexture.SizeInBytes );

            // Setup effect parameters
            BillboardSpriteEffect.View = GameViewMatrix;
            BillboardSpriteEffect.Projection = GameProjMatrix;

            // Draw sprites
            for ( x = 0; x < BillboardSpriteCount; x++ )
            {
                if ( BillboardSprites[x].bVisible )
                {
                    Matrix matRotation;
                    // Construct billboard matrix
                    if ( BillboardSprites[x].bPlane )
                    {
                        // Plane sprites keep a fixed world orientation from their yaw and pitch
                        // in degrees; their Z rotation is the spin below. The other sprites turn
                        // to face the camera.
                        matRotation = Matrix.CreateFromYawPitchRoll( MathHelper.ToRadians( BillboardSprites[x].Rotation.Y ), MathHelper.ToRadians( BillboardSprites[x].Rotation.X ), 0.0f );
                        matRotation = matRotation * Matrix.CreateTranslation( BillboardSprites[x].Position );
                    }
                    else
                    {
                        matRotation = Matrix.CreateBillboard( BillboardSprites[x].Position, GameViewPos, Vector3.Up, Vector3.Forward );
                    }
                    Vector3 rotation = BillboardSprites[x].Rotation;
                    // Scale first, then the Z spin in degrees, then orientation and translation.
                    // Scale 2 with Rotation.Z 90 doubles the quad and turns it a quarter about its
                    // facing axis.
                    Matrix matWorld = Matrix.CreateScale( BillboardSprites[x].Scale ) * Matrix.CreateRotationZ( MathHelper.ToRadians( rotation.Z ) ) * matRotation;

                    // Set blend state
                    graphics.GraphicsDevice.RenderState.DestinationBlend = BillboardSprites[x].BlendMode;

                    // Setup effect parameters
                    BillboardSpriteEffect.Alpha = ( BillboardSprites[x].Color.A / 255.0f );
                    BillboardSpriteEffect.World = matWorld;
                    BillboardSpriteEffect.Texture = BillboardSprites[x].Texture;

                    // Draw sprite
                    BillboardSpriteEffect.Begin();
                    // World, Texture and Alpha are all set before Begin, so each sprite's own
                    // values are used by its passes.
                    foreach ( EffectPass pass in BillboardSpriteEffect.CurrentTechnique.Passes )
                    {
                        pass.Begin();
                        graphics.GraphicsDevice.DrawPrimitives( PrimitiveType.TriangleStrip, 0, 2 );
                        pass.End();
                    }
                    BillboardSpriteEffect.End();
                }
            }

            // Restore states
            graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        }
        /// <summary>
        /// Draws all visible screen sprites in two batches: alpha-blended ones first, then additive
        /// ones, so additive sprites always land on top whatever their index. Immediate sorting
        /// keeps index order within each batch, and SaveState restores the device state when each
        /// batch ends.
        /// </summary>
        protected void GameDrawScreenSprites()
        {
            int x;

            if ( ScreenSpriteCount > 0 )
            {
                Vector2 Position = Vector2.Zero;

                // Draw basic sprites
                spriteBatch.Begin( SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState );
                for ( x = 0; x < ScreenSpriteCount; x++ )
                {
                    if ( ScreenSprites[x].bVisible && !ScreenSprites[x].bAdditive )
                    {
                        // Position is a centre point: half the full texture size times scale is
                        // subtracted and the origin is zero. A 64x32 texture at (640, 88) with
                        // scale 1 is drawn from (608, 72). Because the full texture size is used
                        // rather than Rect, a cropped sprite such as the kill-bar fill keeps the
                        // left edge of its full image and grows to the right.
                        Position = ScreenSprites[x].Position;
                        Position.X -= ( ScreenSprites[x].Texture.Width * ScreenSprites[x].Scale.X ) / 2;
                        Position.Y -= ( ScreenSprites[x].Texture.Height * ScreenSprites[x].Scale.Y ) / 2;

                        spriteBatch.Draw( ScreenSprites[x].Texture,
                                          Position,
                                          ScreenSprites[x].Rect,
                                          ScreenSprites[x].Color,
                                          ScreenSprites[x].Rotation,
                                          Vector2.Zero,
                                          ScreenSprites[x].Scale,
                                          SpriteEffects.None,
                                          0f );
                    }
                }
                spriteBatch.End();

                // Additive/Overlay blended sprites
                spriteBatch.Begin( SpriteBlendMode.Additive, SpriteSortMode.Immediate, SaveStateMode.SaveState );
                for ( x = 0; x < ScreenSpriteCount; x++ )
                {
                    if ( ScreenSprites[x].bVisible && ScreenSprites[x].bAdditive )
                    {
                        Position = ScreenSprites[x].Position;
                        Position.X -= ScreenSprites[x].Texture.Width * ScreenSprites[x].Scale.X / 2;
                        Position.Y -= ScreenSprites[x].Texture.Height * ScreenSprites[x].Scale.Y / 2;

                        spriteBatch.Draw( ScreenSprites[x].Texture,
                                          Position,
                                            ScreenSprites[x].Rect,
                                          ScreenSprites[x].Color,
                                          ScreenSprites[x].Rotation,
                                          Vector2.Zero,
                                          ScreenSprites[x].Scale,
                                          SpriteEffects.None,
                                          0f );
                    }
                }
                spriteBatch.End();
            }
        }
    }
}
