// Stand-in for the stone parameter lists and the media metadata reader of the cloud service's
// client library (see CCloudAPIManaged.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cloud_API_ManagedWrapper
{
    public enum StonesParamsTypeManaged
    {
        SHAPE,
        CLARITY,
    }

    public class CStonesParamsValuesManaged
    {
        private readonly List<Tuple<StonesParamsTypeManaged, string, string, string>> m_values = new List<Tuple<StonesParamsTypeManaged, string, string, string>>();

        public void AddStonesParamsValue(StonesParamsTypeManaged type, string value, string title, string code)
        {
            m_values.Add(Tuple.Create(type, value, title, code));
        }

        public int GetStonesParamsValuesCount(StonesParamsTypeManaged type)
        {
            return ValuesOf(type).Count;
        }

        public string GetStonesParamsValue(StonesParamsTypeManaged type, int index)
        {
            return ValuesOf(type)[index].Item2;
        }

        public string GetStonesParamsValueTitle(StonesParamsTypeManaged type, int index)
        {
            return ValuesOf(type)[index].Item3;
        }

        public string GetStonesParamsValueCode(StonesParamsTypeManaged type, int index)
        {
            return ValuesOf(type)[index].Item4;
        }

        private List<Tuple<StonesParamsTypeManaged, string, string, string>> ValuesOf(StonesParamsTypeManaged type)
        {
            return m_values.Where(v => v.Item1 == type).ToList();
        }
    }

    public class CCloudMetadataUtilsManaged
    {
        /// <summary>
        /// The stand-in reads no metadata from media files, so it finds no stone ID.
        /// </summary>
        public string GetStoneID(string fileName)
        {
            return null;
        }
    }
}
