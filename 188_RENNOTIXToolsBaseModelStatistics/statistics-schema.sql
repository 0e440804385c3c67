-- Schema of the statistics database (resource profiler data of the nightly builds) and the autobuild
-- database, as the queries of BuildDataCache and the writers of rp_* / memtracker_* tables use them.
CREATE DATABASE IF NOT EXISTS `statistics` CHARACTER SET utf8mb4;
CREATE DATABASE IF NOT EXISTS `autobuild` CHARACTER SET utf8mb4;

USE `statistics`;
CREATE TABLE IF NOT EXISTS `rp_config` (
  `xKey` VARCHAR(20) NOT NULL PRIMARY KEY,
  `xValue` MEDIUMTEXT
);
CREATE TABLE IF NOT EXISTS `rp_data_sets` (
  `ID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `BuildLabel` VARCHAR(64) NOT NULL,
  `SceneName` VARCHAR(255) NOT NULL,
  `TargetPlatform` TINYINT UNSIGNED NOT NULL,
  `AutobuildID` BIGINT,
  `ErrorCount` BIGINT,
  `WarningCount` BIGINT
);
CREATE TABLE IF NOT EXISTS `rp_states` (
  `ID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `DataSetID` BIGINT NOT NULL,
  `EntityID` VARCHAR(64) NOT NULL,
  `Name` VARCHAR(255)
);
CREATE TABLE IF NOT EXISTS `rp_data_points` (
  `ID` BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `DataSetID` BIGINT NOT NULL,
  `StateID` BIGINT NOT NULL,
  `Owner` TINYINT UNSIGNED NOT NULL
);
CREATE TABLE IF NOT EXISTS `rp_properties` (
  `DataPointID` BIGINT NOT NULL,
  `xKey` VARCHAR(32) NOT NULL,
  `xValue` BIGINT NOT NULL
);

USE `autobuild`;
CREATE TABLE IF NOT EXISTS `Builds` (
  `Id` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `Name` VARCHAR(255) NOT NULL,
  `StartTime` DATETIME NOT NULL,
  `Changelist` INT
);
CREATE TABLE IF NOT EXISTS `TaskExecutions` (
  `TaskID` INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `BuildId` INT NOT NULL,
  `TaskName` VARCHAR(255) NOT NULL,
  `Log` MEDIUMTEXT
);
