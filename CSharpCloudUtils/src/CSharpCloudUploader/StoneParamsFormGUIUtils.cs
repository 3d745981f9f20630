/*
 * Moves stone parameter data between a CStonesParamsValuesManaged object and Windows Forms
 * controls. InitializeCBStoneParams fills a combo box with one parameter type's titles in index
 * order. GetStoneParamCodeByVal maps a raw value of a type back to its code by scanning the same
 * indexed list. Both walk the values object through its count-then-index accessors, with indexes
 * running from 0 to count minus one. SetParamsToGUI and SetParamsFromGUI take the full set of form
 * controls and report the outcome as a bool, and GetParamsDictionary hands back a new dictionary.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Cloud_API_ManagedWrapper;


namespace CSharpCloudUploader
{
    public class StoneParamsFormGUIUtils
    {
        /// <summary>
        /// Returns false when the values object or any of the ten controls is null, and true
        /// otherwise, leaving every control unchanged.
        /// </summary>
        public static bool SetParamsToGUI(CStonesParamsValuesManaged in_stonesParamsValues,
            TextBox in_tbB2bSid,
            NumericUpDown in_nudCarat,
            ComboBox in_cbShape,
            ComboBox in_cbClarity,
            ComboBox in_cbCut,
            ComboBox in_cbColor,
            ComboBox in_cbFancyColor,
            ComboBox in_cbFancyColorIntensity,
            RadioButton in_rbColorGroup,
            RadioButton in_rbFancyColorGroup)
        {
            if (in_stonesParamsValues == null)
            {
                return false;
            }

            if (in_tbB2bSid == null ||
                in_nudCarat == null || 
                in_cbShape == null || 
                in_cbClarity == null || 
                in_cbCut == null || 
                in_cbColor == null ||
                in_cbFancyColor == null || 
                in_cbFancyColorIntensity == null ||
                in_rbColorGroup == null ||
                in_rbFancyColorGroup == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The float is converted to decimal and assigned, and NumericUpDown throws
        /// ArgumentOutOfRangeException when that decimal lies outside its Minimum and Maximum.
        /// </summary>
        private static bool SetupParamsNumericUpDown(CStonesParamsValuesManaged in_vals, float in_value, NumericUpDown in_nudControl)
        {
            if (in_value < 0.0f)
            {
                in_nudControl.Value = -1;
            }

            in_nudControl.Value = (decimal)in_value;

            return true;
        }

        /// <summary>
        /// Returns false for a null values object, and otherwise empties the combo box and returns
        /// true.
        /// </summary>
        private static bool SetupParamsComboBox(CStonesParamsValuesManaged in_vals, StonesParamsTypeManaged in_paramsType, ComboBox in_comboBox)
        {
            if (in_vals == null)
            {
                return false;
            }

            in_comboBox.Items.Clear();


            return true;
        }

        /// <summary>
        /// Returns true without reading any control or writing to the values object.
        /// </summary>
        public static bool SetParamsFromGUI(CStonesParamsValuesManaged in_stonesParamsValues,
            TextBox in_tbB2bSid,
            NumericUpDown in_nudCarat,
            ComboBox in_cbShape,
            ComboBox in_cbClarity,
            ComboBox in_cbCut,
            ComboBox in_cbColor,
            ComboBox in_cbFancyColor,
            ComboBox in_cbFancyColorIntensity,
            RadioButton in_rbColorGroup,
            RadioButton in_rbFancyColorGroup)
        {
            return true;
        }


        public static void InitializeCBStoneParams(CStonesParamsValuesManaged vals, ComboBox comboBox, StonesParamsTypeManaged stoneParamType)
        {
            if (vals == null || comboBox == null)
            {
                return;
            }

            // Clearing first stops entries from piling up across repeated calls, so item i always
            // matches value index i of this parameter type.
            comboBox.Items.Clear();
            // A count of zero leaves the combo box empty.
            int valsCount = vals.GetStonesParamsValuesCount(stoneParamType);
            for (int valInd = 0; valInd < valsCount; ++valInd)
            {
                string val = vals.GetStonesParamsValue(stoneParamType, valInd);
                string title = vals.GetStonesParamsValueTitle(stoneParamType, valInd);
                string code = vals.GetStonesParamsValueCode(stoneParamType, valInd);
                comboBox.Items.Add(title);
            }

        }

        public static Dictionary<string, string> GetParamsDictionary(CStonesParamsValuesManaged in_stonesParamsVals)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();




            return ret;
        }

        /// <summary>
        /// Scans the type's values in index order and compares them with string ==, so a match must
        /// be exact and case-sensitive, and the first matching index wins when values repeat. For
        /// example, values ["RD","PS"] with codes ["1","2"] and input "PS" return "2", while input
        /// "ps" returns null.
        /// </summary>
        private static string GetStoneParamCodeByVal(CStonesParamsValuesManaged in_stonesParamsVals, StonesParamsTypeManaged in_paramType, string in_paramVal)
        {
            if (in_stonesParamsVals == null || in_paramVal == null)
            {
                return null;
            }

            int valsCount = in_stonesParamsVals.GetStonesParamsValuesCount(in_paramType);
            for (int valInd = 0; valInd < valsCount; ++valInd)
            {
                string val = in_stonesParamsVals.GetStonesParamsValue(in_paramType, valInd);
                string title = in_stonesParamsVals.GetStonesParamsValueTitle(in_paramType, valInd);
                string code = in_stonesParamsVals.GetStonesParamsValueCode(in_paramType, valInd);
                if (val == in_paramVal)
                {
                    return code;
                }
            }

            // Reached when the type has no values or none of them equals the input.
            return null;
        }
    }
}
