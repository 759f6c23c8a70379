/*
 * Holds one match record for the api_v2 layer: identifiers, teams, set results and durations,
 * venue, championship and coach data, plus local bookkeeping about sending and file upload. Date
 * values are stored as strings, and read-only DateTime views are parsed from them each time they
 * are read.
 */
using System;

namespace RensaRo.api_v2
{
    public class DVConnectorMatch
    {
        /// <summary>
        /// An integer here, unlike the string MatchID of the Match interface.
        /// </summary>
        public int MatchID { get; set; }
        public int LegID { get; set; }

        public int ChampionshipID { get; set; }
        public int MatchNumber { get; set; }

        public int HomeID { get; set; }
        public int GuestID { get; set; }
        public string Home { get; set; }
        public string Guest { get; set; }

        public string MatchDateTime { get; set; }/*ToString("yyyy-MM-ddTHH:mm:ss.fffffffK/")*/

        /// <summary>
        /// Sets won by each side, kept separately from the Set1 to Set5 fields below.
        /// </summary>
        public int WonSetHome { get; set; }
        public int WonSetGuest { get; set; }

        public int Set1Home { get; set; }
        public int Set1Guest { get; set; }
        public int Set2Home { get; set; }
        public int Set2Guest { get; set; }
        public int Set3Home { get; set; }
        public int Set3Guest { get; set; }
        public int Set4Home { get; set; }
        public int Set4Guest { get; set; }
        public int Set5Home { get; set; }
        public int Set5Guest { get; set; }

        public int TimeSet1 { get; set; }
        public int TimeSet2 { get; set; }
        public int TimeSet3 { get; set; }
        public int TimeSet4 { get; set; }
        public int TimeSet5 { get; set; }

        public string StadiumID { get; set; }
        public string UpdateTime { get; set; }/*ToString("yyyy-MM-ddTHH:mm:ss.fffffffK/")*/
        public string UpdateTimeITtime { get; set; }/*ToString("yyyy-MM-ddTHH:mm:ss.fffffffK/")*/

        public string Officials { get; set; }

        public string StadiumDescription { get; set; }

        public string StadiumCity { get; set; }

        public int Season { get; set; }

        public string LegDescription { get; set; }

        public int LegTypeID { get; set; }

        public int LegNumber { get; set; }

        public string LegType { get; set; }

        public string ChampionshipDescription { get; set; }

        public int ChampionshipTypeID { get; set; }

        public string ChampionshipType { get; set; }

        public int ChampionshipLevelID { get; set; }

        public string ChampionshipLevel { get; set; }

        public int Serie { get; set; }

        public string HomeOrganizationCode { get; set; }

        public string HomeLogoLink { get; set; }

        public string HomeCoachName { get; set; }

        public string HomeAssistantCoachName { get; set; }

        public string GuestOrganizationCode { get; set; }

        public string GuestLogoLink { get; set; }

        public string GuestCoachName { get; set; }

        public string GuestAssistantCoachName { get; set; }

        public int PlayedSets { get; set; }

        public bool MatchFinished { get; set; }

        public string MatchDateTimeUtc { get; set; }

        /// <summary>
        /// Parses MatchDateTimeUtc with DateTime.Parse under the current culture on each read. Null
        /// or empty gives DateTime.MinValue, and an unparsable string throws FormatException.
        /// </summary>
        public DateTime matchDateTimeUtc
        {
            get
            {
                if (!string.IsNullOrEmpty(MatchDateTimeUtc))
                {
                    return DateTime.Parse(MatchDateTimeUtc);
                }
                else
                {
                    return DateTime.MinValue;
                }
            }

            // The setter discards its value, so assigning here changes nothing; the date lives
            // only in MatchDateTimeUtc.
            set
            {

            }
        }

        /// <summary>
        /// Joins the two names with " - ": Home "A" and Guest "B" give "A - B", and a null name
        /// becomes empty text.
        /// </summary>
        public string matchDescription
        {
            get
            {
               return Home + " - " + Guest;
            }
            
        }

        /// <summary>
        /// Send-tracking state set by callers; this class only stores it.
        /// </summary>
        public bool sendend { get; set; }

        public int sendend_status { get; set; }

        public string sendend_file { get; set; }

        //Utilizzato internamente
        public DateTime sendend_time { get; set; }

        //Internal Use
        public bool FileUploaded { get; set; }

        public string FileUploaded_LastDateTime { get; set; }

        /// <summary>
        /// Same pattern as matchDateTimeUtc: parsed from FileUploaded_LastDateTime on each read,
        /// MinValue when that string is empty, and the setter is ignored.
        /// </summary>
        public DateTime fileUploaded_LastDateTime
        {
            get
            {
                if (!string.IsNullOrEmpty(FileUploaded_LastDateTime))
                {
                    return DateTime.Parse(FileUploaded_LastDateTime);
                }
                else
                {
                    return DateTime.MinValue;
                }
            }

            set
            {

            }
        }

        public bool isCurrent { get; set; }

        public bool isAssigned { get; set; }
    }
}
