namespace RensaRo
{
	public class SolviNorStatusCommandArguments
	{
		public string N = "";

		public string V = "";
	}
}
