/*
 * On a configurable key press, this plugin sets off a chain of explosions, one per spot, at unit
 * positions or at random ground spots when no units exist. Each spot gets two explosions. The
 * first pushes units away and does no damage; it is built from a cached effect prefab, or from a
 * bare object if no prefab is found. The second does damage only at the same spot, either at once
 * or after a delay coroutine, so units can be flung before they are hurt. Config values are read
 * each time they are used, so edits apply to the next blast.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.Events;

namespace zeronuke
{
    [BepInPlugin("tabs.lanretro.zero", "Zero", "1.3.0")]
    public class thebigredbutton : BaseUnityPlugin
    {
        private ConfigEntry<KeyCode> nukekey;
        private ConfigEntry<int> maxexplosions;
        private ConfigEntry<float> explosionradius;
        private ConfigEntry<float> explosiondamage;
        private ConfigEntry<float> explosionforce;
        private ConfigEntry<float> delaybetweenexplosions;
        private ConfigEntry<float> fallbackspreadradius;
        private ConfigEntry<float> damagedelay;

        private const string effectname = "E_ExplosionGrenade";
        private static GameObject effectobject;   // cached

        private void Awake()
        {
            nukekey = Config.Bind("general", "nukekey", KeyCode.F9, "the key that triggers the nuke");
            maxexplosions = Config.Bind("general", "maxexplosions", 40, "the max explosions per nuke. the actual end amount depends on units in area that can be exploded");
            explosionradius = Config.Bind("boom", "explosionradius", 6f, "size of each explosion");
            explosiondamage = Config.Bind("boom", "explosiondamage", 150f, "the base damage that is done by each explosion");
            explosionforce = Config.Bind("boom", "explosionforce", 40f, "knockback force of each explosion at base");
            delaybetweenexplosions = Config.Bind("general", "delaybetweenexplosions", 0.08f, "seconds between each explosion (delay)");
            fallbackspreadradius = Config.Bind("general", "fallbackspreadradius", 30f, "spread used if ZERO units are there");
            damagedelay = Config.Bind("boom", "damagedelay", 0.5f, "seconds between the knockback happening and the damage actually happening. set higher than 0 if you want them to get flung first");
        }

        private void Update()
        {
            if (Input.GetKeyDown(nukekey.Value))
            {
                // each press starts its own coroutine, so pressing again while a chain is running
                // makes the two chains overlap.
                StartCoroutine(nukechain());
            }
        }

        private IEnumerator nukechain()
        {
            foreach (Vector3 spot in findspots())
            {
                blastat(spot);
                // with a delay of zero or less the loop never yields, so every blast in the chain
                // fires in the same frame.
                if (delaybetweenexplosions.Value > 0f)
                {
                    yield return new WaitForSeconds(delaybetweenexplosions.Value);
                }
            }
        }

        private List<Vector3> findspots()
        {
            List<Vector3> spots = new List<Vector3>();

            Unit[] units = FindObjectsOfType<Unit>();
            if (units.Length != 0)
            {
                // takes the first min(units, maxexplosions) units in FindObjectsOfType order; 100
                // units with maxexplosions 40 gives 40 spots. null entries are skipped, not
                // replaced, so the result can be shorter, and maxexplosions of zero or less gives
                // no spots.
                for (int count = Mathf.Min(units.Length, maxexplosions.Value), i = 0; i < count; i++)
                {
                    if (units[i] != null)
                    {
                        spots.Add(units[i].transform.position);
                    }
                }
            }
            else
            {
                // the fallback count is capped at 12 whatever maxexplosions says: 40 gives 12
                // random spots, while 5 gives 5.
                for (int count = Mathf.Min(12, maxexplosions.Value), i = 0; i < count; i++)
                {
                    spots.Add(randomgroundspot(fallbackspreadradius.Value));
                }
            }

            return spots;
        }

        private Vector3 randomgroundspot(float radius)
        {
            // picks x and z in a square of half-width radius around the world origin, then casts
            // down from height 200 for up to 1000 units against the "Map" layer only.
            Vector3 start = new Vector3(UnityEngine.Random.Range(-radius, radius), 200f, UnityEngine.Random.Range(-radius, radius));
            if (Physics.Raycast(start, Vector3.down, out RaycastHit hit, 1000f, LayerMask.GetMask("Map")))
            {
                // lifts the spot one unit above the ground hit; on a miss the spot is placed at
                // height 1 instead.
                return hit.point + Vector3.up;
            }
            return new Vector3(start.x, 1f, start.z);
        }

        private void blastat(Vector3 spot)
        {
            GameObject prefab = findeffect();
            GameObject blast;
            Explosion explosion;
            if (prefab != null)
            {
                blast = Instantiate(prefab, spot, Quaternion.identity);
                blast.name = "zeronukeexplosion";
                // scales the prefab relative to the default radius of 6, so a radius of 12 gives a
                // scale of 2.
                blast.transform.localScale = Vector3.one * (explosionradius.Value / 6f);

                explosion = blast.GetComponentInChildren<Explosion>();
                if (explosion == null)
                {
                    explosion = blast.AddComponent<Explosion>();
                }

                // DestroyImmediate removes these components right away, before Explode runs later
                // in this same call; a plain Destroy would only take effect at the end of the
                // frame.
                foreach (ObjectException exception in explosion.GetComponents<ObjectException>())
                {
                    DestroyImmediate(exception);
                }
                foreach (ExplosionEffect effect in explosion.GetComponents<ExplosionEffect>())
                {
                    DestroyImmediate(effect);
                }
            }
            else
            {
                blast = new GameObject("zeronukeexplosion");
                blast.transform.position = spot;
                explosion = blast.AddComponent<Explosion>();
            }

            // this pass carries force only. layerMask -1 covers every layer, and teammates and the
            // root are not ignored.
            explosion.damage = 0f;
            explosion.radius = explosionradius.Value;
            explosion.force = explosionforce.Value;
            explosion.forceDirection = Explosion.ForceDirection.Outwards;
            explosion.layerMask = -1;
            explosion.ignoreRoot = false;
            explosion.ignoreTeamMates = false;
            explosion.minMassCap = 1f;

            fillemptyevents(explosion);

            explosion.Explode();

            // the object holding the force pass is removed after 2 seconds.
            Destroy(blast, 2f);

            if (damagedelay.Value > 0f)
            {
                StartCoroutine(delayeddamage(spot));
            }
            else
            {
                dodamageonlyexplosion(spot);
            }
        }

        private IEnumerator delayeddamage(Vector3 spot)
        {
            yield return new WaitForSeconds(damagedelay.Value);
            dodamageonlyexplosion(spot);
        }

        private void dodamageonlyexplosion(Vector3 spot)
        {
            GameObject blast = new GameObject("zeronukedamageonly");
            blast.transform.position = spot;

            Explosion explosion = blast.AddComponent<Explosion>();
            explosion.damage = explosiondamage.Value;
            explosion.radius = explosionradius.Value;
            // this pass has zero force, so it only deals damage; its object is removed after 0.1
            // seconds.
            explosion.force = 0f;
            explosion.forceDirection = Explosion.ForceDirection.Outwards;
            explosion.layerMask = -1;
            explosion.ignoreRoot = false;
            explosion.ignoreTeamMates = false;

            fillemptyevents(explosion);

            explosion.Explode();
            Destroy(blast, 0.1f);
        }

        private static GameObject findeffect()
        {
            // the cache is static and shared. If the cached object is destroyed, Unity's null
            // check fails and the search runs again.
            if (effectobject != null)
            {
                return effectobject;
            }
            // FindObjectsOfTypeAll also returns inactive objects and loaded assets, so the prefab
            // can be found even when it is not in the scene. The first name match wins, and null
            // sends blastat down the bare object path.
            foreach (Explosion explosion in Resources.FindObjectsOfTypeAll<Explosion>())
            {
                if (explosion != null && explosion.gameObject != null && explosion.gameObject.name == effectname)
                {
                    effectobject = explosion.gameObject;
                    return effectobject;
                }
            }
            return null;
        }

        private void fillemptyevents(Explosion explosion)
        {
            // any UnityEvent-typed field still null on this Explosion gets a fresh instance from
            // its parameterless constructor, so Explode sees empty events rather than null ones.
            foreach (FieldInfo field in typeof(Explosion).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (typeof(UnityEventBase).IsAssignableFrom(field.FieldType) && field.GetValue(explosion) == null)
                {
                    field.SetValue(explosion, Activator.CreateInstance(field.FieldType));
                }
            }
        }
    }
}
