
/*
 * Records which unlock was earned, and on which day.
 */
namespace SELTAVEL
{
    public class SavedUnlock
    {
        public UnlockType unlockType;
        public int earnedOnDay;

        //Cachable
        public Unlock cachedUnlock;
    }
}
