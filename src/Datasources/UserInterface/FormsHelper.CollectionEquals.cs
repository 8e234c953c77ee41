using System.Collections;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface {
    public static partial class FormsHelper {
        /// <summary>
        /// Same count and equal items in the same order.
        /// </summary>
        private static bool CollectionEquals<T>(IList items, T[] other) {
            if (items.Count != other.Length) return false;
            for (int i = 0; i < other.Length; i++) {
                if (!Equals(items[i], other[i])) return false;
            }
            return true;
        }
    }
}
