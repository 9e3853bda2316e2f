/*
 * Each test opens the pack list of a fresh Game and reads its rows, which give a board's name, its
 * index in the pack, a highlight for the loaded board and its thumbnail. Pack lists the names in
 * the pack's order. Row commands name a row by index and an action: load, up, down, index or
 * remove.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The level pack list, through the example's scene and its commands.
/// </summary>
public class PackTests {
  private readonly Game game = new Game();

  private string[] Rows(string screen) => screen.Split('\n').Where(l => l.StartsWith("row")).ToArray();

  private string[] Pack() => GameManager.Instance.CurrentPack.Select(p => p.name).ToArray();

  [Fact]
  public void TheListShowsEveryBoardAndHighlightsTheLoadedOne() {
    // Before Packs opens the list there is no row to click. A second click on Packs closes the
    // list again.
    Assert.Contains("events: row 0 cannot be clicked", game.Execute("row 0 load"));
    Assert.Equal(new[] {
      "row \"1 Start\" index 0 highlighted thumbnail none",
      "row \"2 Ladder\" index 1 thumbnail none",
      "row \"3 Loop\" index 2 thumbnail none",
    }, Rows(game.Execute("click Packs")));
    Assert.Empty(Rows(game.Execute("click Packs")));
  }

  [Fact]
  public void ARowLoadsItsBoardAtOnce() {
    game.Execute("click Packs");
    Object.FindObjectOfType<UI.BoardPackManager>().LoadBoard(Engine.Objects.Where(o => o.name == "Row" && o.activeSelf).Last());

    Assert.Equal("3 Loop", GameManager.Instance.Board.LoadedPreset.name);
    Assert.Equal(10, GameManager.Instance.Board.Nodes.Count());
    Assert.StartsWith("#3 \"3 Loop\"", game.Screen());
  }

  [Fact]
  public void RowsMoveUpDownAndToAnIndexWithinThePack() {
    game.Execute("click Packs");
    Assert.StartsWith("row \"2 Ladder\" index 0", Rows(game.Execute("row 1 up"))[0]);
    Assert.Equal(new[] { "2 Ladder", "1 Start", "3 Loop" }, Pack());
    // Moving the first row up or the last row down changes nothing.
    game.Execute("row 0 up");
    game.Execute("row 2 down");
    Assert.Equal(new[] { "2 Ladder", "1 Start", "3 Loop" }, Pack());
    game.Execute("row 0 down");
    Assert.Equal(new[] { "1 Start", "2 Ladder", "3 Loop" }, Pack());
    // An index outside the pack is clamped: 9 moves 1 Start to the end, index 2, and -3 brings it
    // back to index 0.
    game.Execute("row 0 index 9");
    Assert.Equal(new[] { "2 Ladder", "3 Loop", "1 Start" }, Pack());
    Assert.StartsWith("row \"1 Start\" index 0 highlighted", Rows(game.Execute("row 2 index -3"))[0]);

    game.Execute("row 2 index 0");
    // Moving 3 Loop to the front makes row 1 the board 1 Start, so Previous from it reaches 3 Loop
    // as puzzle #1.
    game.Execute("row 1 load");
    Assert.StartsWith("#1 \"3 Loop\"", game.Execute("click Previous"));
  }

  [Fact]
  public void BoardsAreAddedAtTheEndAndRemoved() {
    game.Execute("click Packs");
    Assert.Equal("row \"Board 4\" index 3 thumbnail none", Rows(game.Execute("click AddBoard"))[3]);
    Assert.Equal(4, GameManager.Instance.CurrentPack.Count);

    string[] rows = Rows(game.Execute("row 1 remove"));
    Assert.Equal(3, rows.Length);
    Assert.DoesNotContain(rows, r => r.Contains("2 Ladder"));
    Assert.Equal(new[] { "1 Start", "3 Loop", "Board 4" }, Pack());
  }

  [Fact]
  public void RebuildingThumbnailsGivesEveryRowOneAndKeepsTheLoadedBoard() {
    game.Execute("click Packs");
    game.Execute("row 1 load");
    string[] rows = Rows(game.Execute("click RebuildThumbnails"));

    // Every row gets a 270x480 thumbnail, while the board loaded before stays loaded and
    // highlighted.
    Assert.All(rows, r => Assert.EndsWith("thumbnail 270x480", r));
    Assert.Equal("2 Ladder", GameManager.Instance.Board.LoadedPreset.name);
    Assert.Contains("highlighted", rows[1]);
    Assert.Equal(6, GameManager.Instance.Board.Nodes.Count());
  }
}
