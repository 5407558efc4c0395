// Stands in for the host's SDK: the managed shapes of data that crosses between the panel and the
// running code (clusters, arrays of clusters, tag refnums), and the execution support that flattens
// them into "native buffers" and back. A buffer here is a handle to a flattened copy kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataValues
{
    /// <summary>A cluster: named fields, read by position.</summary>
    public interface ICluster
    {
        object this[int index] { get; }
    }

    public class DynamicCluster : ICluster
    {
        readonly string[] _names;
        readonly object[] _values;

        public DynamicCluster(IEnumerable<string> names, IEnumerable<object> values)
        {
            _names = names.ToArray();
            _values = values.ToArray();
        }

        public object this[int index] { get { return _values[index]; } }

        public IEnumerable<string> Names { get { return _names; } }

        public IEnumerable<object> Values { get { return _values; } }

        public override string ToString()
        {
            return "{" + string.Join(", ", _names.Select((name, index) => name + ": " + Format(_values[index]))) + "}";
        }

        /// <summary>Writes a field's value, lists and clusters inside it included.</summary>
        public static string Format(object value)
        {
            if (value == null)
                return "null";
            var list = value as IEnumerable;
            if (list == null || value is string)
                return value.ToString();
            return "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]";
        }
    }

    /// <summary>An array of clusters, as the running code hands it in.</summary>
    public class ClusterFieldCollection : IEnumerable<ICluster>
    {
        readonly List<ICluster> _clusters;

        public ClusterFieldCollection(int capacity)
        {
            _clusters = new List<ICluster>(capacity);
            ClusterCapacity = capacity;
        }

        public int ClusterCapacity { get; }

        public int Count { get { return _clusters.Count; } }

        public ICluster this[int index] { get { return _clusters[index]; } }

        public ICluster GetCluster(int index)
        {
            return _clusters[index];
        }

        public void SetCluster(int index, ICluster cluster)
        {
            while (_clusters.Count <= index)
                _clusters.Add(null);
            _clusters[index] = cluster;
        }

        public IEnumerator<ICluster> GetEnumerator()
        {
            return _clusters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A tag refnum; its value names an image.</summary>
    public class TagRefnum
    {
        public TagRefnum(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}

namespace NationalInstruments.ExecutionFramework
{
    using NationalInstruments.DataValues;

    public interface IDotNetExecutionSupport
    {
        IntPtr CopyToNativeBuffer(string typeDescriptor, object data);

        object UnflattenToManagedData(string typeDescriptor, IntPtr buffer);
    }

    /// <summary>
    /// Flattens data as the running code stores it: lists of ints become Int32 arrays, lists of
    /// clusters ClusterFieldCollections, enums their Int32 value, at any depth; null is buffer 0.
    /// The type descriptor is not read: the data's own shape gives the layout.
    /// </summary>
    public class DotNetExecutionSupport : IDotNetExecutionSupport
    {
        readonly Dictionary<IntPtr, object> _buffers = new Dictionary<IntPtr, object>();
        int _lastBuffer;

        public IntPtr CopyToNativeBuffer(string typeDescriptor, object data)
        {
            if (data == null)
                return IntPtr.Zero;
            lock (_buffers)
            {
                var buffer = new IntPtr(++_lastBuffer);
                _buffers.Add(buffer, Flatten(data));
                return buffer;
            }
        }

        public object UnflattenToManagedData(string typeDescriptor, IntPtr buffer)
        {
            if (buffer == IntPtr.Zero)
                return null;
            lock (_buffers)
            {
                return _buffers[buffer];
            }
        }

        static object Flatten(object data)
        {
            var cluster = data as DynamicCluster;
            if (cluster != null)
                return new DynamicCluster(cluster.Names, cluster.Values.Select(Flatten));

            var clusters = data as IEnumerable<ICluster>;
            if (clusters != null)
            {
                List<ICluster> items = clusters.ToList();
                var collection = new ClusterFieldCollection(items.Count);
                for (int index = 0; index < items.Count; index++)
                    collection.SetCluster(index, (ICluster)Flatten(items[index]));
                return collection;
            }

            var numbers = data as IEnumerable<int>;
            if (numbers != null)
                return numbers.ToArray();

            if (data is Enum)
                return Convert.ToInt32(data);
            return data;
        }
    }
}
