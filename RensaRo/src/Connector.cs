/*
 * Declares the connector whose device, status, message and current match SolviNorStatusSender
 * copies into each status report.
 */
namespace RensaRo
{
    public interface Connector
    {
        string deviceId { get; set; }

        string statusMessage { get; set; }

        string statusServerMessage { get; set; }

        int appstatus { get; set; }

        Match match { get; set; }
        string appLastUpdate { get; set; }
    }
}
