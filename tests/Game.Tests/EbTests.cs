using System;
using System.IO;
using UnityEngine;
using Xunit;

public class EbTests
{
    // Runs body with Resources read from this project's test data.
    static void WithTestData(System.Action body)
    {
        string root = EngineLoop.ResourcesRoot;
        EngineLoop.ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Data");
        try
        {
            body();
        }
        finally
        {
            EngineLoop.ResourcesRoot = root;
        }
    }

    [Fact]
    public void TrackDbLoadsTrackDataThroughEbReader()
    {
        EngineLoop.Reset();
        WithTestData(TrackDB.Initialize);

        Assert.Equal("Bundles/environments/runway/runway_half_mile", TrackDB.GetTrackPrefabPath("runway"));
        Assert.Equal(string.Empty, TrackDB.GetTrackPrefabPath("unknown"));
    }

    [Fact]
    public void ButtonClickEventRunsLinkedCopyPositionAction()
    {
        EngineLoop.Reset();
        EB.Sequence.Utils.Initialize(new[] { typeof(EB.Sequence.Component).Assembly, typeof(Sequence).Assembly });
        var a = new GameObject("A");
        a.transform.position = new Vector3(1, 2, 3);
        var b = new GameObject("B");
        var sequence = new GameObject("Seq").AddComponent<Sequence>();
        sequence.Graph = "Sequences/copy_on_click";
        WithTestData(sequence.StartSequence);

        Sequence.Component.Activate(null, "Other", typeof(SequenceEvent_OnButtonClick));
        Assert.Equal(Vector3.zero, b.transform.position);

        Sequence.Component.Activate(null, "Go", typeof(SequenceEvent_OnButtonClick));
        Assert.Equal(new Vector3(1, 3, 3), b.transform.position);
    }
}
