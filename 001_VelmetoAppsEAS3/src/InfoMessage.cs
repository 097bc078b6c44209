namespace Velmeto.Apps.EAS3
{
    public class InfoMessage
    {
        public int Code { get; set; }
    }
}
