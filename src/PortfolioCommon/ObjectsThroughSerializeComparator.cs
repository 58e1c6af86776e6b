/*
 * Detects whether an object changed since construction by comparing binary-serialized snapshots.
 * The constructor serializes the object once; IsChanged serializes any object and compares the
 * bytes with that snapshot; Changed checks the held reference against it. Objects must be
 * serializable by BinaryFormatter, which throws otherwise.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PortfolioCommon
{
    public sealed class ObjectsThroughSerializeComparator
    {   
        /// <summary>
        /// Equal only when the lengths match and every byte matches.
        /// </summary>
        private static bool is_equal(byte[] _left, byte[] _right)
        {
            if(_left.Length != _right.Length)
            {   return false;
            }
            
            for(int _idx_byte = 0; _idx_byte < _left.Length; _idx_byte ++)
            {
                if(_left[_idx_byte] != _right[_idx_byte])
                {   return false;
                }
            }
                
            return true;
        }
        
        public ObjectsThroughSerializeComparator(object _obj)
        {
            m_Obj = _obj;
            m_serialized_data = serialize(m_Obj);
        }

        public bool IsChanged(object _obj)
        {
            byte[] _serialized_obj = serialize(_obj);
            return ! is_equal(_serialized_obj, m_serialized_data);
        }

        /// <summary>
        /// Only sees changes made through the same reference. For a boxed struct, edits to the
        /// original variable do not reach the boxed copy.
        /// </summary>
        public bool Changed
        {
            get {
                return IsChanged(m_Obj);
            }
        }

        private static byte[] serialize(object _obj)
        {
            MemoryStream _mem_stream = new MemoryStream();
            new BinaryFormatter().Serialize(_mem_stream, _obj);
            return _mem_stream.GetBuffer();
        }

        private readonly object m_Obj;
        private readonly byte[] m_serialized_data;
    }
}
