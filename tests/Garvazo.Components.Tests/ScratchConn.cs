using Garvazo.Components.Connections;
using Garvazo.Components.Querying;
using Garvazo.Contracts.Connections;
using Garvazo.Contracts.Database;
using Xunit.Abstractions;
namespace Garvazo.Components.Tests;
public class ScratchConn(ITestOutputHelper o)
{
    private class Mem : IConnectionService { public Task<List<ConnectionModel>> LoadConnectionsAsync() => Task.FromResult(new List<ConnectionModel>()); public Task SaveConnectionsAsync(IEnumerable<ConnectionModel> c) => Task.CompletedTask; }
    [Fact]
    public async Task Run()
    {
        var st = new ConnectionState(new Mem());
        var dir = Directory.CreateTempSubdirectory().FullName;
        var sq = new ConnectionModel { Name = "s", Type = DatabaseType.Sqlite, ConnectionString = $"Data Source={dir}/a.db" };
        var pg = new ConnectionModel { Name = "p", Type = DatabaseType.Postgres, ConnectionString = "Host=127.0.0.1;Username=garvazo;Password=garvazo;Database=postgres" };
        await st.SaveConnectionAsync(sq); await st.SaveConnectionAsync(pg);
        foreach (var c in new[] { sq, pg })
        {
            var p = st.GetProvider(c.Type);
            var ct = await p.Commands.GenerateCreateTableScript("x", "public", "NewTable", new[] { new ColumnDefinition("Id", "INTEGER", false, "SERIAL", false), new ColumnDefinition("Name", "VARCHAR(100)", false, null, false) });
            o.WriteLine(ct);
            var r = await st.ExecuteQueryAsync(new QueryModel { ConnectionId = c.Id, DatabaseName = c.Databases[0].Name, Query = ct });
            o.WriteLine($"create table: {r.Success} {r.Error}");
            r = await st.ExecuteQueryAsync(new QueryModel { ConnectionId = c.Id, Query = "INSERT INTO \"NewTable\" (\"Id\", \"Name\") VALUES (1, 'a'); SELECT * FROM \"NewTable\"" });
            o.WriteLine($"insert+select: {r.Success} {r.Error} rows={r.RowCount} cols={string.Join(",", r.Columns)}");
            r = await st.ExecuteQueryAsync(new QueryModel { ConnectionId = c.Id, Query = "DELETE FROM \"NewTable\"" });
            o.WriteLine($"delete: {r.Success} rows={r.RowCount}");
            var q = new QueryModel { ConnectionId = c.Id, Query = "INSERT INTO \"NewTable\" (\"Id\", \"Name\") VALUES (5, 'z')" };
            var plan = await st.GetQueryPlanAsync(q, true);
            o.WriteLine("plan analyze:\n" + plan.PlanContent[..Math.Min(300, plan.PlanContent.Length)]);
            plan = await st.GetQueryPlanAsync(new QueryModel { ConnectionId = c.Id, Query = "SELECT * FROM \"NewTable\" a JOIN \"NewTable\" b ON a.\"Id\" = b.\"Id\" WHERE a.\"Name\" = 'x';" }, false);
            o.WriteLine("plan:\n" + plan.PlanContent[..Math.Min(300, plan.PlanContent.Length)]);
            r = await st.ExecuteQueryAsync(new QueryModel { ConnectionId = c.Id, Query = "SELECT count(*) FROM \"NewTable\"" });
            o.WriteLine($"count after analyze: {r.Rows[0].Values.First()}");
            var cts = new CancellationTokenSource(300);
            r = await st.ExecuteQueryAsync(new QueryModel { ConnectionId = c.Id, Query = c.Type == DatabaseType.Postgres ? "SELECT pg_sleep(5)" : "WITH RECURSIVE r(i) AS (SELECT 1 UNION ALL SELECT i+1 FROM r) SELECT count(*) FROM r" }, cts.Token);
            o.WriteLine($"cancel: {r.Cancelled} {r.Success} {r.Error}");
            r = await st.ExecuteQueryAsync(new QueryModel { ConnectionId = c.Id, Query = "DROP TABLE \"public\".\"NewTable\"".Replace(c.Type == DatabaseType.Sqlite ? "\"public\"." : "#", "") });
            var cd = await p.Commands.GenerateCreateDatabaseScript("shop9");
            o.WriteLine(cd);
            if (c.Type == DatabaseType.Sqlite) { r = await st.ExecuteQueryAsync(new QueryModel { ConnectionId = c.Id, DatabaseName = "shop9", Query = cd }); o.WriteLine($"attach: {r.Success} {r.Error} {string.Join(",", Directory.GetFiles(dir))}"); }
        }
    }
}
