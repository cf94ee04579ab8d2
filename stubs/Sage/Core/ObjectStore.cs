// Stand-in for the accounting host's API (Sage.ObjectStore): filters, queries, persistent objects
// and transactions over the stand-in's file-based company data. Not the host's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Sage.StandIn;

namespace Sage.ObjectStore
{
    public enum FilterOperator { Equal }

    public enum LogicalOperator { And, Or }

    /// <summary>One test of a property, named as the code names it ("URN", "[Warehouse].[Name]").</summary>
    public class Filter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public FilterOperator FilterOperator { get; set; }

        public Filter() { }
        public Filter(string name, object value) { Name = name; Value = value; }

        internal bool Matches(object item)
        {
            return Compare.AreEqual(Compare.ReadPath(item, Name), Value);
        }
    }

    /// <summary>A group of filters joined by its LogicalOperator; a group may hold other groups.</summary>
    public class Filters : IEnumerable
    {
        private readonly List<object> parts = new List<object>();
        public LogicalOperator LogicalOperator { get; set; }
        public int Count { get { return parts.Count; } }

        public void Add(Filter filter) { parts.Add(filter); }
        public void Add(Filters filters) { parts.Add(filters); }
        public void Clear() { parts.Clear(); }
        public IEnumerator GetEnumerator() { return parts.GetEnumerator(); }

        internal bool Matches(object item)
        {
            if (parts.Count == 0) return true;
            Func<object, bool> test = p => p is Filter ? ((Filter)p).Matches(item) : ((Filters)p).Matches(item);
            return LogicalOperator == LogicalOperator.Or ? parts.Any(test) : parts.All(test);
        }
    }

    public class Query
    {
        private readonly Action find;
        internal Query(Action find) { this.find = find; Filters = new Filters(); }
        public Filters Filters { get; private set; }
        public void Find() { find(); }
    }

    /// <summary>
    /// A queryable collection: Find keeps the items of the company data that pass Query.Filters.
    /// Before the first Find it holds every item.
    /// </summary>
    public abstract class PersistentObjectCollection<T> : IEnumerable<T> where T : class
    {
        private Query query;
        private List<T> found;

        protected abstract IEnumerable<T> Source { get; }

        public Query Query { get { return query ?? (query = new Query(Find)); } }

        public void Find() { found = Source.Where(x => Query.Filters.Matches(x)).ToList(); }

        private List<T> Items { get { if (found == null) Find(); return found; } }

        public int Count { get { return Items.Count; } }
        public bool IsEmpty { get { return Items.Count == 0; } }
        public T First { get { return Items.FirstOrDefault(); } }
        public T this[int index] { get { return Items[index]; } }
        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class DbKey
    {
        private readonly long value;
        public DbKey(long value) { this.value = value; }
        public long GetLong() { return value; }
        public static implicit operator long(DbKey key) { return key.value; }
        public static implicit operator DbKey(long value) { return new DbKey(value); }
    }

    public class PersistentObject
    {
        /// <summary>Saves this object with the company data that holds it.</summary>
        public virtual void Update() { CompanyStore.Save(); }
    }

    /// <summary>
    /// Saves made inside a transaction reach the company file only on Commit; disposing without
    /// Commit reloads the company data, dropping them.
    /// </summary>
    public class PersistentObjectTransaction : IDisposable
    {
        internal static PersistentObjectTransaction Current;
        private bool done;

        public PersistentObjectTransaction() { if (Current == null) Current = this; }

        public void Commit()
        {
            done = true;
            if (Current == this) { Current = null; CompanyStore.Save(); }
        }

        public void Dispose()
        {
            if (Current != this) return;
            Current = null;
            if (!done) CompanyStore.Reload();
        }
    }

    public class ActiveLock { internal ActiveLock(PersistentObject target) { Target = target; } public PersistentObject Target { get; private set; } }

    public class DatabaseException : Exception { public DatabaseException(string message) : base(message) { } }

    /// <summary>Thrown by a factory's Fetch when the company data has no such record.</summary>
    public class ObjectNotFoundException : Exception { public ObjectNotFoundException(string message) : base(message) { } }
}

namespace Sage.StandIn
{
    internal static class Compare
    {
        /// <summary>Reads a property path such as "URN" or "[Warehouse].[Name]"; null when absent.</summary>
        internal static object ReadPath(object item, string path)
        {
            foreach (string part in path.Split(new[] { "].[" }, StringSplitOptions.None))
            {
                if (item == null) return null;
                PropertyInfo p = item.GetType().GetProperty(part.Trim('[', ']'), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null) return null;
                item = p.GetValue(item, null);
            }
            return item;
        }

        internal static bool AreEqual(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            if (a is DateTime || b is DateTime)
                return Convert.ToDateTime(a, CultureInfo.InvariantCulture).Date == Convert.ToDateTime(b, CultureInfo.InvariantCulture).Date;
            decimal x, y;
            if (!(a is string && b is string) && Number(a, out x) && Number(b, out y)) return x == y;
            return string.Equals(a.ToString().Trim(), b.ToString().Trim(), StringComparison.Ordinal);
        }

        private static bool Number(object o, out decimal value)
        {
            value = 0;
            if (o is Enum) { value = Convert.ToInt64(o); return true; }
            if (o is string) return decimal.TryParse((string)o, NumberStyles.Number, CultureInfo.InvariantCulture, out value);
            if (o is bool) return false;
            if (o is IConvertible) { try { value = Convert.ToDecimal(o, CultureInfo.InvariantCulture); return true; } catch (Exception) { } }
            return false;
        }
    }
}
