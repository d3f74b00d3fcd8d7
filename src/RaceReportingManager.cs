using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

// Hands each reporting client its part ("<DataLookup>") of the race results the server sends.
public class RaceReportingManager : SubSystem
{
    List<IRaceReporingClient> _clients = new List<IRaceReporingClient>();

    public static RaceReportingManager Instance { get; private set; }

    public override void Initialize(Config config)
    {
        Instance = this;
    }

    public void AddReportingClient(IRaceReporingClient client)
    {
        if (!_clients.Contains(client))
        {
            _clients.Add(client);
        }
    }

    public override void Async(string message, object payload)
    {
        base.Async(message, payload);
        if (message == "racereport")
        {
            string error = EB.Dot.String("error", payload, null);
            foreach (IRaceReporingClient client in _clients)
            {
                client.OnReportingData(error, EB.Dot.Object(client.DataLookup, payload, null));
            }
        }
    }
}
