/*
 * Factory for TransformedItem pairs that lets the compiler infer both type arguments from the
 * source and the target.
 */
namespace Prinerio.Storefront.Connector
{
    public static class TransformedItem
    {
        public static TransformedItem<TSource, TTarget> Create<TSource, TTarget>(TSource source, TTarget target)
        {
            return new TransformedItem<TSource, TTarget>(source, target);
        }
    }
}
