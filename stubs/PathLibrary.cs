// A small working replacement for the navigation library the scripts were written for, which can't
// be had here: networks of spherical nodes joined by one-way connections, seekers that search a
// route over them with A*, and a control that runs the searches, caches them and invalidates them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathLibrary {
    public interface ISearchMonitor {
        void OnSearchCompleted(Seeker seeker);
        void OnSearchFailed(Seeker seeker);
        void OnSeekerInvalidated(Seeker seeker);
    }

    public class NetworkAsset {
        internal List<NetworkNodeAsset> nodes = new List<NetworkNodeAsset>();
        internal List<ConnectionAsset> connections = new List<ConnectionAsset>();

        // Registers with Control.Instance, replacing an earlier network of that name.
        public NetworkAsset(string name) {
            Control.Instance.networks[name] = this;
        }

        public NetworkNodeAsset AddNode(string name, Vector3 position, float size, params string[] tags) {
            NetworkNodeAsset node = new NetworkNodeAsset(name, position, size, tags);
            nodes.Add(node);
            Control.Instance.Invalidate();
            return node;
        }

        // One way, from from to to.
        public ConnectionAsset Connect(NetworkNodeAsset from, NetworkNodeAsset to, float width) {
            ConnectionAsset connection = new ConnectionAsset(from, to, width, this);
            connections.Add(connection);
            Control.Instance.Invalidate();
            return connection;
        }

        public NetworkNodeAsset GetNode(string name) {
            return nodes.FirstOrDefault(n => n.name == name);
        }
    }

    // A sphere whose radius is its size.
    public class NetworkNodeAsset {
        internal string name;
        internal float size;
        public Vector3 AbsolutePosition;
        public string[] Tags;

        public NetworkNodeAsset(string name, Vector3 position, float size, string[] tags) {
            this.name = name;
            AbsolutePosition = position;
            this.size = size;
            Tags = tags;
        }

        public bool ContainsPoint(Vector3 p) {
            return (p - AbsolutePosition).magnitude <= size;
        }

        // The point nearest p inside the node shrunk by radius: p itself when already there.
        public Vector3 GetNearestPoint(Vector3 p, float radius) {
            float inner = Math.Max(0, size - radius);
            Vector3 offset = p - AbsolutePosition;
            return offset.magnitude <= inner ? p : AbsolutePosition + offset.normalized * inner;
        }

        public override string ToString() {
            return name;
        }
    }

    public class ConnectionAsset {
        public NetworkNodeAsset From, To;
        public float Width;
        public NetworkAsset Collection;

        public ConnectionAsset(NetworkNodeAsset from, NetworkNodeAsset to, float width, NetworkAsset collection) {
            From = from;
            To = to;
            Width = width;
            Collection = collection;
        }
    }

    public class Seeker {
        public Vector3 To;
        // The nearest nodes that contain the two ends and pass the tag filter, or null.
        public NetworkNodeAsset Start, End;
        // The connections from Start to End, once found.
        public ArrayList Solution;
        public bool Seeking;
        // Seconds a found solution is cached for; 0 neither reads nor writes the cache.
        public float CacheLifespan = 1;
        internal float radius;
        internal string[] requiredTags, excludedTags;
        internal List<ISearchMonitor> monitors = new List<ISearchMonitor>();

        // The search runs at once, so maxFrameTime is not needed; the last two are unused.
        public Seeker(Vector3 from, Vector3 to, float maxFrameTime, float radius, string[] requiredTags,
                      string[] excludedTags, bool unused, object unusedData) {
            To = to;
            this.radius = radius;
            this.requiredTags = requiredTags ?? new string[0];
            this.excludedTags = excludedTags ?? new string[0];
            Start = NearestNode(from);
            End = NearestNode(to);
        }

        internal bool Passes(NetworkNodeAsset node) {
            return requiredTags.All(node.Tags.Contains) && !excludedTags.Any(node.Tags.Contains);
        }

        NetworkNodeAsset NearestNode(Vector3 p) {
            return Control.Instance.networks.Values.SelectMany(n => n.nodes)
                .Where(n => n.ContainsPoint(p) && Passes(n))
                .OrderBy(n => (n.AbsolutePosition - p).magnitude).FirstOrDefault();
        }

        public void AddMonitor(ISearchMonitor monitor) {
            monitors.Add(monitor);
        }

        public void Stop() {
            Seeking = false;
        }

        // No monitor hears from a killed seeker again.
        public void Kill() {
            Stop();
            monitors.Clear();
            Control.Instance.solved.Remove(this);
        }
    }

    public class Control {
        public static Control Instance { get; private set; } = new Control();

        internal Dictionary<string, NetworkAsset> networks = new Dictionary<string, NetworkAsset>();
        // Seekers that hold a solution and are not killed.
        internal List<Seeker> solved = new List<Seeker>();
        // Found routes by start, end, radius and tags, with the time each expires.
        Dictionary<Tuple<NetworkNodeAsset, NetworkNodeAsset, float, string>, Tuple<float, List<ConnectionAsset>>> cache =
            new Dictionary<Tuple<NetworkNodeAsset, NetworkNodeAsset, float, string>, Tuple<float, List<ConnectionAsset>>>();

        // A new scene starts with no networks, seekers or cache.
        public static void Reset() {
            Instance = new Control();
        }

        public NetworkAsset GetNetwork(string name) {
            NetworkAsset network;
            networks.TryGetValue(name, out network);
            return network;
        }

        // Searches at once and tells the seeker's monitors.
        public void StartSeeker(Seeker seeker) {
            seeker.Seeking = true;
            var key = Tuple.Create(seeker.Start, seeker.End, seeker.radius,
                                   string.Join(",", seeker.requiredTags) + "|" + string.Join(",", seeker.excludedTags));
            Tuple<float, List<ConnectionAsset>> hit;
            List<ConnectionAsset> route;
            if (seeker.CacheLifespan > 0 && cache.TryGetValue(key, out hit) && hit.Item1 > Time.time) {
                route = hit.Item2;
            } else {
                route = Search(seeker);
                if (route != null && seeker.CacheLifespan > 0) cache[key] = Tuple.Create(Time.time + seeker.CacheLifespan, route);
            }
            seeker.Seeking = false;
            if (route == null) {
                foreach (ISearchMonitor monitor in seeker.monitors.ToList()) monitor.OnSearchFailed(seeker);
                return;
            }
            seeker.Solution = new ArrayList(route);
            solved.Add(seeker);
            foreach (ISearchMonitor monitor in seeker.monitors.ToList()) monitor.OnSearchCompleted(seeker);
        }

        // A* over connections wide enough for the seeker whose nodes pass its tags.
        List<ConnectionAsset> Search(Seeker seeker) {
            List<NetworkNodeAsset> open = new List<NetworkNodeAsset> { seeker.Start };
            Dictionary<NetworkNodeAsset, float> cost = new Dictionary<NetworkNodeAsset, float> { { seeker.Start, 0 } };
            Dictionary<NetworkNodeAsset, ConnectionAsset> via = new Dictionary<NetworkNodeAsset, ConnectionAsset>();
            while (open.Count > 0) {
                NetworkNodeAsset node = open.OrderBy(n => cost[n] + (seeker.End.AbsolutePosition - n.AbsolutePosition).magnitude).First();
                if (node == seeker.End) {
                    List<ConnectionAsset> route = new List<ConnectionAsset>();
                    for (; node != seeker.Start; node = via[node].From) route.Insert(0, via[node]);
                    return route;
                }
                open.Remove(node);
                foreach (ConnectionAsset c in networks.Values.SelectMany(n => n.connections)) {
                    if (c.From != node || c.Width < seeker.radius * 2 || !seeker.Passes(c.To)) continue;
                    float g = cost[node] + (c.To.AbsolutePosition - node.AbsolutePosition).magnitude;
                    if (cost.ContainsKey(c.To) && cost[c.To] <= g) continue;
                    cost[c.To] = g;
                    via[c.To] = c;
                    if (!open.Contains(c.To)) open.Add(c.To);
                }
            }
            return null;
        }

        // A network gained a node or connection: drop the cache and tell the seekers holding a solution.
        internal void Invalidate() {
            cache.Clear();
            foreach (Seeker seeker in solved.ToList()) {
                foreach (ISearchMonitor monitor in seeker.monitors.ToList()) monitor.OnSeekerInvalidated(seeker);
            }
        }
    }
}
