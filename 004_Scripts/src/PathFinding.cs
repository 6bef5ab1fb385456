namespace MiriNor
{
    /// <summary>
    /// Debug switch of the path finding jobs: when on, a job runs on the main thread and takes no more steps than allowedSteps.
    /// </summary>
    public static class PathFinding
    {
        public static bool debug;
        /// <summary>
        /// Read on every loop pass while debug is on. The job pauses once completedSteps passes
        /// this value.
        /// </summary>
        public static int allowedSteps;
    }
}
