// Stand-in for the accounting host's API (Sage.Accounting.Application): the session. Its state is
// process wide, as the programs make a new Application in several places and expect each to see the
// connected session and the active company. Not the host's code.
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.StandIn;

namespace Sage.Accounting
{
    public class Application
    {
        private static bool connected;

        public static bool IsConnected { get { return connected; } }

        /// <summary>The signed-in user; the stand-in signs in as the user running the process.</summary>
        public static string ActiveUserName { get { return connected ? Environment.UserName : ""; } }

        public static AllowableWarnings AllowableWarnings { get; } = new AllowableWarnings();

        /// <summary>Reads the company data folder; fails when it is missing.</summary>
        public void Connect()
        {
            CompanyStore.Load();
            connected = true;
        }

        public void Disconnect()
        {
            connected = false;
            CompanyStore.active = null;
        }

        public Companies Companies
        {
            get
            {
                if (!connected) throw new InvalidOperationException("Not connected");
                return new Companies(CompanyStore.Companies.Select(c => new Company(c.Number, c.Name, c.FileName)).ToList());
            }
        }

        public Company ActiveCompany
        {
            get { var c = CompanyStore.active; return c == null ? null : new Company(c.Number, c.Name, c.FileName); }
            set { CompanyStore.Activate(value == null ? 0 : value.Number); }
        }

        public static Sage.ObjectStore.ActiveLock Lock(Sage.ObjectStore.PersistentObject target)
        {
            return new Sage.ObjectStore.ActiveLock(target);
        }
    }

    public class Company
    {
        internal Company(int number, string name, string database) { Number = number; Name = name; Database = database; }
        public int Number { get; private set; }
        public string Name { get; private set; }
        /// <summary>Where the company's data is held: here, its file.</summary>
        public string Database { get; private set; }
    }

    public class Companies
    {
        private readonly List<Company> items;
        internal Companies(List<Company> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public Company this[int index] { get { return items[index]; } }
    }

    /// <summary>Host exceptions that an object lets pass as warnings.</summary>
    public class AllowableWarnings
    {
        private readonly List<KeyValuePair<object, Type>> allowed = new List<KeyValuePair<object, Type>>();
        public void Add(object owner, Type exceptionType) { allowed.Add(new KeyValuePair<object, Type>(owner, exceptionType)); }
        internal bool Allows(object owner, Type exceptionType) { return allowed.Any(a => a.Key == owner && a.Value == exceptionType); }
    }
}

namespace Sage.Common
{
    public static class Clock
    {
        public static DateTime Today { get { return DateTime.Today; } }
    }
}
