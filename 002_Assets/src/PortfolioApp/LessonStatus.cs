namespace SELTAVEL.PortfolioApp
{
    /// <summary>Progress of a lesson for the student, from not started to graded.</summary>
    public enum LessonStatus
    {
        /// <summary>
        /// Numbers rise with progress, from not started (0) to graded (4).
        /// </summary>
        NietBegonnen = 0,
        Toegewezen = 1,
        Bezig = 2,
        Ingeleverd = 3,
        Beoordeeld = 4
    }
}
