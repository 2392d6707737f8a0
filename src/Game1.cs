#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace FuelDepot
{
	public partial class Game1 : Microsoft.Xna.Framework.Game
	{
	protected void GameLoadContent()
    {
        // The aspect ratio comes from the adapter's current display mode, not from the back
        // buffer.
        float aspectRatio = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.AspectRatio;
        // 45 degree field of view, near plane 10, far plane 100000. The sun at Z 40000 and planets
        // up to 15000 away stay inside the far plane. Raising the near plane reduces depth
        // fighting, but close objects get clipped.
        GameProjMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 10.0f, 100000.0f );
        GameViewMatrix = Matrix.Identity;

        PointSpritesEffect = Content.Load<Effect>("FuelDepot/Fx/PointSprites");
        PointSpritesDecl = new VertexDeclaration(graphics.GraphicsDevice, VertexPositionColor.VertexElements);

        SkyCubeTexture = Content.Load<TextureCube>("FuelDepot/Planets/SkySphereCubeMap");

        int index;
        float pos_x;
        float pos_z;
        float angle;

        #region ==INITIALIZE BILLBOARD SPRITE==

        BillboardSpriteVertices = new VertexPositionColorTexture[4];

        BillboardSpriteVertices[0].Position = new Vector3( -0.5f , -0.5f , 0.0f );
        BillboardSpriteVertices[0].Color = Color.White;
        // U runs from 1 on the -X side to 0 on the +X side, and V is 1 at the bottom. This mirrors
        // the texture horizontally on the quad.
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

        BillboardSpriteVertexDecl = new VertexDeclaration( graphics.GraphicsDevice , VertexPositionColorTexture.VertexElements );

        // Sized for exactly the four quad vertices: SizeInBytes * 4.
        BillboardSpriteVertexBuffer = new VertexBuffer( graphics.GraphicsDevice , VertexPositionColorTexture.SizeInBytes * BillboardSpriteVertices.Length, BufferUsage.None );
        BillboardSpriteVertexBuffer.SetData<VertexPositionColorTexture>( BillboardSpriteVertices );

        BillboardSpriteCount = 0;
        BillboardSpriteEffect = new BasicEffect( graphics.GraphicsDevice , null );
        BillboardSpriteEffect.LightingEnabled = false;
        BillboardSpriteEffect.TextureEnabled = true;

        #endregion

        #region ==INITIALIZE MODELS==

        #region CRATE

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
        // The HUD art is laid out for 1280x720 and scaled per axis to the viewport. For example, a
        // 1920x1080 viewport gives a scale of 1.5, 1.5.
        GameScreenSpriteScaleSet(EnemyAttackSpriteId, new Vector2((float)graphics.GraphicsDevice.Viewport.Width/1280.0f, (float)graphics.GraphicsDevice.Viewport.Height/720.0f));

        #endregion

        #region ENEMY RAM

        EnemyRamModelId = GameModelAdd("FuelDepot/Models/Quad Attack/Quad Attack_01");

        EnemyRamSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/Quad Attack_01", Vector2.Zero, 1.0f);
        GameScreenSpriteScaleSet(EnemyRamSpriteId, new Vector2((float)graphics.GraphicsDevice.Viewport.Width/1280.0f, (float)graphics.GraphicsDevice.Viewport.Height/720.0f));

        #endregion

        #region ENEMY TUG

        EnemyTugModelId = GameModelAdd("FuelDepot/Models/Flying Saucer/Flying Saucer_01");

        GameModelAddEffect(EnemyTugModelId, "FuelDepot/Models/Flying Saucer/saucer_nrm", 1.0f, true);
        
        EnemyTugSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/Flying Saucer_01", Vector2.Zero, 1.0f);
        GameScreenSpriteScaleSet(EnemyTugSpriteId, new Vector2((float)graphics.GraphicsDevice.Viewport.Width/1280.0f, (float)graphics.GraphicsDevice.Viewport.Height/720.0f));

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

        PlayerObjectId = GameObjectAdd(PlayerModelId, PlayerRadius);
        GameObjectPositionSet(PlayerObjectId, new Vector3(0.0f, 0.0f, 0.0f));
        GameObjectRadiusSet(PlayerObjectId, PlayerRadius );

        PlayerShipThrustId[0] = GameBillboardSpriteAdd("FuelDepot/Effects/dotblue" , Vector3.Zero , EnemyTugThrustSize );
        GameBillboardSpriteShow(PlayerShipThrustId[0], false );
        PlayerShipThrustId[1] = GameBillboardSpriteAdd("FuelDepot/Effects/dotblue" , Vector3.Zero , 20.0f );
        GameBillboardSpriteShow(PlayerShipThrustId[ 1 ] , false );
        PlayerShipThrustId[2] = GameBillboardSpriteAdd("FuelDepot/Effects/dotblue" , Vector3.Zero , 16.0f );
        GameBillboardSpriteShow( PlayerShipThrustId[ 2 ] , false );

        CameraObjectId = PlayerObjectId;

        #endregion

        #region CRATE

        GameInitializeLevel(false);

        // add the crate
        for(index = 0; index < 10; ++index)
        {
            CrateObjectId[index] = GameObjectAdd(CrateModelId, CrateRadius);

            // distribute the crates in a circle

            angle = ( (float)index / 10.0f ) * 360.0f;
            pos_x = (float)Math.Sin(MathHelper.ToRadians(angle)) * 500.0f;
            pos_z = (float)Math.Cos(MathHelper.ToRadians(angle)) * 500.0f;

            GameObjectPositionSet( CrateObjectId[ index ] , new Vector3( pos_x , 0.0f , pos_z ) );

            // The angle is in degrees. Both the Euler rotation and the quaternion are set from it
            // so the two stay in agreement.
            Vector3 rot = new Vector3( 0.0f , angle , 0.0f );

            GameObjectRotationSet( CrateObjectId[ index ] , rot );
            // The crate's yaw equals its placement angle on the ring.
            GameObjectQuaternionSetPitchYawRoll( CrateObjectId[ index ] , rot );

            CrateSpriteId[ index ] = GameScreenSpriteAdd("FuelDepot/Textures/block_crate", Vector2.Zero , 1.0f );
        }

        CrateIconId = GameScreenSpriteAdd("FuelDepot/Textures/pod_icon", Vector2.Zero, 1.0f);
        GameScreenSpriteShow(CrateIconId, false);

        CrateWarningIconId = GameScreenSpriteAdd("FuelDepot/Textures/pod_icon_warning", Vector2.Zero, 1.0f);
        GameScreenSpriteShow(CrateWarningIconId, false);

        #endregion

        #region PICKUP

        for ( index = 0 ; index < 2 ; ++index )
        {
            PickupObjectId[index] = GameObjectAdd(PickupModelId, 20.0f );

            PickupGlowId[index] = GameBillboardSpriteAdd( "FuelDepot/Effects/bluea" , Vector3.Zero , 96.0f , Blend.One );
            // Both pickups start hidden. Only pickup 0 is then placed, given quantity 5 and shown.
            GamePickupShow( index , false );
        }

        GamePickupPositionSet( 0 , new Vector3( 0.0f , 0.0f , -1000.0f ) );
        GamePickupQuantitySet( 0 , 5 );
        GamePickupTagSet( 0 , 1 );
        GamePickupShow( 0 , true );

        #endregion

        #region ROCKET

        for ( index = 0 ; index < 5 ; ++index )
        {
            RocketObjectId[ index ] = GameObjectAdd( RocketModelId , 20.0f );
            GameObjectTagSet( RocketObjectId[ index ] , -1 );
            GameObjectShow( RocketObjectId[ index ] , false );
        }

        RocketIconId = GameScreenSpriteAdd("FuelDepot/Effects/icona_rocket", Vector2.Zero, 1.0f);
        GameScreenSpriteShow(RocketIconId, false);

        #endregion
        #region NUCLEAR BOMB

        for ( index = 0 ; index < 5 ; ++index )
        {
            NukeObjectId[ index ] = GamePlaneSpriteAdd( "FuelDepot/Effects/flare4a" , Vector3.Zero , NukeRadius , Blend.One );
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
            // Index 0 gets radius 5 + CrateRadius, index 1 gets 10 + CrateRadius, and so on. Case
            // 3 overrides this with 25. The value is used as a uniform scale, not a collision
            // radius; the planets are added with radius 0.
            float radius = (float)( index + 1 ) * 5.0f + CrateRadius;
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
                    VenusObjectId = PlanetObjectId[ index ];
                    break;
                    
                case 3:
                    PlanetObjectId[ index ] = GameObjectAdd( LavaModelId , 0.0f );
                    GameObjectPositionSet( PlanetObjectId[ index ] , new Vector3( -15000.0f , planet_depth , RailRange ) );
                    radius = 25.0f;
                    break;
            }

            GameObjectScaleSet( PlanetObjectId[ index ] , new Vector3( radius , radius , radius ) );

            // Captured after the position is set, so it records the placed start point.
            PlanetStartPos[ index ] = GameObjectPositionGet( PlanetObjectId[ index ] );
        }

        #endregion

        #endregion

        #region ==INITIALIZE PARTICLE SYSTEMS==

        ExplosionParticleId = GameParticleSystemAdd( 8192 , 16.0f , "FuelDepot/Effects/candle" , false , Blend.One );
        PickupParticleId = GameParticleSystemAdd( 256 , 32.0f , "FuelDepot/Effects/greena" , false , Blend.InverseSourceAlpha );
        ProjectileParticleId = GameParticleSystemAdd( 256 , PlayerRadius , "FuelDepot/Effects/candle" , false , Blend.One );
        ProjectileTrailParticleId = GameParticleSystemAdd( 4096 , 32.0f , "FuelDepot/Effects/candle" , false , Blend.One );
        RailParticleId = GameParticleSystemAdd( 1024 , EnemyTugThrustSize , "FuelDepot/Effects/dotblue" , false , Blend.One );
        ShipTrailParticleId = GameParticleSystemAdd( 1024 , 6.0f , "FuelDepot/Effects/dotblue" , false , Blend.InverseSourceAlpha );
        StarParticleId = GameParticleSystemAdd( 1024 , PlayerSpeed , "FuelDepot/Effects/candle" , true , Blend.InverseSourceAlpha );
        StarParticleId2 = GameParticleSystemAdd( 1024 , PlayerSpeed , "FuelDepot/Effects/bluea" , true , Blend.InverseSourceAlpha );
        StarParticleId3 = GameParticleSystemAdd( 1024 , 8.0f , "FuelDepot/Effects/flare8" , true , Blend.InverseSourceAlpha );
        VortexParticleId = GameParticleSystemAdd( 2048 , NukeRadius , "FuelDepot/Effects/greena" , false , Blend.One );

        #endregion

        #region ==INITIALIZE SCREEN SPRITES==

        AButtonSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/AButton", Vector2.Zero, 1.0f);
        AMenuSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/AMenu", Vector2.Zero, 1.0f);
        BButtonSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/BButton", Vector2.Zero, 1.0f);
        HelpSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/controls", Vector2.Zero, 1.0f);
        LevelFillSpriteId = GameScreenSpriteAdd("FuelDepot/Effects/LevelFill", Vector2.Zero, 1.0f);

        GameScreenSpriteAlphaSet(LevelFillSpriteId, DefaultBlendScale);

        LevelBoxSpriteId = GameScreenSpriteAdd("FuelDepot/Effects/LevelBox", Vector2.Zero, 1.0f);

        PauseSpriteId = GameScreenSpriteAdd("FuelDepot/Textures/pause", Vector2.Zero, 1.0f);

        //menu sprites
        for (index = 0; index < TitleSpriteId.Length; ++index)
        {
            // Every title copy loads the same texture. Index 0 draws normally and the others draw
            // additively on top. All copies start hidden with alpha 0.
            if (index == 0)
            {
                TitleSpriteId[index] = GameScreenSpriteAdd("FuelDepot/Textures/FuelDepotTitle", Vector2.Zero, 1.0f);
            }
            else
            {
                TitleSpriteId[index] = GameScreenSpriteAdd("FuelDepot/Textures/FuelDepotTitle", Vector2.Zero, 1.0f);
                ScreenSprites[TitleSpriteId[index]].bAdditive = true;
            }

            Vector2 img_size = GameScreenSpriteImageSize(TitleSpriteId[index]);

            // X scale fits the image to the viewport width minus 64, leaving 32 pixels on each
            // side. For example, a 1280 wide viewport and a 1024 wide image give 1216 / 1024 =
            // 1.1875. Y scale follows the 720 line layout, so the aspect ratio of the image is not
            // kept.
            Vector2 scale = new Vector2((float)(graphics.GraphicsDevice.Viewport.Width - 64) / (float)img_size.X, (float)graphics.GraphicsDevice.Viewport.Height / 720.0f);

            GameScreenSpriteScaleSet(TitleSpriteId[index], scale);

            GameScreenSpriteAlphaSet(TitleSpriteId[index], 0.0f);
            GameScreenSpriteShow(TitleSpriteId[index], false);
        }

        #endregion

        #region ==INITIALIZE RETICULE SCREEN SPRITES==

        for ( index = 0 ; index < 5 ; ++index )
        {
            ReticuleSpriteId[ index ] = GameScreenSpriteAdd( "FuelDepot/Effects/target" , Vector2.Zero , 1.0f );
            Reticule2SpriteId[ index ] = GameScreenSpriteAdd( "FuelDepot/Effects/targety" , Vector2.Zero , 1.0f );
            Reticule3SpriteId[ index ] = GameScreenSpriteAdd( "FuelDepot/Effects/targetg" , Vector2.Zero , 1.0f );
            Reticule4SpriteId[ index ] = GameScreenSpriteAdd( "FuelDepot/Effects/targetb" , Vector2.Zero , 1.0f );
        }

        #endregion

        #region ==INITIALIZE BILLBOARD SPRITES==

        SunSpriteId = GameBillboardSpriteAdd( "FuelDepot/Effects/sun2" , new Vector3( 0.0f , 5000.0f , 40000.0f ) , 1024.0f );
        SunFlareSpriteId = GameBillboardSpriteAdd( "FuelDepot/Effects/candle" , GameBillboardSpritePositionGet( SunSpriteId ) , 12000.0f );

        #endregion

        #region ==INITIALIZE SYSTEM FONTS==

        SmallFontId = GameFontSystemAdd( "FuelDepot/Fonts/Computerfont" );
        LargeFontId = GameFontSystemAdd( "FuelDepot/Fonts/ComputerfontLarge");
        TinyFontId = GameFontSystemAdd( "FuelDepot/Fonts/ComputerfontTiny");

        #endregion

        // Called with a zero time step, so enemy state is set up without anything advancing.
        GameUpdateEnemy( 0.0f );
    }


    #region ==GLOBAL FUNCTIONS==

    protected void GameAudioPlay(string sound_name)
    {
        soundBank.PlayCue(sound_name);
    }

    protected void GameAudioPlay3D(string sound_name , int object_id )
    {
        emitter.Position = GameObjectPositionGet( object_id );
        emitter.Forward = GameObjectWorldGet( object_id ).Forward;
        // Up is fixed to world up, whatever the object's orientation.
        emitter.Up = Vector3.Up;
        emitter.Velocity = GamePhysicsVelocityGet( object_id );

        // Each call fetches a new cue and overwrites emitterCue, so only the most recent cue stays
        // referenced.
        emitterCue = soundBank.GetCue(sound_name);
        emitterCue.Apply3D(listener, emitter);

        emitterCue.Play();
    }

    protected void GameAudioPlayCue3D(Cue cue , int object_id )
    {
        emitter.Position = GameObjectPositionGet( object_id );
        emitter.Forward = GameObjectWorldGet( object_id ).Forward;
        emitter.Up = Vector3.Up;
        emitter.Velocity = GamePhysicsVelocityGet( object_id );

        cue.Apply3D(listener, emitter);
        // A paused cue resumes and a stopped one starts. A cue that is already playing only gets
        // its 3D position updated.
        if ( cue.IsPaused )
        {
            cue.Resume();
        }
        else if ( !cue.IsPlaying )
        {
            cue.Play();
        }
    }

    protected void GameAudioUpdateCue3D( Cue cue , int object_id )
    {
        emitter.Position = GameObjectPositionGet( object_id );
        emitter.Forward = GameObjectWorldGet( object_id ).Forward;
        emitter.Up = Vector3.Up;
        emitter.Velocity = GamePhysicsVelocityGet( object_id );

        cue.Apply3D(listener, emitter);
    }

    //billboard and screen sprite functions
    protected int GameBillboardSpriteAdd(string texture, Vector3 pos, float size)
    {
        // The billboard table holds at most 128 entries, and -1 is returned once it is full. The
        // Get, Set and Show helpers below index the array directly, so passing -1 to them throws.
        if( BillboardSpriteCount >= 128 )
        {
            return -1;
        }

        int id;
        Texture2D tex;

        // Ids are handed out in sequence and are never reused or freed.
        id = BillboardSpriteCount++;

        tex = Content.Load<Texture2D>(texture);

        // New billboards face the camera, are visible, and use InverseSourceAlpha blending until
        // an overload changes that.
        BillboardSprites[id].bPlane = false;
        BillboardSprites[id].bVisible = true;
        BillboardSprites[id].Texture = tex;

        BillboardSprites[id].Position = pos;
        BillboardSprites[id].Rotation = Vector3.Zero;
        BillboardSprites[id].Scale = Vector3.One * size;

        BillboardSprites[id].Color = Color.White;
        BillboardSprites[id].BlendMode = Blend.InverseSourceAlpha;

        return id;
    }

    protected int GameBillboardSpriteAdd( string texture , Vector3 pos , float size , Blend blend_mode )
    {
        int id = GameBillboardSpriteAdd( texture , pos , size );

        if ( id != -1 )
        {
            BillboardSprites[ id ].BlendMode = blend_mode;
        }

        return id;
    }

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
        int id = GamePlaneSpriteAdd( texture , pos , size );

        if ( id != -1 )
        {
            BillboardSprites[ id ].BlendMode = blend_mode;
        }

        return id;
    }

    protected float GameBillboardSpriteAlphaGet(int sprite_id)
    {
        float alpha = (float)BillboardSprites[sprite_id].Color.A / 255.0f;
        return alpha;
    }

    protected void GameBillboardSpriteAlphaSet(int sprite_id, float alpha)
    {
        // Setting alpha also resets RGB to white, so any tint from ColorSet is lost. 0.5 becomes
        // 127. Values outside 0..1 do not fit a byte.
        BillboardSprites[sprite_id].Color = new Color((byte)255, (byte)255, (byte)255, (byte)(alpha * 255.0f));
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

    protected void GameBillboardSpriteSizeAdd( int sprite_id , float size )
    {
        BillboardSprites[ sprite_id ].Scale += Vector3.One * size;
    }

    protected float GameBillboardSpriteSizeGet(int sprite_id)
    {
        // Reports X only. After ScaleSet with unequal axes, this does not describe the other two
        // axes.
        return BillboardSprites[sprite_id].Scale.X;
    }

    protected void GameBillboardSpriteSizeSet(int sprite_id, float size)
    {
        BillboardSprites[sprite_id].Scale = Vector3.One * size;
    }

    protected bool GameBillboardSpriteVisible( int sprite_id )
    {
        return BillboardSprites[sprite_id].bVisible;
    }

    protected int GameScreenSpriteAdd(string texture, Vector2 pos, float size)
    {
        if( ScreenSpriteCount >= ScreenSpriteMax )
        {
            return -1;
        }

        int id;
        Texture2D tex;

        id = ScreenSpriteCount++;

        tex = Content.Load<Texture2D>(texture);

        ScreenSprites[id].bAdditive = false;
        // Unlike billboards, screen sprites start hidden and must be shown explicitly.
        ScreenSprites[id].bVisible = false;
        ScreenSprites[id].Texture = tex;

        ScreenSprites[id].Position = pos;
        ScreenSprites[id].Rotation = 0.0f;
        // The source rectangle covers the whole texture until RectangleSet narrows it.
        ScreenSprites[id].Rect = new Rectangle(0, 0, tex.Width, tex.Height);
        ScreenSprites[id].Scale = new Vector2(size, size);

        ScreenSprites[id].Color = Color.White;

        return id;
    }

    protected float GameScreenSpriteAlphaGet(int sprite_id)
    {
        float alpha = (float)(ScreenSprites[sprite_id].Color.A) / 255.0f;

        return alpha;
    }

    protected void GameScreenSpriteAlphaSet(int sprite_id, float alpha)
    {
        // Same as the billboard version: the colour goes back to white, and alpha outside 0..1
        // does not fit a byte.
        ScreenSprites[sprite_id].Color = new Color((byte)255, (byte)255, (byte)255, (byte)(alpha * 255.0f));
    }

    protected Vector2 GameScreenSpriteImageSize(int sprite_id)
    {
        Vector2 size = new Vector2(ScreenSprites[sprite_id].Texture.Width, ScreenSprites[sprite_id].Texture.Height);
        return size;
    }

    protected Vector2 GameScreenSpritePositionGet(int sprite_id)
    {
        Vector2 pos = ScreenSprites[sprite_id].Position;
        return pos;
    }

    protected void GameScreenSpritePositionSet(int sprite_id, Vector2 pos)
    {
        ScreenSprites[sprite_id].Position = pos;
    }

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

    protected bool GameInputGetButton(Buttons button)
    {
        if( bActivePlayer == true )
        {
            // check the current state
            if( GamePad.GetState(ActivePlayer).IsButtonDown(button) == true )
            {
                // if the button's the same as last time...
                if( LastGamePadState[0].IsButtonDown(button) == true )
                {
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

    protected float GameMathRotateFloatTo( float src_value , float dst_value )
    {
        float delta;

        // Returns the signed shortest step from src_value to dst_value, in degrees. For example,
        // src 350 and dst 10 give 10 + 360 - 350 = 20, and src 10 and dst 350 give 350 - 370 =
        // -20. Only one 360 correction is applied, so inputs must lie within one turn of each
        // other. The result is never wrapped back into 0..360.
        if (src_value - dst_value > 180.0f )
        {
            delta = dst_value + 360.0f - src_value;
        }
        else if (src_value - dst_value < -180.0f )
        {
            delta = dst_value - ( src_value + 360.0f );
        }
        else
        {
            delta = dst_value - src_value;
        }

        return delta;
    }

    protected Vector3 GameMathRotateVectorGet( Vector3 dir )
    {
        dir.Normalize();

        // calculate angle
        float angle = (float)Math.Atan2( dir.X , dir.Z );
        angle = MathHelper.ToDegrees( angle );

        Vector3 rot = new Vector3( 0.0f , angle , 0.0f );

        return rot;
    }

    protected Vector3 GameMathRotateVectorTo( Vector3 src_rot , Vector3 dst_rot , float delta )
    {
        // delta is the fraction of the remaining turn applied this call. 1 lands exactly on
        // dst_rot, and 0.5 covers half the shortest arc.
        src_rot.X += GameMathRotateFloatTo(src_rot.X, dst_rot.X) * delta;
        src_rot.Y += GameMathRotateFloatTo(src_rot.Y, dst_rot.Y) * delta;
        src_rot.Z += GameMathRotateFloatTo(src_rot.Z, dst_rot.Z) * delta;

        return src_rot;
    }

    protected Vector3 GameMathWorldToScreen(Vector3 world_pos)
    {
        Vector3 eye_pos;

        // World is the identity, so world_pos must already be in world space. The returned Z is
        // depth, from 0 at the near plane to 1 at the far plane. Points behind the camera still
        // project, with Z outside that range.
        eye_pos = graphics.GraphicsDevice.Viewport.Project( world_pos , GameProjMatrix , GameViewMatrix , Matrix.Identity);

        return eye_pos;
    }

    protected int GameModelAdd( string model_path )
    {
        // The id is taken from GameEngineModelCount with no capacity check against GameModels. The
        // specular ratio starts at 0.
        int id = GameEngineModelCount ++;

        GameModels[ id ].m = Content.Load<Model>( model_path );
        GameModels[ id ].specular_ratio = 0.0f;

        return id;
    }
    #endregion
}
}
