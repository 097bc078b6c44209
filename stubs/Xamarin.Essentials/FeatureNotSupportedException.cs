// Stands in for Xamarin.Essentials' FeatureNotSupportedException (the phone platform's "not on this device" error).
using System;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
