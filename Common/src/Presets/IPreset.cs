using System;

namespace Common.Presets
{
    /// <summary>
    /// This interface is an abstraction of what a preset is for the main application
    /// </summary>
    public interface IPreset
    {
        /// <summary>This property is the name of the preset. Used by the GUI to display the name of the preset.</summary>
        string Name { get; set; }        
        /// <summary>This property is true if a preset is editable. Used by the GUI to disable the edition and deletion of locked presets.</summary>
        bool IsEditable { get; set; }
        /// <summary>If true, the thumbnail will appear in the drop down box</summary>
        bool IsVisibleOnDropDown { get; set; }
        /// <summary>The identification field for one preset. Should be read only since it must never be modified once chosen.</summary>
        Guid ID { get; set; }
        /// <summary>The path to the preset file. Useful for backup, sharing, restore and looging</summary>
        string FilePath { get; set; }
    }
}
