using System.Collections.Generic;
using EB.Sparx;

// Holds the systems that take their part of a race report's answer (see IRaceReporingClient).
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
}
