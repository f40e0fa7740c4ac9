/*
 * Drives the thebigredbutton plug-in through the stub engine: each test writes config text, loads
 * the plug-in, presses a key, steps frames and checks the blasts and units. Engine, Input and the
 * object list are static, so every test goes through Load, which clears them first.
 */
using System.IO;
using System.Linq;
using Landfall.TABS;
using UnityEngine;
using Xunit;
using zeronuke;

public class PluginTests
{
    /// <summary>
    /// The stub plug-in base reads BepInEx/config/ plus the GUID plus .cfg, so this must match the
    /// plug-in's GUID.
    /// </summary>
    private const string cfg = "BepInEx/config/tabs.lanretro.zero.cfg";

    // Empties the world, writes the settings, loads the plug-in and puts a unit at each height.
    private static Unit[] Load(string settings, params float[] units)
    {
        Engine.Clear();
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(cfg, settings);
        new GameObject("loader").AddComponent<thebigredbutton>();
        foreach (float y in units)
        {
            new GameObject("unit").AddComponent<Unit>().transform.position = Vector3.up * y;
        }
        return Object.FindObjectsOfType<Unit>();
    }

    private static Explosion[] Press(KeyCode key)
    {
        Input.Press(key);
        // Update sees the key in this step; the press is cleared when the step ends.
        Engine.Step(0.25f);
        return Object.FindObjectsOfType<Explosion>();
    }

    [Fact]
    public void FirstLoadWritesDefaultsAndNextLoadUsesEdits()
    {
        Load("");
        Assert.Equal(new[] { "nukekey = F9", "maxexplosions = 40", "delaybetweenexplosions = 0.08", "fallbackspreadradius = 30", "explosionradius = 6", "explosiondamage = 150", "explosionforce = 40", "damagedelay = 0.5" }, File.ReadAllLines(cfg).Where(l => l.Contains('=')));
        Load(File.ReadAllText(cfg).Replace("F9", "F10"), 0f);
        Assert.Empty(Press(KeyCode.F9));
        Assert.Single(Press(KeyCode.F10));
    }

    [Fact]
    public void KeyPushesEachUnitThenHurtsItLater()
    {
        Unit[] units = Load("[general]\nmaxexplosions = 2\ndelaybetweenexplosions = 0.25", 0f, 3f, 20f);
        Assert.Single(Press(KeyCode.F9));
        Engine.Step(0.25f);
        // Force 40 pushes the unit at 0 down and the one at 3 up, with no damage yet.
        Assert.Equal(new[] { -40f, 40f, 0f, 100f, 100f, 100f }, units.Select(u => u.velocity.y).Concat(units.Select(u => u.health)));
        Engine.Step(0.5f);
        // Two 150 hits each: 100 - 300 = -200; the unit at 20 is untouched.
        Assert.Equal(new[] { -200f, -200f, 100f }, units.Select(u => u.health));
        Load("[general]\nmaxexplosions = 0", 0f);
        Assert.Empty(Press(KeyCode.F9));
        units = Load("[general]\ndelaybetweenexplosions = 0\n[boom]\ndamagedelay = 0", 0f, 3f);
        Press(KeyCode.F9);
        Assert.Equal(-200f, units[0].health);
    }

    [Fact]
    public void EmptyFieldBlastsAboveTheMapGround()
    {
        Load("[general]\ndelaybetweenexplosions = 0\nfallbackspreadradius = 4");
        new GameObject("map") { layer = 1 }.transform.position = Vector3.up * 2f;
        Explosion[] blasts = Press(KeyCode.F9);
        // Height 3 is 1 above the map at 2; 6.41 just exceeds sqrt(4² + 4² + 3²) = 6.40.
        Assert.Equal(12, blasts.Length);
        Assert.All(blasts, e => Assert.True(e.transform.position.y == 3f && e.transform.position.magnitude < 6.41f));
        Load("[general]\nmaxexplosions = 3\ndelaybetweenexplosions = 0");
        // The roof stays on layer 0, and the blasts still stand at height 1, as with no ground.
        new GameObject("roof").transform.position = Vector3.up * 50f;
        Assert.Equal(new[] { 1f, 1f, 1f }, Press(KeyCode.F9).Select(e => e.transform.position.y));
    }

    [Fact]
    public void PushBlastsCopyTheGameEffect()
    {
        Load("[boom]\nexplosionradius = 12", 0f);
        GameObject effect = new GameObject("E_ExplosionGrenade");
        effect.AddComponent<Explosion>();
        effect.AddComponent<ObjectException>();
        effect.AddComponent<ExplosionEffect>();
        // Index 0 is the template's own Explosion, made earlier, so index 1 is the first copy.
        GameObject copy = Press(KeyCode.F9)[1].gameObject;
        Assert.Equal(new object[] { "zeronukeexplosion", 2f, 1, 3 }, new object[] { copy.name, copy.transform.localScale.x, copy.GetComponents<MonoBehaviour>().Length, effect.GetComponents<MonoBehaviour>().Length });
        // Reloading clears the template, so the lone blast keeps scale one.
        Load("[boom]\nexplosionradius = 12", 0f);
        Assert.Equal(Vector3.one, Press(KeyCode.F9).Single().transform.localScale);
    }
}
