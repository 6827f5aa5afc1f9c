using System.Collections.Generic;
using Soccer.Goalkeeper;
using UnityEngine;
using Xunit;

// Rules of first-commit logic that the jobs rest on.
public class RulesTests
{
    [Fact]
    public void Goalkeeper_grid_cells_map_to_the_goal_mouth_in_world_space()
    {
        Vector3 left = GoalkeeperUtils.GridToWorld(Vector3.zero, Quaternion.identity, GKCellColumn._1, GKCellRow.Low, Vector2.zero);
        Assert.Equal(3.66f, left.x, 3);
        Assert.Equal(0f, left.y, 3);
        Vector3 top = GoalkeeperUtils.GridToWorld(Vector3.zero, Quaternion.identity, GKCellColumn._7, GKCellRow.Top, new Vector2(1f, 1f));
        Assert.Equal(-3.66f, top.x, 3);
        Assert.Equal(2.44f, top.y, 3);
        // the goal turned half round mirrors the columns
        Vector3 turned = GoalkeeperUtils.GridToWorld(new Vector3(0f, 0f, 10f), Quaternion.Euler(0f, 180f, 0f), GKCellColumn._1, GKCellRow.Low, Vector2.zero);
        Assert.Equal(-3.66f, turned.x, 3);
        Assert.Equal(10f, turned.z, 3);
    }

    [Fact]
    public void Cell_offsets_shrink_a_cell_and_mirror_left_and_right()
    {
        var offset = new CellOffset { left = 0.1f, right = 0.3f, top = 0.2f, bottom = 0.05f };
        Rect cell = new Rect(0f, 0f, 1f, 1f);
        Rect inner = offset.Remove(cell);
        Assert.Equal(0.1f, inner.xMin, 4);
        Assert.Equal(0.05f, inner.yMin, 4);
        Assert.Equal(0.6f, inner.width, 4);
        Assert.Equal(0.75f, inner.height, 4);
        Assert.Equal(0.3f, offset.RemoveMirrored(cell).xMin, 4);
    }

    [Fact]
    public void AverageBuffer_weights_its_window_and_clamps()
    {
        var buffer = new AverageBuffer().Init(3);
        Assert.Equal(0f, buffer.GetAverage());
        buffer.Add(1f);
        buffer.Add(2f, 3f);
        Assert.Equal(7f / 4f, buffer.GetAverage(), 4);
        buffer.Add(10f);
        buffer.Add(10f); // the window holds 3: the first value drops out
        Assert.Equal((6f + 10f + 10f) / 5f, buffer.GetAverage(), 4);
        Assert.Equal(5f, buffer.GetAverage(max: 5f));
        Assert.Equal(10f, buffer.GetLastData());
    }

    [Fact]
    public void AverageBuffer_that_keeps_sign_resets_on_a_sign_change()
    {
        var buffer = new AverageBuffer().Init(4, true);
        buffer.Add(2f);
        buffer.Add(4f);
        buffer.Add(-1f);
        Assert.Equal(-1f, buffer.GetAverage(), 4);
    }

    [Fact]
    public void Log_and_csv_extensions_format_and_parse()
    {
        var dict = new Dictionary<string, object> { { "a", 1 }, { "b", null } };
        Assert.Equal("a: [1]; b: [NULL]", dict.Log());
        Assert.Equal("empty", new Dictionary<int, int>().Log());
        Assert.Equal("[1, 2]", new[] { 1, 2 }.Log());
        Assert.Equal(new List<int> { 1, 3 }, "1, x,3".GetIntsFromCSV());
        Assert.Equal("1,2", "1".AddCSVValue(2));
        Assert.Equal(3, "a,b,,c".N_IndexOf(',', 2));
        Assert.Equal(-1, "abc".N_IndexOf(',', 1));
        Assert.Equal("Goal", "goal".Capitalize());
    }
}
