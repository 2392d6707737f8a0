/*
 * Runs the per-frame enemy AI and the player's gamepad controls for the game class.
 * GameUpdateEnemy walks every enemy slot and recounts the visible enemies by model. A state
 * machine (None, Explore, Acquire, Evade, Attack, Defend) picks a steering vector and a throttle
 * for each one, then the method turns, moves, draws thrusters and fires. Helper methods pick
 * crates or tugs that no enemy has claimed yet, using each enemy's EnemyTargetId as the shared
 * claim record. They also map object ids back to enemy slots and resolve kills. GameUpdateInput
 * either flies a debug camera or steers and arms the player ship, and its rail weapon kills
 * enemies through GameUpdateEnemyKill.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FuelDepot
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Runs once per frame for every enemy slot, visible or not; delta is the frame time that
        /// scales timers, speed easing and turning.
        /// </summary>
        protected void GameUpdateEnemy(float delta)
        {
            // Counts the visible enemies that are not gunstars. When it ends at zero and
            // bNextLevel is set, the game moves to the Next state.
            int activeCount = 0;
            // Declared once outside the loop, so it carries over from one enemy to the next unless
            // one of the model branches below sets it.
            float thrustSize = 1f;
            Vector3 playerPos = GameObjectPositionGet(PlayerObjectId);
            // offset and target are scratch vectors shared by the whole loop. Each use below
            // assigns the parts it needs before reading them.
            Vector3 offset = Vector3.Zero;
            Vector3 target = Vector3.Zero;
            // These counters restart at zero because they are recounted from visible enemies
            // below.
            EnemyAttackCount = 0;
            EnemyRamCount = 0;
            EnemyTugCount = 0;
            EnemyGunstarCount = 0;
            for (int enemy = 0; enemy < EnemyObjectMax; ++enemy)
            {
                // Full throttle by default. States and formation following lower it, and it scales
                // both the velocity and the thruster sprite alpha.
                float throttle = 1f;
                int objectId = EnemyObjectId[enemy];
                int modelId = GameObjects[objectId].model_id;
                bool fire = false;
                // This delay counts down for every slot, including hidden ones.
                if (EnemyStateChangeDelay[enemy] > 0f)
                    EnemyStateChangeDelay[enemy] -= delta;
                if (GameObjectVisible(objectId))
                {
                    // A zero steering vector means "do not turn this frame", because the rotation
                    // step below is skipped when toTarget is zero.
                    Vector3 toTarget = Vector3.Zero;
                    Matrix world = GameObjectWorldGet(objectId);
                    Vector3 position = GameObjectPositionGet(objectId);
                    float radius = GameObjectRadiusGet(objectId);
                    // Sets the thruster sprite size and tallies the visible enemies by model. A
                    // model matching none of the four is counted nowhere.
                    if (modelId == EnemyAttackModelId)
                    {
                        thrustSize = 32f;
                        ++EnemyAttackCount;
                    }
                    else if (modelId == EnemyTugModelId)
                    {
                        thrustSize = EnemyTugThrustSize;
                        ++EnemyTugCount;
                    }
                    else if (modelId == EnemyRamModelId)
                    {
                        thrustSize = 32f;
                        ++EnemyRamCount;
                    }
                    else if (modelId == EnemyGunstarModelId)
                    {
                        thrustSize = EnemyGunstarThrustSize;
                        ++EnemyGunstarCount;
                    }
                    switch (EnemyState[enemy])
                    {
                        // Acquire flies toward the crate in EnemyTargetId, re-reading the crate's
                        // position each frame so the enemy follows it if it moves.
                        case AIState.Acquire:
                            EnemyTargetPos[enemy] = GameObjectPositionGet(EnemyTargetId[enemy]);
                            toTarget = EnemyTargetPos[enemy] - position;
                            float distSq = toTarget.LengthSquared();
                            // Example with radius 10: stopDistSq = (900 + 100) * 2 = 2000, about
                            // 44.7 units, and slowDistSq = 80000, about 283 units. At a squared
                            // distance of 40000 the throttle is 0.5.
                            float stopDistSq = (900f + radius * radius) * 2f;
                            // The slow zone is the stop zone scaled by 40, in squared units.
                            // Between the two zones throttle ramps linearly in squared distance.
                            float slowDistSq = stopDistSq * 40f;
                            if (distSq < slowDistSq)
                            {
                                throttle = distSq / slowDistSq;
                                if (distSq < stopDistSq)
                                {
                                    // Inside the stop zone the enemy stops and its steering is
                                    // reversed, so it turns away from the crate. The zero throttle
                                    // is what the rotation step later checks before grabbing the
                                    // crate and switching to Evade.
                                    throttle = 0.0f;
                                    toTarget = -toTarget;
                                    break;
                                }
                                break;
                            }
                            break;
                        // Attack aims at the player while the player is visible. Gunstars lead the
                        // shot by 50 times the player's velocity and hold still; from wave 8 the
                        // others lead by 25 times. Example: a player velocity of (100, 0, 0) puts
                        // the gunstar's aim point 5000 units ahead on X.
                        case AIState.Attack:
                            if (GameObjectVisible(PlayerObjectId))
                            {
                                if (modelId == EnemyGunstarModelId)
                                {
                                    target = playerPos + GamePhysicsVelocityGet(PlayerObjectId) * 50f;
                                    throttle = 0.0f;
                                }
                                else if (GameWave >= 8)
                                    target = playerPos + GamePhysicsVelocityGet(PlayerObjectId) * 25f;
                                else
                                    target = playerPos;
                                toTarget = target - position;
                                // The fire range is compared with the unnormalised vector, so this
                                // measures true distance to the led aim point.
                                if (toTarget.Length() < EnemyAttackFireRange)
                                {
                                    // Gunstars fire every 0.25 s while in range, whatever way they
                                    // are facing.
                                    if (modelId == EnemyGunstarModelId)
                                    {
                                        EnemyAttackFireDelay[enemy] -= delta;
                                        if (EnemyAttackFireDelay[enemy] <= 0f)
                                        {
                                            EnemyAttackFireDelay[enemy] = 0.25f;
                                            fire = true;
                                        }
                                    }
                                    else
                                    {
                                        // The vector is normalised so that the dot product below
                                        // is the cosine of the angle between the aim direction and
                                        // world.Forward.
                                        toTarget.Normalize();
                                        float facing = Vector3.Dot(toTarget, world.Forward);
                                        // Below -0.9 means the aim point lies within about 26
                                        // degrees of the direction opposite world.Forward. Only
                                        // then does a non-gunstar count down to a shot.
                                        if (facing < -0.9f)
                                        {
                                            EnemyAttackFireDelay[enemy] -= delta;
                                            if (EnemyAttackFireDelay[enemy] <= 0f)
                                            {
                                                // Rams re-arm after 0.2 to 1.2 s, and the other
                                                // models after 0.2 to 2.2 s.
                                                if (modelId == EnemyRamModelId)
                                                    EnemyAttackFireDelay[enemy] = (float)this.random.NextDouble() + 0.2f;
                                                else
                                                    EnemyAttackFireDelay[enemy] = (float)this.random.NextDouble() * 2f + 0.2f;
                                                fire = true;
                                            }
                                        }
                                        else if (facing > -0.5f && modelId != EnemyTugModelId && !bEnemyFormation[enemy])
                                        {
                                            // When poorly aligned, non-tug enemies outside a
                                            // formation steer at their stored point instead of the
                                            // player. Each time the delay expires they re-arm at
                                            // 0.5 to 2.5 s and shift that point by up to 6000 in X
                                            // and Z. The result is stored back below, so the
                                            // shifts add up from one expiry to the next.
                                            target = EnemyTargetPos[enemy];
                                            EnemyAttackFireDelay[enemy] -= delta;
                                            if (EnemyAttackFireDelay[enemy] <= 0f)
                                            {
                                                EnemyAttackFireDelay[enemy] = (float)this.random.NextDouble() * 2f + 0.5f;
                                                target.X += (float)(this.random.NextDouble() - 0.5) * 12000f;
                                                target.Z += (float)(this.random.NextDouble() - 0.5) * 12000f;
                                            }
                                        }
                                    }
                                }
                                // The chosen point is stored and the steering vector recomputed
                                // from it. Both are needed because toTarget may have been
                                // normalised and target may have been replaced by the stored point
                                // above.
                                EnemyTargetPos[enemy] = target;
                                toTarget = EnemyTargetPos[enemy] - position;
                                break;
                            }
                            // The player is not visible, so the target is dropped. Gunstars stay
                            // in Attack with no steering. From wave 12 the others try to claim a
                            // free crate; otherwise they fall back to None, and the default case
                            // plans again next frame.
                            EnemyTargetId[enemy] = -1;
                            if (modelId != EnemyGunstarModelId)
                            {
                                if (GameWave >= 12)
                                {
                                    EnemyTargetId[enemy] = GameUpdateEnemyAcquirePod();
                                    if (EnemyTargetId[enemy] != -1)
                                        EnemyState[enemy] = AIState.Acquire;
                                }
                                if (EnemyTargetId[enemy] == -1)
                                {
                                    EnemyState[enemy] = AIState.None;
                                    EnemyTargetPos[enemy] = Vector3.Zero;
                                    break;
                                }
                                break;
                            }
                            break;
                        // Defend is a ram guarding the tug in EnemyTargetId. It holds a point five
                        // of its own radii to the tug's right (odd slots) or left (even slots),
                        // taken in the tug's local frame.
                        case AIState.Defend:
                            if (EnemyTargetId[enemy] >= 0)
                            {
                                if (GameObjectVisible(EnemyTargetId[enemy]))
                                {
                                    Matrix tugWorld = GameObjectWorldGet(EnemyTargetId[enemy]);
                                    Vector3 sideOffset = Vector3.Right * (radius * 5f);
                                    if ((enemy & 1) == 0)
                                        sideOffset = -sideOffset;
                                    Vector3 targetPoint = Vector3.Transform(sideOffset, tugWorld);
                                    toTarget = targetPoint - position;
                                    // Inside ten radii the throttle falls with distance. Example:
                                    // radius 20 gives a guard range of 200, so 100 units away
                                    // gives throttle 0.5. The guard turns to attack once the
                                    // player is within about 3.16 guard ranges, which is the
                                    // square root of the factor 10 used on the squared distance.
                                    float guardRange = radius * 10f;
                                    if (toTarget.LengthSquared() < guardRange * guardRange)
                                    {
                                        throttle = toTarget.Length() / guardRange;
                                        if ((playerPos - position).LengthSquared() < guardRange * guardRange * 10f)
                                            EnemyState[enemy] = AIState.Attack;
                                        break;
                                    }
                                    break;
                                }
                                // The guarded tug is gone, so the ram releases its claim and
                                // attacks.
                                EnemyTargetId[enemy] = -1;
                                EnemyState[enemy] = AIState.Attack;
                                break;
                            }
                            EnemyTargetId[enemy] = -1;
                            EnemyState[enemy] = AIState.None;
                            break;
                        // Evade carries the grabbed crate toward the escape point that was set
                        // when the crate was grabbed.
                        case AIState.Evade:
                            toTarget = EnemyTargetPos[enemy] - position;
                            // A squared distance of 1e8 is 10000 units from the origin. There the
                            // crate is lost: both objects are hidden, the enemy respawns after 5
                            // s, and the counters move. The tenth lost crate sets bGameOver and
                            // skips the save.
                            if (position.LengthSquared() > 1e+08f)
                            {
                                GameAudioPlay("ShatterBomb1");
                                GameObjectShow(EnemyTargetId[enemy], false);
                                GameObjectShow(objectId, false);
                                ObjectRespawnTime[objectId] = 5f;
                                EnemyThrustLoop[enemy].Pause();
                                EnemyTargetPos[enemy] = Vector3.Zero;
                                EnemyState[enemy] = AIState.None;
                                EnemyTargetId[enemy] = -1;
                                --CrateAttachCount;
                                ++CrateLostCount;
                                if (CrateLostCount == 10)
                                {
                                    bGameOver = true;
                                    break;
                                }
                                GameUpdateSaveGame(false);
                                break;
                            }
                            // Past about 7071 units, the square root of 5e7, vortex particles
                            // spawn 100 units out along the enemy's local Z, with a random spread
                            // and an outward speed of up to 100.
                            if (position.LengthSquared() > 5e+07f)
                            {
                                float spreadX = (float)(this.random.NextDouble() - 0.5);
                                float spreadY = (float)(this.random.NextDouble() - 0.5);
                                Vector3 particlePos = new Vector3(spreadX, spreadY, 1f);
                                particlePos.Normalize();
                                particlePos *= 100f;
                                particlePos = Vector3.Transform(particlePos, world);
                                Vector3 particleVel = new Vector3(spreadX, spreadY, 0.0f);
                                particleVel.Normalize();
                                particleVel *= (float)(this.random.NextDouble() * 100.0);
                                particleVel = Vector3.TransformNormal(particleVel, world);
                                GameParticleSystemParticleAdd(VortexParticleId, particlePos, particleVel, Color.White, 1f, 0);
                            }
                            // The crate is pinned each frame at a point on the enemy's local Z
                            // axis, its radius plus the enemy's radius away. Its linear and
                            // angular velocity are zeroed so physics cannot pull it loose.
                            offset.X = offset.Y = 0.0f;
                            offset.Z = -(CrateRadius + radius);
                            GameObjectPositionSet(EnemyTargetId[enemy], Vector3.Transform(offset, world));
                            GamePhysicsVelocitySet(EnemyTargetId[enemy], Vector3.Zero);
                            GamePhysicsVelocityAngSet(EnemyTargetId[enemy], Vector3.Zero);
                            break;
                        // Explore only runs for enemies outside a formation; formation members are
                        // steered by the formation block after the switch.
                        case AIState.Explore:
                            if (!bEnemyFormation[enemy])
                            {
                                // A zero EnemyTargetPos means a new waypoint is needed. Attack and
                                // tug models get a random cruise speed and the others their
                                // maximum speed. The waypoint is random within 10000 of the origin
                                // on X and Z, with Y = 0.
                                if (EnemyTargetPos[enemy] == Vector3.Zero)
                                {
                                    if (modelId == EnemyAttackModelId || modelId == EnemyTugModelId)
                                        GameUpdateEnemyTargetSpeedSet(enemy);
                                    else
                                        EnemyTargetSpeed[enemy] = EnemyMaxSpeed[enemy];
                                    if (modelId == EnemyGunstarModelId)
                                    {
                                        EnemyTargetPos[enemy] = playerPos;
                                        EnemyState[enemy] = AIState.Attack;
                                        break;
                                    }
                                    offset.X = ((float)this.random.NextDouble() - 0.5f) * 20000f;
                                    offset.Y = 0.0f;
                                    offset.Z = ((float)this.random.NextDouble() - 0.5f) * 20000f;
                                    EnemyTargetPos[enemy] = offset;
                                    break;
                                }
                                if (modelId == EnemyGunstarModelId)
                                {
                                    EnemyState[enemy] = AIState.Attack;
                                    break;
                                }
                                // From wave 15, once bNextLevel is set, non-tugs stop exploring
                                // and go for a free crate, or attack if none can be claimed.
                                if (GameWave >= 15 && bNextLevel && modelId != EnemyTugModelId)
                                {
                                    EnemyTargetId[enemy] = GameUpdateEnemyAcquirePod();
                                    if (EnemyTargetId[enemy] != -1)
                                    {
                                        EnemyState[enemy] = AIState.Acquire;
                                        break;
                                    }
                                    EnemyState[enemy] = AIState.Attack;
                                    break;
                                }
                                toTarget = EnemyTargetPos[enemy] - position;
                                // Within 500 units the waypoint counts as reached. Clearing it
                                // makes the next Explore frame pick a new one unless the state
                                // changes first.
                                if (toTarget.Length() < 500f)
                                {
                                    EnemyTargetPos[enemy] = Vector3.Zero;
                                    if (modelId == EnemyTugModelId)
                                    {
                                        EnemyTargetId[enemy] = GameUpdateEnemyAcquirePod();
                                        if (EnemyTargetId[enemy] != -1)
                                        {
                                            EnemyState[enemy] = AIState.Acquire;
                                            break;
                                        }
                                        break;
                                    }
                                    // The roll is drawn before the ram's tug search. Rams first
                                    // try to guard a free tug. Otherwise a roll above 0.9 (10%)
                                    // looks for a crate, 0.85 to 0.9 (5%) attacks, and the rest of
                                    // the slots not divisible by 3 join a formation.
                                    double exploreRoll = this.random.NextDouble();
                                    if (modelId == EnemyRamModelId)
                                    {
                                        EnemyTargetId[enemy] = GameUpdateEnemyAcquireTug();
                                        if (EnemyTargetId[enemy] != -1)
                                            EnemyState[enemy] = AIState.Defend;
                                    }
                                    if (EnemyTargetId[enemy] == -1)
                                    {
                                        if (exploreRoll > 0.85)
                                        {
                                            if (exploreRoll > 0.9)
                                            {
                                                EnemyTargetId[enemy] = GameUpdateEnemyAcquirePod();
                                                if (EnemyTargetId[enemy] != -1)
                                                {
                                                    EnemyState[enemy] = AIState.Acquire;
                                                    break;
                                                }
                                                break;
                                            }
                                            EnemyState[enemy] = AIState.Attack;
                                            break;
                                        }
                                        // Slots 0, 3 and 6 lead the formations used below. A slot
                                        // of 9 or more that sets this flag finds no leader, so the
                                        // flag is cleared again in the same frame.
                                        if (enemy % 3 != 0)
                                        {
                                            bEnemyFormation[enemy] = true;
                                            break;
                                        }
                                        break;
                                    }
                                    break;
                                }
                                break;
                            }
                            break;
                        // Handles None and any other state. Nothing happens in the tutorial.
                        // Gunstars go to Explore. A ram that still holds a target id goes to
                        // Defend, and an attack model has a 10% chance of Attack. The roll is
                        // drawn for every model.
                        default:
                            if (GameState != GState.Tuto)
                            {
                                if (modelId == EnemyGunstarModelId)
                                {
                                    EnemyState[enemy] = AIState.Explore;
                                    break;
                                }
                                double startRoll = this.random.NextDouble();
                                EnemyState[enemy] = AIState.Explore;
                                EnemyTargetPos[enemy] = Vector3.Zero;
                                if (GameObjects[objectId].model_id == EnemyRamModelId && EnemyTargetId[enemy] != -1)
                                {
                                    EnemyState[enemy] = AIState.Defend;
                                    break;
                                }
                                if (GameObjects[objectId].model_id == EnemyAttackModelId)
                                {
                                    if (startRoll > 0.9)
                                    {
                                        EnemyState[enemy] = AIState.Attack;
                                        break;
                                    }
                                    EnemyState[enemy] = AIState.Explore;
                                    break;
                                }
                                break;
                            }
                            break;
                    }
                    // Slots 1 and 2 follow slot 0, slots 4 and 5 follow slot 3, and slots 7 and 8
                    // follow slot 6. Following overrides the steering the state switch chose.
                    if (bEnemyFormation[enemy])
                    {
                        int leaderId = -1;
                        if (enemy < 3)
                            leaderId = EnemyObjectId[0];
                        else if (enemy < 6)
                            leaderId = EnemyObjectId[3];
                        else if (enemy < 9)
                            leaderId = EnemyObjectId[6];
                        if (leaderId != -1)
                        {
                            if (GameObjectVisible(leaderId))
                            {
                                // The leader's object id is mapped back to its slot so its AI
                                // state can be read.
                                int leader = GameUpdateEnemyGet(leaderId);
                                // A follower copies the leader's state and runs at its own maximum
                                // speed, aiming at EnemyFormationPos placed in the leader's frame.
                                // Throttle is the distance over 300, capped at 1; for example, 150
                                // units off gives 0.5.
                                if (EnemyState[leader] == AIState.Attack || EnemyState[leader] == AIState.Explore)
                                {
                                    EnemyTargetSpeed[enemy] = EnemyMaxSpeed[enemy];
                                    EnemyState[enemy] = EnemyState[leader];
                                    Matrix leaderWorld = GameObjectWorldGet(leaderId);
                                    target = Vector3.Transform(EnemyFormationPos[enemy], leaderWorld);
                                    EnemyTargetPos[enemy] = target;
                                    toTarget = EnemyTargetPos[enemy] - position;
                                    float formationRange = 300f;
                                    throttle = Math.Min(toTarget.Length() / formationRange, 1f);
                                }
                                else
                                    leaderId = -1;
                            }
                            else
                                leaderId = -1;
                        }
                        // A hidden leader, or one in any other state, breaks the formation, and
                        // the enemy returns to normal behaviour.
                        if (leaderId == -1)
                            bEnemyFormation[enemy] = false;
                    }
                    Vector3 rotation = GameObjectRotationGet(objectId);
                    if (toTarget != Vector3.Zero)
                    {
                        // The turn step is delta scaled by 10 for gunstars, 2 for rams and 1 for
                        // the others, so gunstars track their aim point fastest.
                        Vector3 desired = GameMathRotateVectorGet(toTarget);
                        Vector3 previous = rotation;
                        float turnRate = 1f;
                        rotation = modelId != EnemyGunstarModelId ? (modelId != EnemyRamModelId ? GameMathRotateVectorTo(rotation, desired, delta * turnRate) : GameMathRotateVectorTo(rotation, desired, delta * turnRate * 2f)) : GameMathRotateVectorTo(rotation, desired, delta * turnRate * 10f);
                        GameObjectRotationSet(objectId, rotation);
                        // The crate is grabbed when an Acquire enemy has stopped and this frame's
                        // turn changed the rotation vector's length by less than 0.15. The escape
                        // direction has random X and Z in [0, 1), so it points into the +X/+Z
                        // quadrant, and the escape point lies CrateLostRange along it.
                        if (EnemyState[enemy] == AIState.Acquire && throttle == 0f && Math.Abs(previous.Length() - rotation.Length()) < 0.15f)
                        {
                            Vector3 escapeDir = new Vector3((float)this.random.NextDouble(), 0.0f, (float)this.random.NextDouble());
                            escapeDir.Normalize();
                            EnemyTargetPos[enemy] = escapeDir * CrateLostRange;
                            EnemyState[enemy] = AIState.Evade;
                            GameAudioPlay("DramaticSlam");
                            ++CrateAttachCount;
                        }
                    }
                    // Only yaw is used, so enemy velocity stays on the horizontal plane.
                    Matrix heading = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotation.Y), 0.0f, 0.0f);
                    if (GameState != GState.Tuto)
                        EnemyMoveSpeed[enemy] += (EnemyTargetSpeed[enemy] - EnemyMoveSpeed[enemy]) * 0.1f * delta;
                    offset.X = offset.Y = 0.0f;
                    // The velocity runs along the local Z axis of the yaw-only heading, scaled by
                    // throttle, so a stopped enemy keeps its move speed but does not drift.
                    offset.Z = EnemyMoveSpeed[enemy];
                    Vector3 velocity = Vector3.TransformNormal(offset, heading);
                    GamePhysicsVelocitySet(objectId, velocity * throttle);
                    // The two thruster sprites sit mirrored at X = +5 and -5. Attack, gunstar and
                    // ram models place them 70 units back on local Z, and the other models 50
                    // units back; attack models also sit 4 units lower.
                    offset.X = 5f;
                    if (modelId == EnemyAttackModelId)
                    {
                        offset.Y = -4f;
                        offset.Z = -70f;
                    }
                    else if (modelId == EnemyGunstarModelId)
                    {
                        offset.Y = 0.0f;
                        offset.Z = -70f;
                    }
                    else if (modelId == EnemyRamModelId)
                    {
                        offset.Y = 0.0f;
                        offset.Z = -70f;
                    }
                    else
                    {
                        offset.Y = 0.0f;
                        offset.Z = -50f;
                    }
                    Vector3 thrustOffset = Vector3.TransformNormal(offset, heading);
                    Vector3 leftThrustPos = thrustOffset + position;
                    GameBillboardSpritePositionSet(EnemyThrustId[enemy, 0], leftThrustPos);
                    // Random.Next(5) adds 0 to 4 to the size as flicker, and the sprite's alpha
                    // follows the throttle.
                    GameBillboardSpriteSizeSet(EnemyThrustId[enemy, 0], thrustSize + this.random.Next(5));
                    GameBillboardSpriteAlphaSet(EnemyThrustId[enemy, 0], throttle);
                    GameBillboardSpriteShow(EnemyThrustId[enemy, 0], true);
                    offset.X = -offset.X;
                    thrustOffset = Vector3.TransformNormal(offset, heading);
                    Vector3 rightThrustPos = thrustOffset + position;
                    GameBillboardSpritePositionSet(EnemyThrustId[enemy, 1], rightThrustPos);
                    GameBillboardSpriteSizeSet(EnemyThrustId[enemy, 1], thrustSize + this.random.Next(5));
                    GameBillboardSpriteAlphaSet(EnemyThrustId[enemy, 1], throttle);
                    GameBillboardSpriteShow(EnemyThrustId[enemy, 1], true);
                    // The sprites are always shown first and then hidden here outside Play and
                    // Over. In those two states they are hidden when stopped, and above half
                    // throttle they also drop trail particles.
                    switch (GameState)
                    {
                        case GState.Play:
                        case GState.Over:
                            if (throttle == 0f)
                            {
                                GameBillboardSpriteShow(EnemyThrustId[enemy, 0], false);
                                GameBillboardSpriteShow(EnemyThrustId[enemy, 1], false);
                            }
                            else if (throttle > 0.5f)
                            {
                                GameParticleSystemParticleAdd(ProjectileTrailParticleId, leftThrustPos, Vector3.Zero, Color.White, 0.3f, 0);
                                GameParticleSystemParticleAdd(ProjectileTrailParticleId, rightThrustPos, Vector3.Zero, Color.White, 0.3f, 0);
                                break;
                            }
                            break;
                        default:
                            GameBillboardSpriteShow(EnemyThrustId[enemy, 0], false);
                            GameBillboardSpriteShow(EnemyThrustId[enemy, 1], false);
                            break;
                    }
                    // The projectile starts at the enemy's centre and heads toward a point 100
                    // units along the heading's local Z. Only the sound differs by model.
                    if (fire)
                    {
                        offset.X = offset.Y = 0.0f;
                        offset.Z = 100f;
                        Vector3 muzzle = Vector3.TransformNormal(offset, heading);
                        if (modelId == EnemyGunstarModelId)
                        {
                            GameProjectileFire(objectId, position, muzzle + position, EnemyAttackFireSpeed);
                            GameAudioPlay3D("Sine80", objectId);
                        }
                        else
                        {
                            GameProjectileFire(objectId, position, muzzle + position, EnemyAttackFireSpeed);
                            GameAudioPlay3D("PulseShot", objectId);
                        }
                    }
                    // Keeps the enemy's looping thrust sound placed at its current position.
                    GameAudioUpdateCue3D(EnemyThrustLoop[enemy], objectId);
                    if (modelId != EnemyGunstarModelId)
                        ++activeCount;
                }
                else
                {
                    GameBillboardSpriteShow(EnemyThrustId[enemy, 0], false);
                    GameBillboardSpriteShow(EnemyThrustId[enemy, 1], false);
                }
            }
            // The level advances once bNextLevel is set and no visible non-gunstar enemy remains;
            // gunstars never block it.
            if (!bNextLevel || activeCount != 0)
                return;
            GameState = GState.Next;
        }

        /// <summary>
        /// Returns the object id of a visible crate that no enemy's EnemyTargetId claims, or -1.
        /// From wave 10 it scans all 10 crates in order and returns the first free one. Earlier it
        /// tries one random crate only, so it often returns -1, and every caller treats that as "no
        /// target".
        /// </summary>
        protected int GameUpdateEnemyAcquirePod()
        {
            int object_id = -1;
            if (GameWave >= 10)
            {
                for (int crate = 0; crate < 10; ++crate)
                {
                    bool taken = false;
                    object_id = CrateObjectId[crate];
                    if (GameObjectVisible(object_id))
                    {
                        for (int enemy = 0; enemy < EnemyObjectMax; ++enemy)
                        {
                            if (EnemyTargetId[enemy] == object_id)
                            {
                                taken = true;
                                break;
                            }
                        }
                        if (!taken)
                            return object_id;
                    }
                }
                return -1;
            }
            object_id = CrateObjectId[random.Next(10)];
            if (GameObjectVisible(object_id))
            {
                for (int enemy = 0; enemy < EnemyObjectMax; ++enemy)
                {
                    if (EnemyTargetId[enemy] == object_id)
                    {
                        object_id = -1;
                        break;
                    }
                }
            }
            else
                object_id = -1;
            return object_id;
        }

        /// <summary>
        /// This overload lets a tug claim a given crate, and only while the tug is in Explore or
        /// None. The loop bails out if any enemy, this one included, already targets pod_id, so a
        /// crate never gets two claimants through this path.
        /// </summary>
        protected void GameUpdateEnemyAcquirePod(int object_id, int pod_id)
        {
            if (GameObjects[object_id].model_id != EnemyTugModelId)
                return;
            int enemy = GameUpdateEnemyGet(object_id);
            if (enemy == -1)
                return;
            if (EnemyState[enemy] == AIState.Explore || EnemyState[enemy] == AIState.None)
            {
                for (int other = 0; other < EnemyObjectMax; ++other)
                {
                    if (EnemyObjectId[other] == object_id)
                        enemy = other;
                    if (EnemyTargetId[other] == pod_id)
                        return;
                }
                EnemyTargetId[enemy] = pod_id;
                EnemyState[enemy] = AIState.Acquire;
            }
        }

        /// <summary>
        /// Tries one random slot from 10 to 14 and returns its object id if that object is visible
        /// and not already claimed; otherwise it returns -1. Rams use it to pick a tug to guard.
        /// </summary>
        protected int GameUpdateEnemyAcquireTug()
        {
            int tugId = EnemyObjectId[random.Next(5) + 10];
            if (GameObjectVisible(tugId))
            {
                for (int enemy = 0; enemy < EnemyObjectMax; ++enemy)
                {
                    if (EnemyTargetId[enemy] == tugId)
                    {
                        tugId = -1;
                        break;
                    }
                }
            }
            else
                tugId = -1;
            return tugId;
        }

        /// <summary>
        /// Linear search from an object id to its enemy slot; it returns -1 for objects that are
        /// not enemies.
        /// </summary>
        protected int GameUpdateEnemyGet(int object_id)
        {
            for (int enemy = 0; enemy < EnemyObjectMax; ++enemy)
            {
                if (EnemyObjectId[enemy] == object_id)
                    return enemy;
            }
            return -1;
        }

        /// <summary>
        /// An enemy carrying a crate in Evade drops it with the enemy's current velocity and
        /// releases the claim. Such a kill never spawns a pickup.
        /// </summary>
        protected void GameUpdateEnemyKill(int object_id, int enemy, int instigator_id)
        {
            bool dropPickup = true;
            if (EnemyState[enemy] == AIState.Evade)
            {
                int pod_id = EnemyTargetId[enemy];
                GamePhysicsVelocitySet(pod_id, GamePhysicsVelocityGet(object_id));
                EnemyTargetId[enemy] = -1;
                --CrateAttachCount;
                dropPickup = false;
            }
            // Only kills credited to the player pass the model id to GameProjectileKill, spawn a
            // pickup from attack models and count toward TotalKills. Every kill adds an explosion.
            if (instigator_id == PlayerObjectId)
            {
                int model_id = GameObjects[object_id].model_id;
                GameProjectileKill(model_id);
                if (model_id == EnemyAttackModelId && dropPickup)
                    GamePickupSpawn(GameObjectPositionGet(object_id));
                ++TotalKills;
            }
            GameExplosionAdd(object_id, enemy);
        }

        /// <summary>
        /// Picks a random fraction of the enemy's maximum speed, raised to at least GameLevel + 1
        /// and capped at the maximum. Example: max 20, level 3 and a roll of 0.1 gives 2, raised to
        /// 4. If GameLevel + 1 exceeds the maximum, the result is the maximum.
        /// </summary>
        protected void GameUpdateEnemyTargetSpeedSet(int enemy)
        {
            EnemyTargetSpeed[enemy] = Math.Min(Math.Max((float)this.random.NextDouble() * EnemyMaxSpeed[enemy], GameLevel + 1f), EnemyMaxSpeed[enemy]);
        }

        protected void GameUpdateInput(float delta)
        {
            GamePadState state = GamePad.GetState(this.ActivePlayer);
            Vector2 leftStick = state.ThumbSticks.Left;
            Vector2 rightStick = state.ThumbSticks.Right;
            // Camera control follows debug mode each frame. In that mode the sticks fly the view:
            // the left stick moves it and the right stick turns it. The per-frame amounts of 10
            // are not scaled by delta.
            this.bCameraControl = this.bDebugMode;
            if (this.bCameraControl)
            {
                float moveX = -state.ThumbSticks.Left.X * 10f;
                float moveZ = state.ThumbSticks.Left.Y * 10f;
                Vector3 move = new Vector3(moveX, 0.0f, moveZ);
                float lookYaw = state.ThumbSticks.Right.X * 10f;
                float lookPitch = state.ThumbSticks.Right.Y * 10f;
                Vector3 look = new Vector3(lookPitch, lookYaw, 0.0f);
                // Inverting the view matrix turns the stick movement from view space into world
                // space before it moves GameViewPos.
                Matrix viewInverse = Matrix.Invert(GameViewMatrix);
                Vector3 viewMove = Vector3.TransformNormal(move, viewInverse);
                GameViewPos -= viewMove;
                GameViewRot -= look;
                Matrix viewRotation = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(GameViewRot.Y), MathHelper.ToRadians(GameViewRot.X), MathHelper.ToRadians(GameViewRot.Z));
                Vector3 viewForward = Vector3.TransformNormal(Vector3.Forward, viewRotation);
                GameViewMatrix = Matrix.CreateLookAt(GameViewPos, GameViewPos + viewForward, Vector3.Up);
            }
            else if (GameState == GState.Over)
            {
                // After game over the ship keeps moving on its current orientation with zero
                // throttle.
                GameUpdateInputPlayerMove(delta, GameObjectWorldGet(PlayerObjectId), 0.0f);
            }
            else
            {
                // The controls work only while the player is not waiting to respawn and the game
                // is in Play or Next.
                if (ObjectRespawnTime[PlayerObjectId] == 0f && (GameState == GState.Play || GameState == GState.Next))
                {
                    Vector3 rotation = GameObjectRotationGet(PlayerObjectId);
                    // At full stick the ship yaws 60 degrees per second.
                    rotation.Y -= leftStick.X * 60f * delta;
                    GameObjectRotationSet(PlayerObjectId, rotation);
                    bool thrustStart = false;
                    // Both sticks' Y values add up to the throttle, capped at 1; a negative sum is
                    // clamped to 0 when passed to the move. Crossing 0.1 upward from the last
                    // frame plays the thrust sound once.
                    float throttle = Math.Min(rightStick.Y + leftStick.Y, 1f);
                    float lastThrottle = LastGamePadState[0].ThumbSticks.Right.Y + LastGamePadState[0].ThumbSticks.Left.Y;
                    if (lastThrottle < 0.1f && throttle >= 0.1f)
                        thrustStart = true;
                    // While bMenuButton is set, A gives no thrust. Releasing A clears it, so a
                    // press that is still held does not start thrusting.
                    if (state.IsButtonDown(Buttons.A))
                    {
                        if (!this.bMenuButton)
                        {
                            throttle = 1f;
                            if (!LastGamePadState[0].IsButtonDown(Buttons.A))
                                thrustStart = true;
                        }
                    }
                    else
                        this.bMenuButton = false;
                    if (thrustStart)
                        GameAudioPlay("thrust");
                    // Unlike the enemies, the player's heading uses yaw, pitch and roll.
                    Matrix heading = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotation.Y), MathHelper.ToRadians(rotation.X), MathHelper.ToRadians(rotation.Z));
                    GameUpdateInputPlayerMove(delta, heading, Math.Max(throttle, 0.0f));
                    // Holding the right trigger fires every 0.2 s at speed 3000 while fewer than 8
                    // player projectiles are counted. Releasing it zeroes the delay, so the next
                    // pull fires at once.
                    if (state.Triggers.Right > 0.5f)
                    {
                        PlayerFireDelay -= delta;
                        if (PlayerFireDelay <= 0f && PlayerProjectileCount < 8)
                        {
                            Vector3 position = GameObjectPositionGet(PlayerObjectId);
                            Vector3 muzzle = Vector3.TransformNormal(new Vector3(0.0f, 0.0f, -100f), heading);
                            GameProjectileFire(PlayerObjectId, position, position + muzzle, 3000f);
                            GameAudioPlay("pulse");
                            PlayerFireDelay = 0.2f;
                            ++PlayerProjectileCount;
                        }
                    }
                    else
                        PlayerFireDelay = 0.0f;
                    // bPlayerRocketFired makes the left trigger act once per pull. Without rockets
                    // the SmartPrime sound plays instead, and a HudRocketId of -1 fires nothing.
                    if (state.Triggers.Left > 0.5f)
                    {
                        if (!bPlayerRocketFired)
                        {
                            if (RocketCount > 0)
                            {
                                if (HudRocketId != -1)
                                    GameProjectileFireRocket(PlayerObjectId, HudRocketId);
                            }
                            else if (!bPlayerRocketFired)
                                GameAudioPlay("SmartPrime");
                        }
                        bPlayerRocketFired = true;
                    }
                    else
                        bPlayerRocketFired = false;
                    // A nuke uses the first of the 5 nuke sprites that is hidden. It sprays 128
                    // particles outward on the XZ plane at speed 5000 and restarts that nuke's
                    // life. If all five are showing, nothing is fired and the count stays the
                    // same.
                    if (GameInputGetButton(Buttons.LeftShoulder))
                    {
                        if (NukeCount > 0)
                        {
                            for (int nuke = 0; nuke < 5; ++nuke)
                            {
                                if (!GameBillboardSpriteVisible(NukeObjectId[nuke]))
                                {
                                    Vector3 position = GameObjectPositionGet(PlayerObjectId);
                                    Vector3 direction = Vector3.Zero;
                                    for (int particle = 0; particle < 128; ++particle)
                                    {
                                        direction.X = (float)(this.random.NextDouble() - 0.5);
                                        direction.Z = (float)(this.random.NextDouble() - 0.5);
                                        direction.Normalize();
                                        GameParticleSystemParticleAdd(ProjectileTrailParticleId, position, direction * 5000f, Color.White, 1f, 0);
                                    }
                                    GameAudioPlay("SmartBomb");
                                    GameBillboardSpritePositionSet(NukeObjectId[nuke], position);
                                    GameBillboardSpriteSizeSet(NukeObjectId[nuke], NukeRadius);
                                    GameBillboardSpriteShow(NukeObjectId[nuke], true);
                                    NukeLife[nuke] = 0.0f;
                                    ++TotalShots;
                                    --NukeCount;
                                    break;
                                }
                            }
                        }
                        else
                            GameAudioPlay("SmartPrime");
                    }
                    // The rail cooldown counts down and is clamped at zero.
                    if (PlayerRailDelay > 0f)
                        PlayerRailDelay = Math.Max(PlayerRailDelay - delta, 0.0f);
                    if (PlayerRailDelay <= 0f && GameInputGetButton(Buttons.RightShoulder))
                    {
                        if (RailCount > 0)
                        {
                            // The rail draws RailParticles particles 50 units apart, starting
                            // PlayerRadius ahead of the ship. Any visible enemy whose sphere of
                            // 1.5 times its radius meets the ray is killed. The ray has no length
                            // limit, so hits can lie beyond the drawn particles.
                            Vector3 forward = heading.Forward;
                            Vector3 step = forward * 50f;
                            Vector3 point = GameObjectPositionGet(PlayerObjectId) + forward * PlayerRadius;
                            Vector3 particleVelocity = Vector3.Zero;
                            Ray ray = new Ray(point, forward);
                            for (int particle = 0; particle < RailParticles; ++particle)
                            {
                                GameParticleSystemParticleAdd(RailParticleId, point, particleVelocity, Color.White, 0.5f, 0);
                                point += step;
                            }
                            BoundingSphere boundingSphere = new BoundingSphere(Vector3.Zero, 1f);
                            for (int enemy = 0; enemy < EnemyObjectMax; ++enemy)
                            {
                                if (GameObjectVisible(EnemyObjectId[enemy]))
                                {
                                    boundingSphere.Center = GameObjectPositionGet(EnemyObjectId[enemy]);
                                    boundingSphere.Radius = GameObjectRadiusGet(EnemyObjectId[enemy]) * 1.5f;
                                    if (ray.Intersects(boundingSphere).HasValue)
                                        GameUpdateEnemyKill(EnemyObjectId[enemy], enemy, PlayerObjectId);
                                }
                            }
                            GameAudioPlay("LaserGordon");
                            // Each shot costs one rail charge and a 1 s cooldown; it ends this
                            // frame's input handling.
                            PlayerRailDelay = 1f;
                            --RailCount;
                            return;
                        }
                        // This sound marks the rail pull as empty.
                        GameAudioPlay("SmartPrime");
                    }
                }
                else
                {
                    // With the controls inactive, the velocity is reversed and scaled by delta
                    // each frame. Example: 300 at delta 1/60 becomes -5, so the ship comes nearly
                    // to rest. The three player thruster sprites are hidden.
                    GamePhysicsVelocitySet(PlayerObjectId, -GamePhysicsVelocityGet(PlayerObjectId) * delta);
                    GameBillboardSpriteShow(PlayerShipThrustId[0], false);
                    GameBillboardSpriteShow(PlayerShipThrustId[1], false);
                    GameBillboardSpriteShow(PlayerShipThrustId[2], false);
                }
            }
        }
    }
}
