/*
 * Attaches to a TreeView and mirrors its selected item into a bindable SelectedItem dependency
 * property. OnAttached subscribes to the tree's SelectedItemChanged event and OnDetaching
 * unsubscribes. Each selection in the tree writes the new item into SelectedItem. Writing
 * SelectedItem from a binding runs OnSelectedItemChanged, which pushes the selection back into the
 * tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Connect.Builder.ViewModels
{
    // This class is required if you want to bind selected tree item to your view model property.    
    public class BindableSelectedItemBehavior : Behavior<TreeView>
    {
        #region SelectedItem Property 

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof (object), typeof (BindableSelectedItemBehavior),
                new UIPropertyMetadata(null, OnSelectedItemChanged));

        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only TreeViewItem containers are selected here; a plain data object set from a view
            // model leaves the tree's selection as it is.
            var item = e.NewValue as TreeViewItem;
            if (item != null)
                item.SetValue(TreeViewItem.IsSelectedProperty, true);
        }

        #endregion

        #region Behavior Overrides

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.SelectedItemChanged += OnTreeViewSelectedItemChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // AssociatedObject may already be null while detaching, so the unsubscribe is guarded.
            if (AssociatedObject != null)
                AssociatedObject.SelectedItemChanged -= OnTreeViewSelectedItemChanged;
        }

        #endregion

        #region Event Handling

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Setting the property re-enters OnSelectedItemChanged. For a TreeViewItem that item
            // is already selected, so this does not loop.
            SelectedItem = e.NewValue;
        }

        #endregion
    }
}
