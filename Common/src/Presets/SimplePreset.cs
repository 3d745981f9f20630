/*
 * Plain settable preset data; the constructor gives each instance a fresh random ID and makes it
 * visible on the drop-down.
 */
using System;

namespace Common.Presets
{
  public class SimplePreset : IPreset
  {
    #region IPreset Members

    public string Name { get; set; }
    public bool IsEditable { get; set; }
    public bool IsVisibleOnDropDown { get; set; }
    public Guid ID { get; set; }

    #endregion

    #region IPreset Members

    public string FilePath { get; set; }

    #endregion
    public SimplePreset()
    {
      this.ID = Guid.NewGuid();
      IsVisibleOnDropDown = true;

    }

  }
}
