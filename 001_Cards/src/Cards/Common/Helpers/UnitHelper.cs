/*
 * Converts between centimetres and pixels, scaled from a 96 ppi base and rounded to whole numbers.
 */
using System;

namespace Cards.Common.Helpers
{
    public static class UnitHelper
    {
        private static double CmToPx = 37.79527559055118;
        private static double PxToCm = 0.026458333333333337;

        public static double ConvertToPixels(this double cm, double ppi = 96.0)
        {
            return Math.Round(cm * CmToPx * ppi / 96.0);
        }

        public static double ConvertFromPixels(double px, double ppi = 96.0)
        {
            // Rounds to whole centimetres: 50 px at 96 ppi is about 1.32 cm, returned as 1.
            return Math.Round(px * PxToCm * 96.0 / ppi);
        }
    }
}
