namespace SELTAVEL
{
    /// <summary>A member of a ReferenceGroup.</summary>
    public abstract class ReferenceLink : IReferenceLink
    {
        protected ReferenceGroup referenceGroup;

        public ReferenceLink(ReferenceGroup referenceGroup)
        {
            this.referenceGroup = referenceGroup;
        }

        // Called on Awake if needed
        public virtual void On_Awake()
        {
        }

        // Called on Start if needed
        public virtual void On_Start()
        {
        }
    }

    /// <summary>A member of a ReferenceGroup that the others can find as T.</summary>
    public abstract class ReferenceLink<T> : ReferenceLink where T : ReferenceLink<T>
    {
        public ReferenceLink(ReferenceGroup referenceGroup, bool addReferenceToSelf) : base(referenceGroup)
        {
            // Registers under T from the base constructor, so this runs before the subclass
            // constructor body.
            if (addReferenceToSelf)
                referenceGroup.Do_AddReference((T)this);
        }
    }
}
