namespace Garvazo.Components.RequestContextPanel.Commands;

public record OpenForeignKeyView(ForeignKeyDetail ForeignKeyDetail);
