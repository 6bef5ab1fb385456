using SELTAVEL.Curriculum;
using UnityEngine;

namespace SELTAVEL.PortfolioApp
{
    /// <summary>
    /// Shared colors for the lesson overview, so the picker and the detail view paint lesson
    /// states the same way.
    /// </summary>
    public static class LessonPalette
    {
        /// <summary>Primary 500 (#00b8b8).</summary>
        public static readonly Color Primary500 = Hex("#00b8b8");
        /// <summary>Secondary 500 (#205e73).</summary>
        public static readonly Color Secondary500 = Hex("#205e73");
        /// <summary>Docent accent (#119494).</summary>
        public static readonly Color DocentSection = Hex("#119494");

        /// <summary>Ingeleverd pill tint (sent for grading).</summary>
        public static readonly Color Ingeleverd = Hex("#9475c4");
        /// <summary>Bezig pill tint (in progress).</summary>
        public static readonly Color Bezig = Hex("#00a7fe");

        /// <summary>The 'niet gedaan' color.</summary>
        public static readonly Color NietGedaan = Color.white;

        // The 3-ronde discrete tokens.
        public static readonly Color KanBeter = Hex("#e2515f");
        public static readonly Color Goed = Hex("#f3c351");
        public static readonly Color HeelGoed = Hex("#45c6a6");

        /// <summary>Ronde dot brightening factor.</summary>
        private const float RondeBrightness = 1.2f;

        /// <summary>Share of the status tint kept when mixing the status pill backdrop with white.</summary>
        private const float StatusPillTint = 0.1f;

        /// <summary>Maps a 0–100 score to one of three progress colors.</summary>
        public static Color ScoreToProgressColor(float score)
        {
            // Kan beter (0–54), Prima (55–74), Heel goed (75–100).
            if (score < 55f)
            {
                return ProgressKanBeter;
            }

            // The bounds are exclusive, so 54.9 is Kan beter and 55 is Prima.
            if (score < 75f)
            {
                return ProgressPrima;
            }

            return ProgressHeelGoed;
        }

        /// <summary>The brightened dot color for a ronde result.</summary>
        public static Color RondeDotColor(RondeColor ronde)
        {
            Color baseColor;
            switch (ronde)
            {
                case RondeColor.Red:
                    baseColor = KanBeter;
                    break;
                case RondeColor.Yellow:
                    baseColor = Goed;
                    break;
                case RondeColor.Green:
                    baseColor = HeelGoed;
                    break;
                default:
                    // Unplayed or unknown rondes start from white, which brightening leaves
                    // unchanged.
                    baseColor = NietGedaan;
                    break;
            }

            // Each channel is multiplied by 1.2 and capped at 1, so 0.5 becomes 0.6 and 0.9
            // becomes 1. Alpha is kept.
            return Brighten(baseColor, RondeBrightness);
        }

        /// <summary>Status pill labels.</summary>
        public static string StatusLabel(LessonStatus status)
        {
            switch (status)
            {
                case LessonStatus.Beoordeeld: return "Beoordeeld";
                case LessonStatus.Ingeleverd: return "Ingeleverd";
                case LessonStatus.Bezig: return "Bezig";
                case LessonStatus.Toegewezen: return "Toegewezen";
                // The default also catches any status not listed here, including undefined enum
                // values.
                default: return "Niet begonnen";
            }
        }

        /// <summary>Status pill tints.</summary>
        public static Color StatusColor(LessonStatus status)
        {
            Color statusColor;
            switch (status)
            {
                case LessonStatus.Beoordeeld: statusColor = DocentSection; break;
                case LessonStatus.Ingeleverd: statusColor = StatusIngeleverd; break;
                case LessonStatus.Bezig: statusColor = StatusBezig; break;
                case LessonStatus.Toegewezen: statusColor = Primary500; break;
                default: statusColor = StatusNietBegonnen; break;
            }

            return statusColor;
        }

        /// <summary>The soft backdrop shade of a status pill: the status tint mixed mostly with
        /// white (the foreground stays <see cref="StatusColor"/>).</summary>
        public static Color StatusPillBackground(LessonStatus status)
        {
            // With a tint of 0.1 the backdrop is 90% white. A channel of 0 becomes 0.9, and one of
            // 1 stays 1.
            return MixWithWhite(StatusColor(status), StatusPillTint);
        }

        /// <summary>Progress-bar fill: the score color when scored, otherwise the 'Ingeleverd'
        /// tint when sent and the 'Bezig' tint when not.</summary>
        public static Color ProgressColor(float? score, bool sent)
        {
            if (score.HasValue)
            {
                return ScoreToProgressColor(score.Value);
            }

            // sent is only consulted when there is no score.
            return sent ? StatusIngeleverd : StatusBezig;
        }

        private static Color Brighten(Color color, float factor)
        {
            return new Color(
                Mathf.Clamp01(color.r * factor),
                Mathf.Clamp01(color.g * factor),
                Mathf.Clamp01(color.b * factor),
                color.a);
        }

        // --- Progress ramp stops ---
        static readonly Color ProgressKanBeter = Hex("#e15160");   // 'Kan beter' / red (0 → 54)
        /// <summary>
        /// Static fields initialize in textual order. An initializer placed above these stops that
        /// read them would get clear black. The methods are unaffected because they run after the
        /// type is initialized.
        /// </summary>
        static readonly Color ProgressPrima = Hex("#edbf50");      // 'Prima' / yellow (55 → 74)
        static readonly Color ProgressHeelGoed = Hex("#45c7a7");   // 'Heel goed' / teal (75 → 100)

        // --- Status tints ---
        static readonly Color StatusIngeleverd = Hex("#9576c5");   // StatusPill 'Ingeleverd'
        static readonly Color StatusBezig = Hex("#00a8ff");        // StatusPill 'Bezig'
        static readonly Color StatusNietBegonnen = Hex("#8a8a8a"); // StatusPill 'Niet begonnen'
        public static readonly Color RondeWhiteBorder = Hex("#cccccc");

        private static Color MixWithWhite(Color color, float amount)
        {
            // White comes first, so amount is the share of color kept. Lerp clamps amount to 0–1.
            return Color.Lerp(Color.white, color, amount);
        }

        /// <summary>Parses a hex color, logging an error and returning magenta when it is
        /// malformed.</summary>
        static Color Hex(string hex)
        {
            Color color;
            if (ColorUtility.TryParseHtmlString(hex, out color))
            {
                return color;
            }

            // Parsing runs during static initialization, so a bad literal logs once and then shows
            // up as magenta wherever it is used.
            Debug.LogError($"[LessonPalette] Ongeldige kleurwaarde '{hex}'.");
            return Color.magenta;
        }
    }
}
