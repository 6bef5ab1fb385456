/*
 * A serializable integer identifier in which 0 stands for no ID, plus a lookup that returns the
 * first item in a collection that carries a given ID.
 */
using System;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    [Serializable]
    public struct ID : IEquatable<ID>
    {
        #region Data

        public const string idKey = "id";
        public const int nullValue = 0;

        [SerializeField] private int id;

        #endregion Data

        #region Static

        public static ID Null => new ID(nullValue);
        /// <summary>
        /// Returns false with a default match for a null ID or a null collection. Null items are
        /// skipped and the first equal ID wins; Equals is called on the item's ID, so items whose
        /// own ID is null never match.
        /// </summary>
        public static bool Get_Match<T>( ID id, IEnumerable<T> collection, out T match ) where T : IIdentifiable
        {
            if (id.Get_IsNull( ) || collection == null)
            {
                match = default;
                return false;
            }

            foreach (var item in collection)
            {
                if (item == null)
                {
                    continue;
                }

                if (item.Get_ID( ).Equals(id))
                {
                    match = item;
                    return true;
                }
            }
            match = default;
            return false;
        }

        #endregion

        public ID( int id ) => this.id = id;

        public bool Get_IsNull( ) => id == nullValue;
        public int Get_IntValue( ) => id;

        /// <summary>
        /// A null ID equals nothing, not even itself: ID.Null.Equals(ID.Null) is false, while new
        /// ID(5).Equals(new ID(5)) is true.
        /// </summary>
        public bool Equals( ID other ) => Get_IsNull( ) == false && id == other.id;
        public bool Get_Match<T>( IEnumerable<T> collection, out T match ) where T : IIdentifiable => Get_Match(this, collection, out match);
    }
}
