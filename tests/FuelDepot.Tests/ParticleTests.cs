/*
 * Each test empties a particle system from an action run after a frame's Update, adds entries by
 * hand, steps it once directly and checks which entries remain. A live entry must survive when an
 * expired slot is filled from the last entry.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace FuelDepot.Tests
{
    // The particle and shot loops, which expire by moving the last live one into the freed slot.
    public class ParticleTests : DrivenGame
    {
        [Fact]
        public void ExpiringParticlesKeepTheLiveOne()
        {
            Hold("");
            Then(() =>
            {
                GameEngineParticleSystem ps = ParticleSystem[ExplosionParticleId];
                ps.ParticleCount = 0;
                GameParticleSystemParticleAdd(ExplosionParticleId, Vector3.Zero, Vector3.Zero, Color.White, 0.01f, 1);
                GameParticleSystemParticleAdd(ExplosionParticleId, Vector3.Zero, Vector3.Zero, Color.White, 1.0f, 2);
                GameParticleSystemParticleAdd(ExplosionParticleId, Vector3.Zero, Vector3.Zero, Color.White, 0.01f, 3);
                // Entries 0 and 2 both expire at 0.02. When slot 0 is filled from the last entry,
                // that entry is dead too, so the survivor tagged 2 must end at index 0 with 1.0 -
                // 0.02 = 0.98 life.
                GameParticleSystemUpdate(0.02f);

                Assert.Equal(1, ps.ParticleCount);
                Assert.Equal(2, ps.ParticleTag[0]);
                Assert.Equal(0.98f, ps.ParticleLife[0], 3);
            });
            Play();
        }

        [Fact]
        public void ShotsThatHitDropNoOtherLiveShot()
        {
            Vector3 free_shot = new Vector3(0, 100, 0);
            NewGame();
            Then(() =>
            {
                Place(0, new Vector3(0, 0, -3000));
                Place(1, new Vector3(3000, 0, 0));
                ParticleSystem[ProjectileParticleId].ParticleCount = 0;
                // The first and third shots sit on the placed enemies and the middle one hits
                // nothing; the step uses a time of zero.
                GameParticleSystemParticleAdd(ProjectileParticleId, new Vector3(0, 0, -3000), Vector3.Zero, Color.White, 3.0f, PlayerObjectId);
                GameParticleSystemParticleAdd(ProjectileParticleId, new Vector3(0, 3000, 0), free_shot, Color.White, 3.0f, PlayerObjectId);
                GameParticleSystemParticleAdd(ProjectileParticleId, new Vector3(3000, 0, 0), Vector3.Zero, Color.White, 3.0f, PlayerObjectId);
                GameUpdateProjectile(0.0f);

                Assert.False(GameObjectVisible(EnemyObjectId[0]));
                Assert.False(GameObjectVisible(EnemyObjectId[1]));
                Assert.Equal(1, ParticleSystem[ProjectileParticleId].ParticleCount);
                // The free shot is the only one with a velocity, so it identifies the survivor
                // whichever slot it ends in.
                Assert.Equal(free_shot, ParticleSystem[ProjectileParticleId].ParticleVelocity[0]);
                Assert.Equal(3, PlayerProjectileCount);
            });
            Play();
        }
    }
}
