// The host's part: builds the scene the two scripts run in and plays about a minute of it at 30
// frames a second, one line per simulated second. Start it with `auto` for auto mode.
using System.Collections.Generic;
using System.Linq;
using PathLibrary;
using UnityEngine;

public static class Program {
    public static void Main(string[] args) {
        BuildScene(args.Contains("auto"));
        for (int frame = 1; frame <= 60 * 30; frame++) {
            Engine.Step(1f / 30);
            if (frame % 30 != 15) continue; // mid-second, so that the splash is seen fading at 4.5 s
            IEnumerable<string> gui = Engine.Draws.Where(d => d.StartsWith("Texture") || d.StartsWith("Label"));
            IEnumerable<string> cameras = Engine.Objects.Where(o => o.GetComponent<Camera>() != null && o.GetComponent<Camera>().enabled).Select(o => o.name);
            IEnumerable<string> seekers = Seekers().Select(s => s.transform.position + " walk " + s.animation["walk"].weight.ToString("F2"));
            System.Console.WriteLine(Time.time.ToString("F1") + "s GUI: [" + string.Join("; ", gui) + "] camera: "
                                     + string.Join(", ", cameras) + " seekers: " + string.Join(", ", seekers));
        }
    }

    // The seekers in the scene, the inactive prefab left out.
    public static List<PathSeekerElrovia> Seekers() {
        return Engine.Objects.Where(o => o.activeSelf && o.GetComponent<PathSeekerElrovia>() != null)
            .Select(o => o.GetComponent<PathSeekerElrovia>()).ToList();
    }

    // A floor, a network over the area of the nine auto destinations (x 0 to 15, z -9 to 0), a
    // waypoint in its far corner, two area cameras, a seeker prefab and the controller; in manual
    // mode, two seekers.
    public static PathControlElrovia BuildScene(bool auto) {
        Engine.NewScene();
        Control.Reset();

        BoxCollider floor = new GameObject("floor").AddComponent<BoxCollider>();
        floor.transform.position = new Vector3(7.5f, -0.5f, -4.5f);
        floor.size = new Vector3(40, 1, 30);

        // A grid of overlapping nodes, neighbours joined both ways. It is set off the auto
        // destinations' x a little, so that no node lies straight behind a newly spawned bot.
        NetworkAsset network = new NetworkAsset("area");
        for (int i = 0; i < 4; i++) {
            for (int j = 0; j < 3; j++) {
                NetworkNodeAsset node = network.AddNode("n" + i + j, new Vector3(i * 5 + 0.3f, 0, -j * 4.5f), 3.5f);
                if (i > 0) JoinBothWays(network, node, network.GetNode("n" + (i - 1) + j));
                if (j > 0) JoinBothWays(network, node, network.GetNode("n" + i + (j - 1)));
            }
        }

        GameObject waypoint = new GameObject("waypoint");
        waypoint.transform.position = new Vector3(15, 0, -9);
        Camera navmeshCamera = new GameObject("navmesh camera").AddComponent<Camera>();
        Camera waypointCamera = new GameObject("waypoint camera").AddComponent<Camera>();
        waypointCamera.enabled = false;

        GameObject prefab = new GameObject("seeker");
        PathSeekerElrovia seekerType = prefab.AddComponent<PathSeekerElrovia>();
        prefab.AddComponent<Animation>();
        prefab.AddComponent<BoxCollider>();
        GameObject seekerCamera = new GameObject("seeker camera");
        seekerCamera.transform.parent = prefab.transform;
        seekerCamera.AddComponent<Camera>().enabled = false;
        prefab.SetActive(false);

        PathControlElrovia control = new GameObject("control").AddComponent<PathControlElrovia>();
        control.splashBackground = new Texture2D(Screen.width, Screen.height) { name = "background" };
        control.licenseSplash = new Texture2D(512, 256) { name = "license splash" };
        control.seekerType = seekerType;
        control.autoSeekerType = seekerType;
        control.waypointToFollow = waypoint;
        control.navmeshCamera = navmeshCamera;
        control.waypointCamera = waypointCamera;
        control.autoMode = auto;
        control.toggleNetworkName = "area";
        control.toggleNodeNames = new string[] { "n11", "n21" };

        if (!auto) {
            Object.Instantiate(seekerType, new Vector3(0, 0, 0), Quaternion.identity);
            Object.Instantiate(seekerType, new Vector3(0, 0, -9), Quaternion.identity);
        }
        return control;
    }

    static void JoinBothWays(NetworkAsset network, NetworkNodeAsset a, NetworkNodeAsset b) {
        network.Connect(a, b, 2);
        network.Connect(b, a, 2);
    }
}
