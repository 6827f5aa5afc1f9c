using UnityEngine;
using Xunit;

// First-commit MonoBehaviours driven by the frame loop, as the game runs them.
public class FrameLoopTests
{
    public FrameLoopTests() { HeadlessLoop.Reset(); }

    [Fact]
    public void DestroyAfter_destroys_its_object_once_its_time_has_passed()
    {
        var go = new GameObject("fx");
        go.AddComponent<DestroyAfter>().time = 0.5f;
        HeadlessLoop.Run(20, 0.02f);
        Assert.True(go != null);
        HeadlessLoop.Run(20, 0.02f);
        Assert.True(go == null);
    }

    [Fact]
    public void DisableAfterTimeout_deactivates_after_the_timeout_in_Update()
    {
        var go = new GameObject("notice");
        go.AddComponent<DisableAfterTimeout>().Init(1f);
        HeadlessLoop.Run(30, 0.02f);
        Assert.True(go.activeSelf);
        HeadlessLoop.Run(30, 0.02f);
        Assert.False(go.activeSelf);
    }

    [Fact]
    public void UIRotator_turns_its_transform_by_speed_times_delta_time()
    {
        var go = new GameObject("spinner", typeof(RectTransform));
        var rotator = go.AddComponent<UIRotator>();
        rotator.transToRotate = go.GetComponent<RectTransform>();
        rotator.rotationSpeed = 90f;
        HeadlessLoop.Run(10, 0.1f);
        Assert.Equal(270f, go.transform.eulerAngles.z, 2);
    }

    [Fact]
    public void Pool_hands_out_each_object_once_until_it_is_freed()
    {
        var pool = new Pool(2);
        var a = new GameObject("a");
        var b = new GameObject("b");
        pool.AddObject(a);
        pool.AddObject(b);
        Assert.Same(a, pool.GetFreeObject());
        Assert.Same(b, pool.GetFreeObject());
        Assert.Null(pool.GetFreeObject());
        pool.SetFreeObject(a);
        Assert.Same(a, pool.GetFreeObject());
    }
}
