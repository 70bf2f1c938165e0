/*
 * Contracts between components: damageable enemies, gravity sources queried for acceleration at a
 * point, destroyable planets, a player body whose velocity can be read, added to or ended,
 * launchable projectiles given the owner's velocity, and a run reset hook.
 */
using UnityEngine;

namespace Mirarix
{
    public interface IEnemy
    {
        bool IsAlive { get; }
        void ReceiveDamage(float damage);
    }

    public interface IGravitySource
    {
        Vector3 Position { get; }
        Vector3 AccelerationAt(Vector3 position);
    }

    public interface IPlanet
    {
        bool IsAlive { get; }
        void DestroyPlanet();
    }

    public interface IPlayerBody
    {
        Vector3 Velocity { get; }
        void AddVelocity(Vector3 change);
        void Kill();
    }

    public interface IProjectile
    {
        void Launch(Vector3 position, Vector3 direction, Vector3 ownerVelocity);
    }

    public interface IRunReset
    {
        void ResetRun();
    }
}
