/*
 * Builds and drives the game world's objects: it swaps model effects for bump-mapped or sky
 * shaders, registers objects in a table addressed by integer id, and offers get, set and add
 * accessors for position, rotation, scale, visibility, tag and physics state. Particle systems
 * live in a list indexed by the id GameParticleSystemAdd returns; particles are appended at the
 * live count and removed by moving the last one into the freed slot. Each frame GameUpdatePhysics
 * integrates forces, GameParticleSystemUpdate ages and moves particles, and GameUpdateProjectile
 * tests shots, steers rockets and grows nukes against those same tables. Pickups, rockets and
 * nukes are small pools of existing object ids that are shown and hidden here, not created.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using FuelDepot;

namespace FuelDepot
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Replaces every mesh part's effect on a loaded model with its own copy of the shared
        /// bump-mapping shader and feeds it the part's old diffuse texture, an optional normal map
        /// and an optional sky reflection. Each part's current effect must still be the BasicEffect
        /// the model was loaded with, because its texture is read through that cast.
        /// </summary>
        protected void GameModelAddEffect(int model_id, string bump_texture, float normal_map_repeat, float spec_ratio, bool apply_reflections)
        {
            //load the normal map texture
            Texture2D normal_map = null;
            // An empty name means no normal map, which later switches UseNormalMaps off instead of
            // failing a content load.
            if (bump_texture.Length > 0)
            {
                normal_map = Content.Load<Texture2D>(bump_texture);
            }

            //load bump mapping effect
            if (BumpDirectionalLightEffect == null)
            {
                // The shader is loaded once and kept, so later calls only clone it.
                BumpDirectionalLightEffect = Content.Load<Effect>("FuelDepot/fx/BumpDirectionalLight");
            }

            // Zero or less keeps the model's existing specular ratio; the four-argument overload
            // passes zero for exactly this reason.
            if (spec_ratio > 0)
            {
                GameModels[model_id].specular_ratio = spec_ratio;
            }

            foreach (ModelMesh mesh in GameModels[model_id].m.Meshes)
            {
                foreach (ModelMeshPart mesh_part in mesh.MeshParts)
                {
                    BasicEffect effect = (BasicEffect)mesh_part.Effect;
                    // Each part gets its own clone, so setting textures on one part doesn't
                    // overwrite those of another part or model.
                    mesh_part.Effect = BumpDirectionalLightEffect.Clone(graphics.GraphicsDevice);
                    if (normal_map == null)
                    {
                        mesh_part.Effect.Parameters["UseNormalMaps"].SetValue(false);
                    }
                    else
                    {
                        mesh_part.Effect.Parameters["UseNormalMaps"].SetValue(true);
                    }
                    // Set even when null, so a part without a normal map carries no texture in
                    // that slot.
                    mesh_part.Effect.Parameters["NormalMapTexture"].SetValue(normal_map);
                    // The diffuse texture comes from the part's original BasicEffect captured
                    // above, which is why the cast runs before the effect is replaced.
                    mesh_part.Effect.Parameters["DiffuseTexture"].SetValue(effect.Texture);
                    mesh_part.Effect.Parameters["NormalMapRepeat"].SetValue(normal_map_repeat);

                    if (apply_reflections)
                    {
                        mesh_part.Effect.Parameters["EnvironmentMap"].SetValue(SkyCubeTexture);
                        // The reflection strength is fixed at 0.25; without apply_reflections
                        // neither the map nor the ratio is set, so the shader's own defaults
                        // apply.
                        mesh_part.Effect.Parameters["reflectionRatio"].SetValue(0.25f);
                    }
                }
            }

            // Marks the model as carrying a custom effect.
            GameModels[model_id].custom_effect = true;
        }

        protected void GameModelAddEffect(int model_id, string bump_texture, float normal_map_repeat, bool apply_reflections)
        {
            // Passing 0 for the specular ratio leaves the model's current value untouched.
            GameModelAddEffect(model_id, bump_texture, normal_map_repeat, 0.0f, apply_reflections);
        }

        /// <summary>
        /// Loads the sky sphere model, points all its parts at one shared sky shader carrying the
        /// cube map, and places it as an object with radius 0. That zero radius keeps the sky out
        /// of the projectile hit test, which skips objects whose radius is 0.
        /// </summary>
        protected int GameModelAddSky(string cube_map_texture)
        {
            SkyModelId = GameModelAdd("FuelDepot/Planets/SkySphere");

            TextureCube sky_box = Content.Load<TextureCube>(cube_map_texture);

            if (SkySphereEffect == null)
            {
                SkySphereEffect = Content.Load<Effect>("FuelDepot/Fx/SkySphere");
            }

            // The effect instance is shared rather than cloned, so calling this again changes the
            // texture seen by every part using it.
            SkySphereEffect.Parameters["SkyboxTexture"].SetValue(sky_box);

            foreach (ModelMesh mesh in GameModels[SkyModelId].m.Meshes)
            {
                foreach (ModelMeshPart mesh_part in mesh.MeshParts)
                {
                    mesh_part.Effect = SkySphereEffect;
                }
            }

            GameModels[SkyModelId].custom_effect = true;

            // The returned object id is not kept; the caller gets the model id, which is also
            // stored in SkyModelId.
            GameObjectAdd(SkyModelId, 0);

            return SkyModelId;
        }

        /// <summary>
        /// Takes the next free slot in GameObjects by post-incrementing the count, so with 4
        /// objects the new id is 4 and the count becomes 5. Visibility, model, radius, position,
        /// quaternion and scale are reset; rotation, world matrix, tag and physics keep whatever
        /// the slot already held.
        /// </summary>
        protected int GameObjectAdd(int model_id, float radius)
        {
            int object_id = GameEngineObjectCount++;
            GameObjects[object_id].visible = true;
            GameObjects[object_id].model_id = model_id;
            GameObjects[object_id].rad = radius;
            GameObjects[object_id].p = Vector3.Zero;
            GameObjects[object_id].q = Quaternion.Identity;
            GameObjects[object_id].s = Vector3.One;
            return object_id;
        }

        protected void GameObjectPositionAdd(int object_id, Vector3 offset)
        {
            GameObjects[object_id].p += offset;
        }

        protected Vector3 GameObjectPositionGet(int object_id)
        {
            return GameObjects[object_id].p;
        }

        protected void GameObjectPositionSet(int object_id, Vector3 pos)
        {
            GameObjects[object_id].p = pos;
        }

        protected Quaternion GameObjectQuaternionGet(int object_id)
        {
            return GameObjects[object_id].q;
        }

        protected void GameObjectQuaternionSet(int object_id, Quaternion q)
        {
            GameObjects[object_id].q = q;
        }

        /// <summary>
        /// pitch: the angle, measured in degrees, of up/down rotation
        /// yaw: the angle, measured in degrees, of left/right rotation
        /// roll: the angle, measured in degrees, of side-to-side tilt
        /// </summary>
        /// <param name="object_id"></param>
        /// <param name="r"></param>
        protected void GameObjectQuaternionSetPitchYawRoll(int object_id, Vector3 r)
        {
            // CreateFromYawPitchRoll takes yaw first, so the components are passed as Y, X, Z
            // after converting degrees to radians; for example (0, 90, 0) gives a quarter turn
            // about the Y axis.
            GameObjects[object_id].q = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.Y), //yaw
                                                                            MathHelper.ToRadians(r.X), //pitch
                                                                            MathHelper.ToRadians(r.Z)); //roll
        }

        protected float GameObjectRadiusGet(int object_id)
        {
            return GameObjects[object_id].rad;
        }

        protected void GameObjectRadiusSet(int object_id, float radius)
        {
            GameObjects[object_id].rad = radius;
        }

        protected void GameObjectRotationAdd(int object_id, Vector3 rot_delta)
        {
            // Rotation is a separate vector from the quaternion q; GameUpdatePhysics spins objects
            // through this field, not through q.
            GameObjects[object_id].r += rot_delta;
        }

        protected Vector3 GameObjectRotationGet(int object_id)
        {
            return GameObjects[object_id].r;
        }

        protected void GameObjectRotationSet(int object_id, Vector3 r)
        {
            GameObjects[object_id].r = r;
        }

        protected Vector3 GameObjectScaleGet(int object_id)
        {
            return GameObjects[object_id].s;
        }

        protected void GameObjectScaleSet(int object_id, Vector3 scale)
        {
            GameObjects[object_id].s = scale;
        }

        protected bool GameObjectVisible(int object_id)
        {
            return GameObjects[object_id].visible;
        }

        protected void GameObjectShow(int object_id, bool vis)
        {
            GameObjects[object_id].visible = vis;
        }

        protected int GameObjectTagGet(int object_id)
        {
            return GameObjects[object_id].tag;
        }

        protected void GameObjectTagSet(int object_id, int tag)
        {
            GameObjects[object_id].tag = tag;
        }

        protected Matrix GameObjectWorldGet(int object_id)
        {
            return GameObjects[object_id].w;
        }

        protected void GameObjectWorldSet(int object_id, Matrix m)
        {
            GameObjects[object_id].w = m;
        }

        /// <summary>
        /// Creates a particle system with arrays sized to max_particles and returns its index in
        /// ParticleSystem, which every later particle call uses as its id. Static systems also get
        /// a write-only vertex buffer holding max_particles vertices and are drawn from that buffer
        /// instead of the Particles array.
        /// </summary>
        protected int GameParticleSystemAdd(int max_particles, float size, string texture_file, bool is_static, Blend blend_mode)
        {
            GameEngineParticleSystem ps = new GameEngineParticleSystem();
            ps.ParticleMax = max_particles;
            ps.ParticleCount = 0;
            ps.ParticleTag = new int[max_particles];

            ps.ParticleSize = size;
            ps.ParticleTexture = Content.Load<Texture2D>(texture_file);
            ps.ParticleLife = new float[max_particles];
            ps.Particles = new VertexPositionColor[max_particles];
            ps.ParticleLastPos = new Vector3[max_particles];
            ps.ParticleVelocity = new Vector3[max_particles];
            ps.BlendMode = blend_mode;
            // New systems draw in the pass before post-processing; GameParticleSystemDraw compares
            // this flag with its argument.
            ps.bDrawAfterPost = false;
            ps.bIsStatic = is_static;

            if (is_static)
            {
                ps.ParticleVertexBuffer = new VertexBuffer(graphics.GraphicsDevice, VertexPositionColor.SizeInBytes * max_particles, BufferUsage.WriteOnly); 
            }

            int index = ParticleSystem.Count;
            ParticleSystem.Add(ps);
            return index;
        }

        /// <summary>
        /// Appends one particle at the current count; when the system already holds ParticleMax
        /// particles the call does nothing. The tag records an owner, which GameUpdateProjectile
        /// reads back as an object id.
        /// </summary>
        protected void GameParticleSystemParticleAdd(int particle_id, Vector3 pos, Vector3 vel, Color color, float life, int tag)
        {
            int p = ParticleSystem[particle_id].ParticleCount;

            if (p < ParticleSystem[particle_id].ParticleMax)
            {
                ParticleSystem[particle_id].ParticleLife[p] = life;
                ParticleSystem[particle_id].ParticleVelocity[p] = vel;
                ParticleSystem[particle_id].ParticleLastPos[p] = pos;

                ParticleSystem[particle_id].Particles[p].Position = pos;
                // Alpha follows remaining life in seconds and saturates at one second: life 0.5
                // gives 127 after truncation, and any life of 1 or more gives 255.
                ParticleSystem[particle_id].Particles[p].Color = new Color(color.R, color.G, color.B, (byte)Math.Min(life * 255.0f, 255.0f));
                ParticleSystem[particle_id].ParticleTag[p] = tag;

                ParticleSystem[particle_id].ParticleCount++;
            }
        }

        /// <summary>
        /// Removes particle i in constant time by copying the last live particle into slot i and
        /// shrinking the count by one, so particle order is not kept and any index above i refers
        /// to a different particle afterward. Removing the last particle copies it onto itself,
        /// which is harmless.
        /// </summary>
        protected void GameParticleSystemParticleExpire(int particle_id, int i)
        {
            int p = ParticleSystem[particle_id].ParticleCount - 1;
            // With one particle left the copy is skipped and the count simply drops to zero.
            if (p > 0)
            {
                ParticleSystem[particle_id].ParticleLife[i] = ParticleSystem[particle_id].ParticleLife[p];
                ParticleSystem[particle_id].ParticleLastPos[i] = ParticleSystem[particle_id].ParticleLastPos[p];
                ParticleSystem[particle_id].ParticleVelocity[i] = ParticleSystem[particle_id].ParticleVelocity[p];

                ParticleSystem[particle_id].Particles[i].Color = ParticleSystem[particle_id].Particles[p].Color;
                ParticleSystem[particle_id].Particles[i].Position = ParticleSystem[particle_id].Particles[p].Position;
                ParticleSystem[particle_id].ParticleTag[i] = ParticleSystem[particle_id].ParticleTag[p];
            }

            ParticleSystem[particle_id].ParticleCount = p;
        }

        protected void GameParticleSystemUpdate(float delta)
        {
            foreach (GameEngineParticleSystem ps in ParticleSystem)
            {
                // Static systems are neither aged nor moved here.
                if (!ps.bIsStatic)
                {
                    // Walks down from the last live particle, so the one that expiring moves
                    // into slot p has already been updated this frame and no stale slot past the
                    // count is visited.
                    for (int p = ps.ParticleCount - 1; p >= 0; p--)
                    {
                        // Life is counted down in the same units as delta; a particle made with
                        // life 3 and updated with delta 0.016 lasts about 188 frames.
                        ps.ParticleLife[p] -= delta;
                        if (ps.ParticleLife[p] <= 0)
                        {
                            //remove particle
                            int ps_id = ParticleSystem.IndexOf(ps);
                            GameParticleSystemParticleExpire(ps_id, p);
                        }
                        else
                        {
                            // The old position is kept before moving; GameUpdateProjectile uses
                            // the gap between the two to lay out trail dots.
                            ps.ParticleLastPos[p] = ps.Particles[p].Position;
                            ps.Particles[p].Position += ps.ParticleVelocity[p] * delta;

                            // Same life-to-alpha mapping as when the particle was added, so it
                            // fades over its last second.
                            byte alpha = (byte)Math.Min(ps.ParticleLife[p] * 255.0f, 255.0f);
                            // A new Color is built only when the truncated alpha byte actually
                            // changes.
                            if (alpha != ps.Particles[p].Color.A)
                            {
                                ps.Particles[p].Color = new Color(ps.Particles[p].Color.R, ps.Particles[p].Color.G, ps.Particles[p].Color.B, alpha);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws every particle system whose bDrawAfterPost flag matches after_post as point
        /// sprites, then restores the blend, depth and point sprite states it changed. Depth writes
        /// are off while drawing so overlapping sprites don't hide each other.
        /// </summary>
        protected void GameParticleSystemDraw(bool after_post)
        {
            graphics.GraphicsDevice.RenderState.PointSpriteEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

            graphics.GraphicsDevice.VertexDeclaration = PointSpritesDecl;

            // The world matrix is identity because particle positions are already in world space.
            Matrix m = Matrix.Identity * GameViewMatrix * GameProjMatrix;

            PointSpritesEffect.Parameters["WVPMatrix"].SetValue(m);
            PointSpritesEffect.Parameters["ProjMatrix"].SetValue(GameProjMatrix);
            PointSpritesEffect.Parameters["ViewHeight"].SetValue(graphics.GraphicsDevice.Viewport.Height);

            foreach (GameEngineParticleSystem ps in ParticleSystem)
            {
                if (after_post == ps.bDrawAfterPost)
                {
                    if (ps.ParticleCount > 0)
                    {
                        // Source blend stays SourceAlpha for all systems; only the destination
                        // factor varies per system, so Blend.One gives additive glow while
                        // InverseSourceAlpha gives normal transparency.
                        graphics.GraphicsDevice.RenderState.DestinationBlend = ps.BlendMode;

                        if (ps.bIsStatic)
                        {
                            PointSpritesEffect.Parameters["Size"].SetValue(ps.ParticleSize);
                            // Static systems draw at a fixed sprite size; dynamic ones below set
                            // bScaleSprites so the shader can scale them, using the projection
                            // matrix and viewport height passed above.
                            PointSpritesEffect.Parameters["bScaleSprites"].SetValue(false);
                            PointSpritesEffect.Parameters["SpriteTexture"].SetValue(ps.ParticleTexture);

                            PointSpritesEffect.Begin();
                            foreach (EffectPass pass in PointSpritesEffect.CurrentTechnique.Passes)
                            {
                                pass.Begin();
                                graphics.GraphicsDevice.Vertices[0].SetSource(ps.ParticleVertexBuffer, 0, VertexPositionColor.SizeInBytes);
                                // ParticleCount vertices are drawn from the system's own vertex
                                // buffer; this code never writes to that buffer.
                                graphics.GraphicsDevice.DrawPrimitives(PrimitiveType.PointList, 0, ps.ParticleCount);
                                pass.End();
                            }
                            PointSpritesEffect.End();
                        }
                        else
                        {
                            PointSpritesEffect.Parameters["Size"].SetValue(ps.ParticleSize);
                            PointSpritesEffect.Parameters["bScaleSprites"].SetValue(true);
                            PointSpritesEffect.Parameters["SpriteTexture"].SetValue(ps.ParticleTexture);

                            PointSpritesEffect.Begin();
                            foreach (EffectPass pass in PointSpritesEffect.CurrentTechnique.Passes)
                            {
                                pass.Begin();
                                graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.PointList, ps.Particles, 0, ps.ParticleCount);
                                pass.End();
                            }
                            PointSpritesEffect.End();
                        }
                    }
                }
            }

            // Restores the states switched on at the start so later model drawing sees ordinary
            // blending and depth writes.
            graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            graphics.GraphicsDevice.RenderState.PointSpriteEnable = false;
        }

        /// <summary>
        /// Steps the physics of every registered object once. Torque and force are one-frame
        /// inputs: they are added to the velocities scaled by delta and then cleared, while the
        /// angular and linear accelerations stay until set again. For example a force of (0, 10, 0)
        /// with delta 0.5 adds 5 to the Y velocity once.
        /// </summary>
        protected void GameUpdatePhysics(float delta)
        {
            for (int i = 0; i < GameEngineObjectCount; i++)
            {
                //rotational velocity based on existing acceleration and torque
                GameObjects[i].phys.VelocityAng += GameObjects[i].phys.Torque * delta;
                GameObjects[i].phys.VelocityAng += GameObjects[i].phys.AccelAng * delta;

                // The angular velocity is added to the rotation vector as it stands, after the
                // delta-scaled terms have been folded into it.
                GameObjectRotationAdd(i, GameObjects[i].phys.VelocityAng);
                GameObjects[i].phys.Torque = Vector3.Zero;

                //linear velocity based on existing acceleration and force
                GameObjects[i].phys.Velocity += GameObjects[i].phys.Force * delta;
                GameObjects[i].phys.Velocity += GameObjects[i].phys.Accel * delta;

                // Likewise the linear velocity is added to the position as it stands.
                GameObjectPositionAdd(i, GameObjects[i].phys.Velocity);
                GameObjects[i].phys.Force = Vector3.Zero;
            }
        }

        protected void GamePhysicsAccelerationAdd(int object_id, Vector3 accel)
        {
            GameObjects[object_id].phys.Accel += accel;
        }

        protected Vector3 GamePhysicsAccelerationGet(int object_id)
        {
            return GameObjects[object_id].phys.Accel;
        }

        protected void GamePhysicsAccelerationSet(int object_id, Vector3 accel)
        {
            GameObjects[object_id].phys.Accel = accel;
        }

        protected void GamePhysicsAccelerationAngAdd(int object_id, Vector3 accel_ang)
        {
            GameObjects[object_id].phys.AccelAng += accel_ang;
        }

        protected Vector3 GamePhysicsAccelerationAngGet(int object_id)
        {
            return GameObjects[object_id].phys.AccelAng;
        }

        protected void GamePhysicsAccelerationAngSet(int object_id, Vector3 accel_ang)
        {
            GameObjects[object_id].phys.AccelAng = accel_ang;
        }

        protected void GamePhysicsForceAdd(int object_id, Vector3 f)
        {
            GameObjects[object_id].phys.Force += f;
        }

        protected void GamePhysicsForceAddAtPoint(int object_id, Vector3 f, Vector3 p)
        {
        }

        protected Vector3 GamePhysicsForceGet(int object_id)
        {
            return GameObjects[object_id].phys.Force;
        }

        protected void GamePhysicsForceSet(int object_id, Vector3 f)
        {
            GameObjects[object_id].phys.Force = f;
        }

        protected void GamePhysicsVelocityAdd(int object_id, Vector3 v)
        {
            GameObjects[object_id].phys.Velocity += v;
        }

        protected Vector3 GamePhysicsVelocityGet(int object_id)
        {
            return GameObjects[object_id].phys.Velocity;
        }

        protected void GamePhysicsVelocitySet(int object_id, Vector3 v)
        {
            GameObjects[object_id].phys.Velocity = v;
        }

        protected void GamePhysicsVelocityAngAdd(int object_id, Vector3 v)
        {
            GameObjects[object_id].phys.VelocityAng += v;
        }

        protected Vector3 GamePhysicsVelocityAngGet(int object_id)
        {
            return GameObjects[object_id].phys.VelocityAng;
        }

        protected void GamePhysicsVelocityAngSet(int object_id, Vector3 v)
        {
            GameObjects[object_id].phys.VelocityAng = v;
        }

        /// <summary>
        /// Pickup numbers index the pickup arrays, and each pickup is a model object plus a glow
        /// billboard that are always shown or hidden together.
        /// </summary>
        protected void GamePickupShow(int pickup, bool vis)
        {
            GameBillboardSpriteShow(PickupGlowId[pickup], vis);
            GameObjectShow(PickupObjectId[pickup], vis);
        }

        /// <summary>
        /// Maps an object id back to its pickup slot by searching the two slots; an id that matches
        /// neither does nothing.
        /// </summary>
        protected void GamePickupShowId(int pickup_id, bool vis)
        {
            for (int i = 0; i < 2; i++)
            {
                if (PickupObjectId[i] == pickup_id)
                {
                    GamePickupShow(i, vis);
                    return;
                }
            }
        }

        protected void GamePickupPositionSet(int pickup, Vector3 pos)
        {
            GameBillboardSpritePositionSet(PickupGlowId[pickup], pos);
            GameObjectPositionSet(PickupObjectId[pickup], pos);
        }

        protected int GamePickupQuantityGet(int pickup)
        {
            return PickupQuantity[pickup];
        }

        /// <summary>
        /// Returns 0 when the object id is not one of the two pickups, the same value as an empty
        /// pickup.
        /// </summary>
        protected int GamePickupQuantityGetId(int pickup_id)
        {
            for (int i = 0; i < 2; i++)
            {
                if (PickupObjectId[i] == pickup_id)
                {
                    return GamePickupQuantityGet(i);
                }
            }
            return 0;
        }

        protected void GamePickupQuantitySet(int pickup, int quantity)
        {
            PickupQuantity[pickup] = quantity;
        }

        /// <summary>
        /// Gives a chance to place a pickup at pos. While the cooldown counter is positive the call
        /// only counts it down. Otherwise a random draw above 0.85, about a 15% chance, places the
        /// first hidden pickup with a random tag from 0 to 4 and quantity 1.
        /// </summary>
        protected void GamePickupSpawn(Vector3 pos)
        {
            if (PickupSpawnCount > 0)
            {
                PickupSpawnCount--;
                return;
            }

            // The draw is taken even when both pickups are visible, in which case nothing is
            // placed and the cooldown stays at zero.
            double rand = random.NextDouble();
            if (rand > 0.85)
            {
                //show next pickup
                for (int i = 0; i < 2; i++)
                {
                    if (!GameObjectVisible(PickupObjectId[i]))
                    {
                        GamePickupPositionSet(i, pos);
                        GamePickupShow(i, true);
                        GamePickupTagSet(i, random.Next(5));
                        GamePickupQuantitySet(i, 1);
                        GameAudioPlay("PickupRelease");

                        //overall event cadence
                        PickupSpawnCount = (GameWave * 3) / 2;
                        return;
                    }
                }
            }
        }

        protected void GamePickupTagSet(int pickup, int tag)
        {
            GameObjectTagSet(PickupObjectId[pickup], tag);
        }

        /// <summary>
        /// Fires a shot as a particle in the projectile system, moving at speed along the unit
        /// direction from src_pos toward dst_pos, living 3 seconds and tagged with the owner's
        /// object id. The tag is what lets GameUpdateProjectile skip the owner and credit kills.
        /// </summary>
        protected void GameProjectileFire(int owner_id, Vector3 src_pos, Vector3 dst_pos, float speed)
        {
            Vector3 v = dst_pos - src_pos;
            v.Normalize();

            // When the projectile system is full the shot is dropped, but the player's shot
            // counter below is still increased.
            GameParticleSystemParticleAdd(ProjectileParticleId, src_pos, v * speed, Color.White, 3.0f, owner_id);

            if (owner_id == PlayerObjectId)
            {
                TotalShots++;
            }
        }

        /// <summary>
        /// intelligently choose left or right rocket
        /// </summary>
        /// <param name="owner_id"></param>
        /// <param name="target_id"></param>
        protected void GameProjectileFireRocket(int owner_id, int target_id)
        {
            //find next available rocket
            for (int i = 0; i < 5; i++)
            {
                if (!GameObjectVisible(RocketObjectId[i]))
                {
                    //position
                    Vector3 owner_pos = GameObjectPositionGet(owner_id);
                    Vector3 owner_r = GameObjectRotationGet(owner_id);

                    //orientation
                    GameObjectRotationSet(RocketObjectId[i], new Vector3(0,((int)owner_r.Y + 180)%360,0));

                    //alternate left and right launch point
                    Matrix owner_world = GameObjectWorldGet(owner_id);
                    if ((i & 1) == 0)
                    {
                        // TransformNormal applies only the rotation and scale of the owner's world
                        // matrix, so the 15-unit offset follows the owner's heading and is then
                        // added to its position.
                        Vector3 airframe_mount_offset = Vector3.TransformNormal(new Vector3(15, 0, 0), owner_world);
                        GameObjectPositionSet(RocketObjectId[i], owner_pos + airframe_mount_offset);
                    }
                    else
                    {
                        Vector3 airframe_mount_offset = Vector3.TransformNormal(new Vector3(-15, 0, 0), owner_world);
                        GameObjectPositionSet(RocketObjectId[i], owner_pos + airframe_mount_offset);
                    }

                    //reset velocity
                    GamePhysicsVelocitySet(RocketObjectId[i], Vector3.Zero);

                    //show
                    GameObjectShow(RocketObjectId[i], true);
                    // The tag holds the target object id; GameUpdateProjectile steers only rockets
                    // whose tag is not -1.
                    GameObjectTagSet(RocketObjectId[i], target_id);

                    GameAudioPlay("RocketsHi");

                    if (owner_id == PlayerObjectId)
                    {
                        TotalShots++;
                    }

                    // The rocket count is reduced here without any check on its value.
                    RocketCount--;

                    return;
                }
            }
        }

        /// <summary>
        /// Adds score for a destroyed object. While the game is not over, attack-model enemies give
        /// 250 times the multiplier and count toward the level's kill total, setting bNextLevel
        /// when the total is reached; any other model gives 100 times the multiplier. With a
        /// multiplier of 2 these are 500 and 200.
        /// </summary>
        protected void GameProjectileKill(int model_id)
        {
            if (!bGameOver)
            {
                if (model_id == EnemyAttackModelId)
                {
                    if (EnemyKillCount < EnemyKillTotal)
                    {
                        EnemyKillCount++;
                        if (EnemyKillCount == EnemyKillTotal)
                        {
                            bNextLevel = true;
                        }
                    }

                    PlayerScore += 250 * GameScoreMultiplier;
                }
                else
                {
                    PlayerScore += 100 * GameScoreMultiplier;
                }
            }
        }

        /// <summary>
        /// Runs once a frame after particles move: tests each live shot against visible objects,
        /// bouncing off crates and pickups and destroying anything else it hits, then steers
        /// visible rockets toward their targets and grows active nuke blasts, killing enemies
        /// inside them. It also recounts the player's shots in flight each frame.
        /// </summary>
        protected void GameUpdateProjectile(float delta)
        {
            float p_life;
            Vector3 projectile_dir = Vector3.Zero;
            Vector3 projectile_last_pos = Vector3.Zero;
            Vector3 projectile_vel = Vector3.Zero;
            Vector3 projectile_pos = Vector3.Zero;
            Vector3 object_pos = Vector3.Zero;
            Vector3 projectile_trail_vel = Vector3.Zero;
            Color p_color;
            int enemy;
            float object_rad;

            PlayerProjectileCount = 0;

            // Walks down from the last shot, so a shot that expiring moves into slot i has
            // already been tested this frame.
            for (int i = ParticleSystem[ProjectileParticleId].ParticleCount - 1; i >= 0; i--)
            {
                int tag_id = ParticleSystem[ProjectileParticleId].ParticleTag[i];

                if (tag_id == PlayerObjectId)
                {
                    PlayerProjectileCount++;
                }

                projectile_vel = ParticleSystem[ProjectileParticleId].ParticleVelocity[i];
                projectile_pos = ParticleSystem[ProjectileParticleId].Particles[i].Position;
                projectile_last_pos = ParticleSystem[ProjectileParticleId].ParticleLastPos[i];
                // Capped at 1 so shots with more than a second left get full-length trail dots.
                p_life = Math.Min(ParticleSystem[ProjectileParticleId].ParticleLife[i], 1.0f);

                // Eight dots are spread from the current position back toward last frame's
                // position in steps of an eighth of the gap, the last one at seven eighths.
                projectile_trail_vel = (projectile_last_pos - projectile_pos) / 8.0f;
                p_color = new Color(255, 255, 255);

                for (int j = 0; j < 8; j++)
                {
                    // Trail dots don't move and live at most 0.2 seconds, shorter as the shot
                    // nears expiry.
                    GameParticleSystemParticleAdd(ProjectileTrailParticleId, projectile_pos + (projectile_trail_vel * j), Vector3.Zero, p_color, 0.2f * p_life, 0);
                }

                for (int j = 0; j < GameEngineObjectCount; j++)
                {
                    if (GameObjectVisible(j))
                    {
                        int m = GameObjects[j].model_id;

                        // Shots never hit rockets or their own owner.
                        if (m != RocketModelId && (tag_id != j))
                        {
                            object_rad = GameObjectRadiusGet(j);
                            // Objects with radius 0 are not collidable, and a shot never hits an
                            // object of the same model as its owner, so enemies of one model can't
                            // hit each other.
                            if (object_rad != 0 && (GameObjects[tag_id].model_id != m))
                            {
                                //test for collision...
                                object_pos = GameObjectPositionGet(j);

                                projectile_dir = object_pos - projectile_pos;

                                // A hit is the shot's current point inside the object's sphere;
                                // only the position at this frame is tested, not the path since
                                // the last one.
                                if (projectile_dir.LengthSquared() < (object_rad * object_rad))
                                {
                                    if (m == CrateModelId || m == PickupModelId)
                                    {
                                        //bounce off the container
                                        float v = projectile_vel.Length();
                                        projectile_vel.Normalize();
                                        projectile_dir.Normalize();
                                        // Reflecting the unit velocity about the unit direction to
                                        // the centre mirrors the shot off the sphere's surface.
                                        projectile_vel = Vector3.Reflect(projectile_vel,projectile_dir);

                                        // The bounced shot keeps half its previous speed.
                                        ParticleSystem[ProjectileParticleId].ParticleVelocity[i] = projectile_vel * (v/2);

                                        //put the butt back on the outside of the colliding sphere...
                                        projectile_pos = object_pos - (projectile_dir * object_rad);
                                        ParticleSystem[ProjectileParticleId].Particles[i].Position = projectile_pos;

                                        if (random.NextDouble() > 0.5)
                                        {
                                            GameAudioPlay3D("IonGunHi", j);
                                        }
                                        else
                                        {
                                            GameAudioPlay3D("IonGunLo", j);
                                        }

                                        for (int e = 0; e < 16; e++)
                                        {
                                            // X and Z spread is scaled by the bounced direction,
                                            // so sparks fan out along the shot's new heading,
                                            // while Y spreads up to 100 either way.
                                            projectile_trail_vel.X = projectile_vel.X * (float)(random.NextDouble() - 0.5) * 200.0f;
                                            projectile_trail_vel.Y = (float)(random.NextDouble() - 0.5) * 200.0f;
                                            projectile_trail_vel.Z = projectile_vel.Z * (float)(random.NextDouble() - 0.5) * 200.0f;

                                            GameParticleSystemParticleAdd(ExplosionParticleId, projectile_pos, projectile_trail_vel, Color.White, 0.5f, 0);
                                        }
                                    }
                                    else
                                    {
                                        enemy = GameUpdateEnemyGet(j);
                                        if (enemy != -1)
                                        {
                                            // Enemy objects are killed with the shot's owner
                                            // passed on for credit; any other solid object
                                            // explodes instead, and either way the shot is
                                            // consumed.
                                            GameUpdateEnemyKill(j, enemy, tag_id);
                                        }
                                        else
                                        {
                                            GameExplosionAdd(j, enemy);
                                        }
                                        // The projectile in slot i is replaced by the last
                                        // projectile, which was tested already.
                                        GameParticleSystemParticleExpire(ProjectileParticleId, i);
                                    }

                                    // A shot hits at most one object per frame; after a hit the
                                    // scan over objects stops.
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            //update rockets
            for (int n = 0; n < 5; n++)
            {
                int r_id = RocketObjectId[n];
                if (GameObjectVisible(r_id))
                {
                    int r_target = GameObjectTagGet(r_id);
                    // A tag of -1 means no target, so the rocket keeps its current velocity.
                    if (r_target != -1)
                    {
                        if (GameObjectVisible(r_target))
                        {
                            Vector3 rocket_pos = GameObjectPositionGet(r_id);
                            Vector3 rocket_enemy_pos = GameObjectPositionGet(r_target);
                            Vector3 rocket_to_enemy = rocket_enemy_pos - rocket_pos;
                            Vector3 rocket_r = GameObjectRotationGet(r_id);
                            Vector3 targetdir = GameMathRotateVectorGet(rocket_to_enemy);
                            // The rocket turns toward the target at a rate of four times delta
                            // each frame instead of snapping onto it, so it curves in.
                            Vector3 newrot = GameMathRotateVectorTo(rocket_r, targetdir, delta*4.0f);
                            GameObjectRotationSet(r_id, newrot);
                            Matrix r_world = GameObjectWorldGet(r_id);
                            // Speed is reapplied along the rocket's local Z axis each frame, so
                            // the rocket always flies the way it faces.
                            Vector3 new_rocket_vel = Vector3.TransformNormal(new Vector3(0, 0, RocketSpeed), r_world);
                            GamePhysicsVelocitySet(r_id, new_rocket_vel);

                            GameParticleSystemParticleAdd(ProjectileTrailParticleId, rocket_pos, Vector3.Zero, Color.White, 1.0f, 0);
                        }
                        else
                        {
                            // A rocket whose target has disappeared explodes where it is.
                            GameExplosionAdd(r_id, -1);
                        }
                    }
                }
            }

            //update nuke
            float nuke_radius;
            float nuke_radius_sq;
            Vector3 nuke_pos = Vector3.Zero;
            // Nukes are five billboard slots; a visible slot is an active blast whose age
            // accumulates in NukeLife.
            for (int i = 0; i < 5; i++)
            {
                int b_id = NukeObjectId[i];
                if (GameBillboardSpriteVisible(b_id))
                {
                    NukeLife[i] += delta;
                    if (NukeLife[i] < 1.0f)
                    {
                        // The size grows by age times 300 each frame, so it grows faster as the
                        // blast ages, while alpha falls from 1 to 0 over its first second.
                        GameBillboardSpriteSizeAdd(b_id, NukeLife[i] * 300);
                        GameBillboardSpriteAlphaSet(b_id, Math.Min(1.0f - NukeLife[i], 1.0f));

                        nuke_radius = GameBillboardSpriteSizeGet(b_id);
                        // Halving the squared size gives a kill radius of the size divided by the
                        // square root of 2: a size of 100 gives 5000, so enemies within about 70.7
                        // units are killed.
                        nuke_radius_sq = nuke_radius * nuke_radius / 2.0f;
                        nuke_pos = GameBillboardSpritePositionGet(b_id);

                        for (int j = 0; j < EnemyObjectMax; j++)
                        {
                            int o_id = EnemyObjectId[j];
                            if (GameObjectVisible(o_id))
                            {
                                object_pos = GameObjectPositionGet(o_id);

                                projectile_dir = nuke_pos - object_pos;

                                if (projectile_dir.LengthSquared() < nuke_radius_sq)
                                {
                                    // Enemies caught in a blast are credited to the player.
                                    GameUpdateEnemyKill(o_id, j, PlayerObjectId);
                                }
                            }
                        }
                    }
                    else
                    {
                        // After one second the blast is hidden, freeing the slot.
                        GameBillboardSpriteShow(b_id, false);
                    }
                }
            }
        }
    }
}
