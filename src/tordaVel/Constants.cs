/*
 * Layout padding, its doubled value and the view controller animation duration, shared as
 * constants.
 */
using System;

namespace tordaVel
{
    public class Constants
    {
        public const int Padding = 15;
        public const int PaddingDoubled = Padding * 2;

        public static readonly TimeSpan ViewControllerAnimationDuration = TimeSpan.FromSeconds(0.3);
    }
}
