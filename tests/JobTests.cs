// One short test a job of ../shared/JOBS.md, each on the example's scene run by the stand-in's frames.
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

    static Camera ViewOf(PathSeekerElrovia seeker) {
        return (Camera)seeker.GetComponentInChildren(typeof(Camera));
    }

    // Job 3: in auto mode one bot appears per autoSpawnDelay at an auto destination in world space, maxBots in all.
    [Fact]
    public void AutoSpawnMakesMaxBotsOnePerDelayAtAutoDestinations() {
        PathControlElrovia control = Scene(true);
        control.transform.position = new Vector3(1, 0, -1);
        Dictionary<PathSeekerElrovia, float> spawned = new Dictionary<PathSeekerElrovia, float>();
        Run((control.maxBots + 2) * control.autoSpawnDelay, () => {
            foreach (PathSeekerElrovia bot in Program.Seekers().Where(b => !spawned.ContainsKey(b))) {
                spawned[bot] = Time.time;
                System.Collections.ArrayList local = (System.Collections.ArrayList)typeof(PathControlElrovia)
                    .GetField("autodestinations", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(control);
                Assert.Contains(bot.transform.position.ToString(), local.Cast<Vector3>().Select(p => control.transform.TransformPoint(p).ToString()));
            }
        });
        Assert.Equal(control.maxBots, spawned.Count);
        float[] times = spawned.Values.ToArray();
        for (int i = 1; i < times.Length; i++) Assert.Equal(control.autoSpawnDelay, times[i] - times[i - 1], 1);
    }

    // Job 6: the view goes through the seekers in turn and wraps round, with both area cameras off.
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

    // Job 7: each seeker heads for the nodes of its first drawn route in turn and reaches the waypoint.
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
}
