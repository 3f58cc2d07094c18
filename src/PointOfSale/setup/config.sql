-- The source of config.db: this installation's own settings, read by row number in this order.
-- Remake with: sqlite3 config.db < config.sql
CREATE TABLE Configuration (ConfigurationID INTEGER PRIMARY KEY, Key TEXT, Value TEXT);
INSERT INTO Configuration (Key, Value) VALUES ('First', 'not');
INSERT INTO Configuration (Key, Value) VALUES ('IP', '');
INSERT INTO Configuration (Key, Value) VALUES ('Defender', '0');
INSERT INTO Configuration (Key, Value) VALUES ('registerClock', '0');
INSERT INTO Configuration (Key, Value) VALUES ('blockClock', '60');
