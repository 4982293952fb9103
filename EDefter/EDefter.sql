-- EDefter's local database: a table for each DbSet of EDefterDbContext, with its seed rows.
CREATE TABLE "Config" (
    "ConfigId" INTEGER PRIMARY KEY AUTOINCREMENT,
    "Path" TEXT,
    "ConfigSettingsId" INTEGER NOT NULL,
    "Description" TEXT,
    "StatusId" INTEGER,
    "InsertionDate" TEXT,
    "LastCheckDate" TEXT
);

CREATE TABLE "ConfigSettings" (
    "ConfigSettingsId" INTEGER PRIMARY KEY AUTOINCREMENT,
    "MaxTryLockedCount" INTEGER NOT NULL,
    "LastEdefterRequestDate" TEXT,
    "MaxTryCompressCount" INTEGER NOT NULL,
    "MaxTryEncryptCount" INTEGER NOT NULL,
    "MaxTryTransferCount" INTEGER NOT NULL,
    "MaxTrySchValidationCount" INTEGER NOT NULL,
    "MaxTryCRCCount" INTEGER NOT NULL,
    "QueueThreadIntervalMinutes" INTEGER NOT NULL,
    "TransferFileThreadIntervalMinutes" INTEGER NOT NULL,
    "EdefterVersion" TEXT NOT NULL,
    "EdefterUpdaterVersion" TEXT NOT NULL,
    "StatusId" INTEGER,
    "InsertionDate" TEXT,
    "InvalidFileTransferIntervalMinutes" INTEGER NOT NULL
);

CREATE TABLE "User" (
    "UserId" INTEGER PRIMARY KEY AUTOINCREMENT,
    "VKN" TEXT,
    "UserPassword" TEXT,
    "LoginCount" INTEGER NOT NULL,
    "StatusId" INTEGER,
    "InsertionDate" TEXT
);

CREATE TABLE "FileProcess" (
    "FileId" INTEGER PRIMARY KEY AUTOINCREMENT,
    "FilePath" TEXT,
    "FileName" TEXT,
    "FileStepId" INTEGER NOT NULL,
    "IsMerkezInformed" INTEGER NOT NULL,
    "TryLockedCount" INTEGER NOT NULL,
    "TryCompressCount" INTEGER NOT NULL,
    "TryEncryptCount" INTEGER NOT NULL,
    "TryTransferCount" INTEGER NOT NULL,
    "TryCRCCount" INTEGER NOT NULL,
    "CreationDate" TEXT,
    "ModificationDate" TEXT,
    "FileStatusId" INTEGER,
    "StatusId" INTEGER,
    "InsertionDate" TEXT,
    "TransferDate" TEXT,
    "DelayedDays" INTEGER NOT NULL,
    "GroupId" TEXT,
    "PartNumber" INTEGER NOT NULL
);

CREATE TABLE "FileDataPrep" (
    "FileDataPrepId" INTEGER PRIMARY KEY AUTOINCREMENT,
    "TaxPayerTitle" TEXT,
    "TaxPayerTaxNo" TEXT,
    "AccountantTitle" TEXT,
    "DocumentId" TEXT,
    "CounterSignature" TEXT,
    "FileProcessFileId" INTEGER REFERENCES "FileProcess" ("FileId"),
    "FileId" INTEGER NOT NULL,
    "DokumanTipi" INTEGER NOT NULL,
    "Donem" TEXT,
    "TekilNo" TEXT,
    "OlusturmaTarihi" TEXT,
    "SourceApplication" TEXT
);

CREATE TABLE "ReadyHostEdefter" (
    "ReadyHostEdefterId" INTEGER PRIMARY KEY AUTOINCREMENT,
    "FilePath" TEXT,
    "FileName" TEXT,
    "TaxPayerTitle" TEXT,
    "DocumentId" TEXT,
    "TaxPayerTaxNo" TEXT,
    "InsertionDate" TEXT,
    "AccountantTitle" TEXT,
    "Donem" TEXT,
    "FileType" TEXT,
    "Status" TEXT
);

CREATE TABLE "FileStep" (
    "FileStepId" INTEGER PRIMARY KEY AUTOINCREMENT,
    "FileStepDescription" TEXT
);

CREATE TABLE "ZipFormat" (
    "ZipFormatId" INTEGER PRIMARY KEY AUTOINCREMENT,
    "ZipFormatName" TEXT,
    "IsAllowed" INTEGER NOT NULL,
    "StatusId" INTEGER,
    "InsertionDate" TEXT
);

CREATE TABLE "Device" (
    "DeviceId" TEXT PRIMARY KEY,
    "BaseBoard" TEXT,
    "BIOSSerialNumber" TEXT,
    "DiskDriveManufacturer" TEXT,
    "DiskDriveSerialNumber" TEXT,
    "OperatingSystemVersion" TEXT,
    "MacAdress" TEXT,
    "LocalIpAddress" TEXT,
    "PublicIpAddress" TEXT,
    "EdefterVersion" TEXT,
    "EdefterUpdaterVersion" TEXT,
    "ProcessorId" TEXT,
    "InsertionDate" TEXT,
    "StatusId" INTEGER NOT NULL
);

CREATE TABLE "QueueLog" (
    "QueueLogId" INTEGER PRIMARY KEY AUTOINCREMENT,
    "FilePath" TEXT,
    "QueueStep" TEXT,
    "IsSchValidationDone" INTEGER NOT NULL,
    "IsSchValid" INTEGER NOT NULL,
    "SchTryCount" INTEGER NOT NULL,
    "StatusId" INTEGER,
    "FileStatusId" INTEGER,
    "IsMerkezInformed" INTEGER NOT NULL,
    "InsertionDate" TEXT,
    "ModificationDate" TEXT
);

INSERT INTO "ConfigSettings" ("ConfigSettingsId", "MaxTryLockedCount", "MaxTryCompressCount", "MaxTryEncryptCount", "MaxTryTransferCount", "MaxTrySchValidationCount", "MaxTryCRCCount", "QueueThreadIntervalMinutes", "TransferFileThreadIntervalMinutes", "EdefterVersion", "EdefterUpdaterVersion", "StatusId", "InsertionDate", "InvalidFileTransferIntervalMinutes")
VALUES (1, 3, 3, 3, 3, 3, 3, 1, 1, '1.0', '1.0', 1, datetime('now', 'localtime'), 1);

INSERT INTO "ZipFormat" ("ZipFormatName", "IsAllowed", "StatusId", "InsertionDate") VALUES
    ('.zip', 1, 1, strftime('%Y%m%d%H%M%S', 'now', 'localtime')),
    ('.rar', 0, 1, strftime('%Y%m%d%H%M%S', 'now', 'localtime')),
    ('.7z', 0, 1, strftime('%Y%m%d%H%M%S', 'now', 'localtime'));

INSERT INTO "FileStep" ("FileStepId", "FileStepDescription") VALUES
    (0, 'Gönderim süreci başladı'),
    (1, 'Kuyruğa eklendi'),
    (2, 'Dosya kilitli değil'),
    (3, 'Dosya sıkıştırıldı'),
    (4, 'Dosya şifrelendi'),
    (5, 'Dosya özeti alındı'),
    (6, 'Başarılı'),
    (20, 'Gönderim ertelendi'),
    (21, 'Gönderim kısıtlandı'),
    (22, 'Dosya kilitli'),
    (23, 'Sıkıştırma hatası'),
    (24, 'Paket açma hatası'),
    (25, 'Şifreleme hatası'),
    (26, 'Özet kontrolü hatası'),
    (27, 'Gönderim hatası'),
    (30, 'Oturum anahtarı hatası'),
    (31, 'Daha önce gönderildi');
