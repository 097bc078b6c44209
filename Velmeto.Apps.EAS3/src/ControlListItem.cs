/*
 * Holds one control entry for a list: number, name, address, active and deletable flags, and font
 * attributes text.
 */
namespace Velmeto.Apps.EAS3
{
  public class ControlListItem
  {
    public int UIControlNO { get; set; }
    public string ControlName { get; set; }
    public string ControlAddress { get; set; }
    public bool ActiveControl { get; set; }
    public bool CanBeDeleted { get; set; }
    public string FontAttributes { get; set; }
  }
}
