/*
 * Tests the shared infrastructure registrations and readers: keyed SQL repositories per
 * connection-string key, schema-matching data readers over dictionaries and DataTables, the crypto
 * service built from a configured key and IV, and logging setup that ships events to a Seq
 * endpoint. Services builds a container whose IConfiguration holds the given settings, then runs
 * the registration callback. ReadAll drains a reader into one value array per row, so a whole
 * result compares in one assertion.
 */
using System.Data;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using ELVIREN.Shared.Application.Encryptions;
using ELVIREN.Shared.Application.Repositories;
using ELVIREN.Shared.Infrastructure;
using ELVIREN.Shared.Infrastructure.DataReaders;
using ELVIREN.Shared.Infrastructure.Repositories;

namespace ELVIREN.Tests;

public class InfrastructureTests
{
    /// <summary>
    /// The configuration singleton is added before register runs, and registrations that read it at
    /// resolve time see these settings.
    /// </summary>
    private static IServiceProvider Services(Action<IServiceCollection> register, params (string Key, string Value)[] settings)
    {
        var services = new ServiceCollection().AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(settings.Select(s => new KeyValuePair<string, string?>(s.Key, s.Value))).Build());
        register(services);
        return services.BuildServiceProvider();
    }

    [Fact]
    public void AddSqlRepository_resolves_a_repository_per_connection_string_key()
    {
        // "CSI" is registered but has no connection string, so registration succeeds and the
        // failure only appears when the service is resolved.
        var sp = Services(s => { s.AddSqlRepository("Accounts"); s.AddSqlRepository("CSI"); },
            ("ConnectionStrings:Accounts", "Server=127.0.0.1;Database=Accounts"));

        Assert.IsType<SqlRepository>(sp.GetRequiredKeyedService<IRepository>("Accounts"));
        Assert.Equal("Connection string: CSI is required",
            Assert.Throws<NullReferenceException>(() => sp.GetRequiredKeyedService<IRepository>("CSI")).Message);
    }

    /// <summary>
    /// Three columns with ordinals 0 to 2; the readers must yield values in this order and
    /// converted to these types.
    /// </summary>
    private static readonly TableSchemaMetadata Schema = new("[dbo].[Jobs]",
    [
        new TableColumnMetadata("Id", typeof(int), false, null, 0),
        new TableColumnMetadata("Name", typeof(string), true, 50, 1),
        new TableColumnMetadata("Started", typeof(DateTime), true, null, 2),
    ]);

    private static object[] ReadAll(IDataReader reader)
    {
        var rows = new List<object>();
        while (reader.Read())
        {
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            rows.Add(values);
        }
        return rows.ToArray();
    }

    [Fact]
    public void DictionaryMatchingSchemaReader_yields_schema_order_with_converted_values()
    {
        IDictionary<string, object>[] rows =
        [
            new Dictionary<string, object> { ["NAME"] = "a", ["id"] = "7", ["Ignored"] = 1 },
            new Dictionary<string, object> { ["Id"] = "x", ["Started"] = "2026-05-06" },
        ];
        // Keys match the schema case-insensitively ("NAME", "id"), and "Ignored" is dropped. The
        // callback adds Started only to the first row, because TryAdd leaves row two's own date
        // alone. Row two's unconvertible "x" for the int Id comes out as 0, and its missing Name
        // as DBNull.
        using var reader = new DictionaryMatchingSchemaReader(rows, Schema, row => row.TryAdd("Started", "2026-01-02"));

        Assert.Equal(["Id", "Name", "Started"], Enumerable.Range(0, reader.FieldCount).Select(reader.GetName));
        Assert.Equal(
            new object[] { new object[] { 7, "a", new DateTime(2026, 1, 2) }, new object[] { 0, DBNull.Value, new DateTime(2026, 5, 6) } },
            ReadAll(reader));
        // RecordsAffected counts the rows read, here 2.
        Assert.Equal(2, reader.RecordsAffected);
        // A column outside the schema has no ordinal even though the input rows carried it.
        Assert.Throws<IndexOutOfRangeException>(() => reader.GetOrdinal("Ignored"));
    }

    [Fact]
    public void DataTableMatchingSchemaReader_maps_defaults_first_then_yields_schema_order()
    {
        var input = new DataTable("Jobs");
        input.Columns.Add("started", typeof(string));
        input.Columns.Add("ID", typeof(string));
        input.Rows.Add("2026-03-04", "12");

        // The callback gets the table and its column collection before reading starts, so a column
        // and default it adds are read like input data. Lowercase "started" and uppercase "ID" are
        // matched to the schema and their strings converted to DateTime and int.
        using var reader = new DataTableMatchingSchemaReader(input, Schema, (table, columns) =>
        {
            columns.Add("Name", typeof(string));
            table.Rows[0]["Name"] = "default";
        });

        Assert.Equal(new object[] { new object[] { 12, "default", new DateTime(2026, 3, 4) } }, ReadAll(reader));
    }

    [Fact]
    public void AddCryptoService_encrypts_text_that_only_its_key_decrypts()
    {
        (string, string)[] keys = [("Crypto:Key", Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))), ("Crypto:IV", Convert.ToBase64String(RandomNumberGenerator.GetBytes(16)))];
        // A random 32-byte key and 16-byte IV, Base64-encoded, as the Crypto section expects.
        var crypto = Services(s => s.AddCryptoService(), keys).GetRequiredService<ICryptoService>();

        var cipher = crypto.Encrypt("portal-pass");
        Assert.NotEqual("portal-pass", cipher);
        Assert.Equal("portal-pass", crypto.Decrypt(cipher));

        // GenerateKey returns a Base64 pair whose Key decodes to 32 bytes and whose Value decodes
        // to 16 bytes.
        var generated = crypto.GenerateKey();
        Assert.Equal(32, Convert.FromBase64String(generated.Key).Length);
        Assert.Equal(16, Convert.FromBase64String(generated.Value).Length);
        var other = Services(s => s.AddCryptoService(), ("Crypto:Key", generated.Key), ("Crypto:IV", generated.Value)).GetRequiredService<ICryptoService>();
        // A service built from a different key and IV yields a different ciphertext for the same
        // text.
        Assert.NotEqual(cipher, other.Encrypt("portal-pass"));
    }

    [Fact]
    public async Task SetupLogging_sends_enriched_events_to_Seq()
    {
        var received = new List<string>();
        var web = WebApplication.CreateBuilder();
        // Port 0 lets the OS choose a free port; seq.Urls reports the bound address once started.
        web.WebHost.UseUrls("http://127.0.0.1:0");
        await using var seq = web.Build();
        // Stands in for Seq's raw event ingestion endpoint; the lock guards the list because
        // requests may be handled concurrently.
        seq.MapPost("/api/events/raw", async (HttpRequest request) =>
        {
            var body = await new StreamReader(request.Body).ReadToEndAsync();
            lock (received) received.Add(body);
            return Results.Created();
        });
        await seq.StartAsync();

        // Command-line arguments supply Seq:ServerUrl and INSTANCE_ID to the configuration
        // SetupLogging reads.
        var builder = Host.CreateApplicationBuilder(["--Seq:ServerUrl=" + seq.Urls.First(), "--INSTANCE_ID=rsp-sync-instance"]);
        builder.SetupLogging();
        // The assertions run after this block disposes the host, so the test relies on disposal
        // delivering the logged event to the endpoint.
        using (var host = builder.Build())
        {
            host.Services.GetRequiredService<ILogger<InfrastructureTests>>().LogWarning("Synced {Orders} orders", 3);
        }

        var events = string.Join("\n", received);
        Assert.Contains("Synced {Orders} orders", events);
        // The instance id in the payload shows each event is enriched with INSTANCE_ID.
        Assert.Contains("rsp-sync-instance", events);
    }
}
