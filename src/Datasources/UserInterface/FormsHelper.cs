/*
 * Extends ComboBox with an item update that keeps the current selection where it can.
 */
using System;
using System.Windows.Forms;

namespace ELREVIA.OpcUaClientEditor.Datasources.UserInterface {
    public static partial class FormsHelper {
        /// <summary>
        /// Replaces the items only when CollectionEquals reports a difference, then reselects the
        /// previous item. If nothing ends up selected, it selects the default item. EndUpdate runs
        /// in finally, so the box resumes drawing even on failure. The final check throws after
        /// EndUpdate when the default is not among the items, leaving the new items in place.
        /// </summary>
        public static void UpdateItems<T>(this ComboBox box, T[] items, T defaultItem) where T: class {
            if (box is null) throw new ArgumentNullException(nameof(box));
            if (items is null) throw new ArgumentNullException(nameof(items));
            if (defaultItem is null) throw new ArgumentNullException(nameof(defaultItem));
            box.BeginUpdate();
            try {
                var oldValue = box.SelectedItem;
                //if something changed
                if (!CollectionEquals(box.Items,items)) {
                    //we need to change it, remove all items..
                    box.Items.Clear();
                    //..then add the new ones           
                    box.Items.AddRange(items);
                }

                box.SelectedItem = oldValue;
                if (box.SelectedItem is null) box.SelectedItem = defaultItem;
            } finally {
                box.EndUpdate();
            }
            if (box.SelectedItem is null) throw new ArgumentException("The passed default-item is not part of the passed items.");
        }
    }
}
