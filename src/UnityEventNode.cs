/*
 * Serializable UnityEvent with a single Node argument, so handlers can be bound in the inspector.
 */
using LibMeow;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventNode : UnityEvent<Node> { }
