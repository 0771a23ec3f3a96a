-- The tenant table that MandantList reads, with the columns the program uses.
CREATE TABLE IF NOT EXISTS Mandanten (
  aName VARCHAR(100) NOT NULL,
  aDbName VARCHAR(64) NOT NULL,
  aHostname_IP VARCHAR(100) NOT NULL DEFAULT '',
  Port INT NOT NULL DEFAULT 3306,
  aFenvitoVersion VARCHAR(20) NOT NULL DEFAULT '',
  aClientVersion VARCHAR(20) NOT NULL DEFAULT '',
  aUpdatePfad VARCHAR(255) NOT NULL DEFAULT ''
);
