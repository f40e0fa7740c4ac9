// Stand-in for the game's own types that the plug-in uses.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Landfall.TABS
{
    public class Unit : MonoBehaviour
    {
        public float health = 100f;
        public Vector3 velocity;
    }

    public class Explosion : MonoBehaviour
    {
        public enum ForceDirection
        {
            Outwards
        }

        public float damage;
        public float radius;
        public float force;
        public ForceDirection forceDirection;
        public int layerMask;
        public bool ignoreRoot;
        public bool ignoreTeamMates;
        public float minMassCap;
        public UnityEvent explodeEvent;

        // Hurts and pushes out each unit within the radius.
        public void Explode()
        {
            explodeEvent.Invoke();
            int hit = 0;
            foreach (Unit u in FindObjectsOfType<Unit>())
            {
                Vector3 d = u.transform.position + transform.position * -1f;
                if (d.magnitude <= radius)
                {
                    u.health -= damage;
                    u.velocity += d * (d.magnitude > 0f ? force / d.magnitude : 0f);
                    hit++;
                }
            }
            Console.WriteLine(FormattableString.Invariant($"{Engine.time:F2}s {gameObject.name} at {transform.position} scale {transform.localScale}: damage {damage}, force {force}, {hit} hit"));
        }
    }

    public class ObjectException : MonoBehaviour
    {
    }

    public class ExplosionEffect : MonoBehaviour
    {
    }
}
