-- Memory tracker tables of the statistics database, as MemoryTrackerDB writes, reads and purges them.
USE `statistics`;
CREATE TABLE IF NOT EXISTS `memtracker_data_set` (
  `ID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `SceneName` VARCHAR(255) NOT NULL,
  `TargetPlatform` INT NOT NULL,
  `StateName` VARCHAR(255) NOT NULL,
  `TimeStamp` DATETIME NOT NULL,
  `BuildID` INT,
  `SnapshotPath` VARCHAR(255)
);
CREATE TABLE IF NOT EXISTS `memtracker_config` (
  `xKey` VARCHAR(255) NOT NULL PRIMARY KEY,
  `xValue` TEXT
);
CREATE TABLE IF NOT EXISTS `memtracker_strings` (
  `xKey` INT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `xValue` TEXT NOT NULL
);
CREATE TABLE IF NOT EXISTS `memtracker_callsites` (
  `DataPointID` INT NOT NULL,
  `Segment` VARCHAR(10) NOT NULL,
  `Scope` INT UNSIGNED NOT NULL,
  `Stack` TEXT NOT NULL,
  `Count` BIGINT NOT NULL,
  `Sum` BIGINT NOT NULL,
  KEY (`DataPointID`)
);
CREATE TABLE IF NOT EXISTS `memtracker_symbols` (
  `DataPointID` INT NOT NULL,
  `Address` BIGINT UNSIGNED NOT NULL,
  `Name` VARCHAR(255) NOT NULL,
  KEY (`DataPointID`)
);
CREATE TABLE IF NOT EXISTS `memtracker_tags` (
  `DataPointID` INT NOT NULL,
  `Tag` VARCHAR(255) NOT NULL,
  KEY (`DataPointID`)
);
CREATE TABLE IF NOT EXISTS `memtracker_callsites_tagged` (
  `DataPointID` INT NOT NULL,
  `Tag` VARCHAR(255) NOT NULL,
  `Stack` TEXT NOT NULL,
  KEY (`DataPointID`)
);
