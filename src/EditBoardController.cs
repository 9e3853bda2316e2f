/*
 * Mouse-driven board editor. The left button selects nodes within selectionRange and drags the
 * whole selection, while a right-button drag from one node to another toggles a connection between
 * them and shows previewLine during the drag. SaveBoard writes node positions, values, chain ids
 * and connections into the loaded preset, or into a new preset added to the current pack when none
 * is loaded. Enabling the editor shows chain ids and reloads the loaded preset, and disabling it
 * hides the chain ids again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LibMeow;
using UnityEngine.Events;

public class EditBoardController : MonoBehaviour {

  #region Inspector

  [Header("Dependencies")]
  [SerializeField]
  private Board board;
  [SerializeField]
  private LineRenderer previewLine;

  [Header("Events")]
  [SerializeField]
  private UnityEvent onEnable;
  [SerializeField]
  private UnityEvent onDisable;

  [Header("Settings")]
  [SerializeField]
  private float selectionRange = 0.5f;

  #endregion

  /// <summary>
  /// Each node appears at most once, and Select and Deselect are called on it as it enters and
  /// leaves the list.
  /// </summary>
  private List<Node> selectedNodes = new List<Node>();
  /// <summary>
  /// Pointer position from the previous frame, used to work out the drag delta.
  /// </summary>
  private Vector2 selectionOffset = Vector2.zero;
  private Node startConnection;
  private bool isDirty = false;

  #region Unity Lifecycle

  private void Awake() {
    // Hidden until a right-button drag starts.
    previewLine.gameObject.SetActive(false);
  }

  private void OnEnable() {
    ToggleChainId(true);
    if (board.LoadedPreset != null) {
      board.Load(board.LoadedPreset, true);
    }
    onEnable.Invoke();
  }

  private void OnDisable() {
    ToggleChainId(false);
    onDisable.Invoke();
  }

  private void Update() {
    Vector2 mousePosition = board.GetMousePosition();

    // Left button: select and move nodes.
    if (Input.GetMouseButtonDown(0)) {
      // Clicking empty space clears the selection, clicking an unselected node adds it, and
      // clicking a node that is already selected keeps the selection as it is.
      Node node = board.GetClosestNodeToPoint(mousePosition, selectionRange, null, true);
      if (node == null) {
        ClearSelection();
      } else if (!selectedNodes.Contains(node)) {
        selectedNodes.Add(node);
        node.Select();
      }
      selectionOffset = mousePosition;
    } else if (Input.GetMouseButton(0) && selectedNodes.Count > 0 && mousePosition != selectionOffset) {
      // The selection follows the pointer by how far it moved since the last frame.
      Vector2 delta = mousePosition - selectionOffset;
      foreach (Node node in selectedNodes) {
        // If the pointer moves from (1,1) to (1.5,1), every selected node moves 0.5 along x.
        node.transform.localPosition += (Vector3)delta;
      }
      selectionOffset = mousePosition;
      // Connection lines are redrawn so they follow the moved nodes.
      board.UpdateConnections();
      isDirty = true;
    }

    // Right button: link or unlink two nodes.
    if (Input.GetMouseButtonDown(1)) {
      // The start node may be null, and then the hold and release branches below do nothing.
      startConnection = board.GetClosestNodeToPoint(mousePosition, selectionRange, null, true);
    } else if (Input.GetMouseButton(1) && startConnection != null) {
      previewLine.gameObject.SetActive(true);
      previewLine.SetPosition(0, startConnection.transform.position);
      previewLine.SetPosition(1, mousePosition);
    } else if (Input.GetMouseButtonUp(1) && startConnection != null) {
      Node endConnection = board.GetClosestNodeToPoint(mousePosition, selectionRange, null, true);
      // Releasing over empty space or over the start node changes nothing.
      if (endConnection != null && endConnection != startConnection) {
        // Acts as a toggle: an existing link is removed and a missing one is added.
        if (board.AreNodesConnected(startConnection, endConnection)) {
          board.Disconnect(startConnection, endConnection);
        } else {
          board.Connect(startConnection, endConnection);
        }
        board.UpdateConnections();
        isDirty = true;
      }
      // The drag is reset whatever the outcome, so the next press starts fresh.
      startConnection = null;
      previewLine.gameObject.SetActive(false);
    }
  }

  #endregion

  public void RefreshEditor() {
    if (!enabled) {
      return;
    }
    ToggleChainId(true);
    previewLine.gameObject.SetActive(false);
    isDirty = false;
  }

  private void ToggleChainId(bool enable) {
    foreach (Node node in board.Nodes) {
      node.ShowChainId = enable;
    }
  }

  public void ClearSelection() {
    foreach (Node node in selectedNodes) {
      node.Deselect();
    }
    selectedNodes.Clear();
  }

  public void SaveBoard() {
    BoardPreset preset = board.LoadedPreset;
    if (preset == null) {
      preset = ScriptableObject.CreateInstance<BoardPreset>();
      // With 4 boards in the pack the new preset is named "Board 5" and becomes the pack's last
      // entry.
      preset.name = "Board " + (GameManager.Instance.CurrentPack.Count + 1);
      GameManager.Instance.CurrentPack.Add(preset);
    }

    // Ids are handed out again in board order, so every node has its own and the preset loads back.
    int id = 1;
    foreach (Node node in board.Nodes) {
      node.Id = id++;
    }
    // Positions are stored in board-local space.
    preset.Nodes = board.Nodes.Select(node => new BoardPreset.NodeData {
      Id = node.Id,
      Value = node.Value,
      X = node.transform.localPosition.x,
      Y = node.transform.localPosition.y,
      ChainId = node.ChainId
    }).ToList();
    // Connections are stored by the freshly assigned ids, so the renumbering above must run first.
    preset.Connections = board.Connections.Select(c => new BoardPreset.ConnectionData { A = c.NodeA.Id, B = c.NodeB.Id }).ToList();

    if (board.LoadedPreset == null) {
      ClearSelection();
      // Loading the new last board makes it the loaded preset, so later saves write into it.
      GameManager.Instance.LoadBoard(GameManager.Instance.CurrentPack.Count - 1, true);
    }
    isDirty = false;
  }

  public void NewBoard() {
    ClearSelection();
    board.ClearBoard();
    isDirty = true;
  }

  public void CenterNodes() {
    // Create the smallest rectangle to cover all the nodes
    Vector2 min = Vector2.positiveInfinity;
    Vector2 max = Vector2.negativeInfinity;
    foreach (Node node in board.Nodes) {
      Vector2 p = node.transform.localPosition;
      if (p.x < min.x) {
        min.x = p.x;
      }
      if (p.x > max.x) {
        max.x = p.x;
      }
      if (p.y < min.y) {
        min.y = p.y;
      }
      if (p.y > max.y) {
        max.y = p.y;
      }
    }
    // Get the middle of the rectangle
    Vector2 middle = new Vector2((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f);
    Util.DebugDrawCross(middle, 1, Color.red, 1);

    // Offset all the nodes to be at the middle of the rectangle
    foreach (Node node in board.Nodes) {
      // With nodes at x = 0 and x = 4 the middle is 2, so they end up at -2 and 2.
      node.transform.localPosition = (Vector2)node.transform.localPosition - middle;
    }

    // Update the connections because line renderer positions are in world space
    board.UpdateConnections();

    isDirty = true;
  }

  public void AlignHorizontal() {

    // Get average y
    float avgY = 0;
    foreach (Node node in selectedNodes) {
      avgY += node.transform.position.y;
    }
    // Uses world positions: selected nodes at y = 1 and y = 3 give avgY = 2.
    avgY /= selectedNodes.Count;

    // Position each node to the y position
    foreach (Node node in selectedNodes) {
      Vector2 p = node.transform.position;
      p.y = avgY;
      node.transform.position = p;
    }

    // Update node connection lines
    board.UpdateConnections();
  }

  public void AlignVertical() {

    // Get average x
    float avgX = 0;
    foreach (Node node in selectedNodes) {
      avgX += node.transform.position.x;
    }
    // Same averaging as AlignHorizontal, here on x.
    avgX /= selectedNodes.Count;

    // Position each node to the x position
    foreach (Node node in selectedNodes) {
      Vector2 p = node.transform.position;
      p.x = avgX;
      node.transform.position = p;
    }

    // Update node connection lines
    board.UpdateConnections();
  }
}
