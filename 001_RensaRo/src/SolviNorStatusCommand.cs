namespace RensaRo
{
	public class SolviNorStatusCommand
	{
		public const int STATUS_READY = 0;

		public const int STATUS_SENT = 1;

		public const int STATUS_EXECUTED = 2;

		public const int STATUS_ERROR = 3;
		public string ID = "";

		public int S;

		public int AC;

		public int Com;

		public SolviNorStatusCommandArguments[] Args = new SolviNorStatusCommandArguments[0];

		public string InfoFB = "";
	}
}
