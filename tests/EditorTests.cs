/*
 * Each test builds a fresh Game and drives it with text commands such as click, tap, drag and
 * rdrag, each naming buttons or the world points it passes through. It then checks the screen text
 * a command returns, or scene objects found by type. The Nodes helper keeps only a screen's node
 * and link lines, so boards can be compared without their header.
 */
using System.Collections.Generic;
using System.Linq;
using LibMeow;
using UnityEngine;
using Xunit;

/// <summary>
/// The level editor and the board generator, through the example's scene, pointer and clicks.
/// </summary>
public class EditorTests {
  private readonly Game game = new Game();
  /// <summary>
  /// Field initializers run in declaration order, so this lookup sees the scene the Game above has
  /// just built.
  /// </summary>
  private readonly Board board = Object.FindObjectOfType<Board>();

  private string Nodes(string screen) => string.Join("\n", screen.Split('\n').Where(l => l.StartsWith("node") || l.StartsWith("link")));

  [Fact]
  public void EditShowsChainIdsWithTheEditorPaletteAndPlayLeavesIt() {
    Assert.Contains("events: Generate cannot be clicked", game.Execute("click Generate"));
    Assert.Equal("1 Start", board.LoadedPreset.name);
    string screen = game.Execute("click Edit");
    Assert.Contains("node (-2, 0) value 2 chain 1", screen);
    Assert.True(Object.FindObjectOfType<ColorScheme>().UseEditorPreset);
    // While editing, a drag does not play a chain, so even the drag that clears puzzle 1 in play
    // leaves nothing cleared.
    Assert.DoesNotContain("cleared", game.Execute("drag 4 4 4 3"));
    Assert.DoesNotContain("cleared", game.Execute("drag -2 0 0 0 2 0"));

    game.Execute("click Play");
    Assert.False(Object.FindObjectOfType<ColorScheme>().UseEditorPreset);
    Assert.Contains("stars 1/1", game.Execute("drag -2 0 0 0 2 0"));
  }

  [Fact]
  public void PressesSelectAndEmptySpaceOrClearSelectionEmptiesIt() {
    game.Execute("click Edit");
    game.Execute("tap -2 0");
    // Taps add to the selection rather than replace it: after tapping (-2, 0) and then (2, 0),
    // both are listed.
    Assert.Contains("editor selection: (-2, 0) (2, 0)", game.Execute("tap 2 0"));
    Assert.Contains("editor selection: \n", game.Execute("tap 4 4"));
    game.Execute("tap 0 0");
    Assert.Contains("editor selection: \n", game.Execute("click ClearSelection"));
    Assert.DoesNotContain("selected", game.Screen());
  }

  [Fact]
  public void ADragMovesTheSelectionAndItsLinksFollow() {
    game.Execute("click Edit");
    game.Execute("tap 2 0");
    // Dragging from (0, 0) to (1, 2) moves the pressed node and the already selected (2, 0) by (1,
    // 2), so they land at (1, 2) and (3, 2). The unselected (-2, 0) stays put.
    string screen = game.Execute("drag 0 0 1 2");

    Assert.Contains("node (1, 2) value 3 chain 1 selected", screen);
    Assert.Contains("node (3, 2) value 5 chain 1 selected", screen);
    Assert.Contains("node (-2, 0) value 2 chain 1\n", screen);
    Board.Connection link = board.Connections.Last();
    Assert.Equal(new Vector3(3, 2, 1.1f), link.Line.GetPosition(1));
  }

  [Fact]
  public void ARightDragLinksOrUnlinksTwoNodes() {
    game.Execute("click Edit");
    Assert.Contains("link (-2, 0)-(2, 0) unfilled", game.Execute("rdrag -2 0 -1 -1 1 -1 2 0"));
    Assert.False(Engine.Objects.First(o => o.name == "PreviewLine").activeSelf);
    // A right drag along the existing link (0, 0)-(2, 0) removes it, which leaves two links again.
    Assert.DoesNotContain("link (0, 0)-(2, 0)", game.Execute("rdrag 2 0 0 0"));
    Assert.Equal(2, board.Connections.Count());
  }

  [Fact]
  public void CenterAndAlignLayTheNodesOut() {
    game.Execute("click Edit");
    game.Execute("tap 0 0");
    // Moving (0, 0) up to (0, 2) spans y 0 to 2. Center shifts every node down by 1, so (0, 2)
    // goes to (0, 1) and (-2, 0) to (-2, -1).
    game.Execute("drag 0 0 0 2");
    Assert.Contains("node (0, 1) value 3 chain 1 selected", game.Execute("click Center"));
    Assert.Contains("node (-2, -1) value 2", game.Screen());

    game.Execute("tap -2 -1");
    // With (0, 1) and (-2, -1) selected, AlignHorizontal gives both y 0, halfway between 1 and -1,
    // and leaves the unselected (2, -1) alone. AlignVertical then gives both x -1, halfway between
    // 0 and -2.
    string screen = game.Execute("click AlignHorizontal");
    Assert.Contains("node (0, 0) value 3", screen);
    Assert.Contains("node (-2, 0) value 2", screen);
    Assert.Contains("node (2, -1) value 5", screen);
    Assert.Contains("node (-1, 0) value 3", game.Execute("click AlignVertical"));
  }

  [Fact]
  public void SaveBoardStoresTheBoardAndANewBoardJoinsThePack() {
    game.Execute("click Edit");
    game.Execute("tap 0 0");
    game.Execute("drag 0 0 0 2");
    game.Execute("rdrag -2 0 2 0");
    string saved = Nodes(game.Execute("click SaveBoard"));
    game.Execute("click Play");
    // The play screen shows no chain ids or selection marks, so these are stripped from the saved
    // lines before comparing.
    Assert.Equal(saved.Replace(" chain 1", "").Replace(" selected", ""), Nodes(game.Execute("click Restart")));

    game.Execute("click Edit");
    Assert.StartsWith("#1 \"[UNSAVED]\"", game.Execute("click NewBoard"));
    Assert.Empty(board.Nodes);
    string generated = Nodes(game.Execute("click Generate"));
    string screen = game.Execute("click SaveBoard");
    Assert.StartsWith("#4 \"Board 4\"", screen);
    Assert.Equal(generated, Nodes(screen).Replace(" chain 0", ""));
    Assert.Equal(4, GameManager.Instance.CurrentPack.Count);
    Assert.Equal(board.Nodes.Count(), board.Nodes.Select(n => n.Id).Distinct().Count());
  }

  [Fact]
  public void GenerateLinksEveryNodeWithoutCrossingsAndASeedRepeatsTheBoard() {
    var logs = new List<string>();
    Application.logMessageReceived += (message, stack, type) => logs.Add(message);
    var generator = Object.FindObjectOfType<BoardGenerator>();
    game.Execute("click Edit");
    game.Execute("click Generate");
    Assert.StartsWith("Puzzle Seed:", logs.Last());
    // Each seed is written into the generator's private seed field by reflection, and Generate
    // logs the seed it used.
    foreach (int seed in Enumerable.Range(0, 40).Append(791)) {
      typeof(BoardGenerator).GetField("seed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(generator, seed);
      generator.Generate();
      Assert.Equal("Puzzle Seed:" + seed, logs.Last());
      Assert.All(board.Nodes, n => Assert.NotEmpty(board.FindConnectedNodes(n)));
      Assert.All(board.Nodes, n => Assert.InRange(n.Value, 1, board.Nodes.Count()));
      foreach (Board.Connection a in board.Connections) {
        // Only links that share no end node are checked for crossings, since links meeting at a
        // node touch there.
        foreach (Board.Connection b in board.Connections.Where(b => b != a && b.NodeA != a.NodeA && b.NodeA != a.NodeB && b.NodeB != a.NodeA && b.NodeB != a.NodeB)) {
          Assert.False(Util.DoLinesIntersect(a.NodeA.transform.position, a.NodeB.transform.position, b.NodeA.transform.position, b.NodeB.transform.position));
        }
      }
      string first = Nodes(game.Screen());
      generator.Generate();
      Assert.Equal(first, Nodes(game.Screen()));
    }
    Assert.StartsWith("#1 \"1 Start\"", game.Execute("click Play"));
    // Engine.Call and Engine.Step log exceptions thrown by scripts instead of passing them on, so
    // the log is searched for them.
    Assert.DoesNotContain(logs, l => l.Contains("Exception"));
  }
}
