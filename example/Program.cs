// Plays the host's part: lays the field, loads the plug-in and presses keys.
using System;
using System.Linq;
using Landfall.TABS;
using UnityEngine;
using zeronuke;

// The map object on the Map layer at height 2 is the ground Physics.Raycast can hit.
new GameObject("map") { layer = LayerMask.NameToLayer("Map") }.transform.position = Vector3.up * 2f;
GameObject effect = new GameObject("E_ExplosionGrenade");
effect.AddComponent<Explosion>();
effect.AddComponent<ObjectException>();
effect.AddComponent<ExplosionEffect>();
// Each argument is one unit as x,y,z; float.Parse reads it in the current culture and throws on a
// malformed number.
foreach (float[] p in args.Select(a => a.Split(',').Select(float.Parse).ToArray()))
{
    new GameObject("unit").AddComponent<Unit>().transform.position = new Vector3(p[0], p[1], p[2]);
}
new GameObject("plugin").AddComponent<thebigredbutton>();
for (string line; (line = Console.ReadLine()) != null;)
{
    if (!Enum.TryParse(line, out KeyCode key))
    {
        Console.WriteLine("no such key: " + line);
        continue;
    }
    Input.Press(key);
    // 600 steps of 1/60 s run 10 s of game time, so timed routines within that span run before the
    // print.
    for (int frame = 0; frame < 600; frame++)
    {
        Engine.Step(1f / 60f);
    }
    foreach (Unit u in UnityEngine.Object.FindObjectsOfType<Unit>())
    {
        Console.WriteLine($"unit at {u.transform.position}: health {u.health}, velocity {u.velocity}");
    }
}
