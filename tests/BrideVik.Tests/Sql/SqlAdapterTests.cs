/*
 * Runs the SQL endpoint adapter end to end, loaded through the same service path as in production,
 * and checks address validation, address conversion, connection testing, writes, single-value
 * reads and table reads against a live database. Each test loads a fresh adapter with
 * LoadSqlAdapter. The database tests then pass the shared Parameters through Connect, whose
 * assertion stops the test at once if the connection fails. Write, Read and ReadTable each wrap
 * one data point in a request with a fixed user and return the first result, so every assertion
 * concerns a single address. The write tests share one table, which
 * TestsConnectionWritesReadsAndReadsTable creates if absent and empties before inserting rows.
 */
using System;
using System.Linq;
using BrideVik.EndPointAccessAdapter.Interfaces;
using BrideVik.EndPointAccessAdapter.Interfaces.DataPointAddressConverter;
using BrideVik.EndPointAdapter;
using BrideVik.Tests.AdapterHost;
using Xunit;

namespace BrideVik.Tests.Sql
{
    /// <summary>
    /// Loads the SQL adapter the way the service does (EndPointAdapterService over the laid-out
    /// "EndPoint Adapters/Sql" folder) and runs it against MariaDB on 127.0.0.1, started by
    /// .ci/services. The connection string and password are adapter parameters; the environment
    /// variables BRIDEVIK_TEST_MYSQL and BRIDEVIK_TEST_MYSQL_PASSWORD override the defaults.
    /// An unreachable database fails the tests. AutoEnlist=false: under Mono an earlier net.tcp
    /// (WCF) test leaves an ambient transaction on pool threads, which MySql.Data would join.
    /// </summary>
    public class SqlAdapterTests
    {
        /// <summary>
        /// Selects which adapter LaidOutAdapters.Load picks from the laid-out adapter folder.
        /// </summary>
        private const string SqlAdapterGuid = "34772CDB-7E5A-4544-A175-DA20EABF375F";
        /// <summary>
        /// A named placeholder. As a bare address it holds a value of its own, written and read
        /// back as 42. Wrapped in braces inside a query it is replaced by that value. Without its
        /// name part the address is rejected, as the validation test checks.
        /// </summary>
        private const string Value = "name=adaptervalue;defaultvalue=0;datatype=Int32";

        /// <summary>
        /// The {Password} token stays in the default string because the separate Password parameter
        /// supplies the value. This lets WrongPasswordGivesErrorResults change only the password
        /// while every other setting stays the same.
        /// </summary>
        private static string ConnectionString =>
            Environment.GetEnvironmentVariable("BRIDEVIK_TEST_MYSQL")
            ?? "Server=127.0.0.1;Port=3306;Database=bridevik_test;Uid=bridevik;Pwd={Password};SslMode=Disabled;AutoEnlist=false";

        private static string Password => Environment.GetEnvironmentVariable("BRIDEVIK_TEST_MYSQL_PASSWORD") ?? "bridevik-pw";

        private static LoadedEndPointAdapter LoadSqlAdapter()
        {
            // Each call builds its own service, so tests share no loaded adapter instance.
            var service = new EndPointAdapterService(LaidOutAdapters.Folder, null, false);
            return LaidOutAdapters.Load(service, SqlAdapterGuid);
        }

        private static OnlineNamedParameter[] Parameters(string password) => new[]
        {
            new OnlineNamedParameter("AdoConnectionType", "MySql"),
            new OnlineNamedParameter("ConnectionConfiguration", "ConnectionString"),
            new OnlineNamedParameter("CustomConnectionString", ConnectionString),
            new OnlineNamedParameter("Password", password),
        };

        private static IEndPointAccessAdapter Connect(LoadedEndPointAdapter loaded, string password)
        {
            var adapter = loaded.CreateEndPointAccessAdapter();
            // The result carries the adapter's text, which becomes the assertion message, so a
            // failed connection shows why it failed.
            var result = ConnectionUtilities.TryConnect(adapter, "", Parameters(password), false);
            Assert.True(result.IsSucceeded, result.ResultText);
            return adapter;
        }

        /// <summary>
        /// Builds a one-value write request. The tests pass "1" for plain statements whose text
        /// holds no placeholder and a real number only where a placeholder takes it.
        /// </summary>
        private static EndPointOperationResult Write(IEndPointAccessAdapter adapter, string address, string value) =>
            adapter.WriteValues(new EndPointWriteValuesRequest
            {
                User = "tester",
                DataPointValues = new[] { new NamedDataPointValue { DataPoint = new EndPointDataPoint { DataPointAddress = address }, Value = value } },
            });

        /// <summary>
        /// Fails with the adapter's own error message so a broken write shows its cause.
        /// </summary>
        private static void Written(EndPointOperationResult result) => Assert.True(result.IsSucceeded, result.ErrorMessage);

        /// <summary>
        /// Only the first result is returned, matching the single data point sent.
        /// </summary>
        private static DataPointValueResult Read(IEndPointAccessAdapter adapter, string address) =>
            adapter.ReadValues(new EndPointReadValuesRequest { User = "tester", DataPoints = new[] { new EndPointDataPoint { DataPointAddress = address } } }).Values[0];

        /// <summary>
        /// Table reads are not part of IEndPointAccessAdapter. The adapter is asked, as an
        /// IServiceProvider, for IDataTableEndPointAccess, and the table result for the one
        /// requested address is returned.
        /// </summary>
        private static EndPointDataTableValueResult ReadTable(IEndPointAccessAdapter adapter, string address) =>
            ((IDataTableEndPointAccess)((IServiceProvider)adapter).GetService(typeof(IDataTableEndPointAccess)))
            .ReadDataTables(new EndPointReadDataTablesRequest { User = "tester", DataPoints = new[] { new EndPointDataTableDataPoint { DataPointAddress = address } } })
            .Values[0];

        [Fact]
        public void DescribesParametersAndChecksAddresses()
        {
            // Needs no database: parameter descriptions and address checks come from the loaded
            // adapter's support objects, not from a connection.
            var loaded = LoadSqlAdapter();
            var context = new EndPointAdapterFeedbackContext();
            var names = loaded.EndPointAccessSupport.GetParameterDescriptions(context).Select(d => d.Name).ToList();
            Assert.Contains("CustomConnectionString", names);
            Assert.Contains("Password", names);

            Assert.True(loaded.DataPointSupport.IsAddressOkay(context, "SELECT v FROM sql_adapter_values"));
            Assert.True(loaded.DataPointSupport.IsAddressOkay(context, Value));
            // An unknown datatype is rejected, and the shared context must then hold exactly one
            // message, which Single enforces.
            Assert.False(loaded.DataPointSupport.IsAddressOkay(context, "name=x;datatype=Nothing"));
            Assert.Equal("The placeholder has an invalid data type.", context.Messages.Single());
            // Each remaining case gets its own context: a placeholder without a name, an unclosed
            // brace, and a brace nested inside a placeholder are all rejected.
            Assert.False(loaded.DataPointSupport.IsAddressOkay(new EndPointAdapterFeedbackContext(), "defaultvalue=0;datatype=Int32"));
            Assert.False(loaded.DataPointSupport.IsAddressOkay(new EndPointAdapterFeedbackContext(), "SELECT v FROM sql_adapter_values WHERE v = {" + Value));
            Assert.False(loaded.DataPointSupport.IsAddressOkay(new EndPointAdapterFeedbackContext(), "SELECT v FROM sql_adapter_values WHERE v = {x {" + Value + "}"));
        }

        [Fact]
        public void ConvertedQueryWithoutPlaceholdersKeepsItsEscapedBraces()
        {
            // The converter is obtained as a service of the data point support rather than from a
            // connected adapter.
            var converter = (IDataPointAddressConverter)LoadSqlAdapter().DataPointSupport.GetService(typeof(IDataPointAddressConverter));
            // Doubled braces are escapes. The query holds no placeholder, so conversion must
            // return the text unchanged rather than collapsing {{ to {.
            const string Query = "SELECT '{{a}}' AS v";
            var converted = converter.GetConvertedNativeAddressesOrNull(new[] { new AddressConverterDataPointDescription("p", Query, AddressConverterDataType.InvariantText) }, null);
            Assert.Equal(new[] { Query }, converted.ToArray());
        }

        [Fact]
        public void TestsConnectionWritesReadsAndReadsTable()
        {
            var loaded = LoadSqlAdapter();
            // Connect asserts success, so an unreachable database fails here before any SQL runs.
            var adapter = Connect(loaded, Password);
            var test = (IEndPointAdapterAccessConnectionTest)((IServiceProvider)adapter).GetService(typeof(IEndPointAdapterAccessConnectionTest));
            var testResult = test.TestConnection(new EndPointConnectionTestRequest { LanguageId = "en-us" });
            Assert.True(testResult.IsSucceeded, testResult.ResultText);

            // Creating the table if absent and then deleting every row lets the test rerun on the
            // same database from an empty table. The table read at the end then sees only the two
            // rows inserted here.
            Written(Write(adapter, "command CREATE TABLE IF NOT EXISTS sql_adapter_values (id INT AUTO_INCREMENT PRIMARY KEY, v INT)", "1"));
            Written(Write(adapter, "DELETE FROM sql_adapter_values", "1"));

            // The value goes into a placeholder, and the insert command takes it as a parameter.
            Written(Write(adapter, Value, "42"));
            // The placeholder value is read back before use, so a later failure points at the
            // query rather than the placeholder store.
            Assert.Equal("42", Read(adapter, Value).Value);
            // Inserts 42 through the placeholder and then a literal 7, giving exactly two rows.
            Written(Write(adapter, "INSERT INTO sql_adapter_values (v) VALUES ({" + Value + "})", "1"));
            Written(Write(adapter, "INSERT INTO sql_adapter_values (v) VALUES (7)", "1"));

            // The WHERE clause receives 42 from the placeholder, so the row holding 7 is filtered
            // out.
            var read = Read(adapter, "SELECT v FROM sql_adapter_values WHERE v = {" + Value + "}");
            Assert.Equal(DataPointAccessState.Valid, read.AccessState);
            Assert.Equal("42", read.Value);

            // Two reads that differ only in their placeholder value each get their own value.
            const string Other = "name=othervalue;defaultvalue=0;datatype=Int32";
            // Other holds 7, matching the literal row, so the two queries below should return 42
            // and 7.
            Written(Write(adapter, Other, "7"));
            // They run on two connections at once; a new one can meet the Mono ambient transaction
            // noted above, so a read with an error state is repeated.
            DataPointValueResult[] both = null;
            // At most five attempts. both == null forces the first one, and any Error state
            // triggers another. After the limit, the assertion below reports whatever the last
            // attempt returned.
            for (int i = 0; i < 5 && (both == null || both.Any(a => a.AccessState == DataPointAccessState.Error)); i++)
                both = adapter.ReadValues(new EndPointReadValuesRequest { User = "tester", DataPoints = new[] { Value, Other }
                    .Select(a => new EndPointDataPoint { DataPointAddress = "SELECT v FROM sql_adapter_values WHERE v = {" + a + "}" }).ToArray() }).Values;
            // Results come back in request order: Value first, then Other.
            Assert.Equal(new[] { "42", "7" }, both.Select(a => a.Value).ToArray());

            // ORDER BY v fixes the order as 7 then 42 whatever the insert order; each row must
            // hold a single item.
            var table = ReadTable(adapter, "SELECT v FROM sql_adapter_values ORDER BY v");
            Assert.Equal(DataPointAccessState.Valid, table.AccessState);
            Assert.Equal(new[] { "7", "42" }, table.DataTable.Rows.Select(r => r.Items.Single()).ToArray());
            adapter.Disconnect();
        }

        [Fact]
        public void MissingTableGivesErrorResults()
        {
            // No table is created here, so sql_adapter_missing must be absent from the database
            // for these errors to occur.
            var adapter = Connect(LoadSqlAdapter(), Password);
            // Failed reads surface as an Error access state rather than as exceptions.
            Assert.Equal(DataPointAccessState.Error, ReadTable(adapter, "SELECT v FROM sql_adapter_missing").AccessState);
            Assert.Equal(DataPointAccessState.Error, Read(adapter, "SELECT v FROM sql_adapter_missing").AccessState);
            var write = Write(adapter, "INSERT INTO sql_adapter_missing (v) VALUES (1)", "1");
            Assert.False(write.IsSucceeded);
            // A failed write reports this generic message instead of the database's text.
            Assert.Equal("Write errors", write.ErrorMessage);
        }

        [Fact]
        public void WrongPasswordGivesErrorResults()
        {
            var adapter = LoadSqlAdapter().CreateEndPointAccessAdapter();
            // Initialize alone, without connecting, is enough for the connection test to reach the
            // server with the bad password.
            adapter.Initialize("", Parameters("wrong-password"));
            var test = ((IEndPointAdapterAccessConnectionTest)((IServiceProvider)adapter).GetService(typeof(IEndPointAdapterAccessConnectionTest)))
                .TestConnection(new EndPointConnectionTestRequest { LanguageId = "en-us" });
            Assert.False(test.IsSucceeded);
            Assert.Contains("Access denied", test.ResultText);

            // TryConnect also reports the server's denial text and leaves the adapter
            // disconnected.
            var connect = ConnectionUtilities.TryConnect(adapter, "", Parameters("wrong-password"), false);
            Assert.False(connect.IsSucceeded);
            Assert.Contains("Access denied", connect.ResultText);
            Assert.False(adapter.IsConnected);
        }
    }
}
