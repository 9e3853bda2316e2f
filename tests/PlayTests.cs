/*
 * Each test starts a fresh Game on the first puzzle. It plays either through Game commands or
 * through Press, which moves the mouse to a world point and runs frames. Results are read from the
 * screen text, from PlayerPrefs and from scene objects looked up by name. Giving two Games the
 * same prefs file path carries progress from one to the next.
 */
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The play jobs, through the example's scene, pointer and clicks.
/// </summary>
public class PlayTests {
  private readonly Game game = new Game();

  /// <summary>
  /// Because held defaults to true, a series of calls drags through those points, and a last call
  /// with false releases the button there. The world point goes through the main camera to screen
  /// pixels with depth zeroed, and each call runs two frames.
  /// </summary>
  internal static void Press(float x, float y, bool held = true) {
    Vector3 screen = Camera.main.WorldToScreenPoint(new Vector2(x, y));
    screen.z = 0;
    Input.mousePosition = screen;
    Input.SetMouseButton(0, held);
    Engine.Frame();
    Engine.Frame();
  }

  /// <summary>
  /// Takes the first object of that name in the scene, active or not. First throws if there is
  /// none.
  /// </summary>
  internal static T Get<T>(string name) where T : Component => Engine.Objects.First(o => o.name == name).GetComponent<T>();

  /// <summary>
  /// Clears the single chain of puzzle 1 and moves on, so the test starts on 2 Ladder.
  /// </summary>
  private void ToLadder() {
    game.Execute("drag -2 0 0 0 2 0");
    game.Execute("click Next");
  }

  [Fact]
  public void StartShowsTheFirstPuzzleWithEmptyStars() {
    string screen = game.Screen();

    Assert.StartsWith("#1 \"1 Start\"  stars 0/1", screen);
    Assert.Contains("undo: off  next: off  previous: off", screen);
    Assert.Equal(3, screen.Split('\n').Count(l => l.StartsWith("node")));
  }

  [Fact]
  public void EquationFollowsTheDragAndSteppingBackDeselects() {
    Press(-2, 0);
    Assert.Equal("2+", Get<Text>("Equation").text);
    // Releasing over empty space at (-3, 0) with one node chosen cancels the chain.
    Press(-3, 0, false);
    Assert.Contains("events: bad chain", game.Screen());
    Press(-2, 0);
    Press(0, 0);
    Assert.Equal("2+3=", Get<Text>("Equation").text);
    Press(2, 0);
    Assert.Equal("2+3=5", Get<Text>("Equation").text);
    Assert.Contains("link (0, 0)-(2, 0) filled", game.Screen());
    // Stepping back onto (0, 0) drops (2, 0) from the chain, removes its part of the equation and
    // unfills the link to it.
    Press(0, 0);
    Assert.Equal("2+3=", Get<Text>("Equation").text);
    Assert.Contains("link (0, 0)-(2, 0) unfilled", game.Screen());
    Press(0, 0, false);

    Assert.Contains("events: bad chain", game.Screen());
    Assert.DoesNotContain("cleared", game.Screen());
  }

  [Fact]
  public void ClearingTheLastChainCompletesAndUnlocksTheNextPuzzle() {
    string screen = game.Execute("drag -2 0 0 0 2 0");

    Assert.Contains("stars 1/1", screen);
    Assert.Contains("node (2, 0) value 5 cleared star", screen);
    Assert.Contains("events: complete", screen);
    Assert.Contains("next: on", screen);
    Assert.Equal(1, PlayerPrefs.GetInt("LastPuzzleIndex"));
    Assert.Contains("flipped from (2, 0)", screen);
  }

  [Fact]
  public void AWrongSumShowsTheMarkerAndCancels() {
    ToLadder();
    Press(0, 2);
    Press(2, 2);
    Press(2, -2);
    // 1 plus 3 is not 7, so the 7 stands apart after the equals sign and the wrong marker shows.
    // Releasing then earns no star.
    Assert.Equal("1+3=  7", Get<Text>("Equation").text);
    Assert.Contains("[wrong]", game.Screen());
    Press(2, -2, false);

    Assert.Contains("bad chain", game.Screen());
    Assert.Contains("stars 0/2", game.Screen());
    Assert.Contains("stars 1/2", game.Execute("drag -2 2 0 2 2 2"));
  }

  [Fact]
  public void UndoRestoresChainsByButtonStarTapAndUndoAll() {
    ToLadder();
    game.Execute("drag -2 2 0 2 2 2");
    string screen = game.Execute("click Undo");
    Assert.Contains("stars 0/2", screen);
    Assert.Contains("undo: off", screen);
    Assert.DoesNotContain("cleared", screen);
    Assert.Contains("Undo cannot be clicked", game.Execute("click Undo"));

    game.Execute("drag -2 2 0 2 2 2");
    // Tapping the cleared chain's end node, the one with the star, undoes that chain as the Undo
    // button did.
    screen = game.Execute("tap 2 2");
    Assert.Contains("undo tap, undo", screen);
    Assert.DoesNotContain("star\n", screen);
    Assert.Contains("link (0, 2)-(2, 2) unfilled", screen);

    string path = System.IO.Path.GetTempFileName();
    // With LastPuzzleIndex 2 in its prefs file, the new Game opens on the third puzzle, whose
    // three chains give 0/3 stars.
    System.IO.File.WriteAllText(path, "LastPuzzleIndex=2");
    var loop = new Game(path);
    loop.Execute("drag -4 4 -2 4 0 4");
    loop.Execute("drag -4 -2 -2 -2 0 -2");
    screen = loop.Execute("click UndoAll");
    System.IO.File.Delete(path);
    Assert.Contains("stars 0/3", screen);
    Assert.DoesNotContain("cleared", screen);
  }

  [Fact]
  public void HintPointsAlongALinkOfAnUnclearedChain() {
    ToLadder();
    game.Execute("drag -2 2 0 2 2 2");
    game.Execute("click Hint");
    Transform hinter = Get<Transform>("Hinter");
    Vector2 end = hinter.position;
    // A turn by θ about z has z = sin(θ/2) and w = cos(θ/2), so twice Atan2(z, w) gives θ back.
    // Stepping 2 units back along θ from the hinter finds the link's other end.
    float angle = Mathf.Atan2(hinter.rotation.z, hinter.rotation.w) * 2 * Mathf.Rad2Deg;
    Vector2 start = end - new Vector2((float)System.Math.Cos(angle * Mathf.Deg2Rad), (float)System.Math.Sin(angle * Mathf.Deg2Rad)) * 2;

    Node[] nodes = Object.FindObjectOfType<Board>().Nodes.ToArray();
    Node a = nodes.Single(n => (Vector2)n.transform.position == start), b = nodes.Single(n => (Vector2)n.transform.position == end);
    Assert.Equal(2, a.ChainId);
    Assert.Equal(2, b.ChainId);
    // The hint lies on a link of chain 2, and the hinter is hidden again by the time the command
    // returns.
    Assert.False(hinter.gameObject.activeSelf);

    var logs = new System.Collections.Generic.List<string>();
    Application.logMessageReceived += (message, stack, type) => logs.Add(message);
    game.Execute("drag -2 -2 0 -2 2 -2");
    game.Execute("click Hint");
    // After the second chain's drag, asking for a hint logs nothing.
    Assert.Empty(logs);
  }

  [Fact]
  public void PuzzlesMoveOnlyWithinTheUnlockedOnes() {
    Assert.Contains("Next cannot be clicked", game.Execute("click Next"));
    PlayerPrefs.SetInt("LastPuzzleIndex", 1);
    game.Execute("click Restart");
    Assert.StartsWith("#2 \"2 Ladder\"", game.Execute("click Next"));
    Assert.Contains("next: off  previous: on", game.Screen());
    // The number box ignores a locked puzzle (3), one beyond the pack (99) and text (two). It
    // moves to the unlocked puzzle 1, and a leading # is accepted.
    Assert.StartsWith("#2", game.Execute("type PuzzleNumber 3"));
    Assert.StartsWith("#2", game.Execute("type PuzzleNumber 99"));
    Assert.StartsWith("#2", game.Execute("type PuzzleNumber two"));
    Assert.StartsWith("#2", game.Execute("type PuzzleNumber 2"));
    Assert.StartsWith("#1 \"1 Start\"", game.Execute("type PuzzleNumber 1"));
    game.Execute("drag -2 0 0 0 2 0");
    Assert.StartsWith("#1 \"1 Start\"  stars 0/1", game.Execute("click Restart"));
    Assert.StartsWith("#2", game.Execute("type PuzzleNumber #2"));
    Assert.StartsWith("#1", game.Execute("click Previous"));
  }

  [Fact]
  public void PalettesRecolourEveryGraphicAndFlipTheBackground() {
    ColorScheme scheme = Object.FindObjectOfType<ColorScheme>();
    SpriteRenderer fill = Object.FindObjectOfType<Board>().Nodes.First().transform.Find("Fill").GetComponent<SpriteRenderer>();
    Color first = scheme.GetColor(ColorSchemePreset.ColorType.Primary);

    game.Execute("click NextColors");
    // NextColors paints the sprite New in the new primary colour and leaves the former one on Old.
    // Node fills take the secondary colour.
    Assert.Equal(scheme.GetColor(ColorSchemePreset.ColorType.Primary), Get<SpriteRenderer>("New").color);
    Assert.NotEqual(first, Get<SpriteRenderer>("New").color);
    Assert.Equal(first, Get<SpriteRenderer>("Old").color);
    Assert.Equal(scheme.GetColor(ColorSchemePreset.ColorType.Secondary), fill.color);
    game.Execute("click PreviousColors");
    Assert.Equal(first, Get<SpriteRenderer>("New").color);
    game.Execute("click PreviousColors");
    Assert.Equal(Get<SpriteRenderer>("New").color, scheme.GetColor(ColorSchemePreset.ColorType.Primary));

    game.Execute("click FlipColors");
    // After FlipColors, node fills and the board name take Old's colour.
    Assert.Equal(scheme.GetColor(ColorSchemePreset.ColorType.Primary), Get<SpriteRenderer>("New").color);
    Assert.Equal(Get<SpriteRenderer>("Old").color, fill.color);
    Assert.Equal(fill.color, Get<Text>("BoardName").color);
    game.Execute("click Edit");
    // The editor uses its own palette, so the board name shows the secondary colour.
    Assert.Equal(scheme.GetColor(ColorSchemePreset.ColorType.Secondary), Get<Text>("BoardName").color);
    Assert.True(scheme.UseEditorPreset);
  }

  [Fact]
  public void MuteSwapsTheIconsAndTheVolume() {
    Assert.Contains("mute: muted", game.Execute("click Mute"));
    Assert.Equal(0f, AudioListener.volume);
    Assert.Contains("mute: unmuted", game.Execute("click Mute"));
    Assert.Equal(1f, AudioListener.volume);
  }

  [Fact]
  public void TheVisualHelpersFollowHeightPointerAndScreen() {
    Node node = Object.FindObjectOfType<Board>().Nodes.First();
    Assert.Equal(0.25f / 3, node.transform.Find("Fill").localPosition.y, 3);
    Assert.Equal(2f / 3, node.transform.Find("Shadow").GetComponent<SpriteRenderer>().color.a, 3);
    Assert.Equal(4f / 3, node.transform.Find("Shadow").localScale.x, 3);

    Press(-2, 0);
    Press(-1, 0);
    // After pressing (-2, 0) and moving to (-1, 0), the preview line ends at the pointer, its
    // shadow is offset by (0.1, -0.1), and Touch stays on the first node.
    Vector3 preview = Get<LineRenderer>("PreviewLine").GetPosition(1);
    Assert.Equal(new Vector3(-0.9f, -0.1f, 0), Get<LineRenderer>("PreviewShadow").GetPosition(1));
    Assert.Equal(new Vector3(-1f, 0, 0), preview);
    Assert.Equal(new Vector2(-2, 0), (Vector2)Get<Transform>("Touch").position);
    Assert.Equal(Vector3.one, Get<Transform>("Equation").localScale);
    Assert.True(Get<Animator>("Equation").enabled);
    Press(-1, 0, false);

    // Teardown does not reset Screen.height, so it is set back to 1920 by hand once the Game is
    // built at 2160.
    Screen.height = 2160;
    new Game();
    Screen.height = 1920;
    Assert.Equal(960f, ((RectTransform)Get<Transform>("Canvas")).sizeDelta.x, 1);
  }

  [Fact]
  public void ASecondStartResumesTheLastUnlockedPuzzle() {
    string path = System.IO.Path.GetTempFileName();
    // Both Games share one prefs file, so clearing puzzle 1 in the first makes the second open on
    // 2 Ladder.
    new Game(path).Execute("drag -2 0 0 0 2 0");

    Assert.StartsWith("#2 \"2 Ladder\"", new Game(path).Screen());
    System.IO.File.Delete(path);
  }
}
