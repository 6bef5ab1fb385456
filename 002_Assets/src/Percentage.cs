/*
 * Stores a fraction as whole points from 0 to 1000, one point being a tenth of a percent, and
 * clamps every write into that range whether it arrives as points or as a float from 0 to 1.
 */
using UnityEngine;

namespace SELTAVEL
{

    public struct Percentage : System.IEquatable<Percentage>, System.IEquatable<int>
    {

        public const int maxPoints = 1000;

        [SerializeField] private int points;

        public int PointsValue
        {
            get => points;
            set => points = Mathf.Clamp(value, 0, maxPoints);
        }

        public float PercentageValue
        {
            get => Get_PointsToFloat(points);
            set => points = Get_FloatToPoints(value);
        }


        public Percentage(int pointsValue)
        {
            // Inside a struct constructor the field must be assigned before the property setter
            // can be called.
            points = 0;
            PointsValue = pointsValue;
        }

        public Percentage(float percentageValue)
        {
            points = 0;
            PercentageValue = percentageValue;
        }



        public bool Equals(Percentage other) => points == other.points;
        public bool Equals(int other) => points == other;

        public string Get_PercentageString(bool includeDecimals = false)
        {
            // For 456 points, the plain form floors 45.6 to "45%", while the decimal form splits
            // 45 and 456 minus 450 into "45,6%" with a comma.
            if (!includeDecimals) return Mathf.FloorToInt(PercentageValue * 100).ToString() + "%";

            int pointsValue = PointsValue;
            int integralPart = Mathf.FloorToInt(pointsValue * 0.1f);
            int fractionalPart = pointsValue - integralPart * 10;
            return $"{integralPart},{fractionalPart}%";
        }

        public int Get_ReversedPointsValue() => maxPoints - points;
        public float Get_ReversedPercentageValue() => 1 - PercentageValue;

        public static int Get_FloatToPoints(float percentage) =>
            Mathf.Clamp(Mathf.RoundToInt(percentage * maxPoints), 0, maxPoints);
        public static float Get_PointsToFloat(int points) =>
            Mathf.Clamp01(points / (float)maxPoints);

        public static Percentage Get_TimeScaledDifficulty()
        {
            int currentTime = MiriNor.Singleton<TimeManager>.Instance.CurrentDay;
            // The lower bound starts at 600 points and drops by 4 per game day: day 50 gives 400
            // to 1000, and from day 150 the range starts at 0. Integer Random.Range excludes its
            // maximum, hence maxPoints plus one.
            int min = Mathf.RoundToInt(maxPoints * 0.6f);
            return new Percentage(Random.Range(Mathf.Max(min - (currentTime * 4), 0), maxPoints + 1));
        }

        public static Percentage Get_Random() =>
            new Percentage(Random.Range(0, maxPoints + 1));

    }

}
