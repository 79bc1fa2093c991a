/*
 * Attached behavior that exposes a ListView's multiple selection as a bindable SelectedItems
 * property, refreshed on every SelectionChanged event. It subscribes when attached and
 * unsubscribes when detaching, so it stops handling events from a list it has left.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace App.Shell
{
    public sealed class ListViewSelectedItemsBehavior : Behavior<ListView>
    {
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems", typeof(IList), typeof(ListViewSelectedItemsBehavior), new PropertyMetadata(null));

        public IList SelectedItems
        {
            get { return (IList)GetValue(SelectedItemsProperty); }
            set { SetValue(SelectedItemsProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.SelectionChanged -= OnSelectionChanged;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new ArrayList snapshot is assigned each time, so the property gets a new reference
            // and bindings are notified. Editing the snapshot does not change the list's
            // selection.
            SelectedItems = new ArrayList(AssociatedObject.SelectedItems);
        }
    }
}
