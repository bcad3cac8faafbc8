/*
 * Exercises a stored-procedure data layer. An in-memory database answers procedure calls through
 * delegates over its DataSet, and ShopDb wraps each call as a typed method. The tests check
 * several paths. Rows are mapped into records and classes. A scalar is read back from an output
 * parameter. Image bytes come back as streams. Per-call statistics go to a process-wide callback,
 * which each test sets before its calls and clears in a finally block. Further tests cover
 * transactions, strongly typed DataTable views, named value domains, the Y/N indicator, XML
 * persistence with encrypted members, and SQL Server parameter copying. CreateDatabase is also
 * called from ShopApi, so any change to its rows or procedures reaches the JSON API tests too.
 */
using System.ComponentModel;
using System.Data;
using System.Security.Cryptography;
using System.Xml;
using Privobex.Data;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Stubs;
using Xunit;

namespace TalroVel.Tests;

/// <summary>
/// Positional record filled from the Id, Name, Active and Price columns in order. Active holds "Y"
/// or "N" text and becomes a YNIndicator, and a DBNull price becomes null. Record equality lets the
/// tests compare whole lists of these.
/// </summary>
public sealed record Product(int Id, string Name, YNIndicator Active, decimal? Price);

public sealed class ProductRow
{
    public int Id { get; set; }
    /// <summary>
    /// The column is named Name but the property is Title; the tests read Title back as "Apple" and
    /// "Pear", so this attribute names the column to read from.
    /// </summary>
    [AmbientValue("Name")]
    public string Title { get; set; } = "";
    public YNIndicator Active { get; set; }
    public decimal? Price { get; set; }
}

/// <summary>
/// Has only a getter, so there is nothing to write a column into; mapping a row into it throws
/// InvalidOperationException.
/// </summary>
public sealed class ReadOnlyRow
{
    public int Id => 0;
}

/// <summary>A database layer over the in-memory stand-in, as a generated one would be written.</summary>
public sealed class ShopDb(InMemoryDatabase database, bool keepConnection = true) : InMemoryDatabaseContext(database, keepConnection)
{
    /// <summary>
    /// Every input parameter is built this way, with DbType.Object, size 0 and the value passed
    /// straight through.
    /// </summary>
    private static GenericDbParameter In(string name, object? value) => new(name, DbType.Object, 0, ParameterDirection.Input, value);

    public IEnumerable<Product> Products_GetAll() => this.EnumerateTable<Product>("Products_GetAll", []);
    public Task<IList<ProductRow>> Products_GetAllAsync() => this.ExecuteTableAsync<ProductRow>("Products_GetAll", []);
    public Product? Products_Get(int id) => this.ExecuteRow<Product>("Products_Get", [In("@Id", id)]);
    public Task<Product?> Products_GetAsync(int id) => this.ExecuteRowAsync<Product>("Products_Get", [In("@Id", id)]);
    public int Products_Add(string name, decimal? price) => this.ExecuteScalar<int>("Products_Add",
        [In("@Name", name), In("@Price", price), new("@Id", DbType.Int32, 0, ParameterDirection.Output, null)], 2);
    /// <summary>
    /// Products_Bad is registered only inside ReadErrorsAreRecordedAndPerCallConnectionsClosed. Its
    /// single row has a null Id, which cannot become the record's int.
    /// </summary>
    public IEnumerable<Product> BadRows() => this.EnumerateTable<Product>("Products_Bad", []);
    public IList<StoredProcInfo> StoredProcs_GetAll() => this.EnumerateTable<StoredProcInfo>("StoredProcs_GetAll", []).ToList();
    /// <summary>
    /// Returns null when the Image cell is DBNull (product 2), otherwise a stream over the stored
    /// bytes.
    /// </summary>
    public Stream? Products_Image(int id) => this.ReadAsStream("Products_Image", [In("@Id", id)]);
    public Task<Stream?> Products_ImageAsync(int id) => this.ReadAsStreamAsync("Products_Image", [In("@Id", id)]);
}

// The statistics callback is process-wide, so these run apart from the other tests that call a database (the JSON API).
[Collection("Web")]
public class DataTests
{
    /// <summary>
    /// Returns a new database each call, so each test that calls it starts with the same two
    /// products and is not affected by rows added in other tests.
    /// </summary>
    internal static InMemoryDatabase CreateDatabase()
    {
        var db = new InMemoryDatabase();
        var products = db.Data.Tables.Add("Products");
        products.Columns.Add("Id", typeof(int));
        products.Columns.Add("Name", typeof(string));
        products.Columns.Add("Active", typeof(string));
        products.Columns.Add("Price", typeof(decimal));
        products.Columns.Add("Image", typeof(byte[]));
        products.Rows.Add(1, "Apple", "Y", 1.5m, new byte[] { 1, 2, 3 });
        products.Rows.Add(2, "Pear", "N", DBNull.Value, DBNull.Value);

        // Filters the Products table and sorts by Id. ToTable(false, columns) keeps only the named
        // columns and does not drop duplicate rows. An empty filter selects every row.
        DataTable Select(DataSet data, string filter, params string[] columns) => new DataView(data.Tables["Products"], filter, "Id", DataViewRowState.CurrentRows).ToTable(false, columns);
        db.AddProcedure("Products_GetAll", (data, p) => [Select(data, "", "Id", "Name", "Active", "Price")]);
        // The filter is built from the int @Id. An id with no row, such as 9 or -1, gives an empty
        // table, and ExecuteRow then returns null.
        db.AddProcedure("Products_Get", (data, p) => [Select(data, $"Id = {(int)p["@Id"]!}", "Id", "Name", "Active", "Price")]);
        db.AddProcedure("Products_Image", (data, p) => [Select(data, $"Id = {(int)p["@Id"]!}", "Image")]);
        db.AddProcedure("Products_Add", (data, p) =>
        {
            var table = data.Tables["Products"]!;
            // The new id is the row count plus one: 2 seed rows make the first new id 3. This
            // holds only while no rows are removed.
            var id = table.Rows.Count + 1;
            // A null price is stored as DBNull. New products are always stored as active ("Y")
            // with no image.
            table.Rows.Add(id, p["@Name"], "Y", p["@Price"] ?? DBNull.Value, DBNull.Value);
            p["@Id"] = id;
            // Returns no tables, so the caller's result comes only from @Id.
            return [];
        });
        return db;
    }

    [Fact]
    public async Task StoredProceduresGiveRowsScalarsAndStreamsAndReportStatistics()
    {
        var statistics = new List<DbQueryStatistic>();
        // The list is locked inside the callback so reports that arrive on different threads
        // cannot race when they add to it.
        DatabaseContext.SetQueryStatisticsCallback(s => { lock (statistics) statistics.Add(s); });
        try
        {
            await using var shop = new ShopDb(CreateDatabase());

            Assert.Equal([new Product(1, "Apple", true, 1.5m), new Product(2, "Pear", false, null)], shop.Products_GetAll().ToList());
            var rows = await shop.Products_GetAllAsync();
            Assert.Equal(["Apple", "Pear"], rows.Select(r => r.Title));
            Assert.False(rows[1].Active);
            Assert.Equal("Pear", shop.Products_Get(2)!.Name);
            Assert.Null(await shop.Products_GetAsync(9));

            Assert.Equal(3, shop.Products_Add("Plum", 2m));
            Assert.Equal(2m, shop.Products_Get(3)!.Price);

            using (var image = shop.Products_Image(1)!)
                Assert.Equal([1, 2, 3], ReadAll(image));
            Assert.Null(shop.Products_Image(2));
            await using (var image = (await shop.Products_ImageAsync(1))!)
                Assert.Equal([1, 2, 3], ReadAll(image));

            // There are nine reports, one per call in order. The null result from
            // Products_Image(2) is still reported.
            Assert.Equal(["Products_GetAll", "Products_GetAll", "Products_Get", "Products_Get", "Products_Add", "Products_Get", "Products_Image", "Products_Image", "Products_Image"],
                statistics.Select(s => s.StoredProcedure));
            // The row counts follow the first six calls: 2 and 2 for the two listings, 1 for
            // product 2, 0 for the missing id 9, 0 for the add (it returns no tables), and 1 for
            // product 3.
            Assert.Equal([2, 2, 1, 0, 0, 1], statistics.Take(6).Select(s => s.RowCount));
            Assert.All(statistics, s => Assert.Null(s.Error));
        }
        finally
        {
            // The callback is process-wide, so it is cleared here to stop later tests from
            // reporting into this list.
            DatabaseContext.SetQueryStatisticsCallback(null);
        }
    }

    [Fact]
    public void ReadErrorsAreRecordedAndPerCallConnectionsClosed()
    {
        DbQueryStatistic? last = null;
        // Keeps only the latest report, so the check after BadRows sees that call's error.
        DatabaseContext.SetQueryStatisticsCallback(s => last = s);
        try
        {
            var db = CreateDatabase();
            db.AddProcedure("Products_Bad", (data, p) =>
            {
                var table = new DataTable();
                table.Columns.Add("Id", typeof(int));
                table.Rows.Add(DBNull.Value);
                return [table];
            });
            // With keepConnection false, every call opens and closes its own connection. The
            // OpenConnections checks below confirm this after both successful and failing calls.
            var shop = new ShopDb(db, keepConnection: false);

            Assert.Equal(2, shop.Products_GetAll().Count());
            // ToList forces the lazy enumeration. Mapping the DBNull Id to int then throws, and
            // the error is also placed on the statistic.
            Assert.Throws<InvalidCastException>(() => shop.BadRows().ToList());
            Assert.IsType<InvalidCastException>(last!.Error);
            Assert.Equal(0, db.OpenConnections);

            Assert.Null(shop.Products_Get(-1));
            Assert.Equal(0, db.OpenConnections);
            // Registering the same name again makes later calls use the new delegate. The next
            // line shows its exception passes through unchanged and still closes the connection.
            db.AddProcedure("Products_Get", (data, p) => throw new InvalidDataException("no such table"));
            Assert.Throws<InvalidDataException>(() => shop.Products_Get(1));
            Assert.Equal(0, db.OpenConnections);
            // A transaction needs a kept connection, so this context refuses to start one.
            Assert.Throws<InvalidOperationException>(shop.BeginTransaction);
        }
        finally
        {
            DatabaseContext.SetQueryStatisticsCallback(null);
        }
    }

    [Fact]
    public async Task TransactionsCommitAndRollBack()
    {
        var db = CreateDatabase();
        await using var shop = new ShopDb(db);

        shop.BeginTransaction();
        // Only one transaction can be open at a time; a second begin throws.
        Assert.Throws<InvalidOperationException>(shop.BeginTransaction);
        shop.Products_Add("Plum", null);
        // Rolling back removes Plum, so the count stays at 2 and the next add reuses id 3.
        shop.RollbackTransaction();
        Assert.Equal(2, shop.Products_GetAll().Count());

        await shop.BeginTransactionAsync();
        shop.Products_Add("Fig", null);
        await shop.CommitTransactionAsync();
        Assert.Equal("Fig", shop.Products_Get(3)!.Name);
        // No transaction is open after the commit, so a second commit throws.
        Assert.Throws<InvalidOperationException>(shop.CommitTransaction);
    }

    /// <summary>
    /// The string constants form the domain, listed in declaration order. A display name is the
    /// constant's name split into words ("OnHold" becomes "On Hold") unless a Description replaces
    /// it.
    /// </summary>
    public sealed class Status : DataDomain<Status>
    {
        public const string Open = "O";
        [Description("Closed for good")]
        public const string ClosedForever = "C";
        public const string OnHold = "H";
    }

    [Fact]
    public void DataTableRowsAndDataDomains()
    {
        var table = CreateDatabase().Data.Tables["Products"]!;
        var rows = table.AsStrongTyped<ProductRow>().ToList();
        Assert.Equal(["Apple", "Pear"], rows.Select(r => r.Title));
        Assert.True(rows[0].Active);
        Assert.Null(rows[1].Price);
        var list = (IList<ProductRow>)table.AsStrongTyped<ProductRow>();
        // Row 2 matches even though its Title is "PEAR", so Title is compared without regard to
        // case. The next check shows that a different Title stops the match.
        Assert.Equal(1, list.IndexOf(new ProductRow { Id = 2, Title = "PEAR", Active = false }));
        Assert.False(list.Contains(new ProductRow { Id = 2, Title = "Apple", Active = false }));
        // First forces mapping of one row, and that is where the read-only type fails.
        Assert.Throws<InvalidOperationException>(() => table.AsStrongTyped<ReadOnlyRow>().First());

        Assert.Equal(["O", "C", "H"], DataDomain<Status>.GetValues());
        Assert.Equal("On Hold", DataDomain<Status>.GetName("H"));
        Assert.Equal("Closed for good", DataDomain<Status>.GetName("C"));
        // Name lookup ignores case: "on hold" finds "H".
        Assert.Equal("H", DataDomain<Status>.ParseName("on hold"));
        Assert.Null(DataDomain<Status>.TryParseName("nope"));
        Assert.Throws<ArgumentOutOfRangeException>(() => DataDomain<Status>.Validate("X"));
    }

    [Theory]
    [InlineData("Y", true)]
    [InlineData("n", false)]
    public void YNIndicatorParsesAndFormats(string text, bool expected)
    {
        // Parsing accepts lower case, so "n" gives false. ToString always writes an upper-case
        // letter.
        var yn = YNIndicator.Parse(text);
        Assert.Equal(expected, (bool)yn);
        Assert.Equal(expected ? "Y" : "N", yn.ToString());
        // TryParse returns null for text other than a Y or N form, including "true".
        Assert.Null(YNIndicator.TryParse("true"));
        Assert.Throws<FormatException>(() => (YNIndicator)"x");
    }

    /// <summary>
    /// Members are written through Persisted&lt;Settings&gt;. Reading the XML back gives a
    /// ServerSettings, so the concrete type is stored along with the values.
    /// </summary>
    [SlimSerializable]
    public abstract class Settings
    {
        [Persistent] public string? Name { get; set; }
        /// <summary>
        /// Encrypted with Encrypter.Default, so the plain text never appears in the XML.
        /// </summary>
        [Persistent(Encrypted = true)] public string? Secret { get; set; }
        /// <summary>
        /// Has no Persistent attribute, so it is left out of the XML and reads back as null.
        /// </summary>
        public string? NotPersisted { get; set; }
    }
    [SlimSerializable]
    public sealed class ServerSettings : Settings
    {
        [Persistent] public int Port { get; set; }
        [Persistent] public DateTime Since { get; set; }
        [Persistent] public Inner? Child { get; set; }
    }
    [SlimSerializable]
    public sealed class Inner
    {
        [Persistent] public YNIndicator Enabled { get; set; }
    }

    [Fact]
    public void PersistedObjectsRoundTripThroughXml()
    {
        // The default encrypter is process-wide. It is swapped for one with a random 32-byte key
        // and restored in finally, so other tests keep the encrypter they expect.
        var old = Encrypter.Default;
        Encrypter.Default = new Encrypter(RandomNumberGenerator.GetBytes(32));
        try
        {
            var since = new DateTime(2026, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            Persisted<Settings> persisted = new ServerSettings { Name = "a", Secret = "top secret", Port = 8080, Since = since, NotPersisted = "x", Child = new Inner { Enabled = true } };
            var xml = persisted.WriteToXml();
            Assert.DoesNotContain("top secret", xml);
            Assert.DoesNotContain("NotPersisted", xml);

            var read = Persisted<Settings>.Read(XmlReader.Create(new StringReader(xml)));
            var settings = Assert.IsType<ServerSettings>(read.Value);
            Assert.Equal(("a", "top secret", 8080, since, null), (settings.Name, settings.Secret, settings.Port, settings.Since, settings.NotPersisted));
            Assert.True(settings.Child!.Enabled);

            // A null value converts to an empty string, not null.
            Assert.Equal("", ((Persisted<Settings>)(Settings)null!).ToString());
            // The XML was written for a ServerSettings. Reading it as Persisted<Inner> does not
            // throw; instead IsValid is false and Value throws InvalidDataException.
            var wrongType = Persisted<Inner>.Read(XmlReader.Create(new StringReader(xml)));
            Assert.False(wrongType.IsValid);
            Assert.Throws<InvalidDataException>(() => wrongType.Value);
        }
        finally
        {
            Encrypter.Default = old;
        }
    }

    [Fact]
    public void SqlServerContextMapsParametersWithoutAServer()
    {
        // The command is only built over an unopened SqlConnection, so no server is needed.
        var context = new SqlServerDatabaseContext(keepConnection: false) { Timeout = 7 };
        GenericDbParameter[] parameters =
        [
            new("@A", DbType.Int32, 0, ParameterDirection.InputOutput, 5),
            new("@B", DbType.String, 10, ParameterDirection.InputOutput, null),
        ];
        using var command = context.CreateCommand("dbo.Proc", parameters, DatabaseCommandReturnType.Void, new Microsoft.Data.SqlClient.SqlConnection());
        Assert.Equal("dbo.Proc", command.Name);
        // Both values are overwritten, so the checks below prove that CopyOutputValues restores
        // them from the command's parameters. @A goes back to 5, and the null @B comes back as
        // DBNull.
        parameters[0].Value = parameters[1].Value = "changed";
        command.CopyOutputValues(parameters);
        Assert.Equal(5, parameters[0].Value);
        Assert.Equal(DBNull.Value, parameters[1].Value);
        Assert.Equal(DBNull.Value, SqlServerDatabaseContext.GetValue(new("@C", DbType.Int32, 0, ParameterDirection.Input, DBNull.Value)));
    }

    /// <summary>
    /// Copies the whole stream, from its current position, into a new byte array.
    /// </summary>
    private static byte[] ReadAll(Stream stream)
    {
        using var copy = new MemoryStream();
        stream.CopyTo(copy);
        return copy.ToArray();
    }
}
