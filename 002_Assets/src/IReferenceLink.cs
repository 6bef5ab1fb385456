namespace SELTAVEL
{
    /// <summary>
    /// Implementers get their Awake and Start work called through these hooks.
    /// </summary>
    public interface IReferenceLink
    {
        // Called on Awake if needed
        public void On_Awake();

        // Called on Start if needed
        public void On_Start();
    }
}
