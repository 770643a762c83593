namespace LTransform
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Copy helpers between IList and arrays. Each returns a new container of the same length and
    /// in the same order.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Converts the IList to array
        /// </summary>
        /// <typeparam name="T">Type of elements in the Ilist</typeparam>
        /// <param name="list">IList holding T values</param>
        /// <returns>Array containing the T values from IList</returns>
        public static T[] ToArray<T>(IList<T> list)
        {
            // The count is read once for the size, so the list must not change while it is being
            // copied.
            var ret = new T[list.Count];

            for (int i = 0; i < list.Count; i++)
            {
                ret[i] = list[i];
            }

            return ret;
        }

        /// <summary>
        /// Converts the array to the List
        /// </summary>
        /// <typeparam name="T">Type of elements in the array</typeparam>
        /// <param name="array">Array holding T values</param>
        /// <returns>List containing the T values from the array</returns>
        public static List<T> ToList<T>(T[] array)
        {
            var ret = new List<T>();

            for (int i = 0; i < array.Length; i++)
            {
                ret.Add(array[i]);
            }

            return ret;
        }
    }
}
