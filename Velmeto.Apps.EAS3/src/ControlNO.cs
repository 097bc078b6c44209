/*
 * Wraps a control number as an IControlNO; only the constructor sets it.
 */
namespace Velmeto.Apps.EAS3
{
  public class ControlNO : IControlNO
  {
    public int no { get; private set; }

    public ControlNO(int no)
    {
      this.no = no;
    }
  }
}
