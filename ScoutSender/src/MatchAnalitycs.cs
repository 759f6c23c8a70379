/*
 * Holds per-match analytics: Analitycs holds a home and a guest AnalitycsTeam, each with point and
 * error totals for serve, reception, attack and block plus a list of per-player totals. The team's
 * four string properties turn each pair of totals into display text.
 */
using RensaRo;
using System.Collections.Generic;

namespace ScoutSender
{
    public class AnalitycsTeam
    {
        public int TeamID;
        public string MatchID { get; set; }
        public int FIVBMatchID { get; set; }
        public string MatchType { get; set; }
        /// <summary>
        /// Null until assigned, as is every reference property in this file.
        /// </summary>
        public List<AnalitycsPlayer> players { get; set; }
        public int serve_pts { get; set; }
        public int reception_pts { get; set; }
        public int attack_pts { get; set; }
        public int block_pts { get; set; }
        public int serve_err { get; set; }
        public int reception_err { get; set; }
        public int attack_err { get; set; }
        public int block_err { get; set; }

        public string Serve
        {
            get
            {
                // For serve_pts 5 and serve_err 2 this returns "5 pts / 2 err"; Reception, Attack
                // and Block use the same format.
                return serve_pts.ToString() + " pts / " + serve_err.ToString() + " err";
            }
        }

        public string Reception
        {
            get
            {
                return reception_pts.ToString() + " pts / " + reception_err.ToString() + " err";
            }
        }

        public string Attack
        {
            get
            {
                return attack_pts.ToString() + " pts / " + attack_err.ToString() + " err";
            }
        }

        public string Block
        {
            get
            {
                return block_pts.ToString() + " pts / " + block_err.ToString() + " err";
            }
        }
    }

    public class AnalitycsPlayer
    {
        public int id_player { get; set; }
        public int pts { get; set; }
        public int err { get; set; }
        public int tot { get; set; }
    }

    public class Analitycs
    {
        public string MatchID { get; set; }
        public int FIVBMatchID { get; set; }
        public string MatchType { get; set; }
        /// <summary>
        /// VHD and DateTime are fields, so reflection over properties skips them.
        /// </summary>
        public string VHD;
        public AnalitycsTeam home { get; set; }
        public AnalitycsTeam guest { get; set; }
        public string DateTime = "";
    }
}
