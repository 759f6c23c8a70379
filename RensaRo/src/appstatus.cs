/*
 * Defines one application's status entry as serialized inside each report, with code constants for
 * application kinds and status levels.
 */
namespace RensaRo
{
    public class AppStatus
    {
        /// <summary>
        /// Values for AC; a new entry defaults to 1.
        /// </summary>
        public const int APPCODE_REFEREAR = 1;
        public const int APPCODE_ESCORESHEET = 2;
        public const int APPCODE_DATAVOLLEY = 3;
        public const int APPCODE_VOLLEYSHOW = 4;
        public const int APPCODE_VIDEOCHECK = 5;

        /// <summary>
        /// Values for St; sendToCloud uses 0 when no connector is set, while a new entry defaults
        /// to 2.
        /// </summary>
        public const int APPCODE_STATUS_UNDEFINED = 0;
        public const int APPCODE_STATUS_DISCONNECTED = 1;
        public const int APPCODE_STATUS_OK = 2;
        public const int APPCODE_STATUS_WARNING = 3;
        public const int APPCODE_STATUS_ERROR = 4;

        public bool FIVB = false;
        public int FID = 0;
        public int SN = 0;
        public int HP = 0;
        public int GP = 0;
        public string VHD = "";
        public int AC = APPCODE_REFEREAR;
        public string ARel = "";
        public int St = APPCODE_STATUS_OK;
        public string Inf = "";
        public string MID = "";
        public string LA_L = "";
        public string LU = "";
        public string UM = "";
    }

}
