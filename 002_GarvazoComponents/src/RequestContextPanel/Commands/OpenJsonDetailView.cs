namespace Garvazo.Components.RequestContextPanel.Commands;

public record OpenJsonDetailView(QueryResponseJsonDetail ColumnDetail);
