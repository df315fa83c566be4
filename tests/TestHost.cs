/*
 * Wraps the static Host so that each test starts it on its own uniquely named temporary SQLite
 * file, runs seed SQL, reads single values, and sends requests synchronously.
 */
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALBETRA.Tests
{
    /// <summary>The host as example/ joins it, on a fresh SQLite file.</summary>
    public class TestHost
    {
        public TestHost()
        {
            Host.Start(Path.Combine(Path.GetTempPath(), "calbetra-" + Guid.NewGuid().ToString("N") + ".sqlite"));
        }

        public void Seed(string sql) => Host.Db.Execute(sql, null);

        /// <summary>
        /// Returns the first column of the first row, or null when the query returns no rows.
        /// </summary>
        public object Scalar(string sql) => Host.Db.Table(sql, null).Rows.Cast<System.Data.DataRow>().Select(r => r[0]).FirstOrDefault();

        public JObject Run(string request) => JObject.Parse(Host.RunAsync(request).GetAwaiter().GetResult());
    }
}
