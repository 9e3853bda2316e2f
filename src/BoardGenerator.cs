/*
 * Builds a random puzzle on the Board. It seeds Unity's random generator, scatters nodes over a
 * staggered grid, and links each node to others taken in random order, rejecting any link that
 * passes near another node or crosses an existing link. Nodes left with no links are then removed,
 * and the rest are grouped greedily into chains of at least three; each chain's 1-based index is
 * written to Node.Value. The work runs in a coroutine that yields only while visualizeGeneration
 * is on, so with it off the board is complete when Generate returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LibMeow;
using UnityEngine;

public class BoardGenerator : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] Board board;
    [SerializeField] bool generateOnStart;

    [Header("Debug")]
    [SerializeField] bool visualizeGeneration = false;
    /// <summary>
    /// The seed actually used, logged so that setting seed to it reproduces the puzzle.
    /// </summary>
    int currentSeed = 0;

    [Header("Settings")]
    [SerializeField] int seed = -1;
    [SerializeField] IntRange nodeCount = new IntRange(3, 8);
    [SerializeField] IntRange connectionRange = new IntRange(2, 3);
    [SerializeField] float multipleConnectionChance = 0.25f;
    [SerializeField] float minConnectionRadius = 1f;
    [SerializeField] int width = 7;
    [SerializeField] int height = 7;
    [SerializeField] float visualizeDelay = 0.25f;

    /// <summary>
    /// Edits made in the inspector can't push the minimum node count below 3.
    /// </summary>
    private void OnValidate()
    {
        nodeCount.Min = Mathf.Max(3, nodeCount.Min);
    }

    private void Start()
    {
        if (generateOnStart) Generate();
    }

    public void Generate()
    {
        // A random seed is drawn from Random.value before reseeding, e.g. a value of 0.5 gives
        // 1073741823.
        if (seed > -1) currentSeed = seed;
        else currentSeed = Mathf.FloorToInt(UnityEngine.Random.value * int.MaxValue);

        UnityEngine.Random.InitState(currentSeed);
        Debug.Log("Puzzle Seed:" + currentSeed);
        StartCoroutine(Generate_CR());
    }
    IEnumerator Generate_CR()
    {
        board.ClearBoard();
        board.UpdateConnections();

        List<Vector2> validPositions = new List<Vector2>();

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Columns are 2 apart starting at -width, and odd columns are shifted up by 1. For
                // example, with a 7x7 grid, column 0 starts at (-7,-7) and column 1 at (-5,-6).
                validPositions.Add(new Vector2(((x * 2) - width), (x % 2 == 0 ? 0 : 1) + y * 2 - height));
            }
        }

        // Each node removes its position from the list, so this count must not exceed
        // width*height.
        int nodeCount = this.nodeCount.Random;

        for (int i = 0; i < nodeCount; i++)
        {
            int chosenPosIndex = UnityEngine.Random.Range(0, validPositions.Count);
            var node = board.CreateNode();
            node.transform.localPosition = validPositions[chosenPosIndex];
            node.Value = 0;

            validPositions.RemoveAt(chosenPosIndex);
        }
        
        foreach (Node node1 in board.Nodes)
        {
            int connections = 0;
            // Candidates are shuffled by a fresh random sort key for each node1.
            foreach (Node node2 in board.Nodes.OrderBy(r => UnityEngine.Random.value))
            {
                if (node2 == node1) continue;
                // node2 is skipped once it already has connectionRange.Max links. For node1, only
                // links made in this pass are counted, by connections below.
                if (board.FindConnectedNodes(node2).Count >= connectionRange.Max) continue;

                // Magic!!! I don't actually fully understand why this works, but it does!
                Vector2 lineDiff = (node2.transform.position - node1.transform.position) * 0.1f;
                // Only the middle 80% of the segment is tested, e.g. nodes at (0,0) and (10,0)
                // give (1,0)-(9,0), so the test segment never reaches either node's own position.
                Vector2 p1 = (Vector2)node1.transform.position + lineDiff;
                Vector2 p2 = (Vector2)node2.transform.position - lineDiff;

                bool valid = true;

                foreach (Node node3 in board.Nodes)
                {
                    if (node3 == node1 || node3 == node2) continue; //don't test nodes the new connection is connected to

                    if (LineOverlapsNode(p1, p2, node3)) valid = false;

                    if (visualizeGeneration)
                    {
                        Debug.DrawLine(p1, p2, Color.magenta, visualizeDelay);
                        yield return new WaitForSeconds(visualizeDelay);
                    }
                    if (!valid) break;
                }

                if (!valid) continue;

                // Second check: the segment against every existing link, reached through each node
                // that has links; each link is therefore tested from both of its ends.
                foreach (Node node3 in board.Nodes)
                {
                    if (board.FindConnectedNodes(node3).Count == 0) continue; //ignore nodes that don't have any connections

                    if (LineOverlapsConnections(p1, p2, node3)) valid = false;

                    if (visualizeGeneration)
                    {
                        Debug.DrawLine(p1, p2, Color.magenta, visualizeDelay);
                        yield return new WaitForSeconds(visualizeDelay);
                    }
                    if (!valid) break;
                }

                if (!valid) continue;

                board.Connect(node1, node2);
                connections++;

                // Once Min links are made, the pass stops unless a random draw falls at or below
                // multipleConnectionChance (0.25 gives a 25% chance of one more); it always stops
                // at Max.
                if ((connections >= connectionRange.Min && UnityEngine.Random.value > multipleConnectionChance) || connections >= connectionRange.Max) break;
            }
        }

        board.UpdateConnections();
        
        // Remove unconnected nodes
        List<Node> toRemove = new List<Node>();
        // Nodes are collected first because RecycleNode changes the list that Nodes enumerates.
        foreach (Node node in board.Nodes)
        {
            if (board.FindConnectedNodes(node).Count == 0) toRemove.Add(node);
        }
        foreach (Node node in toRemove)
        {
            board.RecycleNode(node);
        }

        // Generate chains
        Dictionary<Node, int> nodeCost = new Dictionary<Node, int>();
        foreach(Node node in board.Nodes)
        {
            // Cost is the node's link count, computed once here and not updated as chains take
            // nodes.
            nodeCost[node] = board.FindConnectedNodes(node).Count;
        }

        List<List<Node>> chains = new List<List<Node>>();
        List<Node> available = new List<Node>(board.Nodes);
        List<Node> stranded = new List<Node>();

        // Caps chain building at 100 rounds.
        int limit = 100;

        while (limit > 0 && available.Count > 0)
        {
            limit--;

            // Choose any available dead end node as first node in the chain
            var first = available.Where(x => IsDeadEnd(x, available)).FirstOrDefault();

            // IsDeadEnd counts only neighbours still available, so a node becomes a dead end as
            // the nodes around it are taken.
            if (first == null)  // no dead ends found. choose a random node!
            {
                first = available.ElementAt(UnityEngine.Random.Range(0, available.Count));
            }

            List<Node> chain = new List<Node>();
            chain.Add(first);
            available.Remove(first);

            // Expand chain to two more nodes .
            for (int i = 0; i < 2; i++)
            {
                // Greedy step: the chain grows to the available neighbour with the fewest links,
                // and on a tie the first one found is kept.
                int lowestCost = int.MaxValue;
                Node lowestNode = null;

                foreach (Node node in board.FindConnectedNodes(first).Where(x => available.Contains(x)))
                {
                    if (nodeCost[node] < lowestCost)
                    {
                        lowestCost = nodeCost[node];
                        lowestNode = node;
                    }
                }

                if (lowestNode == null) break;

                available.Remove(lowestNode);
                chain.Add(lowestNode);
                first = lowestNode;
            }

            // A chain shorter than 3 is broken up into stranded nodes.
            if (chain.Count < 3) // stranded
            {
                foreach (Node node in chain) stranded.Add(node);
            }
            else chains.Add(chain); // we have a chain (with length at least 3)
        }

        limit = 100;
        // Each stranded node joins the first chain holding one of its neighbours. A node with no
        // such neighbour is moved to the back of the list and tried again, up to 100 tries in
        // total.
        while (limit > 0 && stranded.Count > 0)
        {
            limit--;
            var strandNode = stranded.First();
            var connectedNodes = board.FindConnectedNodes(strandNode);

            foreach (Node node in connectedNodes)
            {
                var targetChain = chains.Where(x => x.Contains(node)).FirstOrDefault();
                if (targetChain == null) continue;
                targetChain.Add(strandNode);
                stranded.Remove(strandNode);
                break;
            }
            // Remove succeeds only if the node was not attached above; in that case it is appended
            // again at the end.
            if (stranded.Remove(strandNode)) stranded.Add(strandNode);
        }

        // Apply chain ids to nodes
        for(int i = 0; i < chains.Count; i++)
        {
            foreach (Node node in chains[i])
            {
                // Chain index plus one goes into Value, e.g. the second chain gets 2; stranded
                // nodes never attached keep the 0 set at creation.
                node.Value = (i + 1);
            }
        }
    }

    /// <summary>
    /// Finds the length of the path between two nodes
    /// </summary>
    int DistanceToNode(Node start, Node end, IEnumerable<Node> graph)
    {
        // Breadth-first search recording each node's parent. The parents are then walked back from
        // end and counted: for start-A-end the walk gives 3, and 2 is returned. An end that can't
        // be reached has no parent entry, so the walk throws.
        Queue<Node> frontier = new Queue<Node>();
        frontier.Enqueue(start);

        Dictionary<Node, Node> visited = new Dictionary<Node, Node>();
        visited[start] = null;

        while (frontier.Count > 0)
        {
            var cur = frontier.Dequeue();
            if (cur == end) break;

            List<Node> connections = board.FindConnectedNodes(cur);

            foreach (Node node in connections)
            {
                if (!visited.ContainsKey(node))
                {
                    frontier.Enqueue(node);
                    visited[node] = cur;
                }
            }
        }

        int length = 0;
        Node last = end;

        while(last != null)
        {
            last = visited[last];
            length++;
        }

        return length - 1;
    }

    int NearestNodeDistance(Node start, List<Node> nodes, IEnumerable<Node> graph) //currently unused
    {
        int shortest = int.MaxValue;

        foreach(Node node in nodes)
        {
            int dist = DistanceToNode(start, node, graph);
            if (dist < shortest) shortest = dist;
        }

        return shortest;
    }

    /// <summary>
    /// True only when exactly one neighbour counts: with available null every uncleared neighbour
    /// counts, otherwise only those in available.
    /// </summary>
    bool IsDeadEnd(Node node, IEnumerable<Node> available = null)
    {
        var connections = board.FindConnectedNodes(node);
        int connectionCount = 0;

        foreach (Node cNode in connections)
        {
            if (available == null || available.Contains(cNode)) connectionCount++;
        }
        
        return connectionCount == 1;
    }

    /// <summary>
    /// Check if a line passes too close to a node
    /// </summary>
    bool LineOverlapsNode(Vector2 p1, Vector2 p2, Node node)
    {
        // The second line runs from the node along the perpendicular to the segment, so where it
        // crosses the segment's line is the node's nearest point on that line.
        Vector2 dirNorm = (p2 - p1).normalized;
        Vector2 perp = new Vector2(-dirNorm.y, dirNorm.x);
        Vector2 pointOnLine = Vector2.zero;

        Util.LineIntersectionPoint(p1, p2, node.transform.position, (Vector2)node.transform.position + perp, out pointOnLine);
        Vector2 dist = pointOnLine - (Vector2)node.transform.position;
        bool onLine = Util.IsPointOnLine(p1, p2, pointOnLine, 0.9999999f);
        // Counts as overlapping only when that point is on the segment and strictly inside
        // minConnectionRadius of the node.
        bool withinRadius = dist.magnitude < minConnectionRadius;
        bool result = onLine && withinRadius;

        if (visualizeGeneration) //DEBUG
        {
            Debug.DrawLine(node.transform.position, pointOnLine, Color.blue, visualizeDelay);
            Util.DebugDrawCircle(node.transform.position, minConnectionRadius, result ? Color.red : Color.green, visualizeDelay, 0.01f);
        }

        return result;
    }

    bool LineOverlapsConnections(Vector2 p1, Vector2 p2, Node node)
    {
        // The segment is tested against each link from this node to an uncleared neighbour, and
        // the first crossing ends the search.
        var connections = board.FindConnectedNodes(node);

        foreach(Node cNode in connections)
        {
            var overlaps = Util.DoLinesIntersect(p1, p2, node.transform.position, cNode.transform.position);
            
            if (visualizeGeneration) Debug.DrawLine(node.transform.position, cNode.transform.position, overlaps ? Color.red : Color.green, visualizeDelay); //DEBUG

            if (overlaps) return true;
        }

        return false;
    }
}
