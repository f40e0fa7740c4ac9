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
                // Each key press starts its own chain, so overlapping presses run at the same
                // time.
                StartCoroutine(nukechain());
            }
        }

        private IEnumerator nukechain()
        {
            // Positions are taken once at the start, so units that move later do not shift later
            // blasts.
            List<Vector3> l = findspots();
            foreach (Vector3 m in l)
            
            {
                blastat(m);
                // A delay of zero or less fires every blast in the same frame.
                if (delaybetweenexplosions.Value > 0f)
                {
                    yield return new WaitForSeconds(delaybetweenexplosions.Value);
                }
            }
        }

        private List<Vector3> findspots()
        {
            List<Vector3> k = new List<Vector3>();

            Unit[] l = FindObjectsOfType<Unit>();
            if (l.Length != 0)
            {
                // The count is capped at the configured maximum: with 100 units and a maximum of
                // 40, the first 40 returned are used. Null entries are skipped, and a maximum of
                // zero or less gives no spots.
                for (int m = Mathf.Min(l.Length, maxexplosions.Value), n = 0; n < m; n++)
                {
                    if (l[n] != null)
                    {
                        k.Add(l[n].transform.position);
                    }
                }
            }
            else
            {
                // With no units there are never more than 12 spots, even if the maximum is higher.
                for (int o = Mathf.Min(12, maxexplosions.Value), p = 0; p < o; p++)
                {
                    k.Add(randomgroundspot(fallbackspreadradius.Value));
                }
            }

            return k;
        }

        private Vector3 randomgroundspot(float radius)
        {
            // The ray is cast from height 200 downward for 1000 units against the Map layer. A hit
            // lands 1 unit above the ground, and a miss falls back to y = 1.
            Vector3 k = new Vector3(UnityEngine.Random.Range(-radius, radius), 200f, UnityEngine.Random.Range(-radius, radius));
            int l = LayerMask.GetMask(new string[] { "Map" });
            RaycastHit m;
            if (Physics.Raycast(k, Vector3.down, out m, 1000f, l))
            {
                return m.point + Vector3.up;
            }
            return new Vector3(k.x, 1f, k.z);
        }

        private void blastat(Vector3 spot)
        {
            GameObject k = findeffect();
            GameObject l;
            Explosion m;
            if (k != null)
            {
                l = Instantiate(k, spot, Quaternion.identity);
                l.name = "zeronukeexplosion";
                // The scale is relative to the default radius of 6: radius 6 gives scale 1, radius
                // 12 gives scale 2.
                l.transform.localScale = Vector3.one * (explosionradius.Value / 6f);

                m = l.GetComponentInChildren<Explosion>();
                if (m == null)
                {
                    m = l.AddComponent<Explosion>();
                }

                // DestroyImmediate removes these components now rather than at the end of the
                // frame, so they are gone before Explode runs below.
                ObjectException[] s = m.GetComponents<ObjectException>();
                foreach (ObjectException u in s)
                {
                    DestroyImmediate(u);
                }
                ExplosionEffect[] t = m.GetComponents<ExplosionEffect>();
                foreach (ExplosionEffect v in t)
                {
                    DestroyImmediate(v);
                }
            }
            else
            {
                l = new GameObject("zeronukeexplosion");
                l.transform.position = spot;
                m = l.AddComponent<Explosion>();
            }

            // This pass only pushes units, with zero damage. The damage comes from a second,
            // force-free explosion at the same spot, so units are flung first and hurt later.
            m.damage = 0f;
            m.radius = explosionradius.Value;
            m.force = explosionforce.Value;
            m.forceDirection = Explosion.ForceDirection.Outwards;
            m.layerMask = -1;
            m.ignoreRoot = false;
            m.ignoreTeamMates = false;
            m.minMassCap = 1f;

            fillemptyevents(m);

            m.Explode();

            Destroy(l, 2f);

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
            // The delay is read when the wait starts, so a config change made before then takes
            // effect.
            yield return new WaitForSeconds(damagedelay.Value);
            dodamageonlyexplosion(spot);
        }

        private void dodamageonlyexplosion(Vector3 spot)
        {
            GameObject l = new GameObject("zeronukedamageonly");
            l.transform.position = spot;

            Explosion n = l.AddComponent<Explosion>();
            n.damage = explosiondamage.Value;
            n.radius = explosionradius.Value;
            n.force = 0f;
            n.forceDirection = Explosion.ForceDirection.Outwards;
            n.layerMask = -1;
            n.ignoreRoot = false;
            n.ignoreTeamMates = false;

            fillemptyevents(n);

            n.Explode();
            Destroy(l, 0.1f);
        }

        private static GameObject findeffect()
        {
            if (effectobject != null)
            {
                return effectobject;
            }
            // A failed search is not cached, so it runs again on every blast until a match turns
            // up.
            Explosion[] l = Resources.FindObjectsOfTypeAll<Explosion>();
            foreach (Explosion m in l)
            {
                if (m != null && m.gameObject != null && m.gameObject.name == effectname)
                {
                    effectobject = m.gameObject;
                    return effectobject;
                }
            }
            return null;
        }

        private void fillemptyevents(Explosion explosion)
        {
            FieldInfo[] l = typeof(Explosion).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo m in l)
            {
                // Any UnityEvent-typed field on the Explosion that is still null gets a fresh
                // empty instance before Explode runs. Fields that already hold an event, such as
                // those copied from the prefab, are left as they are.
                if (typeof(UnityEventBase).IsAssignableFrom(m.FieldType) && m.GetValue(explosion) == null)
                {
                    m.SetValue(explosion, Activator.CreateInstance(m.FieldType));
                }
            }
        }
    }
}
