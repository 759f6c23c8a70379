using System.Collections.Generic;

namespace RensaRo
{
	public class SolviNorStatus
	{
		public string VHD = "";

		public const int CONNECTION_TYPE_UNDEFINED = 0;

		public const int CONNECTION_TYPE_WIFI = 1;

		public const int CONNECTION_TYPE_CABLE = 2;

		public string Desc = "";

		public string Rel = "";

		public string IP = "";

		public string LIP = "";

		public int St;

		public string MA = "";

		public string Inf = "";

		public int CS;

		public int CT;

		public string LU = "";

		public List<AppStatus> ASt;
	}
}
