/*
 * Forwards damage to a receiver implementing IEnemy and returns true only when that hit kills it.
 */
using UnityEngine;

namespace Mirarix
{
    [RequireComponent(typeof(Collider))] public sealed class DamageHitbox : MonoBehaviour
    {
        public MonoBehaviour Receiver;
        public bool Apply(float damage)
        {
            if(!Receiver || Receiver is not IEnemy enemy || !enemy.IsAlive)return false;
            enemy.ReceiveDamage(damage); return !enemy.IsAlive;
        }
    }
}
