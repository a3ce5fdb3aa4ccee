using System;
using UnityEngine;

public static class DropManager {
    /// <summary>
    /// Picks an index with probability weight/total. With weights 1,3 the index 0 wins for a roll
    /// of 0 and index 1 for rolls 1 to 3. A count of 0 returns the default value.
    /// </summary>
    public static TDropType GenerateDrop<TDropType>(int count, Func<int, TDropType> dropFunc, Func<int, int> weightFunc) {
        if (count == 0) {
            return default(TDropType);
        }

        // Calculate total weight
        int totalWeight = 0;
        for (int i = 0; i < count; ++i) {
            totalWeight += weightFunc(i);
        }

        // Ramdom value in range
        int value = UnityEngine.Random.Range(0, totalWeight);

        // Accumulate weights until the random value falls inside an element's range
        int partialWeight = 0;
        for (int i = 0; i < count; ++i) {
            partialWeight += weightFunc(i);
            if (value < partialWeight) {
                return dropFunc(i);
            }
        }

        // Reached only when the total weight is 0 or less; the last element is returned then.
        return dropFunc(count - 1);
    }
}
