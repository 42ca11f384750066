/*
 * Holds one activity's display data and enabled flag, plus a delegate that takes a string and
 * returns an ActivityResult.
 */
using System;

namespace Prinerio.Storefront.Connector.Tooling
{
    public class Activity
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Icon { get; set; }

        public bool Enabled { get; set; }

        public string CustomData { get; set; }

        public Func<string, ActivityResult> Action { get; set; }
    }
}
