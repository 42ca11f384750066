/*
 * Runs one pipeline step for the current module set. It resolves its services from the module
 * container it was given, and one parameter object drives both the read query and the record
 * query. Deserialization is deferred through a lazy Select, so a document is parsed only when a
 * later stage pulls it. Stage objects are resolved by Type and cast to the generic interfaces, so
 * a type that does not implement them fails with a cast exception at run time.
 */
using System;
using System.Linq;
using Dapper;
using Prinerio.Storefront.Connector.Common;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Diagnostics;
using StructureMap;

namespace Prinerio.Storefront.Connector
{
    // Reads the current set's documents of one StagingType, deserializes them to TSource and drives
    // transformer -> patchers -> writer (each under its own profiling item), enumerating the writer's output;
    // then records the documents as processed under the step's name.
    internal class PipelineStep<TSource, TTarget> : IImportStep
    {
        /// <summary>
        /// Ordered by the IDENTITY Id, so sources reach the transformer in insertion order.
        /// </summary>
        private const string ReadSql = @"
SELECT [Data] FROM [storefront].[StagingDocuments]
WHERE [Group] = @Group AND [Set] = @Set AND [Type] = @Type
ORDER BY [Id]";

        /// <summary>
        /// Adds one row per document of the set and type, skipping documents already recorded under
        /// this ProcessName, so running the step again adds no duplicates.
        /// </summary>
        private const string RecordSql = @"
INSERT INTO [storefront].[StagingDocumentProcesses] ([StagingId], [ProcessName])
SELECT d.[Id], @ProcessName FROM [storefront].[StagingDocuments] d
WHERE d.[Group] = @Group AND d.[Set] = @Set AND d.[Type] = @Type
AND NOT EXISTS (SELECT 1 FROM [storefront].[StagingDocumentProcesses] p WHERE p.[StagingId] = d.[Id] AND p.[ProcessName] = @ProcessName)";

        private readonly IContainer _container;
        private readonly StagingType _stagingType;
        private readonly Type _transformer;
        private readonly Type _writer;
        private readonly Type[] _patchers;

        public PipelineStep(IContainer container, StagingType stagingType, Type transformer, Type writer, Type[] patchers)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _stagingType = stagingType;
            _transformer = transformer ?? throw new ArgumentNullException(nameof(transformer));
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
            _patchers = patchers ?? throw new ArgumentNullException(nameof(patchers));
        }

        public string StepName { get; set; }

        public void Execute(ImportContext context, IRuntimeProfilingItem profilingItem)
        {
            // RunModule registers the current set in each module container, so this resolves the
            // set being run.
            var set = _container.GetInstance<ModuleSet>();
            var settings = _container.GetInstance<IDatabaseStagingSettings>();
            var connectionFactory = _container.GetInstance<IConnectionFactory>();
            var serializer = _container.GetInstance<ISerializer>();
            // One anonymous object serves both queries; ReadSql simply does not refer to
            // ProcessName.
            var parameters = new { set.Group, set.Set, Type = (int)_stagingType, ProcessName = StepName };

            // The read time is charged to this step's own item, without adding to its item count.
            var documents = profilingItem.Monitor(() =>
            {
                using (var connection = connectionFactory.CreateAndOpen(settings.ConnectionString))
                {
                    return connection.Query<string>(ReadSql, parameters, commandTimeout: settings.CommandTimeout).ToList();
                }
            });
            // With no documents, no stage is resolved, no child item is created and nothing is
            // recorded.
            if (documents.Count == 0)
            {
                return;
            }

            // Each JSON string is deserialized only when it is pulled; the cast throws if the
            // serializer returns an object of another type.
            var sources = documents.Select(json => (TSource)serializer.Deserialize(json, typeof(TSource)));
            var transformer = (ITransformer<TSource, TTarget>)_container.GetInstance(_transformer);
            // Each stage gets its own child item, named after its type without the generic arity
            // suffix.
            var items = transformer.Transform(context, sources, profilingItem.CreateChild(NameOf(_transformer)));
            foreach (var patcherType in _patchers)
            {
                var patcher = (IPatcher<TSource, TTarget>)_container.GetInstance(patcherType);
                // Each patcher wraps the previous sequence, so patchers apply in the order they
                // were passed.
                items = patcher.Patch(context, items, profilingItem.CreateChild(NameOf(patcherType)));
            }

            var writer = (IWriter<TSource, TTarget>)_container.GetInstance(_writer);
            // Draining the writer's output is what pulls items through the transformer and
            // patchers when those stages return lazy sequences.
            foreach (var unused in writer.Write(context, items, profilingItem.CreateChild(NameOf(_writer))))
            {
            }

            // Runs only after the writer's output is fully enumerated; an exception earlier leaves
            // the documents unrecorded.
            profilingItem.Monitor(() =>
            {
                using (var connection = connectionFactory.CreateAndOpen(settings.ConnectionString))
                {
                    connection.Execute(RecordSql, parameters, commandTimeout: settings.CommandTimeout);
                }
            });
        }

        private static string NameOf(Type type)
        {
            // Cuts the name at the backtick, e.g. ProductWriter`2 becomes ProductWriter; names
            // without one stay unchanged.
            var tick = type.Name.IndexOf('`');
            return tick < 0 ? type.Name : type.Name.Substring(0, tick);
        }
    }
}
