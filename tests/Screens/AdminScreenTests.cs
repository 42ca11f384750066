/*
 * Drives the storefront admin screens end to end. Each test builds the site's StructureMap
 * container, points its staging settings at a fresh database file, then calls the tool and
 * visualizer controllers and checks the view names and view models they return. The tool tests
 * read the migration and staging tabs of the index model and run their activities through the
 * Execute helper, which returns the refreshed page for the next step. The visualizer tests first
 * migrate and stage a small catalog with Stage. The resolver test checks that each view's file is
 * served at the path MVC requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Epi.Features;
using Prinerio.Storefront.Connector.Epi.Features.StorefrontTool.Controllers;
using Prinerio.Storefront.Connector.Epi.Features.StorefrontTool.Models;
using Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models;
using Prinerio.Storefront.Connector.Tests.Staging;
using Prinerio.Storefront.Example;
using StructureMap;
using Xunit;
using VisualizerController = Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Controller.StorefrontVisualizerController;

namespace Prinerio.Storefront.Connector.Tests.Screens
{
    // The admin screens' controllers on the site's container (as Global.asax builds it) and a staging database file.
    [Collection("ServiceLocator")]
    public class AdminScreenTests : IDisposable
    {
        /// <summary>
        /// View name both tool actions return: Execute re-renders the same page that Index shows.
        /// </summary>
        private const string ToolView = "Features/StorefrontTool/Views/Index";
        /// <summary>
        /// Created with each test instance, so every test gets its own file, which Dispose deletes.
        /// </summary>
        private readonly StagingDatabase _database = new StagingDatabase();
        private readonly IContainer _container;

        public AdminScreenTests()
        {
            // Global.asax runs the add-on's initialization module here; outside ASP.NET only its runner part can run.
            _container = MvcApplication.CreateContainer();
            // Initialize needs an IProjectDependencyRegistration, which must already be resolvable
            // from CreateContainer's registrations.
            StorefrontRunner.Initialize(_container, _container.GetInstance<IProjectDependencyRegistration>());
            // Configured after Initialize so that the default IDatabaseStagingSettings the
            // container hands out is this test's file rather than any earlier registration.
            _container.Configure(c => c.For<IDatabaseStagingSettings>().Use(_database));
        }

        public void Dispose() => _database.Dispose();

        [Fact]
        public void Tools_index_shows_a_tab_per_tool_by_priority()
        {
            // No migration has run on the new file yet, so this is the page as first seen.
            var result = (ViewResult)new StorefrontToolController().Index();

            Assert.Equal(ToolView, result.ViewName);
            var model = (StorefrontToolViewModel)result.Model;
            // Index 0 is the visualizer, 1 is migration and 2 is staging. The assertions and
            // helpers below rely on these positions.
            Assert.Equal(new[] { "Staging visualizer", "Migration", "Staging Tool" }, model.ViewModels.Select(x => x.Name));
            Assert.Equal("/StorefrontVisualizer/Index", model.ViewModels[0].IframeUrl);
            Assert.Equal(new[] { "Order", "Display name", "Date migrated", "Migrated", "Up", "Down" }, model.ViewModels[1].Headers);
            // The single migration row's fourth column, under the header Migrated, reads Waiting
            // until the migration has run.
            Assert.Equal("Waiting", model.ViewModels[1].Rows.Single().Columns.ElementAt(3).Value);
            // Before any migration, the staging tab shows no count rows and none of its activities
            // can be run.
            Assert.Empty(model.ViewModels[2].Rows);
            Assert.All(model.ViewModels[2].Activities, x => Assert.False(x.Enabled));
        }

        [Fact]
        public void Tools_execute_runs_the_activities_of_the_migration_and_staging_tools()
        {
            var controller = new StorefrontToolController();
            // Each Execute returns a new page, which is kept because the next activity is looked
            // up in the latest model.
            var page = (StorefrontToolViewModel)((ViewResult)controller.Index()).Model;

            page = Execute(controller, page, "Migration", "Up all");
            Assert.Equal("Done", page.ViewModels[1].Rows.Single().Columns.ElementAt(3).Value);
            // The staged rows go into the tables the migration just created, and Index is then
            // reloaded to read the counts.
            Stage();
            page = (StorefrontToolViewModel)((ViewResult)controller.Index()).Model;
            // Counts are read from the last column of each staging row: two staged documents, one
            // process record, one module set and one module-set process, as Stage inserts them.
            Assert.Equal(new[] { "2", "1", "1", "1" }, StagingCounts(page));

            page = Execute(controller, page, "Staging", "Clear processed tables");
            // Clearing processed data zeroes the second and fourth rows and keeps the documents
            // and the module set.
            Assert.Equal(new[] { "2", "0", "1", "0" }, StagingCounts(page));
            page = Execute(controller, page, "Staging", "Empty tables");
            Assert.Equal(new[] { "0", "0", "0", "0" }, StagingCounts(page));

            // Reverting the only migration removes the staging tables, so the row goes back to
            // Waiting and the staging tab has no rows again.
            page = Execute(controller, page, "Migration", "Down");
            Assert.Equal("Waiting", page.ViewModels[1].Rows.Single().Columns.ElementAt(3).Value);
            Assert.Empty(page.ViewModels[2].Rows);
        }

        [Fact]
        public void Tools_execute_of_an_unknown_activity_fails()
        {
            // A fresh Guid matches no activity of the Migration tab, and the lookup's
            // KeyNotFoundException reaches the caller.
            Assert.Throws<KeyNotFoundException>(() => new StorefrontToolController().Execute(Guid.NewGuid(), "Migration", null));
        }

        [Fact]
        public void Visualizer_shows_the_overview_a_document_and_a_set()
        {
            // Tables are created and data staged directly here, without going through the tool
            // screens.
            _container.GetInstance<IMigrationEngine>().UpAll();
            Stage();
            var controller = new VisualizerController();

            var index = (ViewResult)controller.Index();
            Assert.Equal("Features/StorefrontVisualizer/Views/Index", index.ViewName);
            var overview = (OverviewViewModel)index.Model;
            // Latest documents come newest first: P1 was inserted after example.
            Assert.Equal(new[] { "P1", "example" }, overview.LatestDocuments.Select(x => x.Key));
            Assert.Equal(42, overview.LatestDocuments.Last().Size);
            // Each set is rendered as group/set/document count, and Catalog set 1 holds both
            // staged documents.
            Assert.Equal("Catalog/1/2", string.Join(",", overview.LatestSets.Select(x => $"{x.Group}/{x.Set}/{x.Documents}")));

            // Id 1 is the store document, the first row Stage inserts into the fresh table.
            var document = (ViewResult)controller.Document(1);
            Assert.Equal("Features/StorefrontVisualizer/Views/Document", document.ViewName);
            var wrapper = (DocumentWrapperViewModel)document.Model;
            Assert.Equal((int)StagingType.Store, wrapper.DocumentViewModel.StagingType);
            // The process name comes from the StagingDocumentProcesses row that Stage links to
            // staging id 1.
            Assert.Equal(new[] { "Stores" }, wrapper.DocumentViewModel.ProcessedBy);
            // The stored compact JSON is shown indented by two spaces. Carriage returns are
            // stripped so the check holds for either line-ending style.
            Assert.Equal("{\n  \"StoreId\": \"example\"\n}", wrapper.Json.Replace("\r", ""));

            var set = (ViewResult)controller.Set("Catalog", 1);
            Assert.Equal("Features/StorefrontVisualizer/Views/Set", set.ViewName);
            var records = ((SetViewModel)set.Model).Records;
            // The set yields one record per staging type, store before product, and each counts
            // one document.
            Assert.Equal(new[] { (int)StagingType.Store, (int)StagingType.Product }, records.Select(x => x.Type));
            Assert.All(records, x => Assert.Equal("1", x.Documents));
        }

        [Fact]
        public void Visualizer_search_finds_documents_by_type_query_and_paging_size()
        {
            _container.GetInstance<IMigrationEngine>().UpAll();
            Stage();
            // A document of a type outside StagingType, in another group, inserted last so it
            // becomes the newest document.
            _database.Execute("INSERT INTO [storefront].[StagingDocuments] ([Key], [Type], [Group], [Set], [Data]) VALUES (N'X1', 99, N'Other', 1, N'{}')");
            var controller = new VisualizerController();

            var form = (ViewResult)controller.Search();
            Assert.Equal("Features/StorefrontVisualizer/Views/Search", form.ViewName);
            var empty = (SearchViewModel)form.Model;
            // The bare form action returns no results, only the form defaults and the type list.
            Assert.Null(empty.DocumentSummaryViewModels);
            Assert.Equal(25, empty.FormModel.PagingSize);
            Assert.Equal("Product", empty.StagingTypes[(int)StagingType.Product]);
            // Types without an enum name are listed under their number as text.
            Assert.Equal("99", empty.StagingTypes[99]);

            Assert.Equal(new[] { "P1" }, Search(controller, (int)StagingType.Product, null, 25));
            // The query matches document data, not only keys: the store's key is example, but its
            // data contains StoreId.
            Assert.Equal(new[] { "example" }, Search(controller, null, "StoreId", 25));
            // An empty query matches all three documents, and a page size of two keeps the two
            // newest, X1 then P1.
            Assert.Equal(new[] { "X1", "P1" }, Search(controller, null, "", 2));
        }

        [Theory]
        [InlineData("~/Views/StorefrontTool/Features/StorefrontTool/Views/Index.cshtml", "StorefrontTool.Models.StorefrontToolViewModel")]
        [InlineData("~/Views/StorefrontVisualizer/Features/StorefrontVisualizer/Views/Index.cshtml", "StorefrontVisualizer.Models.OverviewViewModel")]
        [InlineData("~/Views/StorefrontVisualizer/Features/StorefrontVisualizer/Views/Document.cshtml", "StorefrontVisualizer.Models.DocumentWrapperViewModel")]
        [InlineData("~/Views/StorefrontVisualizer/Features/StorefrontVisualizer/Views/Set.cshtml", "StorefrontVisualizer.Models.SetViewModel")]
        [InlineData("~/Views/StorefrontVisualizer/Features/StorefrontVisualizer/Views/Search.cshtml", "StorefrontVisualizer.Models.SearchViewModel")]
        public void Resource_resolver_finds_each_view_by_the_path_mvc_asks_for(string path, string model)
        {
            // Paths take the form ~/Views/{controller}/{view name}.cshtml, where the view name is
            // the Features path the controllers return.
            var resolver = new ResourceResolver();

            Assert.True(resolver.ResourceExists(path));
            using (var reader = new StreamReader(resolver.GetResource(path)))
            {
                // Checks that each resource is the view built for the model type its controller
                // passes.
                Assert.Contains("@model Prinerio.Storefront.Connector.Epi.Features." + model, reader.ReadToEnd());
            }
            // Names that differ only by a suffix, and views outside these features, are not
            // claimed by the resolver.
            Assert.False(resolver.ResourceExists(path.Replace(".cshtml", "Missing.cshtml")));
            Assert.False(resolver.ResourceExists("~/Views/SignIn/Index.cshtml"));
        }

        private static StorefrontToolViewModel Execute(StorefrontToolController controller, StorefrontToolViewModel page, string tab, string name)
        {
            var tool = page.ViewModels.Single(x => x.Tab == tab);
            // Activities may sit on the tab itself or in a row's cells. Cells without an activity
            // give null, which the ?. skips, and the first activity with the given name is used.
            var activity = tool.Activities.Concat(tool.Rows.SelectMany(x => x.Columns).Select(x => x.Activity)).First(x => x?.Name == name);
            // The activity must be runnable in the current state: a disabled one fails the test
            // before Execute is called.
            Assert.True(activity.Enabled);

            // The controller receives the activity's Id, the tab and its CustomData to find and
            // run it.
            var result = (ViewResult)controller.Execute(activity.Id, tab, activity.CustomData);

            Assert.Equal(ToolView, result.ViewName);
            var model = (StorefrontToolViewModel)result.Model;
            Assert.Equal(tab, model.Tab);
            // A successful run re-renders the index on the same tab, with the message Success and
            // no error.
            Assert.Equal("Success", model.Message);
            Assert.Null(model.Error);
            return model;
        }

        private static IEnumerable<string> StagingCounts(StorefrontToolViewModel page)
        {
            // The staging tab has one row per count, with the number as text in the row's last
            // column.
            return page.ViewModels[2].Rows.Select(x => x.Columns.Last().Value);
        }

        private static IEnumerable<string> Search(VisualizerController controller, int? type, string query, int pagingSize)
        {
            var result = (ViewResult)controller.Search(new SearchFormModel { Type = type, Query = query, PagingSize = pagingSize });
            return ((SearchViewModel)result.Model).DocumentSummaryViewModels.Select(x => x.Key);
        }

        // A store and a product in set 1 of Catalog; the store processed by the step "Stores", the set by the module.
        private void Stage()
        {
            // Dapper runs the insert once for each element of the array, binding Key, Type and
            // Data from that element.
            _database.Execute(
                "INSERT INTO [storefront].[StagingDocuments] ([Key], [Type], [Group], [Set], [Data]) VALUES (@Key, @Type, N'Catalog', 1, @Data)",
                new[] { new { Key = "example", Type = StagingType.Store, Data = "{\"StoreId\":\"example\"}" }, new { Key = "P1", Type = StagingType.Product, Data = "{\"Code\":\"P1\"}" } });
            // The ids of 1 below assume fresh tables whose first inserted rows get Id 1: the store
            // document and the Catalog module set.
            _database.Execute(@"
INSERT INTO [storefront].[ModuleSets] ([Group], [Set]) VALUES (N'Catalog', 1)
INSERT INTO [storefront].[StagingDocumentProcesses] ([StagingId], [ProcessName]) VALUES (1, N'Stores')
INSERT INTO [storefront].[ModuleSetProcesses] ([ModuleSetId], [ModuleName]) VALUES (1, N'Catalog')");
        }
    }
}
