using System;
using System.Collections.Generic;

namespace SELTAVEL
{
    /// <summary>The managers that belong together: a link that adds itself can be found by the others by type.</summary>
    public class ReferenceGroup
    {
        private readonly Dictionary<Type, IReferenceLink> references = new Dictionary<Type, IReferenceLink>();

        public void Do_AddReference<T>(T reference) where T : IReferenceLink
        {
            // Keyed by the static type T, so adding a second link of the same type replaces the
            // first.
            references[typeof(T)] = reference;
        }

        public T Get_Reference<T>() where T : class, IReferenceLink
        {
            // Null when nothing was added under exactly T.
            return references.TryGetValue(typeof(T), out IReferenceLink reference) ? (T)reference : null;
        }
    }
}
