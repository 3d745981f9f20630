/*
 * Export attribute that also publishes a DesignTime metadata value, which DRPartCatalog reads to
 * prefer or hide the export; each constructor forwards to the matching ExportAttribute constructor
 * and starts the flag as false.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;

namespace Common.Composition
{
  [MetadataAttribute]
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
  public class DesignTimeExportAttribute : ExportAttribute
  {
    public DesignTimeExportAttribute()
    {
      this.DesignTime = false;
    }

    public DesignTimeExportAttribute(System.Type contractType)
      : base(contractType)
    {
      this.DesignTime = false;
    }

    public DesignTimeExportAttribute(string contractName)
      : base(contractName)
    {
      this.DesignTime = false;
    }

    public DesignTimeExportAttribute(string contractName, System.Type contractType)
      : base(contractName, contractType)
    {
      this.DesignTime = false;
    }

    [DefaultValue(false)]
    public bool DesignTime { get; set; }
  }
}
