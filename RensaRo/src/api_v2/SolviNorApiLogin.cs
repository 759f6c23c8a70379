/*
 * Holds login token data for a match; every string field starts empty and MatchID starts at zero.
 */
namespace RensaRo.api_v2
{
    public class SolviNorApiLogin
    {
        public int MatchID;
        public string TokenCode = "";
        public string Username = "";
        public string DeviceCode = "";
        public string Software = "";
        public string ExpirationDateTimeUTC = "";
    }
}
