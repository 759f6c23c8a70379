/*
 * Records one send attempt: when it happened, for which match ID, whether it succeeded and which
 * file was sent.
 */
using System;

namespace RensaRo.api_v2
{
    public class DVSendLog
    {
        public DateTime date { get; set; }
        public int matchID { get; set; }
        public bool result{ get; set; }
        public string file { get; set; }
    }
}
