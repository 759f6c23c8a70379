/*
 * Declares the match whose ID, scores and set number feed each app status entry.
 */
namespace RensaRo
{
    public interface Match
    {
        string MatchID { get; set; }

        int scoreA { get; set; }

        int scoreB { get; set; }

        int set { get; set; }

        int FIVBMatchID { get; set; }

    }
}
