-- MindMap schema for SQLite. Enums are stored as their int values.

CREATE TABLE maps (
    Identifier TEXT NOT NULL PRIMARY KEY,
    Name TEXT,
    LayoutType INTEGER NOT NULL,
    LineType INTEGER NOT NULL,
    SkinIndex INTEGER NOT NULL,
    BackColor TEXT,
    FontName TEXT,
    FontSize REAL NOT NULL,
    FontStyle INTEGER NOT NULL,
    RootNodeIdentifier TEXT
);

-- SortIndex: the node's place among its parent's children.
CREATE TABLE nodes (
    Identifier TEXT NOT NULL PRIMARY KEY,
    MapIdentifier TEXT,
    ParentIdentifier TEXT,
    SortIndex INTEGER NOT NULL,
    NodeType INTEGER NOT NULL,
    NodeDirection INTEGER NOT NULL,
    NodeString TEXT,
    ImageBase64 TEXT,
    FontName TEXT,
    FontSize INTEGER NOT NULL,
    FontStyle INTEGER NOT NULL,
    TextColor TEXT,
    BorderColor TEXT,
    ContentColor TEXT,
    Alignment INTEGER NOT NULL,
    MaxWidth INTEGER NOT NULL,
    HideSubNode INTEGER NOT NULL,
    Width INTEGER NOT NULL,
    Height INTEGER NOT NULL,
    X INTEGER NOT NULL,
    Y INTEGER NOT NULL
);
CREATE INDEX nodes_map ON nodes (MapIdentifier);

-- FormulaIndex: the formula's place in the node's FormulaModels.
CREATE TABLE formulas (
    NodeIdentifier TEXT NOT NULL,
    FormulaIndex INTEGER NOT NULL,
    FormulaLatex TEXT,
    FormulaLocation INTEGER NOT NULL,
    FormulaBase64 TEXT,
    FormulaSvgBase64 TEXT,
    PRIMARY KEY (NodeIdentifier, FormulaIndex)
);

-- Content width the user dragged, per layout name (VertiLayout, HoriLayout, ClassicalLayout).
CREATE TABLE content_widths (
    NodeIdentifier TEXT NOT NULL,
    LayoutName TEXT NOT NULL,
    Width INTEGER NOT NULL,
    PRIMARY KEY (NodeIdentifier, LayoutName)
);
