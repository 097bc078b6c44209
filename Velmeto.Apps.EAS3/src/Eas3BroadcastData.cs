/*
 * Decodes an EAS3 broadcast packet in which XML attributes carry header fields and the element
 * text is a run of characters, each encoding a change to one value slot. Parse splits the packet
 * with ExtractValue. Only for status 1 to 4 with non-empty text does it have ParseValues update a
 * copy of the caller's previous array from StartIndex on. The computed properties rebuild their
 * results on each read, and IsNewBurningPhase compares the new values with the previous array to
 * spot a restarted burn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using FluentAssertions;

namespace Velmeto.Apps.EAS3
{
  /// <summary>
  /// Object model of broadcast packages of the EAS3 system
  /// </summary>
  public class Eas3BroadcastData
  {
    public int StartIndex { get; set; }
    public int LastIndex { get; set; }
    public int StartValue { get; set; }
    public int Interval { get; set; }
    public int SystemStatus { get; set; }
    public int IpAddressPart { get; set; }
    public int PinLevel { get; set; }
    public char[] Chars { get; set; }
    public float[] Values { get; set; }
    public IPAddress IpAddress { get; set; }
    public int Eas3NO { get; set; }
    public DateTime TimeStamp { get; set; }

    public bool IsExpired => this.TimeStamp < DateTime.Now.AddSeconds(-60);
    public double HeaterTemperature => this.GetCurrentHeaterTemperature();
    /// <summary>
    /// Undoes the factor 100 used by GetCurrentHeaterTemperature and truncates, e.g. a last value
    /// of 23.7 gives 2370 and then 23.
    /// </summary>
    public int TemperatureDegree => (int)(this.HeaterTemperature / 100);
    public IList<ChartPoint> ChartPoints => this.GetChartPoints();
    public IEnumerable<ChartPoint> CondensedChartPoints => this.GetCondensedChartPoints();

    public bool BurningPhase => this.SystemStatus >= 1 && this.SystemStatus < 5;
    public DateTime StepStartTime => this.GetStepStartTime();
    public TimeSpan TotalTime => this.GetTotalTime();

    /// <summary>
    /// Parses the passed XML
    /// </summary>
    /// <param name="data"></param>
    /// <param name="values"></param>
    /// <returns>Returns new Eas3BroadcastData</returns>
    public static Eas3BroadcastData Parse(string data, float[] values)
    {
      var (xmlPart, valuePart) = ExtractValue(data);

      var root = XDocument.Parse(xmlPart).Root;

      var pinStr = root?.Attribute("p")?.Value;
      // A missing p attribute falls back to the global current pin level; a non-numeric value
      // makes int.Parse throw.
      var pinLevel = pinStr != null ? int.Parse(pinStr) : Eas3Globals.CurrentPinLevel;

      // The remaining attributes are required, since int.Parse throws when one is missing;
      // IpAddress is not set here.
      var eas3Broadcast = new Eas3BroadcastData
      {
        TimeStamp = DateTime.Now,
        Eas3NO = int.Parse(root?.Attribute("i").Value),
        StartIndex = int.Parse(root?.Attribute("n").Value),
        StartValue = int.Parse(root?.Attribute("v").Value),
        Interval = int.Parse(root?.Attribute("f").Value),
        SystemStatus = int.Parse(root?.Attribute("s").Value),
        IpAddressPart = int.Parse(root?.Attribute("a").Value),
        PinLevel = pinLevel,
        Chars = valuePart.ToCharArray()
      };

      if ((eas3Broadcast.Chars.Length > 0) && (eas3Broadcast.SystemStatus >= 1 && eas3Broadcast.SystemStatus < 5))
      {
        eas3Broadcast.Values = Eas3BroadcastData.ParseValues(eas3Broadcast, values);
      }

      return eas3Broadcast;
    }

    /// <summary>
    /// Cuts the text between the first '&gt;' and the first "&lt;/" out of the XML so XDocument
    /// sees an empty element, e.g. &lt;b i="1"&gt;KL&lt;/b&gt; gives &lt;b i="1"&gt;&lt;/b&gt; and
    /// KL.
    /// </summary>
    protected static (string XmlPart, string ValuePart) ExtractValue(string data)
    {
      var openIndex = data.IndexOf(">") + 1;
      var closeIndex = data.IndexOf("</");

      if (openIndex == closeIndex)
      {
        return (data, string.Empty);
      }

      var value = data.Substring(openIndex, closeIndex - openIndex);
      var xmlData = data.Remove(openIndex, closeIndex - openIndex);
      return (xmlData, value);
    }

    /// <summary>
    /// Each character is a change added to the previous slot, the first one to StartValue: codes 41
    /// to 101 add code minus 40, codes above 101 subtract code minus 101, lower codes add nothing.
    /// E.g. StartValue 200 and "K3": 'K' (75) gives 235, then '3' (51) gives 246.
    /// </summary>
    public static float[] ParseValues(Eas3BroadcastData data, float[] lastValues)
    {
      lastValues.Should().NotBeNull();
      data.Should().NotBeNull();

      var i = 0;
      var newValues = new float[lastValues.Length];
      // Working on a copy leaves the caller's array untouched, and slots outside the decoded
      // window keep their previous values.
      Array.Copy(lastValues, newValues, lastValues.Length);

      if (data.StartIndex < 0 || data.StartIndex >= newValues.Length)
      {
        return newValues;
      }

      foreach (var value in data.Chars)
      {
        if (data.StartIndex + i >= newValues.Length)
        {
          break;
        }

        var minValue = 40;
        var maxValue = 101;

        var intValue = Convert.ToInt32(value);

        // # = 0x23 = 35 -> Setting value to zero
        if (value == '#')
        {
          // This sentinel keeps '#' apart from real changes, because its code would otherwise fall
          // in the add-nothing range.
          intValue = -1000;
        }
        else if (intValue > maxValue)
        {
          intValue = -1 * (intValue - maxValue);
        }
        else if (intValue > minValue)
        {
          intValue = intValue - minValue;
        }
        else
        {
          intValue = 0;
        }

        if (intValue == -1000)
        {
          newValues[data.StartIndex + i] = 0;
        }
        else if (i > 0)
        {
          // Chains from the slot just written, so after a '#' the next change starts from 0.
          newValues[data.StartIndex + i] = newValues[data.StartIndex + (i - 1)] + intValue;
        }
        else
        {
          newValues[data.StartIndex + i] = data.StartValue + intValue;
        }

        i++;
      }

      return newValues;
    }

    protected double GetCurrentHeaterTemperature()
    {
      if ((this.Values == null) || (this.Values.Length == 0))
      {
        return this.StartValue * 100;
      }

      // GetMaxTimeTicks returns the last positive index plus one, hence the minus one; with no
      // positive value this reads index 0.
      var maxNonZeroIndex = this.GetMaxTimeTicks(this.Values);

      return this.Values[maxNonZeroIndex - 1] * 100d;
    }

    protected IList<ChartPoint> GetChartPoints()
    {
      var newChartData = new List<ChartPoint>();

      if (this.Values == null)
      {
        newChartData.Add(new ChartPoint { X = 1, Y = Eas3Globals.Eas3HeaterTempGrad, TimeStamp = DateTime.Now.AddMinutes(-1) });
        newChartData.Add(new ChartPoint { X = 2, Y = Eas3Globals.Eas3HeaterTempGrad, TimeStamp = DateTime.Now });
        return newChartData;
      }

      if (this.Interval == 0)
      {
        // A zero interval is replaced by 8 and stored, so later reads of Interval also see 8.
        this.Interval = 8;
      }

      var maxNonZeroIndex = this.GetMaxTimeTicks(this.Values);

      for (int i = 0; i < this.Values.Length; i++)
      {
        var value = this.Values[i];

        if (value > 0)
        {
          // E.g. last positive slot 9 (count 10) and Interval 8: slot 9 lies 8 seconds and slot 0
          // lies 80 seconds before TimeStamp.
          var secondsIntoPast = (maxNonZeroIndex - i) * this.Interval;

          var timeStamp = this.TimeStamp.AddSeconds(-1 * secondsIntoPast);

          var chartPoint = new ChartPoint
          {
            X = i,
            Y = (int)value,
            TimeStamp = timeStamp
          };

          newChartData.Add(chartPoint);
        }
      }

      return newChartData;
    }

    /// <summary>
    /// Keeps the first point, the last point and each point differing from its predecessor by more
    /// than 1, e.g. Y values 20, 21, 22, 30, 30 keep 20, 30, 30.
    /// </summary>
    protected IEnumerable<ChartPoint> GetCondensedChartPoints()
    {
      ChartPoint previousElement = null;
      var newChartPoints = new List<ChartPoint>();

      // Read once, because each read builds new objects and the check against the last point
      // compares references.
      var chartPoints = this.ChartPoints;
      var lastChartPoint = chartPoints.LastOrDefault();

      foreach (var chartPoint in chartPoints)
      {
        if (previousElement != null)
        {
          if (!IsNearlyEqual(chartPoint.Y, previousElement.Y) || lastChartPoint == chartPoint)
          {
            newChartPoints.Add(chartPoint);
          }
        }
        else
        {
          newChartPoints.Add(chartPoint);
        }

        previousElement = chartPoint;
      }

      return newChartPoints.OrderBy(cp => cp.X);
    }

    /// <summary>
    /// Returns the last positive index plus one, or 1 if there is none, e.g. [5, 7, 0] gives 2.
    /// </summary>
    protected int GetMaxTimeTicks(float[] values)
    {
      var maxNonZeroIndex = 0;

      for (int j = values.Length - 1; j >= 0; j--)
      {
        if (values[j] > 0)
        {
          maxNonZeroIndex = j;
          break;
        }
      }

      return maxNonZeroIndex + 1;
    }

    protected bool IsNearlyEqual(int firstValue, int secondValue)
    {
      return (firstValue >= (secondValue - 1)) && !(firstValue > (secondValue + 1));
    }

    protected DateTime GetStepStartTime()
    {
      var firstPoint = this.ChartPoints.FirstOrDefault();
      return firstPoint?.TimeStamp ?? this.TimeStamp;
    }

    protected TimeSpan GetTotalTime()
    {
      var firstPoint = this.ChartPoints.FirstOrDefault();
      return (firstPoint != null) ? this.TimeStamp - firstPoint.TimeStamp : TimeSpan.Zero;
    }

    public bool IsNewBurningPhase(bool wasBurningPhase, float[] lastValues, int broadcastCounter)
    {
      var maxTick = this.GetMaxTimeTicks(lastValues) - 1;
      var lastValuesSet = lastValues.Any(v => v != 0f);

      // With too little history (no earlier values, five broadcasts or fewer, or no decoded
      // values), only the step into the burning range counts.
      if ((maxTick == 0) || !lastValuesSet || (broadcastCounter <= 5) || (this.Values == null))
      {
        return (this.BurningPhase && !wasBurningPhase);
      }

      var isNewBurningPhase = false;
      var diffCount = 0;

      for (int i = 0; i < maxTick; i++)
      {
        // Slots before the last positive previous one that are non-zero in both arrays and differ
        // by more than one after truncation mark a restarted burn.
        if (this.Values[i] != 0f && lastValues[i] != 0f && !IsNearlyEqual((int)this.Values[i], (int)lastValues[i]))
        {
          diffCount += 1;
        }
      }

      isNewBurningPhase = diffCount > 0;

      return (this.BurningPhase && !wasBurningPhase) || (isNewBurningPhase);
    }
  }
}
