/*
 * A set of status values kept as public fields and rendered as text.
 */
namespace ScoutSender
{
    public class State
    {
        public int VHF;
        public int DS;
        public int USB;
        public int BE;
        public int BFF;
        public int BFU;
        public string BFD = "";
        public int SC = 0;
        public int SN = 0;

        /// <summary>
        /// Writes one NAME=value pair per field, joined by \n with no trailing newline; an empty
        /// BFD gives just "BFD=" on its line.
        /// </summary>
        public override string ToString()
        {
            return "VHF=" + VHF.ToString() + "\n"
                    + "DS=" + DS.ToString() + "\n"
                    + "USB=" + USB.ToString() + "\n" +
                    "BE=" + BE.ToString() + "\n" +
                    "BFF=" + BFF.ToString() + "\n" +
                    "BFU=" + BFU.ToString() + "\n" +
                    "BFD=" + BFD + "\n" +
                    "SC=" + SC.ToString()+ "\n" +
                    "SN=" + SN.ToString();
        }
    }
}
