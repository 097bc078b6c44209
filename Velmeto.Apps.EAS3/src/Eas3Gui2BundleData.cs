/*
 * Decodes a GUI2 bundle, a list of twelve integers holding six counters, each split into a low
 * part and a thousands part. Parse lets the base class turn text into Data, while Create takes the
 * list directly; both read the pairs in the same order and mark the bundle GUI2. The public
 * counter properties rebuild each total on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velmeto.Apps.EAS3
{
    public class Eas3Gui2BundleData : Eas3BundleData
    {
        protected int mBurnOffCounter = 0;
        protected int mBurnOffThousands = 0;

        protected int mRefillCounter = 0;
        protected int mRefillThousands = 0;

        protected int mHeatUpErrorCounter = 0;
        protected int mHeatUpErrorThousands = 0;

        protected int mHeatingErrorCounter = 0;
        protected int mHeatingErrorThousands = 0;

        protected int mOverallHoursCounter = 0;
        protected int mOverallHoursThousands = 0;

        protected int mTooHotErrorCounter = 0;
        protected int mTooHotErrorThousands = 0;

        /// <summary>
        /// Each total is the thousands part times 1000 plus the low part, so thousands 2 and low
        /// 345 give 2345. The low part is not limited to below 1000, so a low value of 1500 adds
        /// 1500.
        /// </summary>
        public int BurnOffCounter => (mBurnOffThousands * 1000) + mBurnOffCounter;
        public int RefillCounter => (mRefillThousands * 1000) + mRefillCounter;
        public int HeatupErrorCounter => (mHeatUpErrorThousands * 1000) + mHeatUpErrorCounter;
        public int HeatingErrorCounter => (mHeatingErrorThousands * 1000) + mHeatingErrorCounter;
        public int OverallHoursCounter => (mOverallHoursThousands * 1000) + mOverallHoursCounter;
        public int TooHotErrorCounter => (mTooHotErrorThousands * 1000) + mTooHotErrorCounter;

        /// <summary>
        /// Requires at least 12 values. With fewer, or none, every counter stays 0 and the bundle
        /// type is not set here. Values after index 11 are ignored.
        /// </summary>
        public static Eas3Gui2BundleData Parse(string data)
        {
            Eas3Gui2BundleData bundleData = new Eas3Gui2BundleData();

            bundleData = Eas3BundleData.Parse<Eas3Gui2BundleData>(data, bundleData);
            if (bundleData.Data != null && bundleData.Data.Count() >= 12)
            {
                // Positions come in pairs, low part first: 0-1 burn-off, 2-3 refill, 4-5 heat-up
                // errors, 6-7 heating errors, 8-9 overall hours, 10-11 too-hot errors.
                bundleData.mBurnOffCounter = bundleData.Data.ElementAt(0);
                bundleData.mBurnOffThousands = bundleData.Data.ElementAt(1);
                bundleData.mRefillCounter = bundleData.Data.ElementAt(2);
                bundleData.mRefillThousands = bundleData.Data.ElementAt(3);
                bundleData.mHeatUpErrorCounter = bundleData.Data.ElementAt(4);
                bundleData.mHeatUpErrorThousands = bundleData.Data.ElementAt(5);
                bundleData.mHeatingErrorCounter = bundleData.Data.ElementAt(6);
                bundleData.mHeatingErrorThousands = bundleData.Data.ElementAt(7);
                bundleData.mOverallHoursCounter = bundleData.Data.ElementAt(8);
                bundleData.mOverallHoursThousands = bundleData.Data.ElementAt(9);
                bundleData.mTooHotErrorCounter = bundleData.Data.ElementAt(10);
                bundleData.mTooHotErrorThousands = bundleData.Data.ElementAt(11);
                bundleData.mBundleType = Eas3Constants.EAS3_BUNDLE_GUI2;
            }

            return bundleData;
        }

        /// <summary>
        /// Uses the same mapping as Parse on a ready list, so a layout change must be applied to
        /// both methods.
        /// </summary>
        public static Eas3Gui2BundleData Create(IEnumerable<int> data)
        {
            Eas3Gui2BundleData bundleData = new Eas3Gui2BundleData
            {
                Data = data
            };

            if (bundleData.Data != null && bundleData.Data.Count() >= 12)
            {
                bundleData.mBurnOffCounter = bundleData.Data.ElementAt(0);
                bundleData.mBurnOffThousands = bundleData.Data.ElementAt(1);
                bundleData.mRefillCounter = bundleData.Data.ElementAt(2);
                bundleData.mRefillThousands = bundleData.Data.ElementAt(3);
                bundleData.mHeatUpErrorCounter = bundleData.Data.ElementAt(4);
                bundleData.mHeatUpErrorThousands = bundleData.Data.ElementAt(5);
                bundleData.mHeatingErrorCounter = bundleData.Data.ElementAt(6);
                bundleData.mHeatingErrorThousands = bundleData.Data.ElementAt(7);
                bundleData.mOverallHoursCounter = bundleData.Data.ElementAt(8);
                bundleData.mOverallHoursThousands = bundleData.Data.ElementAt(9);
                bundleData.mTooHotErrorCounter = bundleData.Data.ElementAt(10);
                bundleData.mTooHotErrorThousands = bundleData.Data.ElementAt(11);
                bundleData.mBundleType = Eas3Constants.EAS3_BUNDLE_GUI2;
            }

            return bundleData;
        }
    }
}
