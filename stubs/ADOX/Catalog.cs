// Stand-in for ADOX.Catalog (the Access/Jet engine can't be had here): Create makes the empty database file that an
// OLE DB connection string names in its "Data Source" and returns that connection string.
using System;
using System.Data.Common;
using System.IO;

namespace ADOX
{
    public class Catalog
    {
        public object Create(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string path = builder.TryGetValue("Data Source", out object value) ? value as string : null;
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("No Data Source in the connection string.", nameof(connectionString));
            if (File.Exists(path)) throw new IOException($"Database '{path}' already exists.");
            File.WriteAllBytes(path, new byte[0]);
            return connectionString;
        }
    }
}
