-- Tables and reference rows that DBHelper.cs reads and writes (MySQL / MariaDB).
-- Load into an existing database:  mysql --default-character-set=utf8mb4 DBNAME < schema.sql
-- Guid columns are CHAR(36): MySql.Data reads them back as System.Guid.

-- Archive of analog signals
CREATE TABLE IF NOT EXISTS schemes (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Guid CHAR(36) NOT NULL,
  Name VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS devices (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Guid CHAR(36) NOT NULL,
  Name VARCHAR(255),
  Comment VARCHAR(255),
  schemeId INT
);

CREATE TABLE IF NOT EXISTS metrics (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  Guid CHAR(36) NOT NULL,
  Name VARCHAR(255),
  Units VARCHAR(64),
  DevRef INT,
  Comment VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS journal (
  Id BIGINT AUTO_INCREMENT PRIMARY KEY,
  DevRef INT,
  MetricRef INT,
  DataValue DECIMAL(20,3),
  TimeStamp BIGINT,
  Reason TINYINT UNSIGNED,
  KEY (TimeStamp)
);

-- Operators, devices, barcodes, files, test steps, statistics
CREATE TABLE IF NOT EXISTS oper (
  ID_OPER INT AUTO_INCREMENT PRIMARY KEY,
  Login VARCHAR(64) NOT NULL,
  Surname VARCHAR(64) NOT NULL,
  Name VARCHAR(64),
  ID_Dep INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS devtype (
  ID_DEVTYPE INT PRIMARY KEY,
  Named VARCHAR(64) NOT NULL
);

CREATE TABLE IF NOT EXISTS dev (
  ID_DEV INT AUTO_INCREMENT PRIMARY KEY,
  ID_DEVTYPE INT NOT NULL,
  Serial VARCHAR(32) NOT NULL,
  ROM VARCHAR(64),
  ROMDate DATETIME,
  Date DATETIME,
  Info VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS barcodes (
  id INT AUTO_INCREMENT PRIMARY KEY,
  codevalue VARCHAR(64) NOT NULL,
  relationtable VARCHAR(64),
  relationid INT
);

CREATE TABLE IF NOT EXISTS files (
  id INT AUTO_INCREMENT PRIMARY KEY,
  FileType VARCHAR(32) NOT NULL,
  Version VARCHAR(32) NOT NULL,
  DateTime DATETIME NOT NULL,
  File LONGBLOB NOT NULL
);

CREATE TABLE IF NOT EXISTS act (
  ID_ACT INT PRIMARY KEY,
  ID_ACTTYPE INT NOT NULL,
  Named VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS main (
  id INT AUTO_INCREMENT PRIMARY KEY,
  ID_ACT INT,
  ID_DEV INT,
  Date DATE,
  Time VARCHAR(8),
  ID_OPER INT,
  PARAM VARCHAR(20),
  VALUE VARCHAR(20),
  Comments VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS stat (
  id INT AUTO_INCREMENT PRIMARY KEY,
  ID_OPER INT NOT NULL,
  start_dt DATETIME,
  stop_dt DATETIME,
  s_all INT,
  s_idle INT,
  cnt_test INT,
  cnt_err_test INT,
  type INT
);

-- Reference rows checked by DBHelper.checkDb
INSERT IGNORE INTO devtype(ID_DEVTYPE, Named) VALUES (10, 'ЛЮТИК');

-- Test steps of the factory test (UserAction), type 6: the device tests counted by StatisticGet
INSERT IGNORE INTO act(ID_ACT, ID_ACTTYPE, Named) VALUES
  (122, 6, 'Запись серийного номера'),
  (123, 6, 'Запись bootloader'),
  (124, 6, 'Запись прошивки'),
  (125, 6, 'Самодиагностика устройства'),
  (126, 6, 'Запись коэф. смещения и приведения'),
  (127, 6, 'Дискретные входы проверены'),
  (128, 6, 'Дискретные выходы проверены'),
  (129, 6, 'CAN-интерфейс проверен'),
  (130, 6, 'Порты RS485 проверены'),
  (131, 6, 'Проверка USB'),
  (132, 6, 'Проверка блока питания'),
  (133, 6, 'Проверка WD'),
  (134, 6, 'Светодиоды проверены'),
  (135, 6, 'Проверка блинкеров'),
  (136, 6, 'Проверка клавиатуры'),
  (137, 6, 'Настройка устройства'),
  (138, 6, 'Успешное прохождение СКП'),
  (139, 6, 'Проверка сопротивления изоляции');

-- One row per firmware file type that checkDb requires; empty until the real files are loaded
-- (a newer Version row of the same FileType is the one getFile returns).
INSERT IGNORE INTO files(id, FileType, Version, DateTime, File) VALUES
  (1, 'LYUTIK_BOOTLOADER', '0', '2000-01-01 00:00:00', ''),
  (2, 'LYUTIK', '0', '2000-01-01 00:00:00', '');
