/*
 * Carries an integer code; the nested enum defines just cmdNoInfo = 0.
 */
namespace Velmeto.Apps.EAS3
{
    public class InfoMessage
    {
        public enum COMMAND
        {
            cmdNoInfo = 0,
        }

        public int Code { get; set; }
    }
}
