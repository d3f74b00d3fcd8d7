using System.Collections;

// A system that takes its part of the server's answer to a race report, found under DataLookup.
public interface IRaceReporingClient
{
    string DataLookup { get; }
    bool IsReportingComplete { get; }
    void OnReportingData(string error, Hashtable data);
}
