using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using FluentAssertions;

namespace Velmeto.Apps.EAS3
{
  /// <summary>
  /// Object model of broadcast packages of the EAS3 Bundle
  /// </summary>
  public abstract class Eas3BundleData
  {
    /// <summary>
    /// Backing field of <see cref="BundleType"/>.
    /// </summary>
    protected int mBundleType;

    /// <summary>
    /// Determines the actual data list available at <see cref="Data"/>.
    /// </summary>
    public int BundleType
    {
      get
      {
        return this.mBundleType;
      }
      set
      {
        this.mBundleType = value;
      }
    }
    /// <summary>
    /// IpAddress of EAS3 system
    /// </summary>
    public IPAddress IpAddress { get; set; }
    /// <summary>
    /// Eas3 system no
    /// </summary>
    public int Eas3NO { get; set; }
    /// <summary>
    /// Pin level config during last broadcast message.
    /// </summary>
    public int PinLevel { get; set; }
    /// <summary>
    /// Burn off step reported in the last broadcast message.
    /// </summary>
    public int BurnOffStep { get; set; }

    /// <summary>
    /// Timestamp of the latest parse action
    /// </summary>
    public DateTime TimeStamp { get; set; }

    /// <summary>
    /// List of data.
    /// Parsed bundle data transmitted via broadcast message.
    /// </summary>
    public IEnumerable<int> Data { get; set; }

    /// <summary>
    /// When time stamp of data is older then 60 seconds
    /// </summary>
    public bool IsExpired => this.TimeStamp < DateTime.Now.AddSeconds(-60);

    /// <summary>
    /// Flag indicates if now is the burning phase
    /// </summary>
    public bool BurningPhase => this.BurnOffStep >= 1 && this.BurnOffStep < 5;

    /// <summary>
    /// Parses the passed xml
    /// </summary>
    /// <param name="xml"></param>
    /// <param name="result"></param>
    /// <returns>Returns new Eas3BundleData</returns>
    public static T Parse<T>(string xml, T result) where T: Eas3BundleData
    {
      try
      {
        result.Should().NotBeNull("Eas3BundleData.Parse: Result must not be null!");

        if (string.IsNullOrEmpty(xml))
        {
          return result;
        }

        xml = xml.Replace("\0", "");
        var root = XDocument.Parse(xml).Root;

        var pinStr = root?.Attribute("pin")?.Value;
        var pinLevel = pinStr != null ? int.Parse(pinStr) : Eas3Globals.CurrentPinLevel;

        var statStr = root?.Attribute("stat")?.Value;
        var burnState = statStr != null ? int.Parse(statStr) : 0;

        var easStr = root?.Attribute("eas")?.Value;
        var eas3NO = easStr != null ? int.Parse(easStr) : 0;

        var data = Eas3BundleData.ParseData(root.Value);

        result.PinLevel = pinLevel;
        result.BurnOffStep = burnState;
        result.Data = data;
        result.TimeStamp = DateTime.Now;
        result.Eas3NO = eas3NO;
        return result;
      }
      catch
      {
        result.Data = new List<int>();
        return result;
      }
    }

    /// <summary>
    /// Parses a single semicolon separated string of values to a list of integers
    /// </summary>
    /// <param name="data"></param>
    /// <returns>Returns a list of integers</returns>
    public static IEnumerable<int> ParseData(string data)
    {
      try
      {
        if (string.IsNullOrEmpty(data))
        {
          return new List<int>();
        }

        return data
          .Split(';')
          .Where(p => !string.IsNullOrEmpty(p))
          .Select(p => int.Parse(p?.Trim()))
          .ToList();
      }
      catch
      {
        return new List<int>();
      }
    }
    
    /// <summary>
    /// Checks if the bit is set,at the position "pos" is a '1'
    /// </summary>
    /// <param name="i">short integer to check</param>
    /// <param name="pos">position</param>
    /// <returns>true, when bit at pos is '1'</returns>
    protected bool IsBitSet(short i, byte pos)
    {
      return (i & (1 << pos)) != 0;
    }
  }

  public class Eas3BundleSettingsData {
    public int BundleType { get; set; }
    public string Name { get; set; }
    public string Title { get; set; }
    public int ResetCommand { get; set; }
    public string ResetTitle { get; set; }
  }
}
