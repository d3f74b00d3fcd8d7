// A system that Setup registers with RaceReportingManager to take its part of the server's answer to a race report.
// Nothing in this version reports a race through the manager, so the interface asks for nothing.
public interface IRaceReporingClient
{
}
