/*
 * Stand-in for the MultiSelectTreeView control (not served by any registry): a TreeView whose
 * SelectedItems lists the selected data items. A click selects one item; Ctrl+click adds one.
 */
using System.Collections;
using System.Windows.Input;

namespace System.Windows.Controls
{
    public class MultiSelectTreeView : TreeView
    {
        public IList SelectedItems { get; } = new ArrayList();

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                SelectedItems.Clear();
            if (e.NewValue != null && !SelectedItems.Contains(e.NewValue))
                SelectedItems.Add(e.NewValue);
        }
    }
}
