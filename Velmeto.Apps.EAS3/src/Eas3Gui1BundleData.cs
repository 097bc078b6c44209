/*
 * Decodes a GUI1 bundle, a flat list of integers, into named device settings and status flags.
 * Parse and Create fill the same fields from the same positions: Parse first lets the base class
 * turn text into Data, while Create takes a ready list and a PIN level. The fields declared here
 * are set, and the bundle marked GUI1, only when Data holds at least 12 values; otherwise they
 * stay 0. The boolean properties then read single bits of the two status words, and ErrorsAsText
 * joins the set fault bits into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velmeto.Apps.EAS3
{
    public class Eas3Gui1BundleData : Eas3BundleData
    {
        protected int mSplus = 0;
        protected int mOeko = 0;
        protected int mSummer = 0;
        // Helligkeit des Vordergrund-LCD
        protected int mBacklight = 0;
        // Buzzer-Lautstaerke
        protected int mBuzzerIntensity = 0;
        protected int mRefill = 0;
        protected int mDoorOpen = 0;
        protected int mSoftwareVersion = 0;
        protected short mStatus1 = 0;
        protected short mStatus2 = 0;
        protected int mThrottle = 0;
        protected int mTemperature = 0;
        protected int mParaVer = 0;
        protected int mPinLevel = 0;
        protected int mVersion = 0;
        protected int mHeaterNO = 0;

        public int Splus { get => mSplus; set => mSplus = value; }
        /// <summary>
        /// Only exactly 1 counts as active here and for Oeko and Summer. RefillActive and
        /// ThrottleActive, by contrast, accept any positive value.
        /// </summary>
        public bool SplusActive => mSplus == 1;
        public int Oeko { get => mOeko; set => mOeko = value; }
        public bool OekoActive => mOeko == 1;
        public bool SummerActive => mSummer == 1;
        public int Backlight { get => mBacklight; set => mBacklight = value; }
        public int BuzzerIntensity { get => mBuzzerIntensity; set => mBuzzerIntensity = value; }
        public bool RefillActive => mRefill > 0;
        public int Refill { get => mRefill; set => mRefill = value; }
        public bool DoorOpen => mDoorOpen == 1;
        public int SoftwareVersion => mSoftwareVersion;
        public short Status1 => mStatus1;
        public short Status2 => mStatus2;
        public bool ThrottleActive => mThrottle > 0;
        public int Throttle { get => mThrottle; set => mThrottle = value; }
        public int Temperature => mTemperature;
        /// <summary>
        /// The placeholder heater number is reported as the default heater, so callers never see
        /// the placeholder.
        /// </summary>
        public int HeaterNO => mHeaterNO == Eas3Constants.EAS3_HEATER_PLACEHOLDER ? Eas3Constants.EAS3_HEATER_DEFAULT : mHeaterNO;
        public int ParamVersion => mParaVer;
        /// <summary>
        /// Divides the raw value by 100 and formats it with two decimals, then swaps comma for dot
        /// so both comma- and dot-decimal cultures give a dot. For example, raw 325 gives "3.25".
        /// </summary>
        public string Version => string.Format("{0:N2}", mVersion / 100.0).Replace(",", ".");
        /// <summary>
        /// Status1 bits 0 to 13 map in order to F01 through FDEV, and bits 14 and 15 map to the
        /// heat-up and heating errors. Status2 bits 0 to 5 carry DoorOpenError, TooHotError,
        /// SplusActivated, OekoDeactivated, RefillStart and RefillStop.
        /// </summary>
        public bool F01 => IsBitSet(Status1, 0);
        public bool F02 => IsBitSet(Status1, 1);

        public bool F11 => IsBitSet(Status1, 2);
        public bool F12 => IsBitSet(Status1, 3);
        public bool F13 => IsBitSet(Status1, 4);
        public bool F14 => IsBitSet(Status1, 5);
        public bool F21 => IsBitSet(Status1, 6);
        public bool F22 => IsBitSet(Status1, 7);
        public bool F23 => IsBitSet(Status1, 8);
        public bool F24 => IsBitSet(Status1, 9);
        public bool F51 => IsBitSet(Status1, 10);
        public bool FBAT => IsBitSet(Status1, 11);
        public bool LBAT => IsBitSet(Status1, 12);
        public bool FDEV => IsBitSet(Status1, 13);
        public bool HeatingUpError => IsBitSet(Status1, 14);
        public bool HeatingError => IsBitSet(Status1, 15);
        public bool DoorOpenError => IsBitSet(Status2, 0);
        public bool TooHotError => IsBitSet(Status2, 1);
        public bool SplusActivated => IsBitSet(Status2, 2);
        public bool OekoDeactivated => IsBitSet(Status2, 3);
        public bool RefillStart => IsBitSet(Status2, 4);
        public bool RefillStop => IsBitSet(Status2, 5);
        public string ErrorsAsText => GetErrorsAsText();

        /// <summary>
        /// Lets the base Parse fill Data, then decodes positions 0 to 11. Positions 12
        /// (temperature) and 13 (heater number) are optional and default to 0 when the list is
        /// shorter, so bundles of 12, 13 or 14 values are all accepted.
        /// </summary>
        public static Eas3Gui1BundleData Parse(string data)
        {
            Eas3Gui1BundleData bundleData = new Eas3Gui1BundleData();

            bundleData = Eas3BundleData.Parse<Eas3Gui1BundleData>(data, bundleData);
            if (bundleData.Data != null && bundleData.Data.Count() >= 12)
            {
                bundleData.mSplus = bundleData.Data.ElementAt(0);
                bundleData.mOeko = bundleData.Data.ElementAt(1);
                bundleData.mSummer = bundleData.Data.ElementAt(2);
                bundleData.mBacklight = bundleData.Data.ElementAt(3);
                bundleData.mBuzzerIntensity = bundleData.Data.ElementAt(4);
                bundleData.mRefill = bundleData.Data.ElementAt(5);
                bundleData.mDoorOpen = bundleData.Data.ElementAt(6);
                bundleData.mVersion = bundleData.Data.ElementAt(7);
                bundleData.mParaVer = bundleData.Data.ElementAt(8);
                // The cast keeps only the low 16 bits, which are all the bit properties read.
                bundleData.mStatus1 = (short)bundleData.Data.ElementAt(9);
                bundleData.mStatus2 = (short)bundleData.Data.ElementAt(10);
                bundleData.mThrottle = bundleData.Data.ElementAt(11);
                bundleData.mTemperature = bundleData.Data.Count() >= 13 ? bundleData.Data.ElementAt(12) : 0;
                bundleData.mHeaterNO = bundleData.Data.Count() >= 14 ? bundleData.Data.ElementAt(13) : 0;
                // Set only on a successful decode, so a short or missing list leaves the bundle
                // type as the base parse left it.
                bundleData.mBundleType = Eas3Constants.EAS3_BUNDLE_GUI1;
            }

            return bundleData;
        }

        /// <summary>
        /// Builds the same decoded view from an already split list, without any text parsing. It
        /// repeats the index mapping of Parse, so any layout change must be made in both methods.
        /// </summary>
        public static Eas3Gui1BundleData Create(IEnumerable<int> data, int pinLevel)
        {
            Eas3Gui1BundleData bundleData = new Eas3Gui1BundleData
            {
                PinLevel = pinLevel,
                Data = data
            };

            if (bundleData.Data != null && bundleData.Data.Count() >= 12)
            {
                bundleData.mSplus = bundleData.Data.ElementAt(0);
                bundleData.mOeko = bundleData.Data.ElementAt(1);
                bundleData.mSummer = bundleData.Data.ElementAt(2);
                bundleData.mBacklight = bundleData.Data.ElementAt(3);
                bundleData.mBuzzerIntensity = bundleData.Data.ElementAt(4);
                bundleData.mRefill = bundleData.Data.ElementAt(5);
                bundleData.mDoorOpen = bundleData.Data.ElementAt(6);
                bundleData.mVersion = bundleData.Data.ElementAt(7);
                bundleData.mParaVer = bundleData.Data.ElementAt(8);
                bundleData.mStatus1 = (short)bundleData.Data.ElementAt(9);
                bundleData.mStatus2 = (short)bundleData.Data.ElementAt(10);
                bundleData.mThrottle = bundleData.Data.ElementAt(11);
                bundleData.mTemperature = bundleData.Data.Count() >= 13 ? bundleData.Data.ElementAt(12) : 0;
                bundleData.mHeaterNO = bundleData.Data.Count() >= 14 ? bundleData.Data.ElementAt(13) : 0;
                bundleData.mBundleType = Eas3Constants.EAS3_BUNDLE_GUI1;
            }

            return bundleData;
        }

        /// <summary>
        /// Appends the code of each set fault flag in fixed order, separated by spaces, then trims
        /// the trailing space. Example: Status1 = 5 sets bits 0 and 2, giving "F01 F11". The
        /// heat-up, heating, door and too-hot flags are not included, and if no flag is set the
        /// result is an empty string.
        /// </summary>
        protected string GetErrorsAsText()
        {
            string errorsAsText = string.Empty;
            if (F01) { errorsAsText += "F01 "; }
            if (F02) { errorsAsText += "F02 "; }
            if (F11) { errorsAsText += "F11 "; }
            if (F12) { errorsAsText += "F12 "; }
            if (F13) { errorsAsText += "F13 "; }
            if (F14) { errorsAsText += "F14 "; }
            if (F21) { errorsAsText += "F21 "; }
            if (F22) { errorsAsText += "F22 "; }
            if (F23) { errorsAsText += "F23 "; }
            if (F24) { errorsAsText += "F24 "; }
            if (F51) { errorsAsText += "F51 "; }
            if (FBAT) { errorsAsText += "FBAT "; }
            if (LBAT) { errorsAsText += "LBAT "; }
            if (FDEV) { errorsAsText += "FDEV "; }
            return errorsAsText.Trim();
        }
    }
}
