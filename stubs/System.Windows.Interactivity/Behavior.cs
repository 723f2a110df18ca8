// Stand-in for System.Windows.Interactivity.Behavior<T> of the Blend SDK (not part of the product;
// the package is not served here): the members KeyboardBehavior uses.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }
    }
}
