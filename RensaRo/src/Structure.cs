namespace RensaRo
{
    class Structure
    {
        public Structure()
        {
        }
    }
}
