-- Creates the portal database on the Azure SQL server; @DatabaseName is replaced by the database name before this runs.
CREATE DATABASE [@DatabaseName];
