/*
 * Expects a preset whose nodes have chain ids 2, 1, 3, 3 and 2 to report a chain goal of 3. The
 * assembly attribute runs all tests one at a time.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BoardPresetTests {
  [Fact]
  public void ChainGoalCountsTheChainIds() {
    var preset = ScriptableObject.CreateInstance<BoardPreset>();
    foreach (int chainId in new[] { 2, 1, 3, 3, 2 }) preset.Nodes.Add(new BoardPreset.NodeData { ChainId = chainId });

    Assert.Equal(3, preset.ChainGoal);
  }
}
