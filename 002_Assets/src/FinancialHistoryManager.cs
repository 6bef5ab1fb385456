/*
 * Keeps a savable list of money events for the finance manager, each stored as a Vector3Int of
 * day, amount and type number. Entries come in through Do_AddFinancialHistory and are read back as
 * FinancialHistory objects. The static helpers flatten such vectors into an int array, three ints
 * per entry, and rebuild them from it.
 */
using MiriNor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELTAVEL
{
    public class FinancialHistoryManager : AssistantManager<NewFinanceManager>
    {
        SavableList_Vector3Int financialHistory = new("history");

        public FinancialHistoryManager(ReferenceGroup referenceGroup, NewFinanceManager manager) : base(referenceGroup, manager)
        {
        }

        public IEnumerable<FinancialHistory> Get_FinancialHistory()
        {
            return Get_FinancialHistory(financialHistory.value);
        }

        public void Do_AddFinancialHistory(int day, int amount, FinancialHistoryType type)
        {
            // Default-typed events are dropped and never stored.
            if (type == FinancialHistoryType.Default)
                return;

            financialHistory.value.Add(new(day, amount, (int)type));
        }

        #region Static
        public static IEnumerable<FinancialHistory> Get_FinancialHistory(IEnumerable<Vector3Int> v3Collection)
        {
            // Collected into a HashSet, so the result does not keep insertion order.
            HashSet<FinancialHistory> h = new HashSet<FinancialHistory>();
            foreach (var v3 in v3Collection)
            {
                h.Add(new(v3));
            }

            return h;
        }

        public static int[] Get_FinancialHistoryCollection(IEnumerable<Vector3Int> v3Collection)
        {
            if (v3Collection == null || v3Collection.Count() == 0)
                return new int[0];

            // Three ints per vector: [(3,100,2),(4,-50,5)] becomes [3,100,2,4,-50,5].
            int[] collection = new int[v3Collection.Count() * 3];

            int i = 0;
            foreach (Vector3Int v3 in v3Collection)
            {
                collection[i] = v3.x;
                collection[i + 1] = v3.y;
                collection[i + 2] = v3.z;
                i += 3;
            }

            return collection;
        }

        public static IEnumerable<Vector3Int> Do_ReadFinancialHistoryCollection(IEnumerable<int> collection)
        {
            List<Vector3Int> h = new();

            if (collection == null || collection.Count() == 0)
                return h;

            // The bound stops before an incomplete group: with 7 ints, two entries are read and
            // the last int is ignored.
            for (int i = 0; i < collection.Count() - 2; i += 3)
            {
                h.Add(new(collection.ElementAt(i), collection.ElementAt(i + 1), collection.ElementAt(i + 2)));
            }

            return h;
        }
        #endregion
    }
}
