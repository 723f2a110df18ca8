// Stand-in for System.Windows.Media.Brush of WPF's PresentationCore (not part of the product; Mono has
// no WPF): 020's WeighterC and IngredientCell keep a Brush for their screens' colour, so the type must
// load for the weigher server to run under Mono in the tests. The server never draws with it.
namespace System.Windows.Media
{
    public abstract class Brush
    {
    }
}
