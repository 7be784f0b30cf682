-- Symbol database for the CoffList3 stand-in: a few variables so that the advanced-debug window has
-- something to list. Build: sqlite3 DebugSample.db3 < DebugSample.sql
-- Addresses, offsets and sizes are in one unit (bytes here); an array's size is that of all its elements.
-- sType: V variable, S struct, U union; a bitfield member is named "name:width".
CREATE TABLE TabInfo (sKey TEXT PRIMARY KEY, sValue TEXT NOT NULL);
CREATE TABLE TabVariable (nNum INTEGER NOT NULL, sType TEXT NOT NULL, nRefAddr INTEGER NOT NULL DEFAULT 0,
    sDataType TEXT NOT NULL, sName TEXT NOT NULL, nArraySize INTEGER NOT NULL DEFAULT 0,
    nAddress INTEGER NOT NULL, nSize INTEGER NOT NULL);
CREATE TABLE TabMember (sOwner TEXT NOT NULL, nNum INTEGER NOT NULL, sType TEXT NOT NULL,
    nRefAddr INTEGER NOT NULL DEFAULT 0, sDataType TEXT NOT NULL, sName TEXT NOT NULL,
    nArraySize INTEGER NOT NULL DEFAULT 0, nOffset INTEGER NOT NULL, nSize INTEGER NOT NULL);

INSERT INTO TabInfo VALUES ('CPU', 'CPU1');

INSERT INTO TabVariable (nNum, sType, sDataType, sName, nArraySize, nAddress, nSize) VALUES
    (1, 'V', 'float32',    'gSpeedRef', 0, 0x8000, 4),
    (2, 'V', 'uint32',     'gTickCount', 0, 0x8004, 4),
    (3, 'V', 'int16',      'gBuffer',   4, 0x8008, 8),
    (4, 'S', 'AXIS_OBJ',   'gAxis',     0, 0x8010, 12),
    (5, 'U', 'STATUS_REG', 'gStatus',   0, 0x801C, 2);

INSERT INTO TabMember (sOwner, nNum, sType, sDataType, sName, nOffset, nSize) VALUES
    ('AXIS_OBJ',    1, 'V', 'uint16',      'mode',     0, 2),
    ('AXIS_OBJ',    2, 'V', 'int16',       'state',    2, 2),
    ('AXIS_OBJ',    3, 'V', 'float32',     'position', 4, 4),
    ('AXIS_OBJ',    4, 'V', 'float32',     'velocity', 8, 4),
    ('STATUS_REG',  1, 'V', 'uint16',      'all',      0, 2),
    ('STATUS_REG',  2, 'S', 'STATUS_BITS', 'bit',      0, 2),
    ('STATUS_BITS', 1, 'V', 'uint16',      'run:1',    0, 2),
    ('STATUS_BITS', 2, 'V', 'uint16',      'fault:1',  0, 2),
    ('STATUS_BITS', 3, 'V', 'uint16',      'rsvd:14',  0, 2);
