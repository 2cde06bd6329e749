CREATE TABLE [dbo].[INTIdentidadPersonas]
(
    [Id] int IDENTITY(1,1) NOT NULL,
    [IdFiscal] nvarchar(20) NULL,
    [Nombre] nvarchar(250) NULL,
    [CodigoPais] nvarchar(10) NULL
)
