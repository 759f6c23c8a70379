namespace RensaRo
{
	public class SolviNorStatusResponse
	{
		public bool CR;

		public string RC = "";

		public string RI = "";

		public SolviNorStatusCommand[] RCs = new SolviNorStatusCommand[0];
	}
}
