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
