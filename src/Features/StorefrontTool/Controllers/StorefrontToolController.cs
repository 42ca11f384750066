/*
 * Admin plug-in controller that shows every registered IStorefrontTool in one view and runs a tool
 * activity when the page posts. The tools are fetched from the service locator once per controller
 * instance. Execute looks up the activity by Id, first among each tool's top-level activities and
 * then among the activities inside row columns. It calls the activity's Action with the posted
 * custom data. It then rebuilds the whole view model with the result message, the error and the
 * tab to reopen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Prinerio.Storefront.Connector.Epi.Features.StorefrontTool.Models;
using EPiServer.PlugIn;
using EPiServer.ServiceLocation;
using Prinerio.Storefront.Connector.Tooling;
using EPiServer;

namespace Prinerio.Storefront.Connector.Epi.Features.StorefrontTool.Controllers
{
    [GuiPlugIn(DisplayName = "[Prinerio Storefront] Tools", Url = "/StorefrontTool/Index", Area = PlugInArea.AdminMenu | PlugInArea.ActionWindow, SortIndex = 10)]
    [Authorize(Roles = "CmsAdmins")]
    public class StorefrontToolController : Controller
    {
        private readonly IEnumerable<IStorefrontTool> _storefrontTools;
        public StorefrontToolController()
        {
            this._storefrontTools = ServiceLocator.Current.GetAllInstances<IStorefrontTool>();
        }

        [HttpGet]
        public ActionResult Index()
        {
            return View("Features/StorefrontTool/Views/Index", CreateViewModel());           
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Execute(Guid id, string tab, string customData)
        {
            // SingleOrDefault throws if two top-level activities share an Id, while the row search
            // takes the first match. This matters because MigrationTool gives every row's Up
            // button the same Id, so CustomData is what picks the migration.
            var activity = _storefrontTools.SelectMany(x => x.Activities()).SingleOrDefault(x => x.Id.Equals(id)) ?? _storefrontTools.SelectMany(x => x.Rows()).SelectMany(y => y.Columns.Where(z => z.Activity != null).Select(z => z.Activity)).FirstOrDefault(x => x.Id.Equals(id));

            if (activity == null)
            {
                throw new KeyNotFoundException(string.Format("Activity with id {0} could not be found.", id));
            }

            var result = activity.Action(customData);

            // The view model is rebuilt after the action runs, so rows and Enabled flags show the
            // state after the change.
            var viewModel = CreateViewModel();
            viewModel.Message = result.Message;
            viewModel.Error = result.Error;
            viewModel.Tab = tab;
            return View("Features/StorefrontTool/Views/Index", viewModel);
        }

        private StorefrontToolViewModel CreateViewModel()
        {
            var viewModels = _storefrontTools.OrderBy(tool => tool.Priority).Select(storefrontTool => new StorefrontToolPartialViewModel
            {
                Name = storefrontTool.Name,
                Activities = storefrontTool.Activities(),
                Rows = storefrontTool.Rows(),
                Headers = storefrontTool.Headers(),
                Tab = storefrontTool.Tab,
                IframeUrl = storefrontTool.IframeUrl
            }).ToList();

            // The default tab comes from the first tool in registration order, not from the
            // Priority order used for the list. With no tools registered it is null.
            return new StorefrontToolViewModel
            {
                ViewModels = viewModels,
                Tab = _storefrontTools.FirstOrDefault()?.Tab
            };
        }
    }
}
