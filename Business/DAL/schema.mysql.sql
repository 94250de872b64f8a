-- MindMap schema for MySQL / MariaDB. Enums are stored as their int values.

CREATE TABLE maps (
    Identifier VARCHAR(64) NOT NULL PRIMARY KEY,
    Name VARCHAR(255),
    LayoutType INT NOT NULL,
    LineType INT NOT NULL,
    SkinIndex INT NOT NULL,
    BackColor VARCHAR(16),
    FontName VARCHAR(100),
    FontSize FLOAT NOT NULL,
    FontStyle INT NOT NULL,
    RootNodeIdentifier VARCHAR(64)
) DEFAULT CHARSET = utf8mb4;

-- SortIndex: the node's place among its parent's children.
CREATE TABLE nodes (
    Identifier VARCHAR(64) NOT NULL PRIMARY KEY,
    MapIdentifier VARCHAR(64),
    ParentIdentifier VARCHAR(64),
    SortIndex INT NOT NULL,
    NodeType INT NOT NULL,
    NodeDirection INT NOT NULL,
    NodeString MEDIUMTEXT,
    ImageBase64 LONGTEXT,
    FontName VARCHAR(100),
    FontSize INT NOT NULL,
    FontStyle INT NOT NULL,
    TextColor VARCHAR(16),
    BorderColor VARCHAR(16),
    ContentColor VARCHAR(16),
    Alignment INT NOT NULL,
    MaxWidth INT NOT NULL,
    HideSubNode TINYINT(1) NOT NULL,
    Width INT NOT NULL,
    Height INT NOT NULL,
    X INT NOT NULL,
    Y INT NOT NULL,
    INDEX (MapIdentifier)
) DEFAULT CHARSET = utf8mb4;

-- FormulaIndex: the formula's place in the node's FormulaModels.
CREATE TABLE formulas (
    NodeIdentifier VARCHAR(64) NOT NULL,
    FormulaIndex INT NOT NULL,
    FormulaLatex TEXT,
    FormulaLocation INT NOT NULL,
    FormulaBase64 LONGTEXT,
    FormulaSvgBase64 LONGTEXT,
    PRIMARY KEY (NodeIdentifier, FormulaIndex)
) DEFAULT CHARSET = utf8mb4;

-- Content width the user dragged, per layout name (VertiLayout, HoriLayout, ClassicalLayout).
CREATE TABLE content_widths (
    NodeIdentifier VARCHAR(64) NOT NULL,
    LayoutName VARCHAR(32) NOT NULL,
    Width INT NOT NULL,
    PRIMARY KEY (NodeIdentifier, LayoutName)
) DEFAULT CHARSET = utf8mb4;
