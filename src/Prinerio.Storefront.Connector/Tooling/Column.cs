namespace Prinerio.Storefront.Connector.Tooling
{
    // A table cell: a text (Value) or an activity button (Activity).
    public class Column
    {
        public Column(string value)
        {
            Value = value;
        }

        public Column(Activity activity)
        {
            Activity = activity;
        }

        public string Value { get; }

        public Activity Activity { get; }
    }
}
