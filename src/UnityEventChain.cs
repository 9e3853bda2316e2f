/*
 * Serializable UnityEvent that carries a chain of nodes, so handlers can be bound in the
 * inspector, as ChainCount does.
 */
using System.Collections.Generic;
using LibMeow;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventChain : UnityEvent<List<Node>> { }
