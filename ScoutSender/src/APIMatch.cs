/*
 * Plain field-only holders: match IDs for a device and team, and one set's home, guest and time
 * values.
 */
namespace ScoutSender
{
    class MatchIDS
    {
        public string DeviceCode;
        public int MatchID_Lega;
        public int MatchID_PV;
        public int MatchID_FIVB;
        public int TeamID;
        public string MatchDateTime;
    }

    class setRow
    {
        public int set;
        public int home;
        public int guest;
        public int time;
    }
}
