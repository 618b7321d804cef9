-- Schema of the ExcelNote database (SQL Server T-SQL), loaded into an empty database at start.
CREATE TABLE tbl_CreditCards (
    Id int IDENTITY(1,1) PRIMARY KEY,
    [Name] nvarchar(100) NOT NULL,
    Active bit NOT NULL DEFAULT 1
)
GO
CREATE TABLE tbl_Imports (
    CreditCardId int NOT NULL REFERENCES tbl_CreditCards (Id),
    [Year] smallint NOT NULL,
    [Month] smallint NOT NULL,
    Import money NOT NULL,
    Note nvarchar(500) NULL,
    PRIMARY KEY (CreditCardId, [Year], [Month])
)
GO
CREATE PROCEDURE sp_GetCreditCardImports @YEAR smallint
AS
SELECT c.Id, c.[Name],
    MAX(CASE WHEN i.[Month] = 1 THEN i.Import END) AS [1], MAX(CASE WHEN i.[Month] = 2 THEN i.Import END) AS [2],
    MAX(CASE WHEN i.[Month] = 3 THEN i.Import END) AS [3], MAX(CASE WHEN i.[Month] = 4 THEN i.Import END) AS [4],
    MAX(CASE WHEN i.[Month] = 5 THEN i.Import END) AS [5], MAX(CASE WHEN i.[Month] = 6 THEN i.Import END) AS [6],
    MAX(CASE WHEN i.[Month] = 7 THEN i.Import END) AS [7], MAX(CASE WHEN i.[Month] = 8 THEN i.Import END) AS [8],
    MAX(CASE WHEN i.[Month] = 9 THEN i.Import END) AS [9], MAX(CASE WHEN i.[Month] = 10 THEN i.Import END) AS [10],
    MAX(CASE WHEN i.[Month] = 11 THEN i.Import END) AS [11], MAX(CASE WHEN i.[Month] = 12 THEN i.Import END) AS [12],
    MAX(CASE WHEN i.[Month] = 1 THEN i.Note END) AS [N1], MAX(CASE WHEN i.[Month] = 2 THEN i.Note END) AS [N2],
    MAX(CASE WHEN i.[Month] = 3 THEN i.Note END) AS [N3], MAX(CASE WHEN i.[Month] = 4 THEN i.Note END) AS [N4],
    MAX(CASE WHEN i.[Month] = 5 THEN i.Note END) AS [N5], MAX(CASE WHEN i.[Month] = 6 THEN i.Note END) AS [N6],
    MAX(CASE WHEN i.[Month] = 7 THEN i.Note END) AS [N7], MAX(CASE WHEN i.[Month] = 8 THEN i.Note END) AS [N8],
    MAX(CASE WHEN i.[Month] = 9 THEN i.Note END) AS [N9], MAX(CASE WHEN i.[Month] = 10 THEN i.Note END) AS [N10],
    MAX(CASE WHEN i.[Month] = 11 THEN i.Note END) AS [N11], MAX(CASE WHEN i.[Month] = 12 THEN i.Note END) AS [N12]
FROM tbl_CreditCards c
LEFT JOIN tbl_Imports i ON i.CreditCardId = c.Id AND i.[Year] = @YEAR
WHERE c.Active = 1
GROUP BY c.Id, c.[Name]
ORDER BY c.[Name]
GO
