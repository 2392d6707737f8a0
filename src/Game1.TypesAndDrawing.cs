using System;
using System.IO.Compression;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#if ZUNE
using Microsoft.Xna.Framework.Net;
#endif


namespace FuelDepot
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        public struct GameEngineModel
        {
            public bool custom_effect;
            public float specular_ratio;
            public Model m;
        };
        public struct GameEnginePhysics
        {
            public Vector3 Accel;
            public Vector3 AccelAng;
            public Vector3 Force;
            public Vector3 Torque;
            public Vector3 Velocity;
            public Vector3 VelocityAng;
        };
        public struct GameEngineObject
        {
            public bool visible;     // Should This Object Be Drawn?
            public int model_id;     // Taken From Gamemodels Indexed Array
            public int tag;          // Gamecode Object Tag
            public Vector3 p;           // Position (X, Y, Z)
            public Vector3 r;           // Rotation (Pitch, Yaw, Roll)
            public float rad;        // Radius For Collision Detection
            public Vector3 s;           // Scale (X, Y, Z)
            public Quaternion q;        // Quaternion Rotation
            public Matrix w;            // World Matrix
            public GameEnginePhysics phys;
        };
        public struct BillboardSprite
        {
            public bool bPlane;
            public bool bVisible;
            public Texture2D Texture; // texture
            public Vector3 Position;     // world position
            public Vector3 Rotation;     // world rotation
            public Vector3 Scale;        // scale
            public Color Color;           // color of the sprite
            public Blend BlendMode;
        };
        public struct ScreenSprite
        {
            public bool bAdditive;
            public bool bUseRect;
            public bool bVisible;
            public Texture2D Texture;       // texture
            public Vector2 Position;        // screen position
            public Vector2 Scale;           // scale
            public Rectangle Rect;          // source rectangle(s)
            public float Rotation;          // rotation
            public Color Color;             // color of the sprite
        };
        public class GameEngineParticleSystem
        {
            // General Attributes
            public bool bDrawAfterPost;
            public bool bIsStatic;

            // Particle Specific Attributes:
            public Blend BlendMode;
            public int ParticleMax;
            public int ParticleCount;
            public int[] ParticleTag;
            public float[] ParticleLife;
            public float ParticleSize;
            public Vector3[] ParticleLastPos;
            public Vector3[] ParticleVelocity;
            public Texture2D ParticleTexture;

            // Internal Variables:
            public VertexPositionColor[] Particles;
            public VertexBuffer ParticleVertexBuffer;

            // Updates The Vertex Buffer
            public void Update()
            {
                if (bIsStatic == true)
                    ParticleVertexBuffer.SetData(Particles);
            }

        };

        // Draws All Objects, In Addition To Billboard Sprites
        protected void GameDrawModels()
        {
            int drawn_count = 0;
            int draw_attempt = 0;

            // Drawing For Normal Objects (Not Particle Systems)
            Matrix viewInv = Matrix.Invert(GameViewMatrix);
            Vector3 SunAmbientLight = new Vector3(1.0f, 1.0f, 1.0f);
            Vector3 SunDirLight = new Vector3(0.10f, 0.10f, 0.10f);
            Vector3 SunDir = -(GameBillboardSpritePositionGet(SunSpriteId) + (Vector3.Up * 5000));
            SunDir.Normalize();



            // Performs Object Rendering
            for (int b = 0; b < GameEngineObjectCount; b++)
            {
                draw_attempt++;
                // Update Current Object's Quaternion
                GameObjectQuaternionSetPitchYawRoll(b, GameObjectRotationGet(b));
                // Skip Invisible Objects
                if (GameObjectVisible(b) == false)
                    continue;

                // Set Specular Highlight Amount
                int ms = GameObjects[b].model_id;
                float msr = GameModels[ms].specular_ratio;
                if (msr == 0) msr = SpecularRatio;

                Matrix[] MS = new Matrix[GameModels[ms].m.Bones.Count];
                GameModels[ms].m.CopyAbsoluteBoneTransformsTo(MS);
                Matrix GS = Matrix.CreateScale(GameObjects[b].s);
                Matrix RS = Matrix.CreateFromQuaternion(GameObjects[b].q);
                Matrix TS = Matrix.CreateTranslation(GameObjects[b].p);
                GameObjects[b].w = GS * RS * TS;

                foreach (ModelMesh mesh in GameModels[ms].m.Meshes)
                {
                    if (GameModels[ms].custom_effect == true)
                    {
                        // Custom Effect
                        foreach (Effect be in mesh.Effects)
                        {
                            if (ms == SkyModelId)
                            {
                                be.Parameters["View"].SetValue(GameViewMatrix);
                                be.Parameters["Projection"].SetValue(GameProjMatrix);
                            }
                            else
                            {
                                be.Parameters["SpecularRatio"].SetValue(msr);
                                be.Parameters["SpecularStyleLerp"].SetValue(SpecularStyle);
                                be.Parameters["SpecularPower"].SetValue(SpecularPower);
                                be.Parameters["World"].SetValue(MS[mesh.ParentBone.Index] * GameObjects[b].w);
                                be.Parameters["View"].SetValue(GameViewMatrix);
                                be.Parameters["ViewInv"].SetValue(viewInv);
                                be.Parameters["Projection"].SetValue(GameProjMatrix);
                                be.Parameters["DirectionalLightColor"].SetValue(SunAmbientLight);
                                be.Parameters["DirectionalLightDir"].SetValue(SunDir);
                                be.Parameters["AmbientLightColor"].SetValue(SunDirLight);
                            }
                        }
                        mesh.Draw();
                    }
                    else
                    {
                        // Standard Effect
                        foreach (BasicEffect be in mesh.Effects)
                        {
                            be.LightingEnabled = true;
                            be.DirectionalLight0.Direction = SunDir;
                            be.DirectionalLight0.DiffuseColor = Color.White.ToVector3();
                            be.DirectionalLight0.SpecularColor = Color.White.ToVector3();
                            be.DirectionalLight0.Enabled = true;
                            be.SpecularPower = SpecularPower;
                            be.PreferPerPixelLighting = true;
                            be.World = MS[mesh.ParentBone.Index] * GameObjects[b].w;
                            be.View = GameViewMatrix;
                            be.Projection = GameProjMatrix;
                        }
                        mesh.Draw();
                    }
                }

                // KLUGE: Skybox Drawing Causes Weirdness
                if (ms == SkyModelId)
                {
                    graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                    graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                }

                drawn_count++;
            }
        }

        protected void GameDrawPrintStrings()
        {
            Vector2 shadowOffset = new Vector2(2, 2);
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.SaveState);
            for (int i = 0; i < TextLineCount; i++)
            {
                Color mclr = new Color(0, 0, 0, TextLineColor[i].A);
                spriteBatch.DrawString(GameFont[TextLineFontId[i]], TextLine[i], TextLinePos[i] + shadowOffset, mclr);
                spriteBatch.DrawString(GameFont[TextLineFontId[i]], TextLine[i], TextLinePos[i], TextLineColor[i]);
            }
            spriteBatch.End();
            TextLineCount = 0;
        }


        // All Possible Gamestates:
        enum GState
        {
            Menu, Play, Next, Over, Tuto,
        };

        // All Possible Aistates:
        enum AIState
        {
            None, Acquire, Attack, Defend, Evade, Explore,
        };

        [Serializable]
        public struct SaveGameData
        {
            public int PlayerScore;
            public int RocketCount;
            public int NukeCount;
            public int RailCount;

            public int GameWave;
            public bool bGameOver;

            public Vector3[] CratePos;
            public Vector3[] CrateRot;
            public bool[] bCrateVis;

            public Vector3[] PickupPos;
            public bool[] bPickupVis;

            public int[] Scores;
            public string[] Names;
        };
    }
}
