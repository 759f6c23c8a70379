namespace RensaRo
{
	public class SolviNorStatusCommand
	{
		public const int STATUS_READY = 0;

		public const int STATUS_SENT = 1;

		public const int STATUS_EXECUTED = 2;

		public const int STATUS_ERROR = 3;

		// 98 and 99 are read by SolviNorStatusSender.sendToCloud2, so no command takes them.
		public enum eCommand
		{
			sendTeamInfo = 1,
			selectDVSource = 2,
			getDVSource = 3,
			sendDebug = 4,
			setMatchID = 5,
			sendRawDV = 6,
			setSolviNorAddress = 7,
			setDeviceName = 8,
			reboot = 9
		}

		// The value goes into S, so it takes the status codes above.
		public enum eStart
		{
			avviato = STATUS_EXECUTED,
			non_avviato = STATUS_ERROR
		}

		public string ID = "";

		public int S;

		public int AC;

		public int Com;

		public SolviNorStatusCommandArguments[] Args = new SolviNorStatusCommandArguments[0];

		public string InfoFB = "";
	}
}
