/*
 * Wraps another part catalog and filters its exports by a "DesignTime" metadata flag, such as the
 * one DesignTimeExportAttribute publishes. Parts pass through unchanged, and only GetExports
 * differs. At run time, flagged exports are hidden. In design mode, a flagged export wins a
 * single-value import over ordinary ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.Linq;

namespace Common.Composition
{
  public class DRPartCatalog : ComposablePartCatalog
  {
    ComposablePartCatalog _catalog = null;
    bool _designTime;

    public bool DesignTime
    {
      get { return _designTime; }
    }
    
    

    public DRPartCatalog(ComposablePartCatalog catalog)
    {
      _catalog = catalog;
    }

    public DRPartCatalog(ComposablePartCatalog catalog, bool designTime) 
    {
      _designTime = designTime;
      _catalog = catalog;
    }

    public override IQueryable<ComposablePartDefinition> Parts
    {
      get
      {
        return _catalog.Parts;
      }
    }

    public override IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> GetExports(ImportDefinition importDef)
    {

      // Collection imports in design mode skip the filtering and use the base catalog's own
      // matching, so flagged and unflagged exports both come back.
      if(importDef.Cardinality == ImportCardinality.ZeroOrMore && DesignTime)
      {
        return base.GetExports(importDef);
      }


      IList<Tuple<ComposablePartDefinition, ExportDefinition>> retval = new List<Tuple<ComposablePartDefinition, ExportDefinition>>();

      foreach (ComposablePartDefinition part in this.Parts)
      {
        
        foreach (ExportDefinition export in part.ExportDefinitions)
        {
          
          if (importDef.IsConstraintSatisfiedBy(export))
          {
            Tuple<ComposablePartDefinition, ExportDefinition> tuple = new Tuple<ComposablePartDefinition,ExportDefinition>(part, export);
            
            object ret;
            export.Metadata.TryGetValue("DesignTime", out ret);
            bool designTime = ToBool(ret);


            // If Cardinality is ZeroOrMore return all available implementations
            if (importDef.Cardinality == ImportCardinality.ZeroOrMore)
            {
              if(DesignTime || !designTime)
              {
                retval.Add(tuple);
              }
            }
            else
            {
              // Single-value imports in design mode keep one match: the first export found, which
              // each later flagged export replaces. For exports A (unflagged) then B (flagged) the
              // result is B, and B then A also yields B.
              if (DesignTime)
              {
                if (retval.Count == 0)
                {
                  retval.Add(tuple);
                }
                else if (designTime)
                {
                  retval.Clear();
                  retval.Add(tuple);
                }
              }
              else if(!designTime)
              {
                retval.Add(tuple);
              }
                         

            }
            
          }
        }
      }
      return retval;
    }

    /// <summary>
    /// Missing metadata gives false. Otherwise the value's text is parsed, so true or "True" gives
    /// true and any unparsable text gives false.
    /// </summary>
    protected static bool ToBool(object value)
    {
      if (value == null)
      {
        return false;
      }

      bool retVal = false;
      Boolean.TryParse(value.ToString(), out retVal);
      return retVal;
    }

  }

}
