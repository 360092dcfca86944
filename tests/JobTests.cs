// One short test a job, each on the example's scene run by the stand-in's frames.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PathLibrary;
using UnityEngine;
using Xunit;

// The tests share one static scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests {
    StringWriter log = new StringWriter();

    PathControlElrovia Scene(bool auto) {
        System.Console.SetOut(log);
        return Program.BuildScene(auto);
    }

    static void Run(float seconds, System.Action eachFrame = null) {
        for (int i = 0; i < seconds * 30; i++) {
            Engine.Step(1f / 30);
            if (eachFrame != null) eachFrame();
        }
    }

    // Without a seeker type the controller logs and leaves; with one it is Instance.
    [Fact]
    public void StartUpNeedsASeekerTypeAndMakesTheControllerInstance() {
        PathControlElrovia control = Scene(false);
        control.seekerType = null;
        Run(0.1f);
        Assert.Contains("Error: No seeker type given", log.ToString());
        Assert.DoesNotContain(Engine.Draws, d => d.StartsWith("Texture"));
        control = Scene(false);
        Run(0.1f);
        Assert.Same(control, PathControlElrovia.Instance);
    }

    // Opaque and centred for 4 s, fading for about 1 s, then gone.
    [Fact]
    public void SplashIsOpaqueThenFadesThenGoes() {
        PathControlElrovia control = Scene(false);
        Texture2D splash = control.licenseSplash;
        Run(2);
        Assert.Equal(new[] {
            "Texture background " + new Rect(0, 0, Screen.width, Screen.height) + " alpha 1",
            "Texture license splash " + new Rect((Screen.width - splash.width) / 2f, (Screen.height - splash.height) / 2f, splash.width, splash.height) + " alpha 1"
        }, Engine.Draws.Where(d => d.StartsWith("Texture")));
        Run(2.5f);
        float alpha = float.Parse(Engine.Draws.First(d => d.StartsWith("Texture")).Split(' ').Last(), System.Globalization.CultureInfo.InvariantCulture);
        Assert.InRange(alpha, 0.01f, 0.99f);
        Run(0.7f);
        Assert.DoesNotContain(Engine.Draws, d => d.StartsWith("Texture"));
    }

    // The nine auto destinations in world space, as the controller holds them after Awake.
    static List<Vector3> AutoDestinations(PathControlElrovia control) {
        System.Collections.ArrayList local = (System.Collections.ArrayList)typeof(PathControlElrovia)
            .GetField("autodestinations", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(control);
        return local.Cast<Vector3>().Select(p => control.transform.TransformPoint(p)).ToList();
    }

    static Camera ViewOf(PathSeekerElrovia seeker) {
        return (Camera)seeker.GetComponentInChildren(typeof(Camera));
    }

    // In auto mode one bot appears per autoSpawnDelay at an auto destination in world space, maxBots in all.
    [Fact]
    public void AutoSpawnMakesMaxBotsOnePerDelayAtAutoDestinations() {
        PathControlElrovia control = Scene(true);
        control.transform.position = new Vector3(1, 0, -1);
        Dictionary<PathSeekerElrovia, float> spawned = new Dictionary<PathSeekerElrovia, float>();
        Run((control.maxBots + 2) * control.autoSpawnDelay, () => {
            foreach (PathSeekerElrovia bot in Program.Seekers().Where(b => !spawned.ContainsKey(b))) {
                spawned[bot] = Time.time;
                Assert.Contains(bot.transform.position.ToString(), AutoDestinations(control).Select(p => p.ToString()));
            }
        });
        Assert.Equal(control.maxBots, spawned.Count);
        float[] times = spawned.Values.ToArray();
        for (int i = 1; i < times.Length; i++) Assert.Equal(control.autoSpawnDelay, times[i] - times[i - 1], 1);
    }

    // Every pair of seekers ignores collisions; a killed seeker leaves the registry and the scene.
    [Fact]
    public void SeekersRegisterIgnoringEachOtherAndLeaveWhenKilled() {
        PathControlElrovia control = Scene(false);
        Run(0.1f);
        List<PathSeekerElrovia> seekers = Program.Seekers();
        Assert.True(Physics.GetIgnoreCollision(seekers[0].collider, seekers[1].collider));
        seekers[0].Kill();
        Assert.DoesNotContain(seekers[0].gameObject, Engine.Objects);
        control.NextSeekerView();
        Assert.True(ViewOf(seekers[1]).enabled);
    }

    // ToggleArea swaps the area cameras and ends the seeker view.
    [Fact]
    public void ToggleAreaSwapsAreaCamerasAndEndsTheSeekerView() {
        PathControlElrovia control = Scene(false);
        Run(0.1f);
        control.ToggleArea();
        Assert.True(control.waypointCamera.enabled && !control.navmeshCamera.enabled);
        control.NextSeekerView();
        control.ToggleArea();
        Assert.True(control.navmeshCamera.enabled && !control.waypointCamera.enabled);
        Assert.False(ViewOf(Program.Seekers()[0]).enabled);
    }

    // The view goes through the seekers in turn and wraps round, with both area cameras off.
    [Fact]
    public void NextSeekerViewCyclesThroughTheSeekers() {
        PathControlElrovia control = Scene(false);
        Run(0.1f);
        List<PathSeekerElrovia> seekers = Program.Seekers();
        foreach (int viewed in new[] { 0, 1, 0 }) {
            control.NextSeekerView();
            Assert.Equal(seekers.Select((s, i) => i == viewed), seekers.Select(s => ViewOf(s).enabled));
            Assert.False(control.navmeshCamera.enabled || control.waypointCamera.enabled);
        }
    }

    [Fact]
    public void NextSeekerViewTwiceWithOneSeekerKeepsItsView() {
        PathControlElrovia control = Scene(false);
        Object.Destroy(Program.Seekers()[1].gameObject);
        Run(0.1f);
        control.NextSeekerView();
        control.NextSeekerView();
        Assert.True(ViewOf(Program.Seekers()[0]).enabled);
    }

    // Each seeker heads for the nodes of its first drawn route in turn and reaches the waypoint.
    [Fact]
    public void SeekersWalkTheirRouteNodeByNodeToTheWaypoint() {
        PathControlElrovia control = Scene(false);
        Vector3 waypoint = control.GetWaypointPosition();
        List<PathSeekerElrovia> seekers = Program.Seekers();
        List<string> firstRoute = null;
        Dictionary<PathSeekerElrovia, List<string>> headedFor = seekers.ToDictionary(s => s, s => new List<string>());
        Dictionary<PathSeekerElrovia, float> nearest = seekers.ToDictionary(s => s, s => float.MaxValue);
        Run(60, () => {
            if (firstRoute == null && Engine.Draws.Any(d => d.StartsWith("Line"))) firstRoute = Engine.Draws.ToList();
            foreach (PathSeekerElrovia s in seekers) {
                string from = "Line " + s.transform.position + " -> ", magenta = " " + Color.magenta;
                string line = Engine.Draws.FirstOrDefault(d => d.StartsWith(from) && d.EndsWith(magenta));
                string node = line == null ? null : line.Substring(from.Length, line.Length - from.Length - magenta.Length);
                if (node != null && (headedFor[s].Count == 0 || headedFor[s].Last() != node)) headedFor[s].Add(node);
                if (node != null && Time.time > 1) Assert.Equal(1f, s.animation["walk"].weight);
                nearest[s] = System.Math.Min(nearest[s], (waypoint - s.transform.position).magnitude);
            }
        });
        foreach (PathSeekerElrovia s in seekers) {
            Assert.True(headedFor[s].Count >= 3);
            for (int i = 1; i < headedFor[s].Count; i++) {
                Assert.Contains("Line " + headedFor[s][i - 1] + " -> " + headedFor[s][i] + " " + Color.white, firstRoute);
            }
            Assert.True(nearest[s] < s.arrivalRadius);
        }
    }

    // Once a bot has reached the waypoint in auto mode, a route to an auto destination is drawn.
    [Fact]
    public void BotsHeadOnFromTheWaypointToAutoDestinations() {
        PathControlElrovia control = Scene(true);
        Run(0.1f);
        List<string> toAutoDestinations = AutoDestinations(control).Select(p => " -> " + p + " " + Color.blue).ToList();
        bool arrived = false, headedOn = false;
        Run(60, () => {
            headedOn |= arrived && Engine.Draws.Any(d => toAutoDestinations.Any(d.EndsWith));
            arrived |= Program.Seekers().Any(s => (control.GetWaypointPosition() - s.transform.position).magnitude < s.arrivalRadius);
        });
        Assert.True(headedOn);
    }

    // With the waypoint in a node no connection reaches, the search fails and the seekers stay.
    [Fact]
    public void UnreachableWaypointFailsTheSearch() {
        PathControlElrovia control = Scene(false);
        Vector3 island = new Vector3(25, 0, 5);
        Control.Instance.GetNetwork(control.toggleNetworkName).AddNode("island", island, 3);
        control.waypointToFollow.transform.position = island;
        List<Vector3> start = Program.Seekers().Select(s => s.transform.position).ToList();
        Run(1);
        Assert.Contains("Error: Search failed", log.ToString());
        Assert.Equal(start, Program.Seekers().Select(s => s.transform.position));
    }

    [Fact]
    public void CallbacksFromAnotherSeekerAreIgnored() {
        Scene(false);
        Run(1);
        PathSeekerElrovia walker = Program.Seekers()[0];
        List<string> route = Engine.Draws.Where(d => d.EndsWith(" " + Color.white)).ToList();
        Seeker other = new Seeker(walker.transform.position, Vector3.zero, 0.01f, walker.radius, null, null, false, null);
        walker.OnSearchCompleted(other);
        walker.OnSearchFailed(other);
        walker.OnSeekerInvalidated(other);
        Engine.Step(1f / 30);
        Assert.Equal(3, log.ToString().Split("Not my seeker!").Length - 1);
        Assert.Equal(route, Engine.Draws.Where(d => d.EndsWith(" " + Color.white)));
    }

    // A shorter connection added while the seekers walk is taken at once.
    [Fact]
    public void NewConnectionInvalidatesTheRoute() {
        PathControlElrovia control = Scene(false);
        Run(1);
        NetworkAsset network = Control.Instance.GetNetwork(control.toggleNetworkName);
        NetworkNodeAsset next = network.GetNode("n10"), last = network.GetNode("n32");
        string shortcut = "Line " + next.AbsolutePosition + " -> " + last.AbsolutePosition + " " + Color.white;
        Assert.DoesNotContain(shortcut, Engine.Draws);
        network.Connect(next, last, 2);
        Engine.Step(1f / 30);
        Assert.Contains(shortcut, Engine.Draws);
    }

    // A seeker off the floor falls; below y = -20 it leaves, and its view goes back to the navmesh camera.
    [Fact]
    public void FallenSeekerIsRemoved() {
        PathControlElrovia control = Scene(false);
        PathSeekerElrovia faller = Program.Seekers()[0];
        faller.transform.position = new Vector3(-30, 0, 0);
        Run(0.1f);
        control.NextSeekerView();
        while (faller.transform.position.y > -19) Run(0.1f);
        Assert.Contains(faller.gameObject, Engine.Objects);
        Run(1);
        Assert.DoesNotContain(faller.gameObject, Engine.Objects);
        Assert.True(control.navmeshCamera.enabled);
        Assert.Single(Program.Seekers());
    }

    // A red wire sphere of the seeker's radius where it stands.
    [Fact]
    public void GizmoIsARedWireSphereOfTheRadius() {
        Scene(false);
        Run(0.1f);
        foreach (PathSeekerElrovia s in Program.Seekers()) {
            Assert.Contains(System.FormattableString.Invariant($"WireSphere {s.transform.position} radius {s.radius} {Color.red}"), Engine.Draws);
        }
    }

    // Caption and value on one line.
    [Fact]
    public void PropertyLabelDrawsCaptionAndValueOnOneLine() {
        Scene(false).PropertyLabel("Bots", 3);
        Assert.Equal("Label Bots | 3", Engine.Draws.Last());
    }
}
