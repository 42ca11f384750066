using System;
using System.Collections.Generic;
using Prinerio.Storefront.Connector.Common.Staging;
using StructureMap;

namespace Prinerio.Storefront.Connector
{
    // A module is a name (the [Group] of its staged sets) and its steps in order; each step is created from the
    // module container of a run. The site registers its modules with configuration.For<StorefrontModule>().Add(module).
    public class StorefrontModule
    {
        private readonly List<KeyValuePair<string, Func<IContainer, IImportStep>>> _steps = new List<KeyValuePair<string, Func<IContainer, IImportStep>>>();

        public StorefrontModule(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        internal IReadOnlyList<KeyValuePair<string, Func<IContainer, IImportStep>>> Steps => _steps;

        public StorefrontModule AddStep<TStep>(string stepName) where TStep : IImportStep
        {
            return Add(stepName, container => container.GetInstance<TStep>());
        }

        // transformer, writer and patchers are closed generic types implementing ITransformer/IWriter/IPatcher<TSource, TTarget>.
        public StorefrontModule AddPipeline<TSource, TTarget>(string stepName, StagingType stagingType, Type transformer, Type writer, params Type[] patchers)
        {
            return Add(stepName, container => new PipelineStep<TSource, TTarget>(container, stagingType, transformer, writer, patchers));
        }

        private StorefrontModule Add(string stepName, Func<IContainer, IImportStep> create)
        {
            if (stepName == null)
            {
                throw new ArgumentNullException(nameof(stepName));
            }

            _steps.Add(new KeyValuePair<string, Func<IContainer, IImportStep>>(stepName, container =>
            {
                var step = create(container);
                step.StepName = stepName;
                return step;
            }));
            return this;
        }
    }
}
