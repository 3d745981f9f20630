/*
 * Builds a MEF container from the assemblies of the given types, filtered through DRPartCatalog in
 * the current design mode, and resolves view models by contract name through an indexer.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Common.Utils;

namespace Common.Composition
{
  public class SimpleViewModelLocator
  {
    /// <summary>
    /// Static, so every locator shares one container and each new instance replaces it.
    /// </summary>
    private static CompositionContainer _container;

    public SimpleViewModelLocator(Type[] assembliesArray)
    {
      bool designMode = Utils.Utils.IsDesignMode();

      AggregateCatalog catalog = new AggregateCatalog();

      if (assembliesArray.Length > 0)
      {
        foreach (var aType in assembliesArray)
        {
          catalog.Catalogs.Add(new AssemblyCatalog(aType.Assembly));
        }

      }

      DRPartCatalog dRPart = new DRPartCatalog(catalog, designMode);
      _container = new CompositionContainer(dRPart);

    }

    public object this[string viewModel]
    {
      get
      {
        try
        {
          return _container.GetExportedValue<object>(viewModel);
        }
        catch (Exception GetExportedValueFailedException)
        {
          // Returns null when the name has no single matching export or composition fails; any
          // other exception propagates.
          if (GetExportedValueFailedException is ImportCardinalityMismatchException || 
              GetExportedValueFailedException is System.ComponentModel.Composition.CompositionContractMismatchException || 
              GetExportedValueFailedException is CompositionException)
          {
            return null;
          }
          throw;
        }
      }
    }
  }
}
