// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served), written from its one caller,
// src/App/Shell/ListViewSelectedItemsBehavior.cs: Behavior<T> with AssociatedObject and the OnAttached/OnDetaching
// hooks, run by Attach/Detach. No XAML in the program attaches a behavior, so there is no attaching API here.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        public T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached.");
            }
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
            {
                return;
            }
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
