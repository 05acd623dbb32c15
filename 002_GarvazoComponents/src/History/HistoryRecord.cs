/*
 * Records pair a timestamp with JSON; the generic form stamps local now and serializes Data at
 * construction.
 */
namespace Garvazo.Components.History;

public record HistoryRecord(DateTimeOffset Timestamp, string Json);
public record HistoryRecord<T>(T Data) : HistoryRecord(DateTimeOffset.Now, System.Text.Json.JsonSerializer.Serialize(Data));
