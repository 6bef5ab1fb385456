/*
 * Base for managers that save and load their own data and pass save, load and day events on to a
 * set of assistant managers. Subclasses supply the data key and register assistants in
 * do_InitAssistantManagers, which each constructor calls. On write, assistants add their data into
 * the manager's SaveFileData before it goes into the file. On read, they get that same entry after
 * the manager has read its own fields.
 */
using System.Collections.Generic;
using MiriNor;
using UnityEngine.Events;

namespace SELTAVEL
{
    public abstract class Manager<T> : ReferenceLink<T>, IReadWriteSaveFile, IStartOfDay, IEndOfDay where T : ReferenceLink<T>
    {
        protected abstract string get_DataKey();
        protected abstract void do_InitAssistantManagers(ReferenceGroup referenceGroup);

        HashSet<AssistantManager> assistantManagers = new HashSet<AssistantManager>();

        public Manager(ReferenceGroup referenceGroup, bool addReferenceToSelf) : base(referenceGroup, addReferenceToSelf)
        {
            // Called from the base constructor, so a subclass override runs before the subclass's
            // constructor body and can rely only on its field initializers.
            do_InitAssistantManagers(referenceGroup);
        }

        public Manager(ReferenceGroup referenceGroup, bool addReferenceToSelf, SaveFile saveFile) : base(referenceGroup, addReferenceToSelf)
        {
            do_InitAssistantManagers(referenceGroup);
            // Writing first adds this manager's current data to saveFile before reading from it.
            Do_WriteData(saveFile);
            Do_ReadData(saveFile);
        }

        public virtual void Do_ReadData(SaveFile saveFile)
        {
            // With no entry under the key, neither the manager nor its assistants read anything,
            // but the finished hook still runs.
            if (!saveFile.Get_FirstSaveData(get_DataKey(), out SaveFileData managerData))
            {
                on_ReadDataFinished();
                return;
            }

            ReadWriteUtility.Do_ReadData(this, managerData);

            foreach (var assitant in assistantManagers)
            {
                assitant.Do_ReadData(saveFile, managerData);
            }

            on_ReadDataFinished();
        }

        public virtual void Do_WriteData(SaveFile saveFile)
        {
            // If no data is produced, assistants are skipped and nothing is added to the file.
            if (!ReadWriteUtility.Do_WriteData(get_DataKey(), this, out SaveFileData managerData))
            {
                on_WriteDataFinished();
                return;
            }

            foreach (var assitant in assistantManagers)
            {
                assitant.Do_WriteData(saveFile, managerData);
            }

            saveFile.Do_AddData(managerData);
            on_WriteDataFinished();
        }

        public virtual void On_StartOfDay(int day)
        {
            foreach (var assitant in assistantManagers)
            {
                assitant.On_StartOfDay(day);
            }
        }

        public virtual void On_EndOfDay(int day)
        {
            foreach (var assitant in assistantManagers)
            {
                assitant.On_EndOfDay(day);
            }
        }

        protected A do_AddAssistantManager<A>(A assistentManager) where A : AssistantManager
        {
            // A HashSet keeps one copy of an assistant added twice, and the order in which
            // assistants are visited is not defined.
            assistantManagers.Add(assistentManager);
            return assistentManager;
        }

        protected virtual void do_ReadData(SaveFileData saveFileData)
        {
            ReadWriteUtility.Do_ReadData(this, saveFileData);
        }

        protected virtual void on_ReadDataFinished()
        {
        }

        protected virtual void on_WriteDataFinished()
        {
        }
    }
}
