/*
 * One chart sample, with its timestamp also given as short time text.
 */
using System;

namespace Velmeto.Apps.EAS3
{
  public class ChartPoint
  {
    public int X { get; set; }
    public int Y { get; set; }

    public DateTime TimeStamp { get; set; }

    public string Time => this.TimeStamp.ToShortTimeString();
  }
}
