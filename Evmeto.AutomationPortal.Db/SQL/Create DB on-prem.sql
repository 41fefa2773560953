-- Creates the portal database; @DatabaseName is replaced by the database name before this runs.
CREATE DATABASE [@DatabaseName];
