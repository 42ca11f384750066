/*
 * MVC controller for the staging visualizer pages: an overview of recent documents and sets, a
 * single-document view, a per-type breakdown of a set, and a search form. Each action asks the
 * visualizer factory for data, wraps it in a view model and renders a view under the feature's
 * Views folder. Only the CmsAdmins role can reach these pages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Models;
using Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Services;
using EPiServer.ServiceLocation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontVisualizer.Controller
{
    [Authorize(Roles = "CmsAdmins")]
    public class StorefrontVisualizerController : System.Web.Mvc.Controller
    {
        private readonly IStagingVisualizerFactory _stagingVisualizerFactory;

        public StorefrontVisualizerController()
        {
            // The factory is resolved from the service locator because the controller has only a
            // parameterless constructor.
            _stagingVisualizerFactory = ServiceLocator.Current.GetInstance<IStagingVisualizerFactory>();
        }

        [HttpGet]
        public ActionResult Index()
        {
            // Both lists are capped at the 15 newest entries.
            var overviewViewModel = new OverviewViewModel
            {
                LatestDocuments = _stagingVisualizerFactory.DocumentOverview(15),
                LatestSets = _stagingVisualizerFactory.SetOverview(15)
            };
            return View("Features/StorefrontVisualizer/Views/Index", overviewViewModel);
        }

        [HttpGet]
        public ActionResult Document(int id)
        {
            var documentViewModel = _stagingVisualizerFactory.DocumentSummary(id);
            if (documentViewModel == null)
            {
                // An unknown document id returns a 404 instead of an empty page.
                return HttpNotFound();
            }

            var documentWrapperViewModel = new DocumentWrapperViewModel
            {
                DocumentViewModel = documentViewModel,
                Json = JsonConvert.DeserializeObject<JToken>(documentViewModel.Data).ToString(Formatting.Indented)
            };
            return View("Features/StorefrontVisualizer/Views/Document", documentWrapperViewModel);
        }

        [HttpGet]
        public ActionResult Set(string group, int set)
        {
            // SetSummary builds a model even when no rows match, so an unknown group or set
            // renders an empty breakdown.
            var setViewModel = _stagingVisualizerFactory.SetSummary(group, set);
            return View("Features/StorefrontVisualizer/Views/Set", setViewModel);
        }

        [HttpGet]
        public ActionResult Search()
        {
            // The first visit shows an empty form with a page size of 25 and no result list.
            var searchViewModel = new SearchViewModel
            {
                StagingTypes = GetStagingTypes(),
                FormModel = new SearchFormModel
                {
                    PagingSize = 25
                },
                DocumentSummaryViewModels = null
            };
            return View("Features/StorefrontVisualizer/Views/Search", searchViewModel);
        }

        [HttpPost]
        public ActionResult Search(SearchFormModel formModel)
        {
            // Values come straight from the posted form; a null Type or an empty Query drops that
            // filter.
            var result = _stagingVisualizerFactory.Search(formModel.Type, formModel.Query, formModel.PagingSize);

            var searchViewModel = new SearchViewModel
            {
                StagingTypes = GetStagingTypes(),
                FormModel = new SearchFormModel
                {
                    Type = formModel.Type,
                    Query = formModel.Query,
                    PagingSize = formModel.PagingSize,
                },
                DocumentSummaryViewModels = result.ToList()
            };

            return View("Features/StorefrontVisualizer/Views/Search", searchViewModel);
        }

        /// <summary>
        /// Starts from each StagingType enum value, then adds types stored in the table that the
        /// enum lacks, labelled by their number, so an unlisted stored type still appears in the
        /// dropdown.
        /// </summary>
        private Dictionary<int, string> GetStagingTypes()
        {
            var stagingTypes = new Dictionary<int, string>();
            foreach (var stagingType in Enum.GetValues(typeof(StagingType)))
            {
                stagingTypes.Add((int)stagingType, stagingType.ToString());
            }

            foreach (var type in _stagingVisualizerFactory.StagingTypes())
            {
                if (!stagingTypes.ContainsKey(type))
                {
                    stagingTypes.Add(type, type.ToString());
                }
            }

            return stagingTypes;
        }
    }
}
