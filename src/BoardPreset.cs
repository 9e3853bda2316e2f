/*
 * Serializable board data: nodes with id, value, position and chain id, plus connections that name
 * two node ids; Board.Load turns this into live nodes and lines.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoardPreset : ScriptableObject
{
    [Serializable]
    public class NodeData
    {
        public int Id;
        public int Value;
        public float X;
        public float Y;
        public int ChainId;
    }

    [Serializable]
    public class ConnectionData
    {
        public int A;
        public int B;
    }

    public Texture Thumbnail;
    public List<NodeData> Nodes = new List<NodeData>();
    public List<ConnectionData> Connections = new List<ConnectionData>();
    /// <summary>
    /// The span of chain ids rather than the number of distinct ids, e.g. ids {1, 2, 4} give 4 - 1
    /// + 1 = 4.
    /// </summary>
    public int ChainGoal
    {
        get
        {
            int min = int.MaxValue;
            int max = int.MinValue;

            foreach (NodeData node in Nodes)
            {
                if (node.ChainId > max) max = node.ChainId;
                if (node.ChainId < min) min = node.ChainId;
            }

            return max - min + 1;
        }
    }
}
