/*
 * Keeps the puzzle graph as pooled nodes plus connections drawn by pooled line renderers, and
 * builds that graph from a BoardPreset either at once or through a coroutine that reveals nodes
 * breadth-first. Every query reads the shared node and connection lists. Connections are
 * undirected, so each lookup tests both orders of the two endpoints. Lines only get their
 * endpoints when UpdateConnections runs, so code that creates or moves nodes calls it afterwards.
 * Load fires the start event first, stops any animated load still running, and fires the loaded
 * event once the graph is complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LibMeow;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The main logic for level gen and solving.
/// </summary>
public class Board : MonoBehaviour
{
    /// <summary>
    /// Used for line rendering board connections
    /// </summary>
    [Serializable]
    public class Connection
    {
        /// <summary>
        /// The two ends are unordered: Board treats (A,B) and (B,A) as the same connection.
        /// </summary>
        public Node NodeA;
        public Node NodeB;
        public LineRenderer Line;
        private bool elevated;
        /// <summary>
        /// Filled means the line's first child object is hidden, so setting true deactivates that
        /// child; the line needs at least one child for this to work.
        /// </summary>
        public bool IsFilled
        {
            get => !Line.transform.GetChild(0).gameObject.activeSelf;
            set => Line.transform.GetChild(0).gameObject.SetActive(!value);
        }
        /// <summary>
        /// Alpha is read from the start color; setting it writes one color, keeping the start
        /// color's rgb, to both ends of the line.
        /// </summary>
        public float Alpha
        {
            get => Line.startColor.a;
            set
            {
                var c = new Color(Line.startColor.r, Line.startColor.g, Line.startColor.b, value);
                Line.endColor = Line.startColor = c;
            }
        }
        /// <summary>
        /// Elevated only moves the line's world z, to -1 when true and to 0 when false.
        /// </summary>
        public bool Elevated
        {
            get => elevated;
            set
            {
                elevated = value;

                var pos = Line.transform.position;
                pos.z = elevated ? -1 : 0;
                Line.transform.position = pos;
            }
        }
    }

    [Header("Dependencies")]
    [SerializeField] Pool nodePool;
    [SerializeField] Pool connectionPool;

    [Header("Events")]
    [SerializeField] UnityEvent onStartPresetLoad;
    [SerializeField] UnityEvent onPresetLoaded;

    List<Connection> connections = new List<Connection>();
    List<Node> nodes = new List<Node>();

    public IEnumerable<Node> Nodes => nodes;
    public IEnumerable<Connection> Connections => connections;

    public BoardPreset LoadedPreset { get; private set; }
    public string LoadedPresetName => LoadedPreset == null ? "ERROR" : LoadedPreset.name;

    /// <summary>
    /// Handle of the running animated load, kept so a new Load can stop it before building again.
    /// </summary>
    Coroutine loadCR;

    /// <summary>
    /// Total reveal time, spread over the nodes: each reveal step waits this divided by the node
    /// count, e.g. 0.1 over 10 nodes gives 0.01 s per step.
    /// </summary>
    [SerializeField] float nodeLoadDuration = 0.1f;


    /// <summary>
    /// Starts empty, with every pooled node and line recycled and no preset loaded.
    /// </summary>
    private void Awake() => ClearBoard();

    /// <summary>
    /// Creates a connection between nodeA and nodeB
    /// </summary>
    public void Connect(Node nodeA, Node nodeB)
    {
        // Guards against duplicates: if the pair is already linked in either order, no second line
        // is made.
        if (AreNodesConnected(nodeA, nodeB)) return;

        var c = new Connection()
        {
            NodeA = nodeA,
            NodeB = nodeB,
            Line = connectionPool.Create<LineRenderer>(),
        };

        // Two points give a single segment; their positions are set later by UpdateConnections.
        c.Line.positionCount = 2;
        c.IsFilled = false;
        c.Elevated = false;

        connections.Add(c);
    }

    /// <summary>
    /// Finds a connection between nodeA and nodeB
    /// </summary>
    public Connection GetConnection(Node nodeA, Node nodeB) => 
        connections.Where(x => ((x.NodeA == nodeA && x.NodeB == nodeB) || (x.NodeA == nodeB && x.NodeB == nodeA))).FirstOrDefault();

    /// <summary>
    /// Returns all connections involving the given node
    /// </summary>
    public List<Connection> GetConnections(Node node) => 
        connections.Where(x => (x.NodeA == node || x.NodeB == node)).ToList();
    
    /// <summary>
    /// Gets all nodes connected to the given node
    /// </summary>
    /// <param name="includeCleared">Whether or not to include cleared nodes</param>
    public List<Node> FindConnectedNodes(Node node, bool includeCleared = false) => 
        connections.Where(x => x.NodeA == node || x.NodeB == node).Select(x => x.NodeA == node ? x.NodeB : x.NodeA).Where(x => includeCleared ? true : !x.IsCleared).ToList();

    /// <summary>
    /// Finds if two nodes are connected
    /// </summary>
    public bool AreNodesConnected(Node nodeA, Node nodeB) =>
        connections.Where(x => (x.NodeA == nodeA && x.NodeB == nodeB) || (x.NodeA == nodeB && x.NodeB == nodeA)).Any();
    
    /// <summary>
    /// Disconnect all the ocnnections for a given node
    /// </summary>
    public void DisconnectAll(Node node)
    {
        // Uses the default includeCleared=false, so connections to cleared neighbours are left in
        // place.
        var connected = FindConnectedNodes(node);

        // The neighbour list is a separate copy, so Disconnect can remove entries from connections
        // during this loop.
        foreach (var n in connected) Disconnect(node, n);
    }

    /// <summary>
    /// Disconnect two connected nodes
    /// </summary>
    public void Disconnect(Node nodeA, Node nodeB)
    {
        if (!AreNodesConnected(nodeA, nodeB)) return;

        var conn = connections.Where(x => (x.NodeA == nodeA && x.NodeB == nodeB) || (x.NodeA == nodeB && x.NodeB == nodeA)).FirstOrDefault();

        // The line goes back to the pool before its record is dropped from the list.
        connectionPool.Recycle(conn.Line);
        connections.Remove(conn);
    }

    /// <summary>
    /// Remove all nodes and connections
    /// </summary>
    public void ClearBoard()
    {
        LoadedPreset = null;

        nodes.Clear();
        // Each list is cleared together with its pool, so no list entry is left pointing at a
        // recycled object.
        nodePool.RecycleAll();

        connections.Clear();
        connectionPool.RecycleAll();
    }

    public void RecycleNode(Node node)
    {
        // Links are removed first so that no connection is left referring to the recycled node,
        // apart from links to cleared neighbours, which DisconnectAll skips.
        DisconnectAll(node);
        nodes.Remove(node);
        nodePool.Recycle(node);
    }
    
    /// <summary>
    /// Makes a new empty node
    /// </summary>
    public Node CreateNode()
    {
        var node = nodePool.Create<Node>();
        nodes.Add(node);

        // Pooled nodes can carry state from earlier use, so every field is reset. The name is
        // numbered by the list count after adding, e.g. the first node is "Node 1".
        node.Id = 0;
        node.name = "Node " + nodes.Count().ToString();
        node.IsCleared = false;
        node.Value = 0;
        node.ChainId = 0;
        node.ShowChainId = false;
        node.ShowStar = false;
        node.ColorType = ColorSchemePreset.ColorType.Secondary;

        return node;
    }

    /// <summary>
    /// Get the closest node to a given position
    /// </summary>
    /// <param name="connectedTo">Only consider nodes connected to this node</param>
    public Node GetClosestNodeToPoint(Vector2 position, float maxDistance = Mathf.Infinity, Node connectedTo = null, bool allowCleared = false)
    {
        Node closest = null;
        // Starting at maxDistance means only nodes strictly closer than it qualify. The result is
        // null if none does, and on a tie the first node found is kept.
        float distance = maxDistance;

        // With connectedTo set, the candidates are only its uncleared neighbours, because
        // FindConnectedNodes drops cleared ones; allowCleared then changes nothing for them.
        var options = connectedTo != null ? FindConnectedNodes(connectedTo) : nodes;

        foreach (var node in options)
        {
            if (node.IsCleared && !allowCleared) continue;
            // Distance is measured in world XY, with z ignored.
            float dist = ((Vector2)node.transform.position - position).magnitude;
            if (dist < distance)
            {
                distance = dist;
                closest = node;
            }
        }

        return closest;
    }

    /// <summary>
    /// Converts the mouse's position from camera space to world space
    /// </summary>
    public Vector3 GetMousePosition()
    {
        // z is replaced with the board's own z so the point lies in the board plane.
        var p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        p.z = transform.position.z;
        return p;
    }

    /// <summary>
    /// Updates the connections' position and rotation
    /// </summary>
    public void UpdateConnections()
    {
        foreach (var c in connections)
        {
            // Both ends use the nodes' local positions with z fixed at 1.1, so every line sits at
            // one depth whatever the nodes' z.
            Vector3 posA = c.NodeA.transform.localPosition;
            posA.z = 1.1f;
            Vector3 posB = c.NodeB.transform.localPosition;
            posB.z = 1.1f;

            c.Line.SetPosition(0, posA);
            c.Line.SetPosition(1, posB);
        }
    }

    /// <summary>
    /// Load a given preset
    /// </summary>
    /// <param name="immediate">Whether to bypass the node loop animation</param>
    public void Load(BoardPreset preset, bool immediate = false)
    {
        // The start event fires before anything else, in the immediate path as well.
        onStartPresetLoad.Invoke();

        // A load already in progress is stopped so that two loads never build the same board at
        // once.
        if (loadCR != null)
        {
            StopCoroutine(loadCR);
            loadCR = null;
        }

        if (immediate)
        {
            ClearBoard();
            LoadedPreset = preset;

            // Maps preset ids to spawned nodes. A duplicate id makes Add throw, and a connection
            // naming an unknown id throws on lookup.
            var lookup = new Dictionary<int, Node>();

            foreach (var n in preset.Nodes)
            {
                var spawned = CreateNode();
                spawned.Value = n.Value;
                spawned.transform.localPosition = new Vector3(n.X, n.Y);
                spawned.Id = n.Id;
                spawned.ChainId = n.ChainId;

                lookup.Add(n.Id, spawned);
            }

            foreach (var c in preset.Connections)
            {
                Connect(lookup[c.A], lookup[c.B]);
            }

            // A single update after all links exist gives every line its endpoints.
            UpdateConnections();

            onPresetLoaded.Invoke();
        }
        else loadCR = StartCoroutine(Load_CR(preset));
    }
    /// <summary>
    /// Animated load: existing nodes play their destroy, their links go at once, and after 0.25 s
    /// the pools are cleared before the new preset is spawned.
    /// </summary>
    IEnumerator Load_CR(BoardPreset preset)
    {
        if (nodes.Count > 0)
        {
            foreach (var n in nodes) n.DestroyNode();
            connectionPool.RecycleAll();
            connections.Clear();
            yield return new WaitForSeconds(0.25f);
            // ClearBoard nulls LoadedPreset, so the new preset is assigned after this.
            ClearBoard();
        }

        LoadedPreset = preset;

        Dictionary<int, Node> lookup = new Dictionary<int, Node>();
        List<int> nodesToCreate = new List<int>();

        foreach (var n in preset.Nodes)
        {
            var spawned = CreateNode();
            // Every node is spawned hidden, so activeSelf marks which nodes the reveal has
            // reached.
            spawned.gameObject.SetActive(false);
            spawned.Value = n.Value;
            spawned.Id = n.Id;
            spawned.ChainId = n.ChainId;
            spawned.transform.localPosition = new Vector3(n.X, n.Y);

            lookup.Add(n.Id, spawned);
            nodesToCreate.Add(n.Id);
        }

        // Each outer pass runs a breadth-first reveal from the first id not yet reached, so every
        // disconnected part of the graph gets its own pass.
        while (nodesToCreate.Count > 0)
        {
            Queue<int> frontier = new Queue<int>();

            frontier.Enqueue(nodesToCreate[0]);
            nodesToCreate.RemoveAt(0);

            int limit = 100;
            bool first = true;
            float delay = nodeLoadDuration / lookup.Count;

            // limit caps one pass at 100 dequeues. When it hits zero the rest of that frontier is
            // dropped, and those ids have already been removed from nodesToCreate.
            while (frontier.Count > 0 && limit > 0)
            {
                limit--;

                var id = frontier.Dequeue();

                lookup[id].gameObject.SetActive(true);

                bool wait = false;

                foreach (var c in preset.Connections.Where(x => x.A == id || x.B == id))
                {
                    var otherID = c.A == id ? c.B : c.A;
                    var other = lookup[otherID];

                    // A neighbour already shown gets its line drawn now, once. A hidden one is
                    // queued instead, and several revealed nodes may queue it; a repeat dequeue
                    // only activates it again.
                    if (other.gameObject.activeSelf)
                    {
                        if (!AreNodesConnected(lookup[c.A], lookup[c.B]))
                        {
                            Connect(lookup[c.A], lookup[c.B]);
                            wait = true;
                        }
                    }
                    else
                    {
                        frontier.Enqueue(otherID);
                        nodesToCreate.Remove(otherID);
                    }
                }

                UpdateConnections();

                // The pass pauses only after its first node or after drawing a new line, so nodes
                // that add no line appear in the same frame.
                if (wait || first) yield return new WaitForSeconds(delay);

                first = false;
            }

            if (limit == 0) Debug.LogWarning("Load anim might have infinite loop!");
        }

        // Fires only after every pass has finished.
        onPresetLoaded.Invoke();
    }
}
