/*
 * Holds the settings of one calibration: a name and title, integer command IDs and string IDs,
 * with no logic of its own.
 */
namespace Velmeto.Apps.EAS3
{
  public class CalibrationSettings
  {
    public string Name { get; set; }
    public string Title { get; set; }
    public int GetCommandID { get; set; }
    public int StartCommandID { get; set; }
    public int CalibrationCommandID { get; set; }
    public int EnterCommandID { get; set; }
    public int ResetCommandID { get; set; }
    public string StartID { get; set; }
    public string ResetID { get; set; }
  }
}
