/*
 * Holds column width settings for a dialog grid and persists them through custom ISerializable
 * code. Each ColWidth writes a version number plus its width, percentage and fixed flag under
 * named keys. ColSettings writes its whole list under one key, so the formatter serializes each
 * element through ColWidth's own GetObjectData.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PortfolioCommon.dialogs
{
    [Serializable]
    public class ColWidth : ISerializable
    {
        int _width;
        bool _isFixed;
        double _pcnt;

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public bool IsFixed
        {
            get { return _isFixed; }
            set { _isFixed = value; }
        }
        public double Pcnt
        {
            get { return _pcnt; }
            set { _pcnt = value; }
        }

        /// <summary>
        /// Chains to the parameterless constructor so the defaults are set first, then each default
        /// is replaced by the stored value. A missing key makes the SerializationInfo getter throw
        /// rather than fall back to the default.
        /// </summary>
        public ColWidth(SerializationInfo info, StreamingContext context)
            : this()
        {
            int Version = info.GetInt32("Version");
            _width = info.GetInt32("Width");
            _pcnt = info.GetDouble("Pcnt");
            _isFixed = info.GetBoolean("IsFixed");
        }
        /// <summary>
        /// A new column starts fixed, at width 20, with a percentage of 0.01.
        /// </summary>
        public ColWidth()
        {
            _width = 20;
            _pcnt = 0.01;
            _isFixed = true;
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", 1);
            info.AddValue("Width", _width);
            info.AddValue("Pcnt", _pcnt);
            info.AddValue("IsFixed", _isFixed);
        }
    }
    [Serializable]
    public class ColSettings : ISerializable
    {
        List<ColWidth> m_cols;

        public List<ColWidth> Cols
        {
            get
            {
                return m_cols;
            }
        }

        /// <summary>
        /// Stores the given list itself, so these settings and the caller share the same list.
        /// </summary>
        public ColSettings(List<ColWidth> cols)
        {
            m_cols = cols;
        }
        internal ColSettings(SerializationInfo info, StreamingContext context)
        {
            int version = info.GetInt32("Version");
            m_cols = (List<ColWidth>)info.GetValue("Cols", typeof(List<ColWidth>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Version", 1);
            info.AddValue("Cols", m_cols);
        }
    }
}
