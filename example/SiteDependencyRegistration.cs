/*
 * Extends the add-on's base registrations in two containers. The global container gets one further
 * StorefrontModule named "Catalog", and each module container gets the category loader and the
 * existing-category lookup bound to SiteCategory. The module is a chain of named steps, and each
 * step ties a staging type to a transformer, a writer and any patchers. The using aliases at the
 * top let the generic arguments read as the site's models. CatalogImportJob returns
 * CatalogModuleName as its ModuleName, so the job and the module share one name.
 */
using System;
using System.Collections.Generic;
using EPiServer.Commerce.Catalog.ContentTypes;
using EPiServer.Core;
using Prinerio.Storefront.Connector;
using Prinerio.Storefront.Connector.Bootstrapper;
using Prinerio.Storefront.Connector.Common.Catalog;
using Prinerio.Storefront.Connector.Common.Staging;
using Prinerio.Storefront.Connector.Epi;
using Prinerio.Storefront.Connector.Epi.Catalog;
using StructureMap;
using Category = Prinerio.Storefront.Example.Models.SiteCategory;
using Kit = Prinerio.Storefront.Example.Models.SiteProductKit;
using Media = Prinerio.Storefront.Example.Models.SiteMedia;
using Product = Prinerio.Storefront.Example.Models.SiteProduct;
using Variation = Prinerio.Storefront.Example.Models.SiteVariation;

namespace Prinerio.Storefront.Example
{
    // The add-on's registrations plus the site's module "Catalog": every pipeline of the add-on over the site's types.
    public class SiteDependencyRegistration : ProjectDependencyRegistration
    {
        /// <summary>
        /// The single source of the module's name: CatalogImportJob returns this constant, so
        /// renaming it here renames the job's module as well.
        /// </summary>
        public const string CatalogModuleName = "Catalog";

        public override void RegisterDependenciesInGlobalContainer(ConfigurationExpression configuration)
        {
            // The base registrations run first, so the add-on's own services are already in place
            // when the site's module is added.
            base.RegisterDependenciesInGlobalContainer(configuration);
            // StructureMap's Add registers one more StorefrontModule instance alongside any others
            // instead of replacing a default, so modules that base registers are kept.
            configuration.For<StorefrontModule>().Add(CreateCatalogModule());
        }

        public override void RegisterDependenciesInModuleContainer(RegistrationContext context)
        {
            // These Use calls come after base, so they become the defaults for these two
            // interfaces in the module container and take precedence over any earlier Use for
            // them.
            base.RegisterDependenciesInModuleContainer(context);
            context.ConfigurationExpression.For<ICategoryLoader<Category>>().Use<CategoryLoader<Category>>();
            context.ConfigurationExpression.For<IExistingCategoryLookup<Category>>().Use<ExistingCategoryLookup<Category>>();
        }

        /// <summary>
        /// Builds the module one step at a time, in the order the steps are listed.
        /// AddPipeline&lt;TDto, TResult&gt; pairs a staged DTO type with the object its transformer
        /// passes to its writer. The fluent chain stops where the media helpers begin, because they
        /// return void, and resumes on the same module instance at the final return.
        /// </summary>
        private static StorefrontModule CreateCatalogModule()
        {
            // StagingType.CategoryTree feeds two pipelines: one saves nodes and the other produces
            // the ContentReferences to delete. Products carry eight patchers. The two
            // parent-category patchers also take Category, which they need in order to place
            // entries under site categories. MediaTreeSyncStep is a plain step with no transformer
            // or writer.
            var module = new StorefrontModule(CatalogModuleName)
                .AddPipeline<StoreDto, CatalogContent>("Catalog", StagingType.Store,
                    typeof(CatalogTransformer<StoreDto, CatalogContent>), typeof(CatalogWriter<StoreDto, CatalogContent>),
                    typeof(CatalogLocalePatcher<StoreDto, CatalogContent>))
                .AddPipeline<CategoryTreeDto, IReadOnlyCollection<CategoryToSave<Category>>>("Category tree", StagingType.CategoryTree,
                    typeof(CategoryTreeTransformer<CategoryTreeDto, Category>), typeof(CategoryTreeWriter<CategoryTreeDto, Category>),
                    typeof(CategoryTreeNamePatcher<CategoryTreeDto, Category>), typeof(CategoryTreeAutoMappingPatcher<CategoryTreeDto, Category>))
                .AddPipeline<CategoryTreeDto, IReadOnlyCollection<ContentReference>>("Category tree deletion", StagingType.CategoryTree,
                    typeof(CategoryTreeDeletionTransformer<CategoryTreeDto, Category>), typeof(CategoryTreeDeletionWriter<CategoryTreeDto>))
                .AddPipeline<CategoryNodeDto, CategoryToSave<Category>>("Category nodes", StagingType.CategoryNode,
                    typeof(CategoryNodeTransformer<CategoryNodeDto, Category>), typeof(CategoryNodeWriter<CategoryNodeDto, Category>),
                    typeof(CategoryNodeNamePatcher<CategoryNodeDto, Category>), typeof(CategoryNodeAutoMappingPatcher<CategoryNodeDto, Category>))
                .AddPipeline<CategoryNodeDeletionDto, ContentReference>("Category node deletions", StagingType.CategoryNodeDeletion,
                    typeof(CategoryNodeDeletionTransformer<CategoryNodeDeletionDto, Category>), typeof(CategoryNodeDeletionWriter<CategoryNodeDeletionDto>))
                .AddPipeline<ProductDto, ProductToSave<Product, Variation>>("Products", StagingType.Product,
                    typeof(ProductTransformer<ProductDto, Product, Variation>), typeof(ProductWriter<ProductDto, Product, Variation>),
                    typeof(ProductNamePatcher<ProductDto, Product, Variation>), typeof(VariationNamePatcher<ProductDto, Product, Variation>),
                    typeof(ProductAutoMappingPatcher<ProductDto, Product, Variation>), typeof(VariationAutoMappingPatcher<ProductDto, Product, Variation>),
                    typeof(VariationDimensionPatcher<ProductDto, Product, Variation>), typeof(ProductParentCategoryPatcher<ProductDto, Product, Variation, Category>))
                .AddPipeline<ProductDeletionDto, EntityToDelete<Product, Variation>>("Product deletions", StagingType.ProductDeletion,
                    typeof(ProductDeletionTransformer<ProductDeletionDto, Product, Variation>), typeof(ProductDeletionWriter<ProductDeletionDto, Product, Variation>))
                .AddPipeline<ProductKitDto, ProductKitToSave<Kit>>("Product kits", StagingType.ProductKit,
                    typeof(ProductKitTransformer<ProductKitDto, Kit>), typeof(ProductKitWriter<ProductKitDto, Kit>),
                    typeof(ProductKitDisplayNamePatcher<ProductKitDto, Kit>), typeof(ProductKitAutoMappingPatcher<ProductKitDto, Kit>),
                    typeof(ProductKitMatrixPatcher<ProductKitDto, Kit>), typeof(ProductKitParentCategoryPatcher<ProductKitDto, Kit, Category>))
                .AddStep<MediaTreeSyncStep>("Media tree sync");

            // One media pipeline each for products, variations, categories and kits. Categories
            // use their own CategoryMediaWriter, while the other three share MediaWriter.
            AddMedia<Product>(module, "Product media", StagingType.ProductMedia,
                typeof(ProductMediaTransformer<EntryMediaDto, Product, Media>), typeof(MediaWriter<EntryMediaDto, Product, Media>));
            AddMedia<Variation>(module, "Variation media", StagingType.VariationMedia,
                typeof(VariationMediaTransformer<EntryMediaDto, Variation, Media>), typeof(MediaWriter<EntryMediaDto, Variation, Media>));
            AddMedia<Category>(module, "Category media", StagingType.CategoryMedia,
                typeof(CategoryMediaTransformer<EntryMediaDto, Category, Media>), typeof(CategoryMediaWriter<EntryMediaDto, Category, Media>));
            AddMedia<Kit>(module, "Product kit media", StagingType.ProductKitMedia,
                typeof(ProductKitMediaTransformer<EntryMediaDto, Kit, Media>), typeof(MediaWriter<EntryMediaDto, Kit, Media>));
            // Media deletion pipelines are added for products, variations and categories; each
            // takes only a transformer, and the writer comes from AddMediaDeletion.
            AddMediaDeletion<Product>(module, "Product media deletions", StagingType.ProductMediaDeletion,
                typeof(ProductMediaDeletionTransformer<MediaDeletionDto, Product, Media>));
            AddMediaDeletion<Variation>(module, "Variation media deletions", StagingType.VariationMediaDeletion,
                typeof(VariationMediaDeletionTransformer<MediaDeletionDto, Variation, Media>));
            AddMediaDeletion<Category>(module, "Category media deletions", StagingType.CategoryMediaDeletion,
                typeof(CategoryMediaDeletionTransformer<MediaDeletionDto, Category, Media>));

            // Prices, price deletions and related products are chained onto the same module, which
            // is then returned to the global registration.
            return module
                .AddPipeline<PriceSetDto, PricesToSave>("Prices", StagingType.PriceSet,
                    typeof(PriceTransformer<PriceSetDto>), typeof(PriceWriter<PriceSetDto>))
                .AddPipeline<PriceDeletionDto, PriceToDelete>("Price deletions", StagingType.PriceDeletion,
                    typeof(PriceDeletionTransformer<PriceDeletionDto>), typeof(PriceDeletionWriter<PriceDeletionDto>))
                .AddPipeline<RelatedProductDto, RelatedProductToSave>("Related products", StagingType.RelatedProduct,
                    typeof(RelatedProductTransformer<RelatedProductDto>), typeof(RelatedProductWriter<RelatedProductDto>));
        }

        /// <summary>
        /// Fixes the four patchers that every media pipeline shares (name, default group, sort
        /// order, auto-mapping), so callers pass only the transformer and writer types. TEntry must
        /// be catalog content that can hold assets.
        /// </summary>
        private static void AddMedia<TEntry>(StorefrontModule module, string stepName, StagingType stagingType, Type transformer, Type writer)
            where TEntry : CatalogContentBase, IAssetContainer
        {
            module.AddPipeline<EntryMediaDto, EntryMediaToSave<TEntry, Media>>(stepName, stagingType, transformer, writer,
                typeof(MediaNamePatcher<EntryMediaDto, TEntry, Media>), typeof(MediaDefaultGroupPatcher<EntryMediaDto, TEntry, Media>),
                typeof(MediaSortOrderPatcher<EntryMediaDto, TEntry, Media>), typeof(MediaAutoMappingPatcher<EntryMediaDto, TEntry, Media>));
        }

        private static void AddMediaDeletion<TEntry>(StorefrontModule module, string stepName, StagingType stagingType, Type transformer)
            where TEntry : CatalogContentBase, IAssetContainer
        {
            // The writer is always MediaDeletionWriter over TEntry; only the transformer differs
            // between entry kinds.
            module.AddPipeline<MediaDeletionDto, MediaToDelete<TEntry>>(stepName, stagingType, transformer, typeof(MediaDeletionWriter<MediaDeletionDto, TEntry>));
        }
    }
}
