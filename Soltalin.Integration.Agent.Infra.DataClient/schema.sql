-- The tables the client repositories read and write in the ERP's integration database.
CREATE TABLE FilaIntegracao (
    FilaIntegracaoId INTEGER PRIMARY KEY,
    ProEmpId SMALLINT,
    CodigoCol VARCHAR(20),
    DataInclusao DATETIME DEFAULT (datetime('now', 'localtime')),
    DataAtualizacao DATETIME DEFAULT (datetime('now', 'localtime')),
    CadastroId INT NOT NULL,
    Codigo VARCHAR(60),
    Status INT NOT NULL DEFAULT 0,
    Acao INT,
    TipoMensagem INT,
    Mensagem BLOB,
    Retorno VARCHAR(3000),
    Digest VARCHAR(100),
    ProempV7 SMALLINT,
    TransacaoUid UNIQUEIDENTIFIER,
    UsuarioId VARCHAR(20),
    Prioridade INT DEFAULT 0,
    ChavePrioridade VARCHAR(100),
    Versao INT DEFAULT 0
);

CREATE TABLE Cadastro (
    CadastroId INT PRIMARY KEY,
    Nome VARCHAR(60),
    Principal BIT,
    PossuiProemp BIT,
    IntegrarPortal BIT,
    DataAtualizacao DATETIME
);

CREATE TABLE ConfiguracoesCodigos (
    CadastroId INT NOT NULL,
    ProempId SMALLINT,
    Chave VARCHAR(60),
    IntegradoPortal BIT DEFAULT 0
);

CREATE TABLE Versao (Versao INT NOT NULL);
INSERT INTO Versao (Versao) VALUES (7);

-- Pervasive's catalogue of fields, as the columns of the tables above.
CREATE VIEW "X$Field" AS
    SELECT name AS "Xe$Name" FROM pragma_table_info('FilaIntegracao')
    UNION ALL SELECT name FROM pragma_table_info('Cadastro')
    UNION ALL SELECT name FROM pragma_table_info('ConfiguracoesCodigos')
    UNION ALL SELECT name FROM pragma_table_info('Versao');
