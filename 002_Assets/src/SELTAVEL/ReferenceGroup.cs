using System;
using System.Collections.Generic;

namespace SELTAVEL
{
    /// <summary>The managers that belong together: each link joins on creation and can find the others by type.</summary>
    public class ReferenceGroup
    {
        private readonly List<IReferenceLink> links = new List<IReferenceLink>();
        private readonly Dictionary<Type, IReferenceLink> references = new Dictionary<Type, IReferenceLink>();

        public void Do_AddLink(IReferenceLink link)
        {
            links.Add(link);
        }

        public void Do_AddReference<T>(T reference) where T : IReferenceLink
        {
            references[typeof(T)] = reference;
        }

        public T Get_Reference<T>() where T : class, IReferenceLink
        {
            return references.TryGetValue(typeof(T), out IReferenceLink reference) ? (T)reference : null;
        }

        public void On_Awake()
        {
            foreach (var link in links.ToArray())
                link.On_Awake();
        }

        public void On_Start()
        {
            foreach (var link in links.ToArray())
                link.On_Start();
        }
    }
}
