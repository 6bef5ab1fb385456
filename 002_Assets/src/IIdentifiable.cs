using UnityEngine;

namespace SELTAVEL
{
    /// <summary>
    /// Get_ID hands back the object's unique identification number as ID.
    /// </summary>
    public interface IIdentifiable
    {
        // Unique identification Number
        public ID Get_ID();
    }   
}
