/*
 * Base for helper objects that hang off a ReferenceGroup, join the day cycle through IStartOfDay
 * and IEndOfDay, and load or save their state through ReadWriteUtility. The generic subclass also
 * holds the Manager it serves.
 */
using UnityEngine;

namespace SELTAVEL
{
    public abstract class AssistantManager<T> : AssistantManager where T : Manager<T>
    {
        protected T manager;

        public AssistantManager(ReferenceGroup referenceGroup, T manager) : base(referenceGroup)
        {
            this.manager = manager;
        }
    }

    public abstract class AssistantManager : ReferenceLink, IStartOfDay, IEndOfDay
    {
        public AssistantManager(ReferenceGroup referenceGroup) : base(referenceGroup)
        {
        }

        /// <summary>
        /// Overrides may use saveFile, but the base passes only managerData on and lets
        /// ReadWriteUtility fill this object's state.
        /// </summary>
        public virtual void Do_ReadData(SaveFile saveFile, SaveFileData managerData)
        {
            do_ReadFromManagerData(managerData);
        }

        public virtual void Do_WriteData(SaveFile saveFile, SaveFileData managerData)
        {
            do_WriteToManagerData(managerData);
        }

        public virtual void On_StartOfDay(int day)
        {

        }

        public virtual void On_EndOfDay(int day)
        {

        }

        private void do_ReadFromManagerData(SaveFileData managerData)
        {
            ReadWriteUtility.Do_ReadData(this, managerData);
        }

        private void do_WriteToManagerData(SaveFileData managerData)
        {
            ReadWriteUtility.Do_WriteData(this, managerData);
        }
    }
}
