/*
 * Describes a match in the shapes used here: Match extends the RensaRo base with IDs, team names,
 * live score and a display label, and the other classes are field-only records. MatchResult
 * carries scores and times for up to five sets, and MatchResultPbP adds an array of PbP rallies.
 * MatchRoster nests a home and a guest Team, each holding an array of Roster entries.
 */
using RensaRo;

namespace ScoutSender
{
    /// <summary>
    /// Extends RensaRo.Match with the IDs, teams and live score of the match.
    /// </summary>
    public class Match : RensaRo.Match
    {
        public string MatchID { get; set; }
        /// <summary>
        /// wonSetHome and wonSetGuest are public fields, not properties, so PropertyCopier, which
        /// reads only properties, never copies them.
        /// </summary>
        public int wonSetHome;
        public int wonSetGuest;
        public int FIVBMatchID { get; set; }
        public string MatchType { get; set; }
        public string Competition { get; set; }
        public string DateTime { get; set; }
        public string Season { get; set; }
        public int HomeTeamID { get; set; }
        public string HomeTeamName { get; set; }
        public int GuestTeamID { get; set; }
        public string GuestTeamName { get; set; }
        public int scoreA { get; set; }
        public int scoreB { get; set; }
        public int set { get; set; }
        /// <summary>
        /// Built from the current values: MatchID "123", teams "A" and "B" and sets 3 and 1 give
        /// "123 - A vs B (3 - 1)". The empty setter means assigning this property has no effect.
        /// </summary>
        public string matchDescription { get { return this.MatchID + " - " + this.HomeTeamName + " vs " + this.GuestTeamName + " (" + this.wonSetHome.ToString() + " - " + this.wonSetGuest.ToString() + ")"; } set { } }

    }

    class MatchResult
    {
        public int MatchID;
        /// <summary>
        /// String fields start as empty strings rather than null, and numeric fields start at zero,
        /// so any set field left unassigned reads as 0.
        /// </summary>
        public string VHD = "";
        public int FIVBMatchID;
        public string MatchType = "";
        public int WonSetHome;
        public int WonSetGuest;
        public int Set1Home;
        public int Set1Guest;
        public int Set2Home;
        public int Set2Guest;
        public int Set3Home;
        public int Set3Guest;
        public int Set4Home;
        public int Set4Guest;
        public int Set5Home;
        public int Set5Guest;
        public int TimeSet1;
        public int TimeSet2;
        public int TimeSet3;
        public int TimeSet4;
        public int TimeSet5;
    }

    class MatchResultPbP
    {
        public int MatchID;
        public string VHD = "";
        public int FIVBMatchID;
        public string MatchType = "";
        public int WonSetHome;
        public int WonSetGuest;
        public int Set1Home;
        public int Set1Guest;
        public int Set2Home;
        public int Set2Guest;
        public int Set3Home;
        public int Set3Guest;
        public int Set4Home;
        public int Set4Guest;
        public int Set5Home;
        public int Set5Guest;
        public int TimeSet1;
        public int TimeSet2;
        public int TimeSet3;
        public int TimeSet4;
        public int TimeSet5;
        /// <summary>
        /// Null until assigned; each element is one PbP rally.
        /// </summary>
        public PbP[] RL;
    }

    class PbP
    {
        public int RallyID;
        public int MatchID;
        public string VHD = "";
        public string TimeCode = "";
        public int SetNumber;
        public int HomePoints;
        public int GuestPoints;
        public int HomeSetterZone;
        public int GuestSetterZone;
        public string TimeInfo = "";
        public bool Winner_HomeNOTGuest;
        public bool Server_HomeNOTGuest;
        /// <summary>
        /// Null until assigned, unlike the string fields above it.
        /// </summary>
        public string[] Codes;
    }

    class Roster
    {
        public int MatchID;
        public string VHD = "";
        public string MatchType = "";
        public int TeamID;
        public int FIVBMatchID;
        public int FIVBTeamID;
        public int FIVBPlayerID;
        public int ShirtNumber;
        public bool Captain;
        public int Libero;
        public string PlayerID = "";
        public string Surname = "";
        public string Name = "";
        public string NationID = "";
        public string S1 = "";
        public string S2 = "";
        public string S3 = "";
        public string S4 = "";
        public string S5 = "";
        public string SGS = "";
    }

    class Team
    {
        public int MatchID;
        public string MatchType = "";
        public int TeamID;
        public int FIVBMatchID;
        public int FIVBTeamID;
        public string TeamName = "";
        public string TeamCode = "";
        public string CoachName = "";
        public string AssistantCoachName = "";
        /// <summary>
        /// Null until assigned; the array holds one Roster entry per player of this team.
        /// </summary>
        public Roster[] TeamRoster;
    }

    class MatchRoster
    {
        public int MatchID;
        public string VHD = "";
        public string MatchType = "";
        public string MatchDateTime = "";
        public int FIVBMatchID;
        /// <summary>
        /// HomeTeam and GuestTeam are null until assigned.
        /// </summary>
        public Team HomeTeam;
        public Team GuestTeam;
    }
}
