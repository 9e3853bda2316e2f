/*
 * Turns mouse drags over the board into chains of connected nodes. A chain is accepted when it has
 * at least three nodes and the last node's value equals the sum of the others. Update runs every
 * frame until the board is complete: it adds up play time, draws a preview line toward the
 * neighbour the cursor points at, grows or shrinks the selection while the button is held, and on
 * release either clears or cancels the chain. Every selection change reruns connection hinting and
 * raises onSelectionUpdated. The Request undo methods only remove a chain from clearedChains and
 * raise onRequestUndoChain, while UndoChain resets its nodes and connections.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class PlayBoardController : MonoBehaviour {
	[Header("Dependencies")]
	[SerializeField] private Board board;
	[SerializeField] private LineRenderer previewLine;
	[SerializeField] private GameObject hinter;

	[Header("Settings")]
	[SerializeField] private float selectionRange = 0.5f;
	[SerializeField] private float hintDuration = 0.5f;
	/// <summary>
	/// Maps normalised hint time 0..1 to the marker's progress from nodeA to nodeB, and also drives
	/// its scale.
	/// </summary>
	[SerializeField] private AnimationCurve hintCurve = AnimationCurve.Linear( 0f, 0f, 1f, 1f );

	[Header("Events")]
	[SerializeField] private UnityEvent onSelectNode;
	[SerializeField] private UnityEvent onDeselectNode;
	/// <summary>
	/// Raised with the tapped node just before the undo request for its chain.
	/// </summary>
	[SerializeField] private UnityEventNode onSelectUndoNode;
	/// <summary>
	/// Raised with a chain that has already been removed from clearedChains; nothing in this class
	/// resets that chain's nodes on this path.
	/// </summary>
	[SerializeField] private UnityEventChain onRequestUndoChain;
	[SerializeField] private UnityEventChain onUndoChain;
	[SerializeField] private UnityEventChain onGoodChain;
	[SerializeField] private UnityEvent onBadChain;
	[SerializeField] private UnityEvent onComplete;
	[SerializeField] private UnityEvent onSelectionUpdated;

	public IEnumerable<Node>	SelectedNodes =>	selectedNodes;
	public IEnumerable<List<Node>>	ClearedChains =>	clearedChains;
	public float PlayTime =>	playTime;

	/// <summary>
	/// Ordered path of the current drag: the last entry is the chain's end, and each pair of
	/// neighbouring entries is joined by a filled connection.
	/// </summary>
	private List<Node> selectedNodes = new List<Node>();
	/// <summary>
	/// Each entry is a copy of the selection made when it was cleared, kept in clear order, so
	/// RequestUndoLast takes the most recent one.
	/// </summary>
	private List<List<Node>> clearedChains = new List<List<Node>>();
	/// <summary>
	/// Set when the button is pressed, and used and reset when it is released.
	/// </summary>
	private Node tappedNode;
	/// <summary>
	/// Node under the cursor on the previous held frame, so a node acts once when the cursor enters
	/// it and not on every frame it stays there.
	/// </summary>
	private Node lastNode;
	private float playTime = 0f;

	/// <summary>
	/// Resets only chain history and time; the current selection and node states are left as they
	/// are.
	/// </summary>
	public void ResetState()
	{
		clearedChains.Clear();
		playTime = 0f;
	}

	private void Update()
	{
		// Once complete, play time stops and input is ignored until clearedChains changes.
		if (IsComplete)
			return;

		playTime += Time.deltaTime;

		Vector2 mousePosition = board.GetMousePosition();

		// Update the preview line.
		if (selectedNodes.Any())
		{
			Node lastSelectedNode = selectedNodes.Last();

			// Find the selectable node that is closest to the last selected point.
			Vector2 direction = Vector2.zero;
			// Only directions are compared below (both vectors are normalised), so distance does
			// not affect which neighbour wins.
			Vector2 lastNodeToMouse = mousePosition - (Vector2) lastSelectedNode.transform.position;
			List<Node> connectedNodes	= board.FindConnectedNodes( lastSelectedNode, true );
			Node closestNode = null;
			// Starting at -1 means a neighbour wins the first comparison unless the cursor points
			// exactly away from it, so closestNode is null here then and when there are no neighbours.
			float peakDot = -1f;
			foreach (Node node in connectedNodes)
			{
				Vector2 nodeToNode = node.transform.position - lastSelectedNode.transform.position;
				float dot = Vector2.Dot( nodeToNode.normalized, lastNodeToMouse.normalized );
				if (dot > peakDot)
				{
					peakDot = dot;
					closestNode = node;
					direction = nodeToNode;
				}
			}

			// Ignore this if there is no closest node or it has been cleared.
			if (closestNode == null || closestNode.IsCleared)
				closestNode = null;

// Reject the node if going backwards.
else if (selectedNodes.Count() > 2)
{
	// Take(Count-1).Last() is the node before the end of the path. Pointing back at it keeps the
	// preview, because moving there deselects the end; any other already-selected neighbour would
	// loop the path, so it gets no preview.
	var previousNode = selectedNodes.Take(selectedNodes.Count()-1).Last();
	if (previousNode != null && closestNode != previousNode && closestNode.IsSelected)
		closestNode = null;
}

			// Update the preview line.
			if (closestNode == null)
				previewLine.gameObject.SetActive( false );
			else
			{
				// Line length follows the cursor's distance, but its direction is the neighbour's.
				// Example: neighbour 2 units away, cursor 1 unit from the end node, so alpha is
				// 0.5 and the line reaches halfway. The clamp stops it from passing the neighbour.
				float alpha = Mathf.Clamp01(lastNodeToMouse.magnitude / direction.magnitude);
				Vector3 offset = direction * alpha;

				previewLine.gameObject.SetActive( true );
				previewLine.SetPosition( 0, lastSelectedNode.transform.position );
				previewLine.SetPosition( 1, lastSelectedNode.transform.position + offset );
			}
		}
		else
			previewLine.gameObject.SetActive( false );

		// Handle input.
		if (Input.GetMouseButtonDown(0))
			tappedNode = board.GetClosestNodeToPoint( mousePosition, selectionRange, null, true );
		else if (Input.GetMouseButton(0))
		{
			// Select / deselect nodes.
			Node newNode = board.GetClosestNodeToPoint( mousePosition, selectionRange );
			// Cleared nodes can never join a new chain.
			if (newNode != null && newNode != lastNode && !newNode.IsCleared)
			{
				// An already-selected node only acts when it is the second-to-last one, which
				// removes the end; reaching any other selected node does nothing.
				if (selectedNodes.Contains( newNode ) && selectedNodes.Count > 1) // Deselect last node when moving back to the previous node.
				{
					if (selectedNodes[ selectedNodes.Count-2 ] == newNode)
					{
						DeselectNode( selectedNodes.Last() );
						onDeselectNode.Invoke();
					}
				}
				else if (selectedNodes.Count == 0) // Select first node.
				{
					// In this branch the event fires before the node is selected; in the branch
					// below it fires after.
					onSelectNode.Invoke();
					SelectNode( newNode );
				}
				else // Select new node if connected to last selected node.
				{
					Node lastSelectedNode = selectedNodes.LastOrDefault();
					// Only a neighbour of the current end can extend the path, and with more than
					// one node selected this branch sees only unselected nodes.
					if (board.FindConnectedNodes(lastSelectedNode).Contains( newNode ))
					{
						SelectNode( newNode );
						onSelectNode.Invoke();
					}
				}
			}
			// Also set to null off-node, so leaving a node and coming back over it acts on it
			// again.
			lastNode = newNode;
		}
		else if (Input.GetMouseButtonUp(0))
		{
			// Handle releasing of mouse button.
			if (selectedNodes.Count > 0)
			{
				// Sum of every node but the last. Example: 2,3,5 gives sum 5, which matches the
				// last node, so the chain clears. A release with one or two nodes always cancels
				// and raises onBadChain.
				int sum = selectedNodes.Take( selectedNodes.Count() - 1 ).Sum( x => x.Value );

				if (selectedNodes.Count >= 3 && selectedNodes.Last().Value == sum)
					ClearChain();
				else
				{
					CancelSelectedChain();
					onBadChain.Invoke();
				}
			}
else if (tappedNode != null)
{
	// Reached when the release leaves nothing selected, such as a press on a cleared node that
	// could not be selected.
	onSelectUndoNode.Invoke( tappedNode );
	RequestUndoChainWithNode( tappedNode );
}
			lastNode = null;
			tappedNode = null;
		}
	}

	/// <summary>
	/// With no selection, every connection is lowered and faded to full alpha. Otherwise filled
	/// connections stay raised and opaque. Unfilled links from the end node whose other endpoint is
	/// uncleared and unselected are raised and opaque as possible next steps. Every other unfilled
	/// connection is flattened and dimmed to 0.25. Each change starts a 0.15 s fade.
	/// </summary>
	private void UpdateSelectionHinting()
	{
		Node node = selectedNodes.LastOrDefault();
		if (node == null)
		{
			foreach (Board.Connection connection in board.Connections)
			{
				connection.Elevated = false;
				StartCoroutine( ChangeConnectionAlpha( connection, 1f, 0.15f ) );
			}
		}
		else
		{
			List<Board.Connection> connections = board.GetConnections( node );

			foreach (Board.Connection connection in board.Connections)
			{
				if (!connection.IsFilled)
				{
					if (connections.Contains(connection) && !connection.NodeA.IsCleared && !connection.NodeB.IsCleared)
					{
						// True when at least one endpoint is neither the end node nor already in
						// the path.
						if ((connection.NodeA != node && !selectedNodes.Contains(connection.NodeA)) || (connection.NodeB != node && !selectedNodes.Contains(connection.NodeB)))
						{
							connection.Elevated = true;
							StartCoroutine( ChangeConnectionAlpha( connection, 1f, 0.15f ) );
						}
						else
						{
							connection.Elevated = false;
							StartCoroutine( ChangeConnectionAlpha( connection, 0.25f, 0.15f ) );
						}
					}
					else
					{
						connection.Elevated = false;
						StartCoroutine( ChangeConnectionAlpha( connection, 0.25f, 0.15f ) );
					}
				}
				else
				{
					connection.Elevated = true;
					StartCoroutine( ChangeConnectionAlpha( connection, 1f, 0.15f ) );
				}
			}
		}
	}

	/// <summary>
	/// Returns at once when the connection is already at the target, so repeated hint passes start
	/// no animation for unchanged connections. It blends from the alpha at start; for example, 0.05
	/// s into a 0.15 s fade it is one third of the way. The last line sets the exact target,
	/// because the time steps can overshoot.
	/// </summary>
	IEnumerator ChangeConnectionAlpha( Board.Connection c, float targetAlpha, float duration)
	{
		if (c.Alpha == targetAlpha)
			yield break;

		float time = 0f;
		float alphaStart = c.Alpha;
		while (time < duration)
		{
			c.Alpha = Mathf.Lerp( alphaStart, targetAlpha, time / duration );
			time += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		c.Alpha = targetAlpha;
	}

	/// <summary>
	/// Only nodes showing a star can start an undo. The first cleared chain that contains the node
	/// is removed, and the event is raised with it.
	/// </summary>
	public void RequestUndoChainWithNode(Node node)
	{
	    if (!node.ShowStar)
	        return;

		if (clearedChains.Count == 0)
			return;

		List<Node> chain = null;
		int index = 0;
		for (; index < clearedChains.Count; index++)
		{
			if (clearedChains[ index ].Contains( node ))
			{
				chain = clearedChains[ index ];
				break;
			}
		}

		if (chain == null)
			return;

		clearedChains.RemoveAt( index );
		onRequestUndoChain.Invoke( chain );
	}

	/// <summary>
	/// Same search as RequestUndoChainWithNode, but without the star check, and it undoes the chain
	/// here instead of raising the request event.
	/// </summary>
	public void UndoChainWithNode(Node node)
	{
		if (clearedChains.Count == 0)
			return;

		List<Node> chain = null;
		int index = 0;
		for (; index < clearedChains.Count; index++)
		{
			if (clearedChains[ index ].Contains( node ))
			{
				chain = clearedChains[ index ];
				break;
			}
		}

		if (chain == null)
			return;

		clearedChains.RemoveAt( index );
		UndoChain( chain );
	}

	public void RequestUndoLast()
	{
		if (clearedChains.Count == 0)
			return;

		List<Node> chain = clearedChains.Last();

		clearedChains.RemoveAt( clearedChains.Count - 1 );
		onRequestUndoChain.Invoke( chain );
	}

	/// <summary>
	/// Raises a request for every chain in clear order, then empties the list in one step.
	/// </summary>
	public void UndoAll()
	{
		foreach (List<Node> chain in clearedChains)
			onRequestUndoChain.Invoke( chain );

		clearedChains.Clear();
	}

	/// <summary>
	/// Walks the chain in its original order. The first step is skipped because previousNode equals
	/// node, and each later step unfills the connection to the node before it. It relies on a
	/// connection existing between each consecutive pair, as filled when the chain was cleared.
	/// </summary>
	public void UndoChain(List<Node> chain)
	{
		Node previousNode = chain.First();
		foreach (Node node in chain)
		{
			node.IsCleared = false;
			node.Deselect();
			if (previousNode != node)
			{
				Board.Connection previousToNode = board.GetConnection( node, previousNode );
				previousToNode.IsFilled = false;

				previousNode = node;
			}
		}

		onUndoChain.Invoke( chain );
	}

	public void ClearChain()
	{
		if (selectedNodes.Count == 0)
			return;

		// Copied so that clearing selectedNodes below does not empty the stored chain.
		var chain = new List<Node>( selectedNodes );
		clearedChains.Add( chain );

		Node previousNode = chain.First();
		// Local to this method, separate from the field of the same name, and it marks the chain's
		// end node.
		Node lastNode = chain.Last();
		foreach (Node node in chain)
		{
			// The flag is true only for the final node, the one whose value equals the sum.
			node.Clear( node == lastNode );
			if (previousNode != node)
			{
				Board.Connection previousToNode = board.GetConnection( node, previousNode );
				previousToNode.IsFilled = true;

				previousNode = node;
			}
			node.IsCleared = true;
		}

		selectedNodes.Clear();
		previewLine.gameObject.SetActive( false );
		// Runs after the selection is cleared, so every connection goes back to the no-selection
		// look.
		UpdateSelectionHinting();
		onSelectionUpdated.Invoke();

		onGoodChain.Invoke( chain );
	}

	/// <summary>
	/// Unlocks the next puzzle only when the furthest unlocked one is finished and the pack has a
	/// board after it. Example: current 4, unlocked 4, pack of 6 gives next 5, which is above 4 and
	/// below 6, so 5 is unlocked; replaying board 2 gives 3, not above 4, so nothing changes.
	/// Clearing clearedChains afterwards makes IsComplete false again unless ChainGoal is 0.
	/// </summary>
	public void CheckCompletion()
	{
		if (IsComplete)
		{
			int nextBoardIndex = GameManager.Instance.CurrentBoardIndex + 1;
			int lastPuzzleIndex = GameManager.Instance.GetLastPuzzleIndex();
			if (nextBoardIndex > lastPuzzleIndex && nextBoardIndex < GameManager.Instance.CurrentPack.Count)
				GameManager.Instance.SetLastPuzzleIndex( nextBoardIndex );
			
			clearedChains.Clear();
			onComplete.Invoke();
		}
	}

	/// <summary>
	/// Needs both the exact chain count and no uncleared node left on the board.
	/// </summary>
	private bool IsComplete => clearedChains.Count == board.LoadedPreset.ChainGoal && !board.Nodes.Where( x => !x.IsCleared ).Any();

	/// <summary>
	/// Unfills the links between the node and any selected neighbour; for the path end, that is the
	/// link to the node before it.
	/// </summary>
	private void DeselectNode(Node node)
	{
		foreach (Node neighbourNode in board.FindConnectedNodes( node ))
		{
			// Unfill connections to neighbour nodes that are selected.
			if (selectedNodes.Contains( neighbourNode ))
			{
				Board.Connection connection = board.GetConnection(  neighbourNode, node );
				connection.IsFilled = false;
			}
		}

		node.Deselect();
		selectedNodes.Remove( node );
		UpdateSelectionHinting();
		onSelectionUpdated.Invoke();
	}

	private void SelectNode(Node node)
	{
		if (selectedNodes.Count > 0)
		{
			// Links the current end to the new node before it is appended, so the first node fills
			// nothing.
			Board.Connection connection = board.GetConnection( selectedNodes.Last(), node );
			connection.IsFilled = true;
		}

		node.Select();
		selectedNodes.Add( node );
		UpdateSelectionHinting();
		onSelectionUpdated.Invoke();
	}

	/// <summary>
	/// Called from Update only with a non-empty selection, which First() needs. It iterates a
	/// reversed copy, so removing entries from selectedNodes does not disturb the loop, and unfills
	/// each consecutive link.
	/// </summary>
	private void CancelSelectedChain()
	{
		var chain = new List<Node>( selectedNodes );
		chain.Reverse();

		Node previousNode = chain.First();
		foreach (Node node in chain)
		{
			node.Deselect();
			selectedNodes.Remove( node );
			if (previousNode != node)
			{
				Board.Connection previousToNode = board.GetConnection( node, previousNode );
				previousToNode.IsFilled = false;

				previousNode = node;
			}
		}

		selectedNodes.Clear();
		UpdateSelectionHinting();
		onSelectionUpdated.Invoke();
	}

	public void ShowHint()
	{
		List<Node> chain = GetUnclearedChain();
		// GetUnclearedChain returns null when every chain is cleared, and then there is no hint.
		if (chain == null)
			return;
		// The chain's largest value, treated as the star value that LeadsToStar searches for.
		int chainSum = GetChainSum( chain[0] );

		// Picks a random node of the chain, then below tries only the first same-chain neighbour
		// in shuffled order, because of the break. If no neighbour shares the chain, nodeB stays
		// null and no hint is shown.
		Node nodeA = chain.ElementAt( UnityEngine.Random.Range( 0, chain.Count ) );
		Node nodeB = null;

		// Randomize possible connections.
		List<Node> connectedNodes = board.FindConnectedNodes( nodeA ).OrderBy( x => Random.value ).ToList();
		foreach (Node node in connectedNodes)
		{
			// Reject this node if it is of a different chain.
			if (node.ChainId != nodeA.ChainId)
				continue;

			// Perform recursive search to proper star.
			if (LeadsToStar( node, new List<Node>() { nodeA }, chainSum ))
			{
				// A search from the neighbour, with nodeA excluded, reached the star, so the hint
				// points from nodeA toward it.
				nodeB = node;
			}
			else
			{
				// If star only found after nodeA, disconnect it and use it as the solution.
				nodeB = nodeA;
				nodeA = node;
			}
			break;
		}

		// Show hint.
		if (nodeA == null || nodeB == null)
		{
			Debug.Log( "Unable to find hint" );
			return;
		}

		StartCoroutine( ShowHint_CR( nodeA, nodeB ) );
	}

	/// <summary>
	/// Places the marker on nodeA, rotates it about z toward nodeB, and moves it along the curve
	/// while it grows from scale 0.25 up to 1 once t reaches 0.75. At the end it snaps to nodeB and
	/// hides.
	/// </summary>
	IEnumerator ShowHint_CR(Node nodeA, Node nodeB)
	{
		float time = 0f;

		hinter.transform.position = nodeA.transform.position;
		Vector2 dir = nodeB.transform.position - nodeA.transform.position;
		float angle = Mathf.Atan2( dir.y, dir.x ) * Mathf.Rad2Deg;
		hinter.transform.rotation = Quaternion.AngleAxis( angle, Vector3.forward );

		hinter.SetActive( true );

		while (time < hintDuration)
		{
			float t = hintCurve.Evaluate( time / hintDuration );
			float scale = Mathf.Clamp01( 0.25f + t );
			hinter.transform.localScale = new Vector3( scale, scale, scale );
			hinter.transform.position = Vector3.Lerp( nodeA.transform.position, nodeB.transform.position, t );

			time += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		hinter.transform.position = nodeB.transform.position;
		hinter.SetActive( false );
	}

	/// <summary>
	/// Chains are shuffled first, so the hint picks a random chain that still has an uncleared
	/// node, and returns null when all are cleared.
	/// </summary>
	private List<Node> GetUnclearedChain()
	{
		List<List<Node>> chains = GetChains().OrderBy( x => Random.value ).ToList();
		foreach (List<Node> chain in chains)
		{
			foreach (Node node in chain)
			{
				if (!node.IsCleared)
					return chain;
			}
		}
		return null;
	}

	/// <summary>
	/// Groups every board node by ChainId, keeping the board's node order within each group.
	/// </summary>
	private List<List<Node>> GetChains()
	{
		var chains = new Dictionary<int, List<Node>>();
		foreach (Node node in board.Nodes)
		{
			if (!chains.ContainsKey( node.ChainId ))
				chains.Add( node.ChainId, new List<Node>( 1 ) );
			chains[ node.ChainId ].Add( node );
		}
		return chains.Values.ToList();
	}

	/// <summary>
	/// Returns the largest Value among nodes sharing the ChainId, and 0 if none is above 0.
	/// </summary>
	private int GetChainSum(Node node)
	{
		int sum = 0;
		foreach (Node starNode in board.Nodes.Where( n => n.ChainId == node.ChainId).ToList())
		{
			if (starNode.Value > sum)
				sum = starNode.Value;
		}

		return sum;
	}

	/// <summary>
	/// Follows a single path: at each node it recurses into the first unvisited same-chain
	/// neighbour and returns its result, so it does not try other branches after a dead end.
	/// previous is shared and grows along the path.
	/// </summary>
	private bool LeadsToStar(Node node, List<Node> previous, int sum)
	{
		// Star found
		if (node.Value == sum)
			return true;

		foreach (Node nextNode in board.FindConnectedNodes( node ))
		{
			// Reject this node if it is of a different chain.
			if (nextNode.ChainId != node.ChainId)
				continue;

			// Reject this node if it has been checked already.
			if (previous.Contains( nextNode ))
				continue;

			// Perform recursive step.
			previous.Add( nextNode );
			return LeadsToStar( nextNode, previous, sum );
		}

		// Hit dead-end.
		return false;
	}
}
