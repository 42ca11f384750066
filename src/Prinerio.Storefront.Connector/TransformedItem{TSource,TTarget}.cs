/*
 * Read-only pair of a source and its target; the target-only constructor sets Source to
 * default(TSource), which is null for reference types.
 */
namespace Prinerio.Storefront.Connector
{
    public class TransformedItem<TSource, TTarget>
    {
        public TransformedItem(TSource source, TTarget target)
        {
            Source = source;
            Target = target;
        }

        public TransformedItem(TTarget target)
            : this(default(TSource), target)
        {
        }

        public TSource Source { get; }

        public TTarget Target { get; }
    }
}
